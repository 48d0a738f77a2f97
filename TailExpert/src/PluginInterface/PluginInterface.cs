using System;
using System.Windows.Forms;

namespace PluginInterface
{
    /// <summary>
    /// Contract every extension implements so the host can list it, attach itself through Host and
    /// drive its lifecycle.
    /// </summary>
    public interface IPlugin        
    {
        /// <summary>
        /// Gives the plugin a way back to the host, for example to report status through Feedback.
        /// </summary>
        IPluginHost Host { get; set; }
        string Name { get; }
        string Description { get; }
        string Author { get; }
        /// <summary>
        /// Informational text for display; the contract puts no format on it.
        /// </summary>
        string Version { get; }

        /// <summary>
        /// Give plugins chance to do initialization before its UI is provided to Host.
        /// </summary>
        void Initialize();
        /// <summary>
        /// Provide chance for plugin to do clean-up if necessary.
        /// </summary>
        void Dispose();
    }

    /// <summary>
    /// The interface of plugin host
    /// </summary>
    public interface IPluginHost
    {
        /// <summary>
        /// Get the current top level control
        /// </summary>
        /// <returns></returns>
        object GetTopLevelControl();
        /// <summary>
        /// Let plugin adds its preference form to Host.
        /// </summary>
        /// <param name="name">Name of preference page</param>
        /// <param name="preferenceForm">Preference form</param>
        void AddPreferenceForm(string name, Form preferenceForm);

        /// <summary>
        /// Let the plugin give possitive feedback or negative feedback to Host.
        /// The host will pass the message into the status bar
        /// </summary>
        /// <param name="feedback">feedback message.</param>
        ///<param name="plugin">The Plugin instance who provides the feedback</param>
        void Feedback(string feedback, IPlugin plugin);
    }
}
