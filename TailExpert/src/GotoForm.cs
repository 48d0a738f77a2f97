using global::System;
using global::System.ComponentModel;
using global::System.Drawing;
using global::System.Windows.Forms;

namespace TailExpert
{
	public class GotoForm : global::System.Windows.Forms.Form
	{
		private global::System.ComponentModel.IContainer components;

		private global::System.Windows.Forms.Button OkBtn;

		private global::System.Windows.Forms.Label lblLine;

		private global::System.Windows.Forms.NumericUpDown UpDwnLineNr;

		private global::System.Windows.Forms.Button btnCancel;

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
			UpDwnLineNr.Value = global::System.Math.Min(UpDwnLineNr.Maximum, global::System.Math.Max(1, (decimal)_index));
			// Selecting the text lets typing replace it.
			UpDwnLineNr.Select(0, UpDwnLineNr.Text.Length);
		}

		private void OkBtn_Click(global::System.Object sender, global::System.EventArgs e)
		{
			// Only OK updates _index. After Cancel, Index still holds the unclamped currentIndex.
			_index = (int)UpDwnLineNr.Value;
			base.DialogResult = global::System.Windows.Forms.DialogResult.OK;
			Close();
		}

		private void btnCancel_Click(global::System.Object sender, global::System.EventArgs e)
		{
			base.DialogResult = global::System.Windows.Forms.DialogResult.Cancel;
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

		private void InitializeComponent()
		{
			global::System.ComponentModel.ComponentResourceManager resources = new global::System.ComponentModel.ComponentResourceManager(typeof(global::TailExpert.GotoForm));
			OkBtn = new global::System.Windows.Forms.Button();
			lblLine = new global::System.Windows.Forms.Label();
			UpDwnLineNr = new global::System.Windows.Forms.NumericUpDown();
			btnCancel = new global::System.Windows.Forms.Button();
			((global::System.ComponentModel.ISupportInitialize)UpDwnLineNr).BeginInit();
			SuspendLayout();
			OkBtn.Location = new global::System.Drawing.Point(293, 9);
			OkBtn.Name = "OkBtn";
			OkBtn.Size = new global::System.Drawing.Size(75, 23);
			OkBtn.TabIndex = 2;
			OkBtn.Text = "Ok";
			OkBtn.UseVisualStyleBackColor = true;
			OkBtn.Click += new global::System.EventHandler(OkBtn_Click);
			lblLine.AutoSize = true;
			lblLine.Location = new global::System.Drawing.Point(12, 13);
			lblLine.Name = "lblLine";
			lblLine.Size = new global::System.Drawing.Size(65, 13);
			lblLine.TabIndex = 1;
			lblLine.Text = "Line number";
			UpDwnLineNr.Location = new global::System.Drawing.Point(83, 11);
			UpDwnLineNr.Maximum = new decimal(new int[4] { 100000000, 0, 0, 0 });
			UpDwnLineNr.Minimum = new decimal(new int[4] { 1, 0, 0, 0 });
			UpDwnLineNr.Name = "UpDwnLineNr";
			UpDwnLineNr.Size = new global::System.Drawing.Size(120, 20);
			UpDwnLineNr.TabIndex = 1;
			UpDwnLineNr.TextAlign = global::System.Windows.Forms.HorizontalAlignment.Right;
			UpDwnLineNr.ThousandsSeparator = true;
			UpDwnLineNr.Value = new decimal(new int[4] { 1, 0, 0, 0 });
			btnCancel.DialogResult = global::System.Windows.Forms.DialogResult.Cancel;
			btnCancel.Location = new global::System.Drawing.Point(212, 9);
			btnCancel.Name = "btnCancel";
			btnCancel.Size = new global::System.Drawing.Size(75, 23);
			btnCancel.TabIndex = 3;
			btnCancel.Text = "Cancel";
			btnCancel.UseVisualStyleBackColor = true;
			btnCancel.Click += new global::System.EventHandler(btnCancel_Click);
			base.AcceptButton = OkBtn;
			base.AutoScaleDimensions = new global::System.Drawing.SizeF(6f, 13f);
			base.AutoScaleMode = global::System.Windows.Forms.AutoScaleMode.Font;
			base.CancelButton = btnCancel;
			base.ClientSize = new global::System.Drawing.Size(380, 43);
			base.Controls.Add(btnCancel);
			base.Controls.Add(UpDwnLineNr);
			base.Controls.Add(lblLine);
			base.Controls.Add(OkBtn);
			base.FormBorderStyle = global::System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			base.Icon = (global::System.Drawing.Icon)resources.GetObject("$this.Icon");
			base.MaximizeBox = false;
			base.MinimizeBox = false;
			base.Name = "GotoForm";
			base.ShowIcon = false;
			base.ShowInTaskbar = false;
			base.StartPosition = global::System.Windows.Forms.FormStartPosition.CenterParent;
			Text = "Jump to line";
			((global::System.ComponentModel.ISupportInitialize)UpDwnLineNr).EndInit();
			ResumeLayout(false);
			PerformLayout();
		}
	}
}
