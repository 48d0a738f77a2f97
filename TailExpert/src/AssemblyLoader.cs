/*
 * Resolves assemblies the runtime cannot find by searching one plugin folder. After
 * BindAssemblyResolveEventHandler attaches the handler to the current AppDomain's AssemblyResolve
 * event, each failed lookup passes its name. The handler takes the simple name, tries name.dll and
 * then name.exe in PluginFolder, and loads the first file that exists. PluginFolder falls back
 * lazily to a TailExpert folder under Program Files unless it has been set.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Reflection;
namespace TailExpert
{
    public class AssemblyLoader
    {
        private string _pluginFolder;
        public string PluginFolder
        {
            get 
            {
                // Setting PluginFolder to null or empty brings back the Program Files default on
                // the next read.
                if (string.IsNullOrEmpty(_pluginFolder))
                {//we assume the plugins are stored in Program Files\TailExpert
                    var programFolder = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                    _pluginFolder = Path.Combine(programFolder, "TailExpert");
                }
                return _pluginFolder; 
            }
            set { _pluginFolder = value; }
        }
        public void BindAssemblyResolveEventHandler()
        {
            AppDomain currentDomain = AppDomain.CurrentDomain;
            currentDomain.AssemblyResolve += LoadAssemlbyFromPluginFolder;
        }
        public Assembly LoadAssemlbyFromPluginFolder(object sender, ResolveEventArgs args)
        {
            Assembly assemblyToReturn = null;
            if (args != null && !string.IsNullOrEmpty(args.Name))
            {
                // This searches PluginFolder itself.
                string directory = PluginFolder;
                string shortName, extension, fullDllPath;
                shortName = args.Name.Split(new[] {","}, StringSplitOptions.None)[0];
                //look for the dll first
                extension = "dll";
                fullDllPath = Path.Combine(directory, string.Format("{0}.{1}",shortName,extension));
                // The .exe path is tried only when no .dll of that name exists.
                if (!File.Exists(fullDllPath))
                {
                    extension = "exe";
                    fullDllPath = Path.Combine(directory, string.Format("{0}.{1}", shortName, extension));
                }
                if (File.Exists(fullDllPath))
                {
                    assemblyToReturn = Assembly.LoadFrom(fullDllPath);
                }
            }
            // Null tells the runtime that this handler could not resolve the name.
            return assemblyToReturn;
        }
    }
}
