/*
 * Checks that a Lua script attached to a tab rewrites or drops each line through its OnLine
 * function, both for the lines already shown and for lines appended later, and that a script which
 * fails to parse is refused and leaves the rows as they were.
 */
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace TailExpert.Tests
{
    public class LuaTests
    {
        /// <summary>
        /// Writes the script to a uniquely named .lua file in the temp folder and returns its path;
        /// the file is left in place.
        /// </summary>
        private static string Script(string text)
        {
            var path = Path.Combine(Path.GetTempPath(), "tailexpert-" + System.Guid.NewGuid().ToString("N") + ".lua");
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void ScriptChangesAndDropsLines()
        {
            // OnLine returning nil drops the line and returning a string replaces it: "debug c" is
            // dropped and "warn b" becomes "> warn b".
            var script = Script("function OnLine(line)\n  if string.find(line, 'debug') then return nil end\n  if string.find(line, 'warn') then return '> ' .. line end\n  return line\nend\n");
            using (var form = Ui.ShowMainForm())
            {
                var tab = Ui.OpenTab(form, "info a", "warn b", "debug c");
                form.AttachLuaScript(tab, script);
                Assert.True(tab._mLogPanel._mLuaEventScripting);
                Assert.Equal(new[] { "info a", "> warn b" }, Ui.Rows(tab));
                Ui.Append(tab._mLogPanel._mFilename, "debug d", "warn e");
                // The appended "debug d" is dropped and "warn e" is prefixed, so only one row
                // joins the two already shown.
                Assert.True(Ui.WaitFor(() => Ui.Rows(tab).Length == 3));
                Assert.Equal("> warn e", Ui.Rows(tab)[2]);
            }
        }

        [Fact]
        public void ScriptWithASyntaxErrorLeavesTheLinesUnchanged()
        {
            var script = Script("function OnLine(line\n  return nil\nend\n");
            using (var form = Ui.ShowMainForm())
            {
                var tab = Ui.OpenTab(form, "info a", "debug c");
                // Queued before attaching, so the error dialog raised by the syntax error is
                // closed instead of blocking the test.
                Ui.AnswerDialog<Form>(dialog => dialog.Close(), dialog => dialog.Text == "Error in Lua script");
                form.AttachLuaScript(tab, script);
                Assert.False(tab._mLogPanel._mLuaEventScripting);
                Assert.Equal(new[] { "info a", "debug c" }, Ui.Rows(tab));
            }
        }
    }
}
