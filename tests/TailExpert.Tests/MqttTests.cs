/*
 * Tails MQTT topics from a broker that the whole class shares through an xUnit fixture. Open fills
 * in and confirms the connection dialog, triggers the menu command that shows it, and returns the
 * tab that became active. The dialog answer is queued before the click because the dialog is
 * modal. Each test first clears the stored MQTT settings so that a host kept by an earlier test
 * cannot raise the replace question. The tests cover published payloads becoming rows, a connect
 * with only host, port and topic, a paused start that still stores its topic, a stored entry kept
 * when that question is answered No, and a refused login that is reported without hanging.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace TailExpert.Tests
{
    public class MqttTests : IClassFixture<MqttBroker>
    {
        private readonly MqttBroker mBroker;

        public MqttTests(MqttBroker broker)
        {
            mBroker = broker;
        }

        /// <summary>
        /// A null method leaves the method and credential fields as the dialog shows them; more
        /// runs after the topic is set and before OK, so it can change further fields.
        /// </summary>
        private static ExtendedTabPage Open(MTailForm form, string topic, int? method = null, string user = "", string password = "", Action<MQttForm> more = null)
        {
            Ui.AnswerDialog<MQttForm>(dialog =>
            {
                Ui.Get<ComboBox>(dialog, "cmbHost").Text = "127.0.0.1";
                Ui.Get<NumericUpDown>(dialog, "numericPort").Value = MqttBroker.Port;
                if (method != null)
                {
                    Ui.Get<ComboBox>(dialog, "cmbMethod").SelectedIndex = method.Value;
                    Ui.Get<TextBox>(dialog, "txtUsername").Text = user;
                    Ui.Get<TextBox>(dialog, "txtPassword").Text = password;
                }
                Ui.Get<TextBox>(dialog, "cmbInitialPath").Text = topic;
                more?.Invoke(dialog);
                // The OK handler is called directly rather than by clicking the button.
                Ui.Call(dialog, "btnOk_Click", dialog, EventArgs.Empty);
            });
            Ui.Click(form, "openMqttToolStripMenuItem_Click");
            // Relies on the new MQTT tab being the activated tab once the command returns.
            return form.MActivatedTab;
        }

        [Fact]
        public void PublishedMessagesAreShownAsLines()
        {
            using (var form = Ui.ShowMainForm())
            {
                // a stored host would ask before its entry is replaced
                Preferences.Instance.mGlobalSettings.mMqttSettings.Clear();
                var tab = Open(form, "sensors/temp", 1, "tailuser", "tailpass");
                Assert.Equal(TailType.MQTT_TAIL, tab._mLogPanel._mTailType);
                // Published after the tab is open; the asserted row order is the publish order.
                mBroker.Publish("sensors/temp", "21.5 C");
                mBroker.Publish("sensors/temp", "22.0 C");
                Assert.True(Ui.WaitFor(() => Ui.Rows(tab).Length == 2, 10000));
                Assert.Equal(new[] { "21.5 C", "22.0 C" }, Ui.Rows(tab));
            }
        }

        [Fact]
        public void HostPortAndTopicAloneConnect()
        {
            using (var form = Ui.ShowMainForm())
            {
                // a host never used before
                Preferences.Instance.mGlobalSettings.mMqttSettings.Clear();
                var tab = Open(form, "sensors/door");
                mBroker.Publish("sensors/door", "open");
                Assert.True(Ui.WaitFor(() => Ui.Rows(tab).Length == 1, 10000));
            }
        }

        [Fact]
        public void StartPausedAndTheStoredTopicsAreKept()
        {
            using (var form = Ui.ShowMainForm())
            {
                Preferences.Instance.mGlobalSettings.mMqttSettings.Clear();
                var tab = Open(form, "sensors/window", 1, "tailuser", "tailpass", dialog =>
                {
                    Ui.Get<CheckBox>(dialog, "chkBoxPauzed").Checked = true;
                    // the topic list, shown while typing, is closed by its button and left empty
                    Ui.Call(dialog, "btnDropDown_Click", dialog, EventArgs.Empty);
                });
                // The panel's first tail starts out paused.
                Assert.True(tab._mLogPanel._mTail[0].Pauzed);
                Assert.Contains("sensors/window", Preferences.Instance.mGlobalSettings.mMqttSettings["127.0.0.1"].mTopics);

                // another topic for the stored host asks before it replaces the stored entry; No keeps it
                Ui.AnswerDialog<Form>(box => box.Controls.OfType<Button>().First(b => b.Text.Replace("&", "") == "No").PerformClick(), box => box.Text == "Credentials");
                Open(form, "sensors/door", 1, "tailuser", "tailpass");
                // Answering No leaves the stored last-used topic at the first one.
                Assert.Equal("sensors/window", Preferences.Instance.mGlobalSettings.mMqttSettings["127.0.0.1"].mLastUsedTopic);
            }
        }

        [Fact]
        public void WrongPasswordIsReportedAndNothingHangs()
        {
            using (var form = Ui.ShowMainForm())
            {
                // a stored host would ask before its entry is replaced
                Preferences.Instance.mGlobalSettings.mMqttSettings.Clear();
                // Start time for an overall bound: the refusal must show within 15 s and the whole
                // open-and-wait must finish under 20 s.
                var start = DateTime.Now;
                var tab = Open(form, "sensors/temp", 1, "tailuser", "wrong");
                // Succeeds once any tab message contains "refused".
                Assert.True(Ui.WaitFor(() => tab._mLogPanel._mTabProperties.mMessages.Any(m => m.Contains("refused")), 15000));
                Assert.True(DateTime.Now - start < TimeSpan.FromSeconds(20));
            }
        }
    }
}
