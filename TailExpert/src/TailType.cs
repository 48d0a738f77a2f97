/*
 * Names each kind of source a tail can follow: files, devices, network feeds, scripts, system
 * logs, the clipboard, and merged, filtered or compared views.
 */
namespace TailExpert
{
    /// <summary>The kind of source a tab tails.</summary>
    public enum TailType
    {
        NORMAL_TAIL,
        FILE_TAIL,
        MERGE_TAIL,
        ADB_TAIL,
        SFTPFILE_TAIL,
        MQTT_TAIL,
        RTT_TAIL,
        LUASCRIPT_TAIL,
        LUA_TAIL,
        SYSLOG_TAIL,
        SERIAL_TAIL,
        OUTDBGSTRING_TAIL,
        EVENTLOG_TAIL,
        FILTER_TAIL,
        CLIPBOARD_TAIL,
        COMPARE_TAIL,
        CUSTOM_TAIL
    }
}
