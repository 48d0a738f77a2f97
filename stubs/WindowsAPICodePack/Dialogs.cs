// Stand-in for Microsoft.WindowsAPICodePack.Dialogs (not served by any package registry; its COM
// file dialogs do not exist under Mono): the common file dialogs over the WinForms
// OpenFileDialog/SaveFileDialog. The custom controls keep their state but are not shown.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Microsoft.WindowsAPICodePack.Dialogs.Controls;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult { None = 0, Ok = 1, Cancel = 2 }

    public class CommonFileDialogFilter
    {
        public string DisplayName { get; }
        public string Extensions { get; }

        public CommonFileDialogFilter(string displayName, string extensions)
        {
            DisplayName = displayName;
            Extensions = extensions;
        }

        internal string ToWinForms()
        {
            var patterns = Extensions.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(x => x.Trim()).Select(x => x.StartsWith("*") ? x : "*." + x.TrimStart('.'));
            string joined = string.Join(";", patterns);
            return DisplayName + " (" + joined + ")|" + joined;
        }
    }

    public abstract class CommonFileDialog
    {
        public string Title { get; set; }
        public string InitialDirectory { get; set; }
        public string FileName { get; set; }
        public List<CommonFileDialogFilter> Filters { get; } = new List<CommonFileDialogFilter>();
        public List<CommonFileDialogControl> Controls { get; } = new List<CommonFileDialogControl>();
        public event EventHandler SelectionChanged;

        protected abstract FileDialog CreateDialog();

        public CommonFileDialogResult ShowDialog()
        {
            using (var dialog = CreateDialog())
            {
                dialog.Title = Title;
                if (!string.IsNullOrEmpty(InitialDirectory) && System.IO.Directory.Exists(InitialDirectory))
                {
                    dialog.InitialDirectory = InitialDirectory;
                }
                dialog.FileName = FileName;
                dialog.Filter = string.Join("|", Filters.Select(f => f.ToWinForms()));
                // SelectionChanged fires here only once the user accepts, whereas the Code Pack
                // raises it each time the selection changes while the dialog is open.
                dialog.FileOk += (s, e) => SelectionChanged?.Invoke(this, EventArgs.Empty);
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    return CommonFileDialogResult.Cancel;
                }
                FileName = dialog.FileName;
                OnAccepted(dialog);
                return CommonFileDialogResult.Ok;
            }
        }

        protected virtual void OnAccepted(FileDialog dialog) { }
    }

    public class CommonOpenFileDialog : CommonFileDialog
    {
        public bool Multiselect { get; set; }
        /// <summary>
        /// Before an OK close this gives an empty list, whereas the Code Pack throws
        /// InvalidOperationException when file names are read at that point.
        /// </summary>
        public IEnumerable<string> FileNames { get; private set; } = new string[0];

        protected override FileDialog CreateDialog()
        {
            return new OpenFileDialog { Multiselect = Multiselect };
        }

        protected override void OnAccepted(FileDialog dialog)
        {
            FileNames = dialog.FileNames;
        }
    }

    public class CommonSaveFileDialog : CommonFileDialog
    {
        protected override FileDialog CreateDialog()
        {
            return new SaveFileDialog();
        }
    }
}

namespace Microsoft.WindowsAPICodePack.Dialogs.Controls
{
    public abstract class CommonFileDialogControl
    {
        public string Name { get; set; }
        public string Text { get; set; }
    }

    public class CommonFileDialogGroupBox : CommonFileDialogControl
    {
        public List<CommonFileDialogControl> Items { get; } = new List<CommonFileDialogControl>();

        public CommonFileDialogGroupBox(string name, string text)
        {
            Name = name;
            Text = text;
        }
    }

    public class CommonFileDialogLabel : CommonFileDialogControl
    {
        public CommonFileDialogLabel(string text)
        {
            Text = text;
        }
    }

    public class CommonFileDialogCheckBox : CommonFileDialogControl
    {
        public bool IsChecked { get; set; }

        public CommonFileDialogCheckBox(string text)
        {
            Text = text;
        }
    }

    public class CommonFileDialogTextBox : CommonFileDialogControl
    {
    }

    public class CommonFileDialogComboBoxItem
    {
        public string Text { get; set; }

        public CommonFileDialogComboBoxItem(string text)
        {
            Text = text;
        }
    }

    public class CommonFileDialogComboBox : CommonFileDialogControl
    {
        public List<CommonFileDialogComboBoxItem> Items { get; } = new List<CommonFileDialogComboBoxItem>();
        public int SelectedIndex { get; set; } = -1;
    }
}
