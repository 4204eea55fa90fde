namespace OptionMotorDBSERVO2 {
    partial class FormSubWizMotion {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormSubWizMotion));
            this.groupBoxControl = new System.Windows.Forms.GroupBox();
            this.buttonAlarmReset = new System.Windows.Forms.Button();
            this.buttonON = new System.Windows.Forms.Button();
            this.pictureBoxONOFF = new System.Windows.Forms.PictureBox();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.buttonPJog = new System.Windows.Forms.Button();
            this.buttonNJog = new System.Windows.Forms.Button();
            this.label9 = new System.Windows.Forms.Label();
            this.textBoxJogAcc = new System.Windows.Forms.TextBox();
            this.label10 = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.textBoxJogSpeed = new System.Windows.Forms.TextBox();
            this.label12 = new System.Windows.Forms.Label();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.buttonMarkRightPos = new System.Windows.Forms.Button();
            this.buttonMarkLeftPos = new System.Windows.Forms.Button();
            this.label15 = new System.Windows.Forms.Label();
            this.textBoxLeftPos = new System.Windows.Forms.TextBox();
            this.label16 = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.textBoxRightPos = new System.Windows.Forms.TextBox();
            this.label14 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.textBoxAccTime = new System.Windows.Forms.TextBox();
            this.label8 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.textBoxMoveSpeed = new System.Windows.Forms.TextBox();
            this.label17 = new System.Windows.Forms.Label();
            this.groupBoxControl.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxONOFF)).BeginInit();
            this.groupBox4.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBoxControl
            // 
            this.groupBoxControl.Controls.Add(this.buttonAlarmReset);
            this.groupBoxControl.Controls.Add(this.buttonON);
            this.groupBoxControl.Controls.Add(this.pictureBoxONOFF);
            resources.ApplyResources(this.groupBoxControl, "groupBoxControl");
            this.groupBoxControl.Name = "groupBoxControl";
            this.groupBoxControl.TabStop = false;
            // 
            // buttonAlarmReset
            // 
            resources.ApplyResources(this.buttonAlarmReset, "buttonAlarmReset");
            this.buttonAlarmReset.Name = "buttonAlarmReset";
            this.buttonAlarmReset.UseVisualStyleBackColor = true;
            this.buttonAlarmReset.Click += new System.EventHandler(this.buttonAlarmReset_Click);
            // 
            // buttonON
            // 
            resources.ApplyResources(this.buttonON, "buttonON");
            this.buttonON.Name = "buttonON";
            this.buttonON.UseVisualStyleBackColor = true;
            this.buttonON.Click += new System.EventHandler(this.buttonON_Click);
            // 
            // pictureBoxONOFF
            // 
            this.pictureBoxONOFF.Image = global::OptionMotorDBSERVO2.Properties.Resources.Image_SVOFF;
            resources.ApplyResources(this.pictureBoxONOFF, "pictureBoxONOFF");
            this.pictureBoxONOFF.Name = "pictureBoxONOFF";
            this.pictureBoxONOFF.TabStop = false;
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.buttonPJog);
            this.groupBox4.Controls.Add(this.buttonNJog);
            this.groupBox4.Controls.Add(this.label9);
            this.groupBox4.Controls.Add(this.textBoxJogAcc);
            this.groupBox4.Controls.Add(this.label10);
            this.groupBox4.Controls.Add(this.label11);
            this.groupBox4.Controls.Add(this.textBoxJogSpeed);
            this.groupBox4.Controls.Add(this.label12);
            resources.ApplyResources(this.groupBox4, "groupBox4");
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.TabStop = false;
            // 
            // buttonPJog
            // 
            resources.ApplyResources(this.buttonPJog, "buttonPJog");
            this.buttonPJog.Name = "buttonPJog";
            this.buttonPJog.UseVisualStyleBackColor = true;
            this.buttonPJog.KeyDown += new System.Windows.Forms.KeyEventHandler(this.buttonPJog_KeyDown);
            this.buttonPJog.KeyUp += new System.Windows.Forms.KeyEventHandler(this.buttonPJog_KeyUp);
            this.buttonPJog.MouseDown += new System.Windows.Forms.MouseEventHandler(this.buttonPJog_MouseDown);
            this.buttonPJog.MouseUp += new System.Windows.Forms.MouseEventHandler(this.buttonPJog_MouseUp);
            // 
            // buttonNJog
            // 
            resources.ApplyResources(this.buttonNJog, "buttonNJog");
            this.buttonNJog.Name = "buttonNJog";
            this.buttonNJog.UseVisualStyleBackColor = true;
            this.buttonNJog.KeyDown += new System.Windows.Forms.KeyEventHandler(this.buttonNJog_KeyDown);
            this.buttonNJog.KeyUp += new System.Windows.Forms.KeyEventHandler(this.buttonNJog_KeyUp);
            this.buttonNJog.MouseDown += new System.Windows.Forms.MouseEventHandler(this.buttonNJog_MouseDown);
            this.buttonNJog.MouseUp += new System.Windows.Forms.MouseEventHandler(this.buttonNJog_MouseUp);
            // 
            // label9
            // 
            resources.ApplyResources(this.label9, "label9");
            this.label9.Name = "label9";
            // 
            // textBoxJogAcc
            // 
            resources.ApplyResources(this.textBoxJogAcc, "textBoxJogAcc");
            this.textBoxJogAcc.Name = "textBoxJogAcc";
            // 
            // label10
            // 
            resources.ApplyResources(this.label10, "label10");
            this.label10.Name = "label10";
            // 
            // label11
            // 
            resources.ApplyResources(this.label11, "label11");
            this.label11.Name = "label11";
            // 
            // textBoxJogSpeed
            // 
            resources.ApplyResources(this.textBoxJogSpeed, "textBoxJogSpeed");
            this.textBoxJogSpeed.Name = "textBoxJogSpeed";
            // 
            // label12
            // 
            resources.ApplyResources(this.label12, "label12");
            this.label12.Name = "label12";
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.buttonMarkRightPos);
            this.groupBox3.Controls.Add(this.buttonMarkLeftPos);
            this.groupBox3.Controls.Add(this.label15);
            this.groupBox3.Controls.Add(this.textBoxLeftPos);
            this.groupBox3.Controls.Add(this.label16);
            this.groupBox3.Controls.Add(this.label13);
            this.groupBox3.Controls.Add(this.textBoxRightPos);
            this.groupBox3.Controls.Add(this.label14);
            this.groupBox3.Controls.Add(this.label7);
            this.groupBox3.Controls.Add(this.textBoxAccTime);
            this.groupBox3.Controls.Add(this.label8);
            this.groupBox3.Controls.Add(this.label6);
            this.groupBox3.Controls.Add(this.textBoxMoveSpeed);
            this.groupBox3.Controls.Add(this.label17);
            resources.ApplyResources(this.groupBox3, "groupBox3");
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.TabStop = false;
            // 
            // buttonMarkRightPos
            // 
            resources.ApplyResources(this.buttonMarkRightPos, "buttonMarkRightPos");
            this.buttonMarkRightPos.Name = "buttonMarkRightPos";
            this.buttonMarkRightPos.UseVisualStyleBackColor = true;
            this.buttonMarkRightPos.Click += new System.EventHandler(this.buttonMarkRightPos_Click);
            // 
            // buttonMarkLeftPos
            // 
            resources.ApplyResources(this.buttonMarkLeftPos, "buttonMarkLeftPos");
            this.buttonMarkLeftPos.Name = "buttonMarkLeftPos";
            this.buttonMarkLeftPos.UseVisualStyleBackColor = true;
            this.buttonMarkLeftPos.Click += new System.EventHandler(this.buttonMarkLeftPos_Click);
            // 
            // label15
            // 
            resources.ApplyResources(this.label15, "label15");
            this.label15.Name = "label15";
            // 
            // textBoxLeftPos
            // 
            resources.ApplyResources(this.textBoxLeftPos, "textBoxLeftPos");
            this.textBoxLeftPos.Name = "textBoxLeftPos";
            // 
            // label16
            // 
            resources.ApplyResources(this.label16, "label16");
            this.label16.Name = "label16";
            // 
            // label13
            // 
            resources.ApplyResources(this.label13, "label13");
            this.label13.Name = "label13";
            // 
            // textBoxRightPos
            // 
            resources.ApplyResources(this.textBoxRightPos, "textBoxRightPos");
            this.textBoxRightPos.Name = "textBoxRightPos";
            // 
            // label14
            // 
            resources.ApplyResources(this.label14, "label14");
            this.label14.Name = "label14";
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            // 
            // textBoxAccTime
            // 
            resources.ApplyResources(this.textBoxAccTime, "textBoxAccTime");
            this.textBoxAccTime.Name = "textBoxAccTime";
            // 
            // label8
            // 
            resources.ApplyResources(this.label8, "label8");
            this.label8.Name = "label8";
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // textBoxMoveSpeed
            // 
            resources.ApplyResources(this.textBoxMoveSpeed, "textBoxMoveSpeed");
            this.textBoxMoveSpeed.Name = "textBoxMoveSpeed";
            // 
            // label17
            // 
            resources.ApplyResources(this.label17, "label17");
            this.label17.Name = "label17";
            // 
            // FormSubWizMotion
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.groupBoxControl);
            this.Controls.Add(this.groupBox4);
            this.Controls.Add(this.groupBox3);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "FormSubWizMotion";
            this.ShowInTaskbar = false;
            this.groupBoxControl.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxONOFF)).EndInit();
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.GroupBox groupBoxControl;
        private System.Windows.Forms.Button buttonAlarmReset;
        private System.Windows.Forms.Button buttonON;
        private System.Windows.Forms.PictureBox pictureBoxONOFF;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.Button buttonPJog;
        private System.Windows.Forms.Button buttonNJog;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.TextBox textBoxJogAcc;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.TextBox textBoxJogSpeed;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.Button buttonMarkRightPos;
        private System.Windows.Forms.Button buttonMarkLeftPos;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.TextBox textBoxLeftPos;
        private System.Windows.Forms.Label label16;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.TextBox textBoxRightPos;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.TextBox textBoxAccTime;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.TextBox textBoxMoveSpeed;
        private System.Windows.Forms.Label label17;
    }
}
