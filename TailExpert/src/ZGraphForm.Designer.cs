namespace TailExpert
{
	partial class ZGraphForm
	{
		/// <summary>
		/// Designer variable used to keep track of non-visual components.
		/// </summary>
		private System.ComponentModel.IContainer components;
		
		/// <summary>
		/// Disposes resources used by the form.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		
		#region Windows Forms Designer generated code
		/// <summary>
		/// This method is required for Windows Forms designer support.
		/// Do not change the method contents inside the source code editor. The Forms designer might
		/// not be able to load this method if it was changed manually.
		/// </summary>
		private void InitializeComponent()
		{
this.components = new System.ComponentModel.Container();
            this.zedGraphControl = new ZedGraph.ZedGraphControl();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();

            // zedGraphControl
            this.zedGraphControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.zedGraphControl.IsAntiAlias = true;
            this.zedGraphControl.IsAutoScrollRange = true;
            this.zedGraphControl.IsEnableHEdit = true;
            this.zedGraphControl.IsEnableSelection = true;
            this.zedGraphControl.IsEnableVEdit = true;
            this.zedGraphControl.IsShowPointValues = true;
            this.zedGraphControl.IsZoomOnMouseCenter = true;
            this.zedGraphControl.Location = new System.Drawing.Point(0, 0);
            this.zedGraphControl.Name = "zedGraphControl";
            this.zedGraphControl.ScrollGrace = 0D;
            this.zedGraphControl.ScrollMaxX = 0D;
            this.zedGraphControl.ScrollMaxY = 0D;
            this.zedGraphControl.ScrollMaxY2 = 0D;
            this.zedGraphControl.ScrollMinX = 0D;
            this.zedGraphControl.ScrollMinY = 0D;
            this.zedGraphControl.ScrollMinY2 = 0D;
            this.zedGraphControl.Size = new System.Drawing.Size(891, 461);
            this.zedGraphControl.TabIndex = 0;
            this.zedGraphControl.MouseEnter += new System.EventHandler(zedGraphControl_MouseEnter);
            this.zedGraphControl.MouseLeave += new System.EventHandler(zedGraphControl_MouseLeave);
            // 
            // timer1
            // 
            this.timer1.Enabled = true;
            this.timer1.Interval = 1000;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // ZGraphForm
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(891, 461);
            this.ControlBox = false;
            this.Controls.Add(this.zedGraphControl);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "ZGraphForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "QuickGraph";
            this.ResumeLayout(false);

        }
		#endregion
		private ZedGraph.ZedGraphControl zedGraphControl;
		private System.Windows.Forms.Timer timer1;
	}
}
