/*
 * Pairs a loaded plugin instance with the assembly path it came from. Both values sit in private
 * fields behind plain get and set accessors, and the path starts empty.
 */
namespace TailExpert.Types
{
    public class AvailablePlugin
    {

        public PluginInterface.IPlugin Instance
        {
            get
            {
                return _myInstance;
            }
            set
            {
                _myInstance = value;
            }
        }

        public string AssemblyPath
        {
            get
            {
                return _myAssemblyPath;
            }
            set
            {
                _myAssemblyPath = value;
            }
        }
        private string _myAssemblyPath = "";
        private PluginInterface.IPlugin _myInstance;
    }
}
