/*
 * Two small filter dialogs: one edits the date-time window and whether it is on, the other picks
 * the lowest visible level from a log format; each builds its result from the controls when read.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace TailExpert
{
    /// <summary>The from/to window of the date-time filter, and whether it is on.</summary>
    public class DateTimeFilterForm : DialogForm
    {
        private readonly DateTimePicker mFrom = new DateTimePicker { Format = DateTimePickerFormat.Custom, CustomFormat = "yyyy-MM-dd HH:mm:ss", Width = 180 };
        private readonly DateTimePicker mTo = new DateTimePicker { Format = DateTimePickerFormat.Custom, CustomFormat = "yyyy-MM-dd HH:mm:ss", Width = 180 };
        private readonly CheckBox mActive = new CheckBox { Text = "Active", AutoSize = true, Checked = true };

        public DateTimeFilterForm(Preferences.DateTimeFilter current) : base("Filter on date/time")
        {
            // DateTimePicker throws for values outside its own range, so a missing filter or a
            // bound at or beyond that range falls back to today at midnight for From and tomorrow
            // at midnight for To.
            mFrom.Value = current != null && current.mFrom > DateTimePicker.MinimumDateTime ? current.mFrom : DateTime.Today;
            mTo.Value = current != null && current.mTo < DateTimePicker.MaximumDateTime ? current.mTo : DateTime.Today.AddDays(1);
            // A missing filter starts out active.
            mActive.Checked = current == null || current.mActive;
            Row("From", mFrom);
            Row("To", mTo);
            Row(string.Empty, mActive);
            AddButtons();
        }

        public DateTime From => mFrom.Value;
        public DateTime To => mTo.Value;
        public bool Active => mActive.Checked;

        public Preferences.DateTimeFilter Filter => new Preferences.DateTimeFilter { mFrom = From, mTo = To, mActive = Active };
    }

    /// <summary>The lowest log level to show.</summary>
    public class LevelForm : DialogForm
    {
        private readonly ComboBox mLevel = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 160 };

        public LevelForm(Preferences.LogFormatProperties format) : base("Minimum visible level")
        {
            // The format's level indicators decide the choices; with none, every eLogLevel value
            // is offered.
            var levels = format.mLevelIndicator.Count > 0 ? format.mLevelIndicator.Keys.ToArray() : (Preferences.eLogLevel[])Enum.GetValues(typeof(Preferences.eLogLevel));
            mLevel.Items.AddRange(levels.Cast<object>().ToArray());
            // If the active level is not among the items, none is selected, and reading Level then
            // fails when the null selection is unboxed.
            mLevel.SelectedItem = format.mActiveLogLevel;
            Row("Level", mLevel);
            AddButtons();
        }

        public Preferences.eLogLevel Level => (Preferences.eLogLevel)mLevel.SelectedItem;
    }
}
