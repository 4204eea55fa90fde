namespace OptionEtherCAT
{
    partial class SubFormEtherCATMonitor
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SubFormEtherCATMonitor));
            this.picReleateObject0 = new System.Windows.Forms.PictureBox();
            this.picReleateObject1 = new System.Windows.Forms.PictureBox();
            this.picReleateObject2 = new System.Windows.Forms.PictureBox();
            this.picReleateObject3 = new System.Windows.Forms.PictureBox();
            this.picReleateObject4 = new System.Windows.Forms.PictureBox();
            this.picReleateObject5 = new System.Windows.Forms.PictureBox();
            this.picReleateObject6 = new System.Windows.Forms.PictureBox();
            this.picReleateObject7 = new System.Windows.Forms.PictureBox();
            this.picReleateObject8 = new System.Windows.Forms.PictureBox();
            this.picReleateObject9 = new System.Windows.Forms.PictureBox();
            this.textReleateObject9 = new System.Windows.Forms.TextBox();
            this.labelReleateObject9 = new System.Windows.Forms.Label();
            this.textReleateObject8 = new System.Windows.Forms.TextBox();
            this.labelReleateObject8 = new System.Windows.Forms.Label();
            this.textReleateObject7 = new System.Windows.Forms.TextBox();
            this.labelReleateObject7 = new System.Windows.Forms.Label();
            this.textReleateObject6 = new System.Windows.Forms.TextBox();
            this.groupBoxErrorCode = new System.Windows.Forms.GroupBox();
            this.textBoxErrorCode = new System.Windows.Forms.TextBox();
            this.labelReleateObject6 = new System.Windows.Forms.Label();
            this.textReleateObject5 = new System.Windows.Forms.TextBox();
            this.labelReleateObject5 = new System.Windows.Forms.Label();
            this.textReleateObject4 = new System.Windows.Forms.TextBox();
            this.labelReleateObject4 = new System.Windows.Forms.Label();
            this.textReleateObject3 = new System.Windows.Forms.TextBox();
            this.labelReleateObject3 = new System.Windows.Forms.Label();
            this.textReleateObject2 = new System.Windows.Forms.TextBox();
            this.labelReleateObject2 = new System.Windows.Forms.Label();
            this.textReleateObject1 = new System.Windows.Forms.TextBox();
            this.labelReleateObject1 = new System.Windows.Forms.Label();
            this.textReleateObject0 = new System.Windows.Forms.TextBox();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.uC16bitDataControlWord = new OptionEtherCAT.UC16bitData();
            this.uC16bitDataStatusWord = new OptionEtherCAT.UC16bitData();
            this.uC16bitDataDigitalInput = new OptionEtherCAT.UC16bitData();
            this.uC16bitDataDigitalOutput = new OptionEtherCAT.UC16bitData();
            this.uC16bitDataControlWordMini = new OptionEtherCAT.UC16bitDataMini();
            this.uC16bitDataStatusWordMini = new OptionEtherCAT.UC16bitDataMini();
            this.uC16bitDataDigitalInputMini = new OptionEtherCAT.UC16bitDataMini();
            this.uC16bitDataDigitalOutputMini = new OptionEtherCAT.UC16bitDataMini();
            this.labelReleateObject0 = new System.Windows.Forms.Label();
            this.toolTipECAT = new System.Windows.Forms.ToolTip(this.components);
            this.groupBoxECATStateMachine = new System.Windows.Forms.GroupBox();
            this.labelStateMachineValue = new System.Windows.Forms.Label();
            this.labelModeOfOpValue = new System.Windows.Forms.Label();
            this.groupBoxModeOfOp = new System.Windows.Forms.GroupBox();
            this.groupBoxRelateObjects = new System.Windows.Forms.GroupBox();
            this.groupBoxSync = new System.Windows.Forms.GroupBox();
            this.labelSync = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.picReleateObject0)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picReleateObject1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picReleateObject2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picReleateObject3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picReleateObject4)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picReleateObject5)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picReleateObject6)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picReleateObject7)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picReleateObject8)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picReleateObject9)).BeginInit();
            this.groupBoxErrorCode.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.groupBoxECATStateMachine.SuspendLayout();
            this.groupBoxModeOfOp.SuspendLayout();
            this.groupBoxRelateObjects.SuspendLayout();
            this.groupBoxSync.SuspendLayout();
            this.SuspendLayout();
            // 
            // picReleateObject0
            // 
            resources.ApplyResources(this.picReleateObject0, "picReleateObject0");
            this.picReleateObject0.Name = "picReleateObject0";
            this.picReleateObject0.TabStop = false;
            this.toolTipECAT.SetToolTip(this.picReleateObject0, resources.GetString("picReleateObject0.ToolTip"));
            // 
            // picReleateObject1
            // 
            resources.ApplyResources(this.picReleateObject1, "picReleateObject1");
            this.picReleateObject1.Name = "picReleateObject1";
            this.picReleateObject1.TabStop = false;
            this.toolTipECAT.SetToolTip(this.picReleateObject1, resources.GetString("picReleateObject1.ToolTip"));
            // 
            // picReleateObject2
            // 
            resources.ApplyResources(this.picReleateObject2, "picReleateObject2");
            this.picReleateObject2.Name = "picReleateObject2";
            this.picReleateObject2.TabStop = false;
            this.toolTipECAT.SetToolTip(this.picReleateObject2, resources.GetString("picReleateObject2.ToolTip"));
            // 
            // picReleateObject3
            // 
            resources.ApplyResources(this.picReleateObject3, "picReleateObject3");
            this.picReleateObject3.Name = "picReleateObject3";
            this.picReleateObject3.TabStop = false;
            this.toolTipECAT.SetToolTip(this.picReleateObject3, resources.GetString("picReleateObject3.ToolTip"));
            // 
            // picReleateObject4
            // 
            resources.ApplyResources(this.picReleateObject4, "picReleateObject4");
            this.picReleateObject4.Name = "picReleateObject4";
            this.picReleateObject4.TabStop = false;
            this.toolTipECAT.SetToolTip(this.picReleateObject4, resources.GetString("picReleateObject4.ToolTip"));
            // 
            // picReleateObject5
            // 
            resources.ApplyResources(this.picReleateObject5, "picReleateObject5");
            this.picReleateObject5.Name = "picReleateObject5";
            this.picReleateObject5.TabStop = false;
            this.toolTipECAT.SetToolTip(this.picReleateObject5, resources.GetString("picReleateObject5.ToolTip"));
            // 
            // picReleateObject6
            // 
            resources.ApplyResources(this.picReleateObject6, "picReleateObject6");
            this.picReleateObject6.Name = "picReleateObject6";
            this.picReleateObject6.TabStop = false;
            this.toolTipECAT.SetToolTip(this.picReleateObject6, resources.GetString("picReleateObject6.ToolTip"));
            // 
            // picReleateObject7
            // 
            resources.ApplyResources(this.picReleateObject7, "picReleateObject7");
            this.picReleateObject7.Name = "picReleateObject7";
            this.picReleateObject7.TabStop = false;
            this.toolTipECAT.SetToolTip(this.picReleateObject7, resources.GetString("picReleateObject7.ToolTip"));
            // 
            // picReleateObject8
            // 
            resources.ApplyResources(this.picReleateObject8, "picReleateObject8");
            this.picReleateObject8.Name = "picReleateObject8";
            this.picReleateObject8.TabStop = false;
            this.toolTipECAT.SetToolTip(this.picReleateObject8, resources.GetString("picReleateObject8.ToolTip"));
            // 
            // picReleateObject9
            // 
            resources.ApplyResources(this.picReleateObject9, "picReleateObject9");
            this.picReleateObject9.Name = "picReleateObject9";
            this.picReleateObject9.TabStop = false;
            this.toolTipECAT.SetToolTip(this.picReleateObject9, resources.GetString("picReleateObject9.ToolTip"));
            // 
            // textReleateObject9
            // 
            resources.ApplyResources(this.textReleateObject9, "textReleateObject9");
            this.textReleateObject9.Name = "textReleateObject9";
            this.textReleateObject9.ReadOnly = true;
            this.toolTipECAT.SetToolTip(this.textReleateObject9, resources.GetString("textReleateObject9.ToolTip"));
            // 
            // labelReleateObject9
            // 
            resources.ApplyResources(this.labelReleateObject9, "labelReleateObject9");
            this.labelReleateObject9.Name = "labelReleateObject9";
            this.toolTipECAT.SetToolTip(this.labelReleateObject9, resources.GetString("labelReleateObject9.ToolTip"));
            // 
            // textReleateObject8
            // 
            resources.ApplyResources(this.textReleateObject8, "textReleateObject8");
            this.textReleateObject8.Name = "textReleateObject8";
            this.textReleateObject8.ReadOnly = true;
            this.toolTipECAT.SetToolTip(this.textReleateObject8, resources.GetString("textReleateObject8.ToolTip"));
            // 
            // labelReleateObject8
            // 
            resources.ApplyResources(this.labelReleateObject8, "labelReleateObject8");
            this.labelReleateObject8.Name = "labelReleateObject8";
            this.toolTipECAT.SetToolTip(this.labelReleateObject8, resources.GetString("labelReleateObject8.ToolTip"));
            // 
            // textReleateObject7
            // 
            resources.ApplyResources(this.textReleateObject7, "textReleateObject7");
            this.textReleateObject7.Name = "textReleateObject7";
            this.textReleateObject7.ReadOnly = true;
            this.toolTipECAT.SetToolTip(this.textReleateObject7, resources.GetString("textReleateObject7.ToolTip"));
            // 
            // labelReleateObject7
            // 
            resources.ApplyResources(this.labelReleateObject7, "labelReleateObject7");
            this.labelReleateObject7.Name = "labelReleateObject7";
            this.toolTipECAT.SetToolTip(this.labelReleateObject7, resources.GetString("labelReleateObject7.ToolTip"));
            // 
            // textReleateObject6
            // 
            resources.ApplyResources(this.textReleateObject6, "textReleateObject6");
            this.textReleateObject6.Name = "textReleateObject6";
            this.textReleateObject6.ReadOnly = true;
            this.toolTipECAT.SetToolTip(this.textReleateObject6, resources.GetString("textReleateObject6.ToolTip"));
            // 
            // groupBoxErrorCode
            // 
            resources.ApplyResources(this.groupBoxErrorCode, "groupBoxErrorCode");
            this.groupBoxErrorCode.Controls.Add(this.textBoxErrorCode);
            this.groupBoxErrorCode.Name = "groupBoxErrorCode";
            this.groupBoxErrorCode.TabStop = false;
            this.toolTipECAT.SetToolTip(this.groupBoxErrorCode, resources.GetString("groupBoxErrorCode.ToolTip"));
            // 
            // textBoxErrorCode
            // 
            resources.ApplyResources(this.textBoxErrorCode, "textBoxErrorCode");
            this.textBoxErrorCode.Name = "textBoxErrorCode";
            this.textBoxErrorCode.ReadOnly = true;
            this.toolTipECAT.SetToolTip(this.textBoxErrorCode, resources.GetString("textBoxErrorCode.ToolTip"));
            // 
            // labelReleateObject6
            // 
            resources.ApplyResources(this.labelReleateObject6, "labelReleateObject6");
            this.labelReleateObject6.Name = "labelReleateObject6";
            this.toolTipECAT.SetToolTip(this.labelReleateObject6, resources.GetString("labelReleateObject6.ToolTip"));
            // 
            // textReleateObject5
            // 
            resources.ApplyResources(this.textReleateObject5, "textReleateObject5");
            this.textReleateObject5.Name = "textReleateObject5";
            this.textReleateObject5.ReadOnly = true;
            this.toolTipECAT.SetToolTip(this.textReleateObject5, resources.GetString("textReleateObject5.ToolTip"));
            // 
            // labelReleateObject5
            // 
            resources.ApplyResources(this.labelReleateObject5, "labelReleateObject5");
            this.labelReleateObject5.Name = "labelReleateObject5";
            this.toolTipECAT.SetToolTip(this.labelReleateObject5, resources.GetString("labelReleateObject5.ToolTip"));
            // 
            // textReleateObject4
            // 
            resources.ApplyResources(this.textReleateObject4, "textReleateObject4");
            this.textReleateObject4.Name = "textReleateObject4";
            this.textReleateObject4.ReadOnly = true;
            this.toolTipECAT.SetToolTip(this.textReleateObject4, resources.GetString("textReleateObject4.ToolTip"));
            // 
            // labelReleateObject4
            // 
            resources.ApplyResources(this.labelReleateObject4, "labelReleateObject4");
            this.labelReleateObject4.Name = "labelReleateObject4";
            this.toolTipECAT.SetToolTip(this.labelReleateObject4, resources.GetString("labelReleateObject4.ToolTip"));
            // 
            // textReleateObject3
            // 
            resources.ApplyResources(this.textReleateObject3, "textReleateObject3");
            this.textReleateObject3.Name = "textReleateObject3";
            this.textReleateObject3.ReadOnly = true;
            this.toolTipECAT.SetToolTip(this.textReleateObject3, resources.GetString("textReleateObject3.ToolTip"));
            // 
            // labelReleateObject3
            // 
            resources.ApplyResources(this.labelReleateObject3, "labelReleateObject3");
            this.labelReleateObject3.Name = "labelReleateObject3";
            this.toolTipECAT.SetToolTip(this.labelReleateObject3, resources.GetString("labelReleateObject3.ToolTip"));
            // 
            // textReleateObject2
            // 
            resources.ApplyResources(this.textReleateObject2, "textReleateObject2");
            this.textReleateObject2.Name = "textReleateObject2";
            this.textReleateObject2.ReadOnly = true;
            this.toolTipECAT.SetToolTip(this.textReleateObject2, resources.GetString("textReleateObject2.ToolTip"));
            // 
            // labelReleateObject2
            // 
            resources.ApplyResources(this.labelReleateObject2, "labelReleateObject2");
            this.labelReleateObject2.Name = "labelReleateObject2";
            this.toolTipECAT.SetToolTip(this.labelReleateObject2, resources.GetString("labelReleateObject2.ToolTip"));
            // 
            // textReleateObject1
            // 
            resources.ApplyResources(this.textReleateObject1, "textReleateObject1");
            this.textReleateObject1.Name = "textReleateObject1";
            this.textReleateObject1.ReadOnly = true;
            this.toolTipECAT.SetToolTip(this.textReleateObject1, resources.GetString("textReleateObject1.ToolTip"));
            // 
            // labelReleateObject1
            // 
            resources.ApplyResources(this.labelReleateObject1, "labelReleateObject1");
            this.labelReleateObject1.Name = "labelReleateObject1";
            this.toolTipECAT.SetToolTip(this.labelReleateObject1, resources.GetString("labelReleateObject1.ToolTip"));
            // 
            // textReleateObject0
            // 
            resources.ApplyResources(this.textReleateObject0, "textReleateObject0");
            this.textReleateObject0.Name = "textReleateObject0";
            this.textReleateObject0.ReadOnly = true;
            this.toolTipECAT.SetToolTip(this.textReleateObject0, resources.GetString("textReleateObject0.ToolTip"));
            // 
            // flowLayoutPanel1
            // 
            resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
            this.flowLayoutPanel1.Controls.Add(this.uC16bitDataControlWord);
            this.flowLayoutPanel1.Controls.Add(this.uC16bitDataStatusWord);
            this.flowLayoutPanel1.Controls.Add(this.uC16bitDataDigitalInput);
            this.flowLayoutPanel1.Controls.Add(this.uC16bitDataDigitalOutput);
            this.flowLayoutPanel1.Controls.Add(this.uC16bitDataControlWordMini);
            this.flowLayoutPanel1.Controls.Add(this.uC16bitDataStatusWordMini);
            this.flowLayoutPanel1.Controls.Add(this.uC16bitDataDigitalInputMini);
            this.flowLayoutPanel1.Controls.Add(this.uC16bitDataDigitalOutputMini);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.toolTipECAT.SetToolTip(this.flowLayoutPanel1, resources.GetString("flowLayoutPanel1.ToolTip"));
            // 
            // uC16bitDataControlWord
            // 
            resources.ApplyResources(this.uC16bitDataControlWord, "uC16bitDataControlWord");
            this.uC16bitDataControlWord.Name = "uC16bitDataControlWord";
            this.toolTipECAT.SetToolTip(this.uC16bitDataControlWord, resources.GetString("uC16bitDataControlWord.ToolTip"));
            // 
            // uC16bitDataStatusWord
            // 
            resources.ApplyResources(this.uC16bitDataStatusWord, "uC16bitDataStatusWord");
            this.uC16bitDataStatusWord.Name = "uC16bitDataStatusWord";
            this.toolTipECAT.SetToolTip(this.uC16bitDataStatusWord, resources.GetString("uC16bitDataStatusWord.ToolTip"));
            // 
            // uC16bitDataDigitalInput
            // 
            resources.ApplyResources(this.uC16bitDataDigitalInput, "uC16bitDataDigitalInput");
            this.uC16bitDataDigitalInput.Name = "uC16bitDataDigitalInput";
            this.toolTipECAT.SetToolTip(this.uC16bitDataDigitalInput, resources.GetString("uC16bitDataDigitalInput.ToolTip"));
            // 
            // uC16bitDataDigitalOutput
            // 
            resources.ApplyResources(this.uC16bitDataDigitalOutput, "uC16bitDataDigitalOutput");
            this.uC16bitDataDigitalOutput.Name = "uC16bitDataDigitalOutput";
            this.toolTipECAT.SetToolTip(this.uC16bitDataDigitalOutput, resources.GetString("uC16bitDataDigitalOutput.ToolTip"));
            // 
            // uC16bitDataControlWordMini
            // 
            resources.ApplyResources(this.uC16bitDataControlWordMini, "uC16bitDataControlWordMini");
            this.uC16bitDataControlWordMini.Name = "uC16bitDataControlWordMini";
            this.toolTipECAT.SetToolTip(this.uC16bitDataControlWordMini, resources.GetString("uC16bitDataControlWordMini.ToolTip"));
            // 
            // uC16bitDataStatusWordMini
            // 
            resources.ApplyResources(this.uC16bitDataStatusWordMini, "uC16bitDataStatusWordMini");
            this.uC16bitDataStatusWordMini.Name = "uC16bitDataStatusWordMini";
            this.toolTipECAT.SetToolTip(this.uC16bitDataStatusWordMini, resources.GetString("uC16bitDataStatusWordMini.ToolTip"));
            // 
            // uC16bitDataDigitalInputMini
            // 
            resources.ApplyResources(this.uC16bitDataDigitalInputMini, "uC16bitDataDigitalInputMini");
            this.uC16bitDataDigitalInputMini.Name = "uC16bitDataDigitalInputMini";
            this.toolTipECAT.SetToolTip(this.uC16bitDataDigitalInputMini, resources.GetString("uC16bitDataDigitalInputMini.ToolTip"));
            // 
            // uC16bitDataDigitalOutputMini
            // 
            resources.ApplyResources(this.uC16bitDataDigitalOutputMini, "uC16bitDataDigitalOutputMini");
            this.uC16bitDataDigitalOutputMini.Name = "uC16bitDataDigitalOutputMini";
            this.toolTipECAT.SetToolTip(this.uC16bitDataDigitalOutputMini, resources.GetString("uC16bitDataDigitalOutputMini.ToolTip"));
            // 
            // labelReleateObject0
            // 
            resources.ApplyResources(this.labelReleateObject0, "labelReleateObject0");
            this.labelReleateObject0.Name = "labelReleateObject0";
            this.toolTipECAT.SetToolTip(this.labelReleateObject0, resources.GetString("labelReleateObject0.ToolTip"));
            // 
            // groupBoxECATStateMachine
            // 
            resources.ApplyResources(this.groupBoxECATStateMachine, "groupBoxECATStateMachine");
            this.groupBoxECATStateMachine.Controls.Add(this.labelStateMachineValue);
            this.groupBoxECATStateMachine.Name = "groupBoxECATStateMachine";
            this.groupBoxECATStateMachine.TabStop = false;
            this.toolTipECAT.SetToolTip(this.groupBoxECATStateMachine, resources.GetString("groupBoxECATStateMachine.ToolTip"));
            // 
            // labelStateMachineValue
            // 
            resources.ApplyResources(this.labelStateMachineValue, "labelStateMachineValue");
            this.labelStateMachineValue.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.labelStateMachineValue.Name = "labelStateMachineValue";
            this.toolTipECAT.SetToolTip(this.labelStateMachineValue, resources.GetString("labelStateMachineValue.ToolTip"));
            // 
            // labelModeOfOpValue
            // 
            resources.ApplyResources(this.labelModeOfOpValue, "labelModeOfOpValue");
            this.labelModeOfOpValue.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.labelModeOfOpValue.Name = "labelModeOfOpValue";
            this.toolTipECAT.SetToolTip(this.labelModeOfOpValue, resources.GetString("labelModeOfOpValue.ToolTip"));
            // 
            // groupBoxModeOfOp
            // 
            resources.ApplyResources(this.groupBoxModeOfOp, "groupBoxModeOfOp");
            this.groupBoxModeOfOp.Controls.Add(this.labelModeOfOpValue);
            this.groupBoxModeOfOp.Name = "groupBoxModeOfOp";
            this.groupBoxModeOfOp.TabStop = false;
            this.toolTipECAT.SetToolTip(this.groupBoxModeOfOp, resources.GetString("groupBoxModeOfOp.ToolTip"));
            // 
            // groupBoxRelateObjects
            // 
            resources.ApplyResources(this.groupBoxRelateObjects, "groupBoxRelateObjects");
            this.groupBoxRelateObjects.Controls.Add(this.picReleateObject0);
            this.groupBoxRelateObjects.Controls.Add(this.picReleateObject1);
            this.groupBoxRelateObjects.Controls.Add(this.picReleateObject2);
            this.groupBoxRelateObjects.Controls.Add(this.picReleateObject3);
            this.groupBoxRelateObjects.Controls.Add(this.picReleateObject4);
            this.groupBoxRelateObjects.Controls.Add(this.picReleateObject5);
            this.groupBoxRelateObjects.Controls.Add(this.picReleateObject6);
            this.groupBoxRelateObjects.Controls.Add(this.picReleateObject7);
            this.groupBoxRelateObjects.Controls.Add(this.picReleateObject8);
            this.groupBoxRelateObjects.Controls.Add(this.picReleateObject9);
            this.groupBoxRelateObjects.Controls.Add(this.textReleateObject9);
            this.groupBoxRelateObjects.Controls.Add(this.labelReleateObject9);
            this.groupBoxRelateObjects.Controls.Add(this.textReleateObject8);
            this.groupBoxRelateObjects.Controls.Add(this.labelReleateObject8);
            this.groupBoxRelateObjects.Controls.Add(this.textReleateObject7);
            this.groupBoxRelateObjects.Controls.Add(this.labelReleateObject7);
            this.groupBoxRelateObjects.Controls.Add(this.textReleateObject6);
            this.groupBoxRelateObjects.Controls.Add(this.labelReleateObject6);
            this.groupBoxRelateObjects.Controls.Add(this.textReleateObject5);
            this.groupBoxRelateObjects.Controls.Add(this.labelReleateObject5);
            this.groupBoxRelateObjects.Controls.Add(this.textReleateObject4);
            this.groupBoxRelateObjects.Controls.Add(this.labelReleateObject4);
            this.groupBoxRelateObjects.Controls.Add(this.textReleateObject3);
            this.groupBoxRelateObjects.Controls.Add(this.labelReleateObject3);
            this.groupBoxRelateObjects.Controls.Add(this.textReleateObject2);
            this.groupBoxRelateObjects.Controls.Add(this.labelReleateObject2);
            this.groupBoxRelateObjects.Controls.Add(this.textReleateObject1);
            this.groupBoxRelateObjects.Controls.Add(this.labelReleateObject1);
            this.groupBoxRelateObjects.Controls.Add(this.textReleateObject0);
            this.groupBoxRelateObjects.Controls.Add(this.labelReleateObject0);
            this.groupBoxRelateObjects.Name = "groupBoxRelateObjects";
            this.groupBoxRelateObjects.TabStop = false;
            this.toolTipECAT.SetToolTip(this.groupBoxRelateObjects, resources.GetString("groupBoxRelateObjects.ToolTip"));
            // 
            // groupBoxSync
            // 
            resources.ApplyResources(this.groupBoxSync, "groupBoxSync");
            this.groupBoxSync.Controls.Add(this.labelSync);
            this.groupBoxSync.Name = "groupBoxSync";
            this.groupBoxSync.TabStop = false;
            this.toolTipECAT.SetToolTip(this.groupBoxSync, resources.GetString("groupBoxSync.ToolTip"));
            // 
            // labelSync
            // 
            resources.ApplyResources(this.labelSync, "labelSync");
            this.labelSync.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.labelSync.Name = "labelSync";
            this.toolTipECAT.SetToolTip(this.labelSync, resources.GetString("labelSync.ToolTip"));
            // 
            // SubFormEtherCATMonitor
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.groupBoxSync);
            this.Controls.Add(this.groupBoxErrorCode);
            this.Controls.Add(this.flowLayoutPanel1);
            this.Controls.Add(this.groupBoxECATStateMachine);
            this.Controls.Add(this.groupBoxModeOfOp);
            this.Controls.Add(this.groupBoxRelateObjects);
            this.MinimizeBox = false;
            this.Name = "SubFormEtherCATMonitor";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.toolTipECAT.SetToolTip(this, resources.GetString("$this.ToolTip"));
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SubFormEtherCATMonitor_FormClosing);
            this.Load += new System.EventHandler(this.SubFormEtherCATMonitor_Load);
            ((System.ComponentModel.ISupportInitialize)(this.picReleateObject0)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picReleateObject1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picReleateObject2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picReleateObject3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picReleateObject4)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picReleateObject5)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picReleateObject6)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picReleateObject7)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picReleateObject8)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picReleateObject9)).EndInit();
            this.groupBoxErrorCode.ResumeLayout(false);
            this.groupBoxErrorCode.PerformLayout();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.groupBoxECATStateMachine.ResumeLayout(false);
            this.groupBoxModeOfOp.ResumeLayout(false);
            this.groupBoxRelateObjects.ResumeLayout(false);
            this.groupBoxRelateObjects.PerformLayout();
            this.groupBoxSync.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.PictureBox picReleateObject0;
        private System.Windows.Forms.PictureBox picReleateObject1;
        private System.Windows.Forms.PictureBox picReleateObject2;
        private System.Windows.Forms.PictureBox picReleateObject3;
        private System.Windows.Forms.PictureBox picReleateObject4;
        private System.Windows.Forms.PictureBox picReleateObject5;
        private System.Windows.Forms.PictureBox picReleateObject6;
        private System.Windows.Forms.PictureBox picReleateObject7;
        private System.Windows.Forms.PictureBox picReleateObject8;
        private System.Windows.Forms.PictureBox picReleateObject9;
        private System.Windows.Forms.TextBox textReleateObject9;
        private System.Windows.Forms.Label labelReleateObject9;
        private System.Windows.Forms.TextBox textReleateObject8;
        private System.Windows.Forms.Label labelReleateObject8;
        private System.Windows.Forms.TextBox textReleateObject7;
        private System.Windows.Forms.Label labelReleateObject7;
        private System.Windows.Forms.TextBox textReleateObject6;
        private System.Windows.Forms.GroupBox groupBoxErrorCode;
        private System.Windows.Forms.TextBox textBoxErrorCode;
        private System.Windows.Forms.Label labelReleateObject6;
        private System.Windows.Forms.TextBox textReleateObject5;
        private System.Windows.Forms.Label labelReleateObject5;
        private System.Windows.Forms.TextBox textReleateObject4;
        private System.Windows.Forms.Label labelReleateObject4;
        private System.Windows.Forms.TextBox textReleateObject3;
        private System.Windows.Forms.Label labelReleateObject3;
        private System.Windows.Forms.TextBox textReleateObject2;
        private System.Windows.Forms.Label labelReleateObject2;
        private System.Windows.Forms.TextBox textReleateObject1;
        private System.Windows.Forms.Label labelReleateObject1;
        private System.Windows.Forms.TextBox textReleateObject0;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private UC16bitData uC16bitDataControlWord;
        private UC16bitData uC16bitDataStatusWord;
        private UC16bitData uC16bitDataDigitalInput;
        private UC16bitData uC16bitDataDigitalOutput;
        private UC16bitDataMini uC16bitDataControlWordMini;
        private UC16bitDataMini uC16bitDataStatusWordMini;
        private UC16bitDataMini uC16bitDataDigitalInputMini;
        private UC16bitDataMini uC16bitDataDigitalOutputMini;
        private System.Windows.Forms.Label labelReleateObject0;
        private System.Windows.Forms.ToolTip toolTipECAT;
        private System.Windows.Forms.GroupBox groupBoxECATStateMachine;
        private System.Windows.Forms.Label labelStateMachineValue;
        private System.Windows.Forms.Label labelModeOfOpValue;
        private System.Windows.Forms.GroupBox groupBoxModeOfOp;
        private System.Windows.Forms.GroupBox groupBoxRelateObjects;
        private System.Windows.Forms.GroupBox groupBoxSync;
        private System.Windows.Forms.Label labelSync;
    }
}
