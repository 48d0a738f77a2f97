/*
 * Loads assemblies the runtime cannot find from a plugin folder. Once
 * BindAssemblyResolveEventHandler hooks the handler into the current AppDomain, each failed
 * resolve tries a .dll, then an .exe, named after the requested assembly in PluginFolder.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Reflection;

namespace MultiTail
{
    public class AssemblyLoader
    { 
        private string _pluginFolder;

        public string PluginFolder
        {
            get
            {
                // A null or empty value, even one assigned through the setter, is replaced by the
                // Program Files default and cached.
                if (string.IsNullOrEmpty(_pluginFolder))
                {
                    string defaultLocation = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                    _pluginFolder =  Path.Combine(defaultLocation, "MTail");
                 }

                return _pluginFolder;
            }
            set
            {
                _pluginFolder = value;
            }
        }

        public void BindAssemblyResolveEventHandler()
        {
           AppDomain domain = AppDomain.CurrentDomain;
            // Each call adds another subscription.
            domain.AssemblyResolve += LoadAssemlbyFromPluginFolder;
        }

        public Assembly LoadAssemlbyFromPluginFolder(Object sender, ResolveEventArgs args)
        {
            Assembly result = null;

            if (args != null && !string.IsNullOrEmpty(args.Name))
            {
                // Lookup happens inside PluginFolder.
                string folder = PluginFolder;

                string fileName = args.Name.Split(',')[0];

                string ext = "dll";

                string path = Path.Combine(folder, string.Format("{0}.{1}", fileName, ext));

                if (!File.Exists(path))
                {
                    // The .exe is tried only when no .dll exists.
                    ext = "exe";
                    path =  Path.Combine(folder, string.Format("{0}.{1}", fileName, ext));
                }

                // If neither the .dll nor the .exe exists, null tells the runtime this handler
                // could not resolve the assembly.
                if (File.Exists(path))
                {
                    result = Assembly.LoadFrom(path);
                }
            }

            return result;
        }
    }
}
