namespace OptionMotorDBSERVO2
{
	partial class FormSubWizFinish
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.labelResult = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// labelResult
			// 
			this.labelResult.Location = new System.Drawing.Point(110, 70);
			this.labelResult.Name = "labelResult";
			this.labelResult.Size = new System.Drawing.Size(451, 110);
			this.labelResult.TabIndex = 0;
			// 
			// FormSubWizFinish
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(670, 250);
			this.Controls.Add(this.labelResult);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "FormSubWizFinish";
			this.ShowInTaskbar = false;
			this.Text = "FormSubWizFinish";
			this.ResumeLayout(false);
		}

		private System.Windows.Forms.Label labelResult;
	}
}
