using System;
using System.Collections.Generic;
using NLua;

namespace TailExpert
{
    /// <summary>
    /// A Lua event script of a tab. The script may define OnLine(line), called for each line of a
    /// batch, which returns the (changed) line or nil to drop it, and OnEnter(), called when the
    /// tab is cleared.
    /// </summary>
    public class ScriptHandler : IDisposable
    {
        private readonly Lua mLua = new Lua();
        public string mFilename { get; }

        public ScriptHandler(string filename)
        {
            mFilename = filename;
            mLua.State.Encoding = System.Text.Encoding.UTF8;
            mLua.DoFile(filename);
        }

        /// <summary>Passes each line to OnLine and keeps what it returns; lines it returns nil for are dropped.</summary>
        public void RunLua(ref List<KeyValuePair<string, string>> buffer)
        {
            var onLine = mLua["OnLine"] as LuaFunction;
            if (onLine == null)
            {
                return;
            }
            var result = new List<KeyValuePair<string, string>>(buffer.Count);
            foreach (var line in buffer)
            {
                object[] ret = onLine.Call(line.Value);
                if (ret != null && ret.Length > 0 && ret[0] != null)
                {
                    result.Add(new KeyValuePair<string, string>(line.Key, ret[0].ToString()));
                }
            }
            buffer = result;
        }

        public void CallOnEnterFunction()
        {
            (mLua["OnEnter"] as LuaFunction)?.Call();
        }

        public void Dispose()
        {
            mLua.Dispose();
        }
    }
}
