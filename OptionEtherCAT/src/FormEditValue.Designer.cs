namespace OptionEtherCAT
{
    partial class FormEditValue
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

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormEditValue));
            this.comboBoxNewValue = new System.Windows.Forms.ComboBox();
            this.labelCurrentValue = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.buttonWrite = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // comboBoxNewValue
            // 
            resources.ApplyResources(this.comboBoxNewValue, "comboBoxNewValue");
            this.comboBoxNewValue.FormattingEnabled = true;
            this.comboBoxNewValue.Name = "comboBoxNewValue";
            this.comboBoxNewValue.TextUpdate += new System.EventHandler(this.comboBoxNewValue_TextUpdate);
            this.comboBoxNewValue.SelectedIndexChanged += new System.EventHandler(this.comboBoxNewValue_TextUpdate);
            // 
            // labelCurrentValue
            // 
            resources.ApplyResources(this.labelCurrentValue, "labelCurrentValue");
            this.labelCurrentValue.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.labelCurrentValue.Name = "labelCurrentValue";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // buttonWrite
            // 
            resources.ApplyResources(this.buttonWrite, "buttonWrite");
            this.buttonWrite.Name = "buttonWrite";
            this.buttonWrite.UseVisualStyleBackColor = true;
            this.buttonWrite.Click += new System.EventHandler(this.buttonWrite_Click);
            // 
            // FormEditValue
            // 
            this.AcceptButton = this.buttonWrite;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.buttonWrite);
            this.Controls.Add(this.comboBoxNewValue);
            this.Controls.Add(this.labelCurrentValue);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.KeyPreview = true;
            this.Name = "FormEditValue";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FormEditValue_KeyDown);
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.ComboBox comboBoxNewValue;
        private System.Windows.Forms.Label labelCurrentValue;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button buttonWrite;
    }
}
