namespace OptionMotorDBSERVO2
{
    partial class FormSubWizProgress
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormSubWizProgress));
            this.labelProgressMessage = new System.Windows.Forms.Label();
            this.labelElapse = new System.Windows.Forms.Label();
            this.labelWarning = new System.Windows.Forms.Label();
            this.progressBarCalibration = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();
            // 
            // labelProgressMessage
            // 
            resources.ApplyResources(this.labelProgressMessage, "labelProgressMessage");
            this.labelProgressMessage.Name = "labelProgressMessage";
            // 
            // labelElapse
            // 
            resources.ApplyResources(this.labelElapse, "labelElapse");
            this.labelElapse.Name = "labelElapse";
            // 
            // labelWarning
            // 
            resources.ApplyResources(this.labelWarning, "labelWarning");
            this.labelWarning.Name = "labelWarning";
            // 
            // progressBarCalibration
            // 
            resources.ApplyResources(this.progressBarCalibration, "progressBarCalibration");
            this.progressBarCalibration.Name = "progressBarCalibration";
            // 
            // FormSubWizProgress
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.labelProgressMessage);
            this.Controls.Add(this.labelElapse);
            this.Controls.Add(this.labelWarning);
            this.Controls.Add(this.progressBarCalibration);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "FormSubWizProgress";
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Label labelProgressMessage;
        private System.Windows.Forms.Label labelElapse;
        private System.Windows.Forms.Label labelWarning;
        private System.Windows.Forms.ProgressBar progressBarCalibration;
    }
}
