/*
 * Resolves assemblies the runtime cannot find by loading a same-named DLL from a plugin folder.
 * Once BindAssemblyResolveEventHandler subscribes LoadAssemlbyFromPluginFolder to the current
 * domain's AssemblyResolve event, each failed lookup goes through it, using PluginFolder.
 */
using System;
using System.Reflection;
using System.IO;

namespace PluginInterface
{
    public class AssemblyLoader
    {
        public AssemblyLoader()
        {
        }

        string _pluginFolder = null;
        public string PluginFolder
        {
            get
            {
                // A null or empty value, including one set through the setter, falls back to an
                // MTail folder under Program Files on the next read.
                if (string.IsNullOrEmpty(_pluginFolder))
                {
                    string programFilesFolder = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);

                    _pluginFolder = Path.Combine(programFilesFolder, "MTail");
                }
                return _pluginFolder;
            }
            set { _pluginFolder = value; }
        }
        //Binds the AssemblyResolve EventHandler to the current application domain
        public void BindAssemblyResolveEventHandler()
        {
            // Each call adds one more subscription to the event.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(LoadAssemlbyFromPluginFolder);
        }
        public Assembly LoadAssemlbyFromPluginFolder(object sender, ResolveEventArgs args)
        {
            Assembly assembly = null;
            if (args != null && string.IsNullOrEmpty(args.Name) == false)
            {
                // The DLL is looked for in PluginFolder; one that is not there is left to the
                // runtime (null).
                string path = PluginFolder;
                string assemblyName = args.Name.Split(',')[0];
                string extension = "dll";
                if (File.Exists(Path.Combine(path, string.Format("{0}.{1}", assemblyName, extension))))
                {
                    assembly = Assembly.LoadFrom(Path.Combine(path, string.Format("{0}.{1}", assemblyName, extension)));
                }
            }
            return assembly;
        }
    }
}
