using System;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TailExpert.Tests
{
    /// <summary>Helpers to drive the real main window: reach its private parts and wait while pumping messages.</summary>
    internal static class Ui
    {
        public static T Get<T>(object owner, string name)
        {
            for (var type = owner.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (field != null)
                {
                    return (T)field.GetValue(owner);
                }
                var property = type.GetProperty(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (property != null)
                {
                    return (T)property.GetValue(owner);
                }
            }
            throw new MissingMemberException(owner.GetType().Name, name);
        }

        public static object Call(object owner, string name, params object[] args)
        {
            for (var type = owner.GetType(); type != null; type = type.BaseType)
            {
                foreach (var method in type.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
                {
                    if (method.Name == name && method.GetParameters().Length == args.Length)
                    {
                        try
                        {
                            return method.Invoke(method.IsStatic ? null : owner, args);
                        }
                        catch (TargetInvocationException ex)
                        {
                            throw ex.InnerException;
                        }
                    }
                }
            }
            throw new MissingMethodException(owner.GetType().Name, name);
        }

        /// <summary>A menu or button handler, called as a click calls it.</summary>
        public static void Click(object owner, string handler)
        {
            Call(owner, handler, owner, EventArgs.Empty);
        }

        /// <summary>The control and all controls inside it.</summary>
        public static System.Collections.Generic.IEnumerable<Control> All(Control control)
        {
            yield return control;
            foreach (Control child in control.Controls)
            {
                foreach (var inner in All(child))
                {
                    yield return inner;
                }
            }
        }

        /// <summary>Pumps messages until the condition holds or the time is up; returns the condition.</summary>
        public static bool WaitFor(Func<bool> condition, int milliseconds = 10000)
        {
            var end = DateTime.Now.AddMilliseconds(milliseconds);
            while (DateTime.Now < end)
            {
                Application.DoEvents();
                if (condition())
                {
                    return true;
                }
                Thread.Sleep(20);
            }
            Application.DoEvents();
            return condition();
        }

        /// <summary>Answers the next modal dialog of type T once it shows: the action fills it in and closes it.</summary>
        public static void AnswerDialog<T>(Action<T> answer, Func<T, bool> match = null) where T : Form
        {
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                foreach (Form form in Application.OpenForms)
                {
                    if (form is T dialog && dialog.Visible && !(dialog is MTailForm) && (match == null || match(dialog)))
                    {
                        timer.Stop();
                        timer.Dispose();
                        answer(dialog);
                        return;
                    }
                }
            };
            timer.Start();
        }

        /// <summary>A temp file holding the given lines.</summary>
        public static string TempLog(params string[] lines)
        {
            var path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "tailexpert-" + Guid.NewGuid().ToString("N") + ".log");
            System.IO.File.WriteAllText(path, string.Join("\n", lines) + "\n");
            return path;
        }

        public static void Append(string path, params string[] lines)
        {
            System.IO.File.AppendAllText(path, string.Join("\n", lines) + "\n");
        }

        /// <summary>The text of each cached row of the tab, from its first log column on.</summary>
        public static string[] Rows(ExtendedTabPage tab)
        {
            return tab._mLogPanel._mlistview._mItemsCache.ConvertAll(i => MTailForm.This.Item2Text(i)).ToArray();
        }

        /// <summary>Opens a temp file with the lines in a tab, as File > Open does, and waits for them.</summary>
        public static ExtendedTabPage OpenTab(MTailForm form, params string[] lines)
        {
            var tab = form.FileLogTab(new[] { TempLog(lines) }, false, false, null, Preferences.Side.Any, false);
            Xunit.Assert.True(WaitFor(() => tab._mLogPanel._mLogText.Count == lines.Length && tab._mLogPanel._mlistview._mItemsCache.Count > 0));
            return tab;
        }

        /// <summary>Fills the rule fields of a pane and presses its Add button.</summary>
        public static void AddRule(object pane, string find, bool invert = false, string replace = null, string column = "All Columns", int operation = 0, bool regEx = false, bool newView = false)
        {
            Get<ComboBox>(pane, "mColumn").Text = column;
            Get<ComboBox>(pane, "mOperation").SelectedIndex = operation;
            Get<TextBox>(pane, "mFind").Text = find;
            Get<TextBox>(pane, "mReplace").Text = replace ?? string.Empty;
            Get<CheckBox>(pane, "mInvert").Checked = invert;
            Get<CheckBox>(pane, "mRegEx").Checked = regEx;
            Get<CheckBox>(pane, "mNewView").Checked = newView;
            Call(pane, "AddRule");
        }

        public static MTailForm ShowMainForm()
        {
            Session.Instance.MSessionData.Clear();
            var form = new MainWindow();
            form.Show();
            WaitFor(() => form.Visible, 2000);
            return form;
        }

        /// <summary>The main window; disposed by a test, it first stops its engines as closing it does, so none outlives it.</summary>
        private sealed class MainWindow : MTailForm
        {
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    Call(this, "StopAllEngines");
                }
                base.Dispose(disposing);
            }
        }
    }
}
