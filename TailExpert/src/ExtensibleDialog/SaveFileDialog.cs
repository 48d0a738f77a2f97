/*
 * Wraps the Windows API Code Pack save dialog and round-trips this object's settings through it.
 * ShowDialog copies the title, filters, start folder, range, checkbox states and encoding into the
 * dialog's controls. When UseOptions is set, those controls are shown in two groups. After an Ok
 * result, the file name, range, checkbox states and chosen encoding are read back into the
 * properties. On any other result, only Range is restored to its value from before the dialog
 * opened, because the selection handler keeps rewriting Range while the dialog is open.
 */
using Microsoft.WindowsAPICodePack.Dialogs;
using Microsoft.WindowsAPICodePack.Dialogs.Controls;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace ExtensibleDialog
{
    public class SaveFileDialog
    {
        private const int _MAX_PATH = 260;
        private nint _fileNameBuffer;
        private nint _fileTitleBuffer;
        private const int _CONTENT_PANEL_ID = 1121;
        private const int _PANEL_GAP_FACTOR = 3;
        private OpenFileName _ofn;
        private Control _userControl;
        private nint _ipTemplate;

        public string Range { get; set; }
        public string Title { get; set; }
        public Dictionary<string, string> Filters { get; set; }
        public string DefaultExt { get; set; }
        public string InitialDirectory { get; set; }
        public bool EnableAllColumns { get; set; }
        public bool EnableSaveRange { get; set; }

        public bool AddLineNumbers { get; set; }
        public bool IncludeAllColumns { get; set; }
        public bool SaveRange { get; set; }

        /// <summary>
        /// When UseOptions is set, grp1 holds the three checkboxes and the encoding label, and grp2
        /// holds two blank labels, then the range text box, then the encoding combo. The blanks
        /// place the text box and combo third and fourth, the same positions as chkSaveRange and
        /// lblEncoding in grp1.
        /// </summary>
        private CommonFileDialogGroupBox grp1 = new CommonFileDialogGroupBox("grp1", " ");
        private CommonFileDialogGroupBox grp2 = new CommonFileDialogGroupBox("grp2", " ");

        private CommonFileDialogLabel lblEncoding = new CommonFileDialogLabel("Encoding");
        private CommonFileDialogCheckBox chkAddLineNumbers = new CommonFileDialogCheckBox("Add Linenumbers");
        private CommonFileDialogCheckBox chkAllColumns = new CommonFileDialogCheckBox("Include all columns");
        private CommonFileDialogCheckBox chkSaveRange = new CommonFileDialogCheckBox("Save Range");
        private CommonFileDialogComboBox cmbEncoding = new CommonFileDialogComboBox();
        private CommonFileDialogTextBox txtSaveRange = new CommonFileDialogTextBox();

        public List<string> Delimiters { get; set; }
        public string FileName { get; set; }
        public bool UseOptions { get; set; }
        public delegate void SelectionChangedHandler(string path);
        public event SelectionChangedHandler SelectionChanged;

        public string Identifier { get; set; }
        public Encoding Encoding { get; set; }

        public CommonFileDialogResult ShowDialog()
        {
            CommonSaveFileDialog ofd = new CommonSaveFileDialog
            {
                Title = this.Title
            };

            // Filters must be set before calling, because it is enumerated without a null check.
            // Each key becomes a filter's display name and each value its extension list.
            foreach (var filter in this.Filters)
            {
                ofd.Filters.Add(new CommonFileDialogFilter(filter.Key, filter.Value));
            }

            // A null, empty or missing folder falls back to the root of drive C.
            ofd.InitialDirectory = !string.IsNullOrEmpty(InitialDirectory) && Directory.Exists(InitialDirectory) ? InitialDirectory : "C:\\";
            ofd.SelectionChanged += Ofd_SelectionChanged;

            // The controls are fields, so what an earlier ShowDialog on this instance added is
            // cleared first; the switch indexes below point at these six.
            cmbEncoding.Items.Clear();
            grp1.Items.Clear();
            grp2.Items.Clear();
            // The order of these six items fixes the indexes used by the switch below. Each item's
            // text is an upper-cased WebName, for example "UTF-8", "UTF-16" for Unicode and
            // "UTF-16BE" for big-endian Unicode. On Ok that same text is handed to
            // Encoding.GetEncoding.
            cmbEncoding.Items.Add(new CommonFileDialogComboBoxItem(Encoding.ASCII.WebName.ToUpper()));
            cmbEncoding.Items.Add(new CommonFileDialogComboBoxItem(Encoding.Unicode.WebName.ToUpper()));
            cmbEncoding.Items.Add(new CommonFileDialogComboBoxItem(Encoding.UTF7.WebName.ToUpper()));
            cmbEncoding.Items.Add(new CommonFileDialogComboBoxItem(Encoding.UTF8.WebName.ToUpper()));
            cmbEncoding.Items.Add(new CommonFileDialogComboBoxItem(Encoding.UTF32.WebName.ToUpper()));
            cmbEncoding.Items.Add(new CommonFileDialogComboBoxItem(Encoding.BigEndianUnicode.WebName.ToUpper()));

            if (this.UseOptions)
            {
                grp1.Items.Add(chkAllColumns);
                grp1.Items.Add(chkAddLineNumbers);
                grp1.Items.Add(chkSaveRange);
                grp1.Items.Add(lblEncoding);
                grp2.Items.Add(new CommonFileDialogLabel(" "));
                grp2.Items.Add(new CommonFileDialogLabel(" "));
                grp2.Items.Add(txtSaveRange);
                grp2.Items.Add(cmbEncoding);
            }

            txtSaveRange.Text = Range;
            txtSaveRange.Name = " " + Range;
            chkAddLineNumbers.IsChecked = AddLineNumbers;
            chkSaveRange.IsChecked = SaveRange;
            chkAllColumns.IsChecked = IncludeAllColumns;

            // A null or unlisted Encoding preselects index 0, ASCII. For example, Encoding.UTF8
            // has WebName "utf-8", which upper-cases to "UTF-8" and selects index 3.
            int encIdx = 0;

            if (this.Encoding != null)
            {
                switch(this.Encoding.WebName.ToUpper())
                {
                    case "US-ASCII":
                        encIdx = 0;
                        break;
                    case "UTF-16":
                        encIdx = 1;
                        break;
                    case "UTF-7":
                        encIdx = 2;
                        break;
                    case "UTF-8":
                        encIdx = 3;
                        break;
                    case "UTF-32":
                        encIdx = 4;
                        break;
                    case "UTF-16BE":
                        encIdx = 5;
                        break;
                    default:
                        encIdx = 0;
                        break;
                }
            }

            cmbEncoding.SelectedIndex = encIdx;

            // Without UseOptions the controls are never shown, but on Ok they are still read back.
            // The checkboxes return the values copied in above, and a null Encoding comes back as
            // ASCII.
            if (this.UseOptions)
            {
                ofd.Controls.Add(grp1);
                ofd.Controls.Add(grp2);
            }

            // The value is taken before showing, so a cancel can undo the handler's live updates.
            string range = Range;
            var result = ofd.ShowDialog();

            if (result == CommonFileDialogResult.Ok)
            {
                // An empty dialog file name is stored as null rather than as an empty string.
                this.FileName = string.IsNullOrEmpty(ofd.FileName) ? null : ofd.FileName;
                this.Range = txtSaveRange.Text;

                this.AddLineNumbers = chkAddLineNumbers.IsChecked;
                this.SaveRange = chkSaveRange.IsChecked;
                this.IncludeAllColumns = chkAllColumns.IsChecked;

                // The selected item's text is resolved by name, so "UTF-16BE" yields the
                // big-endian Unicode encoding.
                this.Encoding = Encoding.GetEncoding(cmbEncoding.Items[cmbEncoding.SelectedIndex].Text);
            }
            else
            {
                // Range followed the text box while the dialog was open.
                this.Range = range;
            }

            return result;
        }

        /// <summary>
        /// The dialog raises this on each selection change, and each time the current range text is
        /// copied into Range.
        /// </summary>
        private void Ofd_SelectionChanged(object sender, EventArgs e)
        {
            this.Range = txtSaveRange.Text;
        }
    }
}
