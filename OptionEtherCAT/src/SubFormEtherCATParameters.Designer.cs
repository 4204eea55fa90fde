namespace OptionEtherCAT
{
	partial class SubFormEtherCATParameters
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SubFormEtherCATParameters));
			this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
			this.listViewECATSaveObject = new System.Windows.Forms.ListView();
			this.contextMenuStripECATParam = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.menuitemECATParamEdit = new System.Windows.Forms.ToolStripMenuItem();
			this.menuitemECATParamRefresh = new System.Windows.Forms.ToolStripMenuItem();
			this.contextMenuStripECATParam.SuspendLayout();
			this.SuspendLayout();
			// 
			// toolStripMenuItem1
			// 
			this.toolStripMenuItem1.Name = "toolStripMenuItem1";
			resources.ApplyResources(this.toolStripMenuItem1, "toolStripMenuItem1");
			// 
			// listViewECATSaveObject
			// 
			this.listViewECATSaveObject.ContextMenuStrip = this.contextMenuStripECATParam;
			resources.ApplyResources(this.listViewECATSaveObject, "listViewECATSaveObject");
			this.listViewECATSaveObject.HideSelection = false;
			this.listViewECATSaveObject.Name = "listViewECATSaveObject";
			this.listViewECATSaveObject.UseCompatibleStateImageBehavior = false;
			this.listViewECATSaveObject.KeyDown += new System.Windows.Forms.KeyEventHandler(this.listViewECATSaveObject_KeyDown);
			this.listViewECATSaveObject.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.listViewECATSaveObject_MouseDoubleClick);
			// 
			// contextMenuStripECATParam
			// 
			this.contextMenuStripECATParam.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuitemECATParamEdit,
            this.toolStripMenuItem1,
            this.menuitemECATParamRefresh});
			this.contextMenuStripECATParam.Name = "contextMenuStripECATParam";
			resources.ApplyResources(this.contextMenuStripECATParam, "contextMenuStripECATParam");
			this.contextMenuStripECATParam.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStripECATParam_Opening);
			// 
			// menuitemECATParamEdit
			// 
			this.menuitemECATParamEdit.Name = "menuitemECATParamEdit";
			resources.ApplyResources(this.menuitemECATParamEdit, "menuitemECATParamEdit");
			this.menuitemECATParamEdit.Click += new System.EventHandler(this.menuitemECATParamEdit_Click);
			// 
			// menuitemECATParamRefresh
			// 
			this.menuitemECATParamRefresh.Name = "menuitemECATParamRefresh";
			resources.ApplyResources(this.menuitemECATParamRefresh, "menuitemECATParamRefresh");
			this.menuitemECATParamRefresh.Click += new System.EventHandler(this.menuitemECATParamRefresh_Click);
			// 
			// SubFormEtherCATParameters
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.Controls.Add(this.listViewECATSaveObject);
			this.MinimizeBox = false;
			this.Name = "SubFormEtherCATParameters";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SubFormEtherCATParameters_FormClosing);
			this.Load += new System.EventHandler(this.SubFormEtherCATParameters_Load);
			this.contextMenuStripECATParam.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion
		private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
		private System.Windows.Forms.ListView listViewECATSaveObject;
		private System.Windows.Forms.ContextMenuStrip contextMenuStripECATParam;
		private System.Windows.Forms.ToolStripMenuItem menuitemECATParamEdit;
		private System.Windows.Forms.ToolStripMenuItem menuitemECATParamRefresh;
	}
}
