using System.Drawing;

namespace TailExpert.Properties
{
    /// <summary>
    /// The program's strings, readable from their key names, and its images: blank 16x16
    /// placeholders, since the program ships no art.
    /// </summary>
    internal static class Resources
    {
        internal static string MTailForm_NewTab_Filter_active => "Filter active";
        internal static string MTailForm_NewTab_Filter_inactive => "Filter inactive";
        internal static string MTailForm_NewTab_Filtered => "Filtered";
        internal static string MTailForm_NewTab_Notify_Active => "Notify active";
        internal static string MTailForm_NewTab_Replace => "Replace";
        internal static string MTailForm_NewTab_Running => "Running";
        internal static string MTailForm_NewTab_Unfiltered => "Unfiltered";
        internal static string MTailForm_UpdateTabStatus_Line_ => "Line ";
        internal static string MTailForm_UpdateTabStatus_Pause_Continue_log_output => "Pause/Continue log output";
        internal static string MTailForm_UpdateTabStatus_Pauzed => "Pauzed";
        internal static string MTailForm_UpdateTabStatus__of_ => " of ";
        internal static string MTailForm_collapseBtn_MouseClick_Hide_Panel => "Hide Panel";
        internal static string MTailForm_collapseBtn_MouseClick_Show_Panel => "Show Panel";
        internal static string MTailForm_hideFileTreeToolStripMenuItem_Click_Hide_FileTree => "Hide FileTree";
        internal static string MTailForm_hideFileTreeToolStripMenuItem_Click_Show_FileTree => "Show FileTree";
        internal static string MTailForm_saveSelectedToolStripMenuItem_Click_Error => "Error";
        internal static string MTailForm_toolStripButtonPause_Click_Pause_Continue_log_output___Pauzed => "Pause/Continue log output - Pauzed";
        internal static string MTailForm_toolStripButtonPause_Click_Pause_Continue_log_output___Running => "Pause/Continue log output - Running";
        internal static string MTailForm_toolStripButtonPause_Click_Pauzed => "Pauzed";
        internal static string MTailForm_toolStripButtonPause_Click_Running => "Running";

        internal static Bitmap Clear => new Bitmap(16, 16);
        internal static Bitmap Clearall => new Bitmap(16, 16);
        internal static Bitmap Empty => new Bitmap(16, 16);
        internal static Bitmap FilterOff => new Bitmap(16, 16);
        internal static Bitmap FilterOffAll => new Bitmap(16, 16);
        internal static Bitmap FilterOnRed => new Bitmap(16, 16);
        internal static Bitmap FilterOnRedAll => new Bitmap(16, 16);
        internal static Bitmap Flag => new Bitmap(16, 16);
        internal static Bitmap Pause3 => new Bitmap(16, 16);
        internal static Bitmap PauseAll => new Bitmap(16, 16);
        internal static Bitmap RoundGreen => new Bitmap(16, 16);
        internal static Bitmap Scrolloff => new Bitmap(16, 16);
        internal static Bitmap ScrolloffAll => new Bitmap(16, 16);
        internal static Bitmap Scrollon => new Bitmap(16, 16);
        internal static Bitmap ScrollonAll => new Bitmap(16, 16);
        internal static Bitmap Start3 => new Bitmap(16, 16);
        internal static Bitmap StartAll => new Bitmap(16, 16);
        internal static Bitmap disconnect => new Bitmap(16, 16);
        internal static Bitmap document_refresh => new Bitmap(16, 16);
        internal static Bitmap dropdown => new Bitmap(16, 16);
        internal static Bitmap folder => new Bitmap(16, 16);
        internal static Bitmap folder_next => new Bitmap(16, 16);
        internal static Bitmap folder_previous => new Bitmap(16, 16);
        internal static Bitmap folder_up => new Bitmap(16, 16);
        internal static Bitmap home => new Bitmap(16, 16);
        internal static Bitmap page => new Bitmap(16, 16);
        internal static Bitmap shortcut_file => new Bitmap(16, 16);
        internal static Bitmap shortcut_folder => new Bitmap(16, 16);
        internal static Bitmap stop_action => new Bitmap(16, 16);
    }
}
