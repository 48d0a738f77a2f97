/*
 * Modal dialog that asks for a line number: the caller passes its current index, shows the form,
 * and on DialogResult.OK reads the chosen number back from Index.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace TailExpert
{
	public class GotoForm : Form
	{
		private IContainer components;

		private Button OkBtn;

		private Label lblLine;

		private NumericUpDown UpDwnLineNr;

		private Button btnCancel;

		private int _index;

		public int Index
		{
			get
			{
				return _index;
			}
			set
			{
				_index = value;
			}
		}

		public GotoForm(int currentIndex)
		{
			_index = currentIndex;
			InitializeComponent();
			// Must follow InitializeComponent, which sets Minimum 1 and Maximum 100000000. Setting
			// Value outside that range throws, so it is clamped: 0 becomes 1.
			UpDwnLineNr.Value = Math.Min(UpDwnLineNr.Maximum, Math.Max(1, (decimal)_index));
			// Selecting the text lets typing replace it.
			UpDwnLineNr.Select(0, UpDwnLineNr.Text.Length);
		}

		private void OkBtn_Click(object sender, EventArgs e)
		{
			// Only OK updates _index. After Cancel, Index still holds the unclamped currentIndex.
			_index = (int)UpDwnLineNr.Value;
			// ShowDialog returns this result to the caller, which tells it whether Index now holds
			// a new choice.
			base.DialogResult = DialogResult.OK;
			Close();
		}

		private void btnCancel_Click(object sender, EventArgs e)
		{
			// Pressing Escape also reaches here, because this button is the form's CancelButton,
			// and Enter clicks OkBtn as the AcceptButton.
			base.DialogResult = DialogResult.Cancel;
			Close();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// The range of 1 to 100000000 set here limits both the constructor's clamp and any value
		/// OK can return.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(GotoForm));
			OkBtn = new Button();
			lblLine = new Label();
			UpDwnLineNr = new NumericUpDown();
			btnCancel = new Button();
			((ISupportInitialize)UpDwnLineNr).BeginInit();
			SuspendLayout();
			OkBtn.Location = new Point(293, 9);
			OkBtn.Name = "OkBtn";
			OkBtn.Size = new Size(75, 23);
			OkBtn.TabIndex = 2;
			OkBtn.Text = "Ok";
			OkBtn.UseVisualStyleBackColor = true;
			OkBtn.Click += new EventHandler(OkBtn_Click);
			lblLine.AutoSize = true;
			lblLine.Location = new Point(12, 13);
			lblLine.Name = "lblLine";
			lblLine.Size = new Size(65, 13);
			lblLine.TabIndex = 1;
			lblLine.Text = "Line number";
			UpDwnLineNr.Location = new Point(83, 11);
			UpDwnLineNr.Maximum = new decimal(new int[4] { 100000000, 0, 0, 0 });
			UpDwnLineNr.Minimum = new decimal(new int[4] { 1, 0, 0, 0 });
			UpDwnLineNr.Name = "UpDwnLineNr";
			UpDwnLineNr.Size = new Size(120, 20);
			UpDwnLineNr.TabIndex = 1;
			UpDwnLineNr.TextAlign = HorizontalAlignment.Right;
			UpDwnLineNr.ThousandsSeparator = true;
			UpDwnLineNr.Value = new decimal(new int[4] { 1, 0, 0, 0 });
			btnCancel.DialogResult = DialogResult.Cancel;
			btnCancel.Location = new Point(212, 9);
			btnCancel.Name = "btnCancel";
			btnCancel.Size = new Size(75, 23);
			btnCancel.TabIndex = 3;
			btnCancel.Text = "Cancel";
			btnCancel.UseVisualStyleBackColor = true;
			btnCancel.Click += new EventHandler(btnCancel_Click);
			base.AcceptButton = OkBtn;
			base.AutoScaleDimensions = new SizeF(6f, 13f);
			base.AutoScaleMode = AutoScaleMode.Font;
			base.CancelButton = btnCancel;
			base.ClientSize = new Size(380, 43);
			base.Controls.Add(btnCancel);
			base.Controls.Add(UpDwnLineNr);
			base.Controls.Add(lblLine);
			base.Controls.Add(OkBtn);
			base.FormBorderStyle = FormBorderStyle.FixedToolWindow;
			base.Icon = (Icon)resources.GetObject("$this.Icon");
			base.MaximizeBox = false;
			base.MinimizeBox = false;
			base.Name = "GotoForm";
			base.ShowIcon = false;
			base.ShowInTaskbar = false;
			base.StartPosition = FormStartPosition.CenterParent;
			Text = "Jump to line";
			((ISupportInitialize)UpDwnLineNr).EndInit();
			ResumeLayout(false);
			PerformLayout();
		}
	}
}
