using System;
using System.Linq;
using System.Windows.Forms;

namespace TailExpert
{
    /// <summary>The from/to window of the date-time filter, and whether it is on.</summary>
    public class DateTimeFilterForm : Form
    {
        private readonly DateTimePicker mFrom = new DateTimePicker { Format = DateTimePickerFormat.Custom, CustomFormat = "yyyy-MM-dd HH:mm:ss", Width = 180 };
        private readonly DateTimePicker mTo = new DateTimePicker { Format = DateTimePickerFormat.Custom, CustomFormat = "yyyy-MM-dd HH:mm:ss", Width = 180 };
        private readonly CheckBox mActive = new CheckBox { Text = "Active", AutoSize = true, Checked = true };

        public DateTimeFilterForm(Preferences.DateTimeFilter current)
        {
            Text = "Filter on date/time";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            mFrom.Value = current != null && current.mFrom > DateTimePicker.MinimumDateTime ? current.mFrom : DateTime.Today;
            mTo.Value = current != null && current.mTo < DateTimePicker.MaximumDateTime ? current.mTo : DateTime.Today.AddDays(1);
            mActive.Checked = current == null || current.mActive;
            var layout = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Padding = new Padding(8) };
            layout.Controls.Add(new Label { Text = "From", AutoSize = true });
            layout.Controls.Add(mFrom);
            layout.Controls.Add(new Label { Text = "To", AutoSize = true });
            layout.Controls.Add(mTo);
            layout.Controls.Add(new Label());
            layout.Controls.Add(mActive);
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            layout.Controls.Add(ok);
            layout.Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;
            Controls.Add(layout);
        }

        public DateTime From { get { return mFrom.Value; } set { mFrom.Value = value; } }
        public DateTime To { get { return mTo.Value; } set { mTo.Value = value; } }
        public bool Active { get { return mActive.Checked; } set { mActive.Checked = value; } }

        public Preferences.DateTimeFilter Filter => new Preferences.DateTimeFilter { mFrom = From, mTo = To, mActive = Active };
    }

    /// <summary>The lowest log level to show.</summary>
    public class LevelForm : Form
    {
        private readonly ComboBox mLevel = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 160 };

        public LevelForm(Preferences.LogFormatProperties format)
        {
            Text = "Minimum visible level";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            var levels = format.mLevelIndicator.Count > 0 ? format.mLevelIndicator.Keys.ToArray() : (Preferences.eLogLevel[])Enum.GetValues(typeof(Preferences.eLogLevel));
            mLevel.Items.AddRange(levels.Cast<object>().ToArray());
            mLevel.SelectedItem = format.mActiveLogLevel;
            var layout = new FlowLayoutPanel { AutoSize = true, Padding = new Padding(8) };
            layout.Controls.Add(new Label { Text = "Level", AutoSize = true });
            layout.Controls.Add(mLevel);
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            layout.Controls.Add(ok);
            layout.Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;
            Controls.Add(layout);
        }

        public Preferences.eLogLevel Level
        {
            get { return (Preferences.eLogLevel)mLevel.SelectedItem; }
            set { mLevel.SelectedItem = value; }
        }
    }
}
