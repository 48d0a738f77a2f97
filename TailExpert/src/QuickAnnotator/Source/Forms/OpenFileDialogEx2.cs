/*
 * A modal form that acts as an open-file dialog, collecting one file name plus tail options: lines
 * to load, start paused, timestamp, identifier, delimiter and load in the selected tab. Callers
 * set the public properties, show the form, then read the properties back. When the form loads,
 * the option fields are copied into the controls. Only the Select button copies the controls back
 * into the fields and returns OK, while Cancel or Escape returns Cancel and leaves the fields
 * unchanged. In the delimiter box the empty string and a single space are shown by name and mapped
 * back on Select.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace QuickAnnotator.Source.Forms
{
    /// <summary>
    /// Standard open file dialog with extra custom fields
    /// </summary>
    public class OpenFileDialogEx2 : Form
    {
        private string _mFilter = string.Empty;
        private string _mDefaultExt = string.Empty;
        private string _mFileName = string.Empty;
        private string _mInitialDir = string.Empty;
        private List<string> _mFileNames = new List<string>();
        private string _mTitle = "Open Log File";
        /// <summary>
        /// Starts as an empty array rather than null, so a caller that reads Delimiters before
        /// setting it gets zero entries.
        /// </summary>
        private string[] _mDelimiters = new string[] { };
        private string _mDefaultDelimiter = string.Empty;
        private string _mIdentifier = string.Empty;
        private bool _mAddTimeStamp = false;
        private bool _mStartPauzed = false;
        private bool _mAddIdentifier = false;
        private bool _mMerge = false;
        private bool _mEnableMerge = false;
        private bool _mEnableStartPauzed = true;
        private bool _mMultiSelect = false;
        private bool _mUseOptions = false;
        /// <summary>
        /// -1 is the count first shown in txtNumLines; Select replaces it.
        /// </summary>
        private int _mNumLogLines = -1;

        /// <summary>
        /// Stays null unless a container is assigned; Dispose checks for null before disposing it.
        /// </summary>
        private IContainer components = null;
        private Button btnSelect;
        private Button btnCancel;
        /// <summary>
        /// Public, unlike the other controls, and anchored on all four sides, so code holding the
        /// form can reach it, and it resizes with the window.
        /// </summary>
        public Panel panel1;
        private GroupBox groupbox1;
        private Label lblIdentifier;
        private TextBox txtIdentifier;
        private ComboBox cmbDelimiter;
        private Label label2;
        private Label lblLines;
        private TextBox txtNumLines;
        private Label lblLast;
        private CheckBox chkAddIdentifier;
        private CheckBox chkStartPauzed;
        private CheckBox chkAddTimestamp;
        private CheckBox chkLoadInSelectedTab;
        private Label lblFilename;
        private ComboBox cmbFilenames;

        #region Public properties

        public string DefaultExt
        {
            get { return _mDefaultExt; }
            set { _mDefaultExt = value; }
        }
        public string Filter
        {
            get { return _mFilter; }
            set { _mFilter = value; }
        }
        public string InitialDir
        {
            get { return _mInitialDir; }
            set { _mInitialDir = value; }
        }
        public string FileName
        {
            get { return _mFileName; }
            set { _mFileName = value; }
        }
        public string[] FileNames
        {
            // Returns a new array on each call, so changing it does not alter the stored list.
            get { return _mFileNames.ToArray(); }
            // Copies the given array; null throws ArgumentNullException.
            set { _mFileNames = new List<string>(value); }
        }
        public string DefaultDelimiter
        {
            get { return _mDefaultDelimiter; }
            set { _mDefaultDelimiter = value; }
        }
        public string[] Delimiters
        {
            get { return _mDelimiters; }
            set { _mDelimiters = value; }
        }
        public string Title
        {
            get { return _mTitle; }
            set { _mTitle = value; }
        }
        public string Identifier
        {
            get { return _mIdentifier;  }
            set { _mIdentifier = value;  }
        }
        public bool AddTimeStamp
        {
            get { return _mAddTimeStamp;  }
            set { _mAddTimeStamp = value;  }
        }
        public bool AddIdentifier
        {
            get { return _mAddIdentifier;  }
            set { _mAddIdentifier = value;  }
        }
        public bool EnableMerge
        {
            get { return _mEnableMerge;  }
            set { _mEnableMerge = value;  }
        }
        public bool Merge
        {
            get { return _mMerge;  }
            set { _mMerge = value;  }
        }
        public bool EnabledStartPauzed
        {
            get { return _mEnableStartPauzed; }
            set { _mEnableStartPauzed = value; }
        }
        public bool StartPauzed
        {
            get { return _mStartPauzed;  }
            set { _mStartPauzed = value;  }
        }
        public bool Multiselect
        {
            get { return _mMultiSelect;  }
            set { _mMultiSelect = value;  }
        }
        public bool UseOptions
        {
            get { return _mUseOptions;  }
            set { _mUseOptions = value;  }
        }
        public int NumLogLines
        {
            get { return _mNumLogLines;  }
            set { _mNumLogLines = value;  }
        }
        #endregion

        #region Construction
        public OpenFileDialogEx2()
        {
            // The controls must exist before the Load handler runs, because that handler writes
            // into them.
            InitializeComponent();
            Load += new EventHandler(OpenFileDialogEx2_Load);
        }
        #endregion

        #region Event handlers
        /// <summary>
        /// Controls are filled from the properties when the dialog loads, so the values a caller
        /// set after construction are shown and kept by Select.
        /// </summary>
        private void OpenFileDialogEx2_Load(object sender, EventArgs e)
        {
            chkAddTimestamp.Checked = _mAddTimeStamp;
            chkAddIdentifier.Checked = _mAddIdentifier;
            chkStartPauzed.Checked = _mStartPauzed;
            chkLoadInSelectedTab.Checked = _mMerge;
            // The default -1 appears as the text "-1"; Select parses the box back, so an untouched
            // box returns -1.
            txtNumLines.Text = _mNumLogLines.ToString();
            txtIdentifier.Text = _mIdentifier;
            // The combo shows DEFAULT for an empty delimiter and SPACE for a single space;
            // btnSelect_Click maps both names back, ignoring case.
            if( string.IsNullOrEmpty(_mDefaultDelimiter) )
            {
                cmbDelimiter.Text = "DEFAULT";
            }
            else if( string.Compare(_mDefaultDelimiter, " ", true) == 0 )
            {
                // A case-insensitive compare against a single space is plain equality, since a
                // space has no case.
                cmbDelimiter.Text = "SPACE";
            }
            else
            {
                // Any other delimiter, such as a comma, is shown as it is.
                cmbDelimiter.Text = _mDefaultDelimiter;
            }
        }

        /// <summary>
        /// Options reach the public properties only here; Cancel leaves them at their earlier
        /// values.
        /// </summary>
        private void btnSelect_Click(object sender, EventArgs e)
        {
            // The file name box holds the chosen file.
            _mFileName = cmbFilenames.Text;
            // After Select, FileNames always becomes a one-entry list, replacing any list a caller
            // set; an empty name box gives one empty entry.
            _mFileNames = new List<string> { _mFileName };
            _mAddTimeStamp = chkAddTimestamp.Checked;
            _mAddIdentifier = chkAddIdentifier.Checked;
            _mStartPauzed = chkStartPauzed.Checked;
            _mMerge = chkLoadInSelectedTab.Checked;
            try
            {
                // Empty, non-numeric or out-of-range text throws and falls back to the global
                // scroll-line count; negative numbers are kept as typed.
                _mNumLogLines = Convert.ToInt32(txtNumLines.Text);
            }
            catch (Exception )
            {
                // For example, the text "abc" or "3000000000" lands here and takes the preferences
                // value instead.
                _mNumLogLines = TailExpert.Preferences.Instance.mGlobalSettings.mNumScrollLines;
            }
            _mIdentifier = txtIdentifier.Text;
            // Any text other than DEFAULT or SPACE is kept verbatim as the delimiter.
            _mDefaultDelimiter = cmbDelimiter.Text;
            // For example, "default" becomes the empty string and "Space" becomes one space; once
            // the first mapping has run, the second compare cannot match, so the checks never
            // chain.
            if( string.Compare(_mDefaultDelimiter, "DEFAULT", true) == 0 )
            {
                _mDefaultDelimiter = string.Empty;
            }
            if( string.Compare(_mDefaultDelimiter, "SPACE", true) == 0)
            {
                _mDefaultDelimiter = " ";
            }
            // ShowDialog returns this OK value; the caller should read the properties only after
            // that point.
            DialogResult = DialogResult.OK;
            Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Matches the button's own DialogResult and the form's CancelButton, so Escape and a
            // click on Cancel both return Cancel without copying any control values.
            DialogResult = DialogResult.Cancel;
            Close();
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            // Guards the case where no container was created, so that only the base form's
            // disposal runs.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Builds the controls and lays them out, with an empty panel and the file name box on the
        /// left and the options group on the right. Enter presses Select through AcceptButton, and
        /// Escape presses Cancel through CancelButton. Layout is suspended while the controls are
        /// added and resumed at the end, so positions are computed once.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(OpenFileDialogEx2));
            this.btnSelect = new Button();
            this.btnCancel = new Button();
            this.panel1 = new Panel();
            this.groupbox1 = new GroupBox();
            this.lblIdentifier = new Label();
            this.txtIdentifier = new TextBox();
            this.cmbDelimiter = new ComboBox();
            this.label2 = new Label();
            this.lblLines = new Label();
            this.txtNumLines = new TextBox();
            this.lblLast = new Label();
            this.chkAddIdentifier = new CheckBox();
            this.chkStartPauzed = new CheckBox();
            this.chkAddTimestamp = new CheckBox();
            this.chkLoadInSelectedTab = new CheckBox();
            this.lblFilename = new Label();
            this.cmbFilenames = new ComboBox();
            this.groupbox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnSelect
            // 
            this.btnSelect.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnSelect.Location = new Point(679, 384);
            this.btnSelect.Name = "btnSelect";
            this.btnSelect.Size = new Size(75, 23);
            this.btnSelect.TabIndex = 0;
            this.btnSelect.Text = "Select";
            this.btnSelect.UseVisualStyleBackColor = true;
            this.btnSelect.Click += new EventHandler(this.btnSelect_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(760, 384);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            // 
            // panel1
            // 
            this.panel1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.panel1.Location = new Point(12, 12);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(566, 366);
            this.panel1.TabIndex = 2;
            // 
            // groupbox1
            // 
            this.groupbox1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.groupbox1.Controls.Add(this.lblIdentifier);
            this.groupbox1.Controls.Add(this.txtIdentifier);
            this.groupbox1.Controls.Add(this.cmbDelimiter);
            this.groupbox1.Controls.Add(this.label2);
            this.groupbox1.Controls.Add(this.lblLines);
            this.groupbox1.Controls.Add(this.txtNumLines);
            this.groupbox1.Controls.Add(this.lblLast);
            this.groupbox1.Controls.Add(this.chkAddIdentifier);
            this.groupbox1.Controls.Add(this.chkStartPauzed);
            this.groupbox1.Controls.Add(this.chkAddTimestamp);
            this.groupbox1.Controls.Add(this.chkLoadInSelectedTab);
            this.groupbox1.Location = new Point(584, 6);
            this.groupbox1.Name = "groupbox1";
            this.groupbox1.Size = new Size(249, 370);
            this.groupbox1.TabIndex = 3;
            this.groupbox1.TabStop = false;
            // 
            // lblIdentifier
            // 
            this.lblIdentifier.AutoSize = true;
            this.lblIdentifier.Location = new Point(34, 135);
            this.lblIdentifier.Name = "lblIdentifier";
            this.lblIdentifier.Size = new Size(47, 13);
            this.lblIdentifier.TabIndex = 10;
            this.lblIdentifier.Text = "Identifier";
            // 
            // txtIdentifier
            // 
            this.txtIdentifier.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.txtIdentifier.Location = new Point(119, 132);
            this.txtIdentifier.Name = "txtIdentifier";
            this.txtIdentifier.Size = new Size(124, 20);
            this.txtIdentifier.TabIndex = 9;
            this.txtIdentifier.TextAlign = HorizontalAlignment.Right;
            // 
            // cmbDelimiter
            // 
            this.cmbDelimiter.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.cmbDelimiter.FormattingEnabled = true;
            this.cmbDelimiter.Location = new Point(119, 158);
            this.cmbDelimiter.Name = "cmbDelimiter";
            this.cmbDelimiter.Size = new Size(124, 21);
            this.cmbDelimiter.TabIndex = 8;
            // 
            // label2
            // 
            this.label2.Location = new Point(7, 161);
            this.label2.Name = "label2";
            this.label2.Size = new Size(118, 48);
            this.label2.TabIndex = 7;
            this.label2.Text = "Timestamp / Identifier    Delimiter";
            // 
            // lblLines
            // 
            this.lblLines.AutoSize = true;
            this.lblLines.Location = new Point(131, 16);
            this.lblLines.Name = "lblLines";
            this.lblLines.Size = new Size(28, 13);
            this.lblLines.TabIndex = 6;
            this.lblLines.Text = "lines";
            // 
            // txtNumLines
            // 
            this.txtNumLines.Location = new Point(63, 13);
            this.txtNumLines.Name = "txtNumLines";
            this.txtNumLines.Size = new Size(62, 20);
            this.txtNumLines.TabIndex = 5;
            this.txtNumLines.TextAlign = HorizontalAlignment.Right;
            // 
            // lblLast
            // 
            this.lblLast.AutoSize = true;
            this.lblLast.Location = new Point(7, 16);
            this.lblLast.Name = "lblLast";
            this.lblLast.Size = new Size(50, 13);
            this.lblLast.TabIndex = 4;
            this.lblLast.Text = "Load last";
            // 
            // chkAddIdentifier
            // 
            this.chkAddIdentifier.AutoSize = true;
            this.chkAddIdentifier.Location = new Point(10, 111);
            this.chkAddIdentifier.Name = "chkAddIdentifier";
            this.chkAddIdentifier.Size = new Size(88, 17);
            this.chkAddIdentifier.TabIndex = 3;
            this.chkAddIdentifier.Text = "Add Identifier";
            this.chkAddIdentifier.UseVisualStyleBackColor = true;
            // 
            // chkStartPauzed
            // 
            this.chkStartPauzed.AutoSize = true;
            this.chkStartPauzed.Location = new Point(10, 65);
            this.chkStartPauzed.Name = "chkStartPauzed";
            this.chkStartPauzed.Size = new Size(86, 17);
            this.chkStartPauzed.TabIndex = 2;
            this.chkStartPauzed.Text = "Start paused";
            this.chkStartPauzed.UseVisualStyleBackColor = true;
            // 
            // chkAddTimestamp
            // 
            this.chkAddTimestamp.AutoSize = true;
            this.chkAddTimestamp.Location = new Point(10, 88);
            this.chkAddTimestamp.Name = "chkAddTimestamp";
            this.chkAddTimestamp.Size = new Size(99, 17);
            this.chkAddTimestamp.TabIndex = 1;
            this.chkAddTimestamp.Text = "Add Timestamp";
            this.chkAddTimestamp.UseVisualStyleBackColor = true;
            // 
            // chkLoadInSelectedTab
            // 
            this.chkLoadInSelectedTab.AutoSize = true;
            this.chkLoadInSelectedTab.Location = new Point(10, 42);
            this.chkLoadInSelectedTab.Name = "chkLoadInSelectedTab";
            this.chkLoadInSelectedTab.Size = new Size(126, 17);
            this.chkLoadInSelectedTab.TabIndex = 0;
            this.chkLoadInSelectedTab.Text = "Load in selected Tab";
            this.chkLoadInSelectedTab.UseVisualStyleBackColor = true;
            // 
            // lblFilename
            // 
            this.lblFilename.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.lblFilename.AutoSize = true;
            this.lblFilename.Location = new Point(12, 388);
            this.lblFilename.Name = "lblFilename";
            this.lblFilename.Size = new Size(55, 13);
            this.lblFilename.TabIndex = 5;
            this.lblFilename.Text = "File name:";
            // 
            // cmbFilenames
            // 
            this.cmbFilenames.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.cmbFilenames.FormattingEnabled = true;
            this.cmbFilenames.Location = new Point(73, 384);
            this.cmbFilenames.Name = "cmbFilenames";
            this.cmbFilenames.Size = new Size(505, 21);
            this.cmbFilenames.TabIndex = 6;
            // 
            // OpenFileDialogEx2
            // 
            this.AcceptButton = this.btnSelect;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(845, 417);
            this.Controls.Add(this.cmbFilenames);
            this.Controls.Add(this.lblFilename);
            this.Controls.Add(this.groupbox1);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnSelect);
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.Name = "OpenFileDialogEx2";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "FolderBrowser";
            this.groupbox1.ResumeLayout(false);
            this.groupbox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
