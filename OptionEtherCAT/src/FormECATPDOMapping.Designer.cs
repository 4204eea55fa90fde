namespace OptionEtherCAT
{
    partial class FormECATPDOMapping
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormECATPDOMapping));
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.labelTxPDOAssign = new System.Windows.Forms.Label();
            this.groupBoxTxPDO = new System.Windows.Forms.GroupBox();
            this.listViewTxPDO = new System.Windows.Forms.ListView();
            this.label1 = new System.Windows.Forms.Label();
            this.labelRxPDOAssign = new System.Windows.Forms.Label();
            this.groupBoxRxPDO = new System.Windows.Forms.GroupBox();
            this.listViewRxPDO = new System.Windows.Forms.ListView();
            this.label2 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.groupBoxTxPDO.SuspendLayout();
            this.groupBoxRxPDO.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            resources.ApplyResources(this.splitContainer1, "splitContainer1");
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.labelTxPDOAssign);
            this.splitContainer1.Panel1.Controls.Add(this.groupBoxTxPDO);
            this.splitContainer1.Panel1.Controls.Add(this.label1);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.labelRxPDOAssign);
            this.splitContainer1.Panel2.Controls.Add(this.groupBoxRxPDO);
            this.splitContainer1.Panel2.Controls.Add(this.label2);
            // 
            // labelTxPDOAssign
            // 
            this.labelTxPDOAssign.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(this.labelTxPDOAssign, "labelTxPDOAssign");
            this.labelTxPDOAssign.Name = "labelTxPDOAssign";
            // 
            // groupBoxTxPDO
            // 
            resources.ApplyResources(this.groupBoxTxPDO, "groupBoxTxPDO");
            this.groupBoxTxPDO.Controls.Add(this.listViewTxPDO);
            this.groupBoxTxPDO.Name = "groupBoxTxPDO";
            this.groupBoxTxPDO.TabStop = false;
            // 
            // listViewTxPDO
            // 
            resources.ApplyResources(this.listViewTxPDO, "listViewTxPDO");
            this.listViewTxPDO.FullRowSelect = true;
            this.listViewTxPDO.Name = "listViewTxPDO";
            this.listViewTxPDO.UseCompatibleStateImageBehavior = false;
            this.listViewTxPDO.View = System.Windows.Forms.View.Details;
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // labelRxPDOAssign
            // 
            this.labelRxPDOAssign.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(this.labelRxPDOAssign, "labelRxPDOAssign");
            this.labelRxPDOAssign.Name = "labelRxPDOAssign";
            // 
            // groupBoxRxPDO
            // 
            resources.ApplyResources(this.groupBoxRxPDO, "groupBoxRxPDO");
            this.groupBoxRxPDO.Controls.Add(this.listViewRxPDO);
            this.groupBoxRxPDO.Name = "groupBoxRxPDO";
            this.groupBoxRxPDO.TabStop = false;
            // 
            // listViewRxPDO
            // 
            resources.ApplyResources(this.listViewRxPDO, "listViewRxPDO");
            this.listViewRxPDO.FullRowSelect = true;
            this.listViewRxPDO.Name = "listViewRxPDO";
            this.listViewRxPDO.UseCompatibleStateImageBehavior = false;
            this.listViewRxPDO.View = System.Windows.Forms.View.Details;
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // FormECATPDOMapping
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.splitContainer1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.KeyPreview = true;
            this.Name = "FormECATPDOMapping";
            this.ShowInTaskbar = false;
            this.Load += new System.EventHandler(this.FormECATPDOMapping_Load);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FormECATPDOMapping_KeyDown);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.groupBoxTxPDO.ResumeLayout(false);
            this.groupBoxRxPDO.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.GroupBox groupBoxTxPDO;
        private System.Windows.Forms.ListView listViewTxPDO;
        private System.Windows.Forms.GroupBox groupBoxRxPDO;
        private System.Windows.Forms.ListView listViewRxPDO;
        private System.Windows.Forms.Label labelTxPDOAssign;
        private System.Windows.Forms.Label labelRxPDOAssign;
    }
}
