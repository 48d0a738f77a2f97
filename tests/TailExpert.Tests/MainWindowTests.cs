/*
 * Checks the main window's start state with no tab open: the pane order in tcConfig, empty left
 * and right tab strips, no active tab and a visible menu. Also checks that the assembly loader
 * finds a requested assembly by name in its plugin folder and returns null when no file is there.
 */
using System.Windows.Forms;
using Xunit;

namespace TailExpert.Tests
{
    public class MainWindowTests
    {
        [Fact]
        public void MainWindowShowsItsPanesWithNoTabOpen()
        {
            using (var form = Ui.ShowMainForm())
            {
                Assert.Same(form, MTailForm.This);
                var config = Ui.Get<TabControl>(form, "tcConfig");
                // Order matters: each tcConfig page is checked by index to hold exactly one
                // control with this name.
                string[] panes = { "FilterForm", "NotifyForm", "ReplaceForm", "GuardForm", "StatisticsForm", "PlotForm", "FindForm", "BookmarkForm", "CommentForm", "DetailForm" };
                Assert.Equal(panes.Length, config.TabPages.Count);
                for (int i = 0; i < panes.Length; i++)
                {
                    Assert.Single(config.TabPages[i].Controls);
                    Assert.Equal(panes[i], config.TabPages[i].Controls[0].Name);
                }
                // The left and right tab strips together must hold no tab.
                Assert.Equal(0, Ui.Get<TabControlDnD>(form, "fileTabsL").TabCount + Ui.Get<TabControlDnD>(form, "fileTabsR").TabCount);
                Assert.Null(form.MActivatedTab);
                Assert.True(Ui.Get<MenuStrip>(form, "menuStrip1").Visible);
            }
        }

        [Fact]
        public void AssembliesResolveFromThePluginFolder()
        {
            var folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "tailexpert-plugins-" + System.Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(folder);
            // Copying an assembly that is already loaded gives the loader a real file to find.
            System.IO.File.Copy(typeof(log4net.ILog).Assembly.Location, System.IO.Path.Combine(folder, "log4net.dll"));
            var loader = new AssemblyLoader { PluginFolder = folder };
            // A name whose file is in the folder resolves to an assembly; a name with no file
            // there gives null.
            Assert.NotNull(loader.LoadAssemlbyFromPluginFolder(null, new System.ResolveEventArgs("log4net, Version=2.0.12.0")));
            Assert.Null(loader.LoadAssemlbyFromPluginFolder(null, new System.ResolveEventArgs("Missing, Version=1.0.0.0")));
        }
    }
}
