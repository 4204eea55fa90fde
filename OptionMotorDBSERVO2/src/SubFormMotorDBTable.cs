/*
 * Shows a device's motor parameter database in a read-only DevExpress tree list, with one
 * top-level row per parameter and child rows for its nested sub-fields, and offers static helpers
 * that download database or motor-info files, save to the device and open encoder dialogs. The
 * constructor subscribes to the database's Updated event and FormClosing removes that handler; the
 * form's Load starts a queued list load whose callback rebuilds the tree through UpdateViewData.
 * Updated notifications go through Invoke when raised off the UI thread. The m_bShowReserved flag
 * is shared by the context menu and the rebuild, and decides whether reserved parameters and
 * sub-fields appear. Editing opens FormEditor, reads the value back from the device, redraws the
 * affected rows and then sends a store command chosen by the parameter's category.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;

using NetworkModule;
using USB_VCP;

namespace OptionMotorDBSERVO2
{
    public class SubFormMotorDBTable : Form, ISubForm
    {
        /// <summary>
        /// Display positions of the columns. Value (2) is shown before Unit (3), although the
        /// columns are added to the collection with Unit before Value.
        /// </summary>
        enum VIEW_COLUMNS
        {
            VIEWCOL_ADDR	= 0,
            VIEWCOL_NAME	= 1,		
            VIEWCOL_VALUE	= 2,
            VIEWCOL_UNIT	= 3,
            VIEWCOL_COMMENT	= 4,
            /// <summary>
            /// Equals 5, the number of columns above.
            /// </summary>
            MAX_VIEWCOL,
        }

        // variables

        // Other or Target Form variables
        private readonly DevicePOS m_TargetDevice;
        /// <summary>
        /// Set with a direct cast in the constructor, so a device whose MotorDB is another type
        /// throws InvalidCastException there. The static helpers use "as" instead and return
        /// silently.
        /// </summary>
        private readonly VCPComm_MotorDB m_MotorDBManager;

        // this form variables
        private bool m_bShowReserved;

        // constructors / destructors
        public SubFormMotorDBTable(DevicePOS device)
        {
            // Must run first, because it creates treeListMotorDB, which every following line uses.
            InitializeComponent();
            m_TargetDevice = device;
            m_MotorDBManager = (VCPComm_MotorDB)m_TargetDevice.MotorDB;
            // This handler stays attached until FormClosing. Without that removal, later database
            // updates would still call UpdateViewData on this form's disposed tree.
            m_MotorDBManager.MotorDB.Updated += MotorDBList_Updated;

            // set the grid view
            treeListMotorDB.BeginUpdate();
            // Collection order is Addr, Name, Unit, Value, Comment, and the object arrays passed
            // to AppendNode follow this order. VisibleIndex only changes the on-screen order.
            treeListMotorDB.Columns.AddRange(new TreeListColumn[] {
                new TreeListColumn() { Name = Properties.Resources.KEYWORD_DBTABLE_ADDR, Caption = Properties.Resources.KEYWORD_DBTABLE_ADDR, VisibleIndex = (int)VIEW_COLUMNS.VIEWCOL_ADDR },
                new TreeListColumn() { Name = Properties.Resources.KEYWORD_DBTABLE_NAME, Caption = Properties.Resources.KEYWORD_DBTABLE_NAME, VisibleIndex = (int)VIEW_COLUMNS.VIEWCOL_NAME },
                new TreeListColumn() { Name = Properties.Resources.KEYWORD_DBTABLE_UNIT, Caption = Properties.Resources.KEYWORD_DBTABLE_UNIT,     VisibleIndex = (int)VIEW_COLUMNS.VIEWCOL_UNIT },
                new TreeListColumn() { Name = Properties.Resources.KEYWORD_DBTABLE_VALUE, Caption = Properties.Resources.KEYWORD_DBTABLE_VALUE,    VisibleIndex = (int)VIEW_COLUMNS.VIEWCOL_VALUE },
                new TreeListColumn() { Name = Properties.Resources.KEYWORD_DBTABLE_COMMENT, Caption = Properties.Resources.KEYWORD_DBTABLE_COMMENT, VisibleIndex = (int)VIEW_COLUMNS.VIEWCOL_COMMENT },            
            });

            // BeginUpdate/EndUpdate batch the column additions into one layout pass.
            treeListMotorDB.EndUpdate();

            // set behaviors to only view
            treeListMotorDB.OptionsBehavior.Editable = false;
            // Cells can't be edited in place. A value changes only through the FormEditor dialog
            // opened by Enter or the Edit menu item.
            treeListMotorDB.OptionsBehavior.ReadOnly = true;
            treeListMotorDB.OptionsBehavior.AllowExpandAnimation = DevExpress.Utils.DefaultBoolean.True;
            treeListMotorDB.OptionsCustomization.AllowFilter    = false;
            treeListMotorDB.OptionsCustomization.AllowSort      = false;
            treeListMotorDB.OptionsMenu.EnableColumnMenu        = false;
            treeListMotorDB.OptionsSelection.EnableAppearanceFocusedCell = false;
            // AutoWidth is off, so column widths come from the BestFit pass at the end of
            // UpdateViewData.
            treeListMotorDB.OptionsView.AutoWidth               = false;
            treeListMotorDB.OptionsView.ShowIndicator           = false;
            treeListMotorDB.OptionsView.ShowHorzLines           = false;
            treeListMotorDB.OptionsView.ShowVertLines           = false;
        }

        // event handler - form
        void SubFormMotorDBTable_Load(object sender, EventArgs e)
        {
            // Opening the form starts the device load; the tree stays empty until the queued
            // load's callback runs.
            StartInitialLoading();
        }

        void SubFormMotorDBTable_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Detaches from the database event that the constructor attached, so a closed form
            // gets no more rebuild calls.
            m_MotorDBManager.MotorDB.Updated -= MotorDBList_Updated;
        }

        // event handler - motordb tree
        void treeListMotorDB_KeyDown(object sender, KeyEventArgs e)
        {
            // figure out what row is selected
            if (e.KeyCode == Keys.Return && treeListMotorDB.Selection.Count > 0)
            {
                // Only the first selected node is edited; Enter with nothing selected does
                // nothing.
                EditMotorDBParameter(treeListMotorDB.Selection[0]);
                
            }
        }

        // event handler - context menu
        void contextMenuStripMotorDBTable_Opening(object sender, CancelEventArgs e)
        {
            // Syncs the check mark with the current filter each time the menu opens.
            menuitemMotorDBShowReserved.Checked = m_bShowReserved;
        }

        void menuitemMotorDBEdit_Click(object sender, EventArgs e)
        {
            // figure out what row is selected
            if (treeListMotorDB.Selection.Count > 0)
            {
                EditMotorDBParameter(treeListMotorDB.Selection[0]);
            }
        }

        /// <summary>
        /// Asks the device for the database again. This handler does not rebuild the tree itself.
        /// </summary>
        void menuitemMotorDBRefresh_Click(object sender, EventArgs e)
        {
            // refresh the database to the host pc from the device
            m_MotorDBManager.MotorDB.Reload();
        }

        void menuitemMotorDBShowReserved_Click(object sender, EventArgs e)
        {
            // Toggling only re-filters the list already held in memory, with no device traffic.
            m_bShowReserved = !m_bShowReserved;
            UpdateViewData();
        }

        // event handler - view model data -> UI
        void MotorDBList_Updated(object sender, EventArgs arg)
        {
            // Invoke is synchronous, so the thread raising Updated waits until the rebuild on the
            // UI thread is done.
            if (InvokeRequired)
            {
                Invoke(new Action( () => { UpdateViewData(); }));
            }
            else
            {
                UpdateViewData();
            }
        }

        // Implement public functions
        public void StartInitialLoading()
        {
            if (m_TargetDevice.IsConnected() == true)
            {
                // The callback rebuilds the tree once the queued list load is processed.
                m_MotorDBManager.MotorDB.AddLoadingQueueMotorDBList(() => { UpdateViewData(); });
            }
            else
            {
                // With no connection, nothing is queued and the tree stays empty.
                MessageBox.Show(Properties.Resources.MESSAGE_DRVPARAM_LOAD_FAIL,
                                Properties.Resources.MSGTITLE_MOTORDB_DOWNLOAD, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// Empty, so no periodic refresh happens; the table changes only on load, on Updated, on a
        /// filter toggle or after an edit.
        /// </summary>
        public void CyclicUpdateViewData() { }
        public void UpdateViewData()
        {
            // Rebuilds the whole tree from scratch, so expanded or collapsed state and the
            // selection are not kept.
            treeListMotorDB.BeginUnboundLoad();
            treeListMotorDB.Nodes.Clear();

            foreach (MotorDBItem item in m_MotorDBManager.MotorDB.MotorDBList)
            {
                // Reserved items appear only while the Show Reserved option is checked.
                if (m_bShowReserved || !item.Reserved)
                {
                    // Cells in collection order: address, name, an empty Unit, the item's display
                    // text as Value, and an empty Comment. Tag keeps the item so the edit and
                    // refresh code can cast it back.
                    TreeListNode parentForAppendNode = treeListMotorDB.AppendNode(new object[] { item.Address, item.Name, "", item.ToString(), "" }, null);
                    parentForAppendNode.Tag = item;
                    // A parameter without sub-fields shows its own unit. A parameter with
                    // sub-fields leaves Unit blank, and its children carry units and comments.
                    if (item.Nested.Count <= 0)
                    {
                        parentForAppendNode.SetValue("Unit", item.Unit);
                    }
                    else
                    {
                        // draw nested data
                        foreach (NestMotorDBItem item2 in item.Nested)
                        {
                            // Children are filtered on their own reserved flag, so a visible
                            // parent can still hide some sub-fields.
                            if (m_bShowReserved || !item2.reserved)
                            {
                                // The child address joins the parent address and the offset:
                                // address 12 with offset 3 shows as "12.3".
                                TreeListNode child = treeListMotorDB.AppendNode(new object[] { string.Format("{0}.{1}", item.Address, item2.Offset), item2.Name, item2.unit, item2.ToString(), item2.comment }, parentForAppendNode);
                                child.Tag = item2;
                            }
                        }
                    }
                }
            }

            // Ends the batched node load so the tree draws once.
            treeListMotorDB.EndUnboundLoad();

            foreach (TreeListColumn item in treeListMotorDB.Columns)
            {
                // Widths are fitted after the data is loaded, because fitting depends on the cell
                // contents.
                item.BestFit();
            }
        }

        // Implement public static functions
        public static void MotorDBDownload(DevicePOS device)
        {
            // All three early returns are silent; no message tells the user nothing happened.
            if (device.IsConnected() == false) return;
            VCPComm_MotorDB vcpComm = device.MotorDB as VCPComm_MotorDB;
            if (vcpComm == null) { return; }

            DOWNLOAD_RESULT ret = DOWNLOAD_RESULT.DOWNLOAD_ERROR_WRONG_FILE;
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                // The device's base type picks both the file filter and the parser that sends the
                // file.
                if (device.ModelDesc.BaseType == DEVICE_TYPE.DEVICE_POS)
                {
                    // POS FW
                    dialog.Filter = Properties.Resources.KEYWORD_MOTORDBFILE_POS;
                    if( dialog.ShowDialog() != DialogResult.OK)
                    {
                        // Cancelling the dialog ends the download with no message.
                        return;
                    }

                    ret = MotorDBPOS.DownloadFromFile(vcpComm.Comm, dialog.FileName);
                }
                else
                {
                    //SERVO FW
                    dialog.Filter = Properties.Resources.KEYWORD_MOTORDBFILE;
                    if (dialog.ShowDialog() != DialogResult.OK)
                    {
                        return;
                    }

                    ret = MotorDBSERVO2.DownloadFromFile(vcpComm.Comm, dialog.FileName);
                }
            }
            string message;
            // Each failure result maps to its own error text. Success reloads the database and
            // shows an information box instead.
            switch (ret)
            {
                case DOWNLOAD_RESULT.DOWNLOAD_ERROR_FILE_OPEN_FAIL:
                    message = Properties.Resources.MESSAGE_MOTORDB_OPEN_FAIL;
                    break;

                case DOWNLOAD_RESULT.DOWNLOAD_ERROR_WRONG_FILE:
                    message = Properties.Resources.MESSAGE_MOTORDB_WRONGFILE;
                    break;

                case DOWNLOAD_RESULT.DOWNLOAD_FAIL:
                    message = Properties.Resources.MESSAGE_MOTORDB_CMDFAIL;
                    break;

                case DOWNLOAD_RESULT.DOWNLOAD_ERROR_NOT_LOADED:
                    message = Properties.Resources.MESSAGE_MOTORDB_NOTLOADED;
                    break;

                case DOWNLOAD_RESULT.DOWNLOAD_SUCCESS:
                    // Reload makes the device's new contents reach the host copy.
                    vcpComm.MotorDB.Reload();
                    MessageBox.Show(Properties.Resources.MESSAGE_MOTORDB_DOWNLOAD_DONE, Properties.Resources.MSGTITLE_MOTORDB_DOWNLOAD);
                    return;

                default:
                    // Any result not listed above gets the generic download failure text.
                    message = Properties.Resources.MESSAGE_MOTORDB_DOWNLOAD_FAIL;
                    break;
            }

            MessageBox.Show(message, Properties.Resources.MSGTITLE_MOTORDB_DOWNLOAD, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public static void SaveMotorDB(DevicePOS device)
        {
            if( device.IsConnected() == false ) return;
            VCPComm_MotorDB vcpComm = device.MotorDB as VCPComm_MotorDB;
            if (vcpComm == null) { return; }

            // The store command is sent through MotorDBSERVO2 for every connected device, whatever
            // its base type.
            DOWNLOAD_RESULT ret = MotorDBSERVO2.SaveToDevice(vcpComm.Comm);
            if (ret != DOWNLOAD_RESULT.DOWNLOAD_SUCCESS)
            {
                string message;
                // A command failure has its own text; every other non-success result shows the
                // generic save failure.
                if (ret == DOWNLOAD_RESULT.DOWNLOAD_FAIL)
                {
                    message = Properties.Resources.MESSAGE_MOTORDB_CMDFAIL;
                }
                else
                {
                    message = Properties.Resources.MESSAGE_MOTORDB_SAVE_FAIL;
                }

                MessageBox.Show(message, Properties.Resources.MSGTITLE_MOTORDB_DOWNLOAD, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else
            {
                // After a successful store, the host copy is reloaded from the device.
                vcpComm.MotorDB.Reload();
                MessageBox.Show(Properties.Resources.MESSAGE_MOTORDB_SAVE_DONE, Properties.Resources.MSGTITLE_MOTORDB_DOWNLOAD);
            }
        }

        public static void MotorDBEncRes(DevicePOS device)
        {
            if (device.IsConnected() == true)
            {
                VCPComm_MotorDB vcpComm = device.MotorDB as VCPComm_MotorDB;
                if (vcpComm != null)
                {
                    // Modal dialog on the device's comm channel; it is disposed once closed.
                    FormSERVO2EncRes form = new FormSERVO2EncRes(vcpComm.Comm);
                    form.ShowDialog();
                    form.Dispose();
                }
            }
        }

        public static void EncCalibration(DevicePOS device)
        {
            if (device.IsConnected() == true)
            {
                // The wizard receives the whole device object, not just its comm channel.
                FormCalibrationWizard form = new FormCalibrationWizard(device);
                form.ShowDialog();
                form.Dispose();
            }
        }

        public static void MotorInfoDownload(DevicePOS device)
        {
            if (device.IsConnected() == false) return;
            VCPComm_MotorDB vcpComm = device.MotorDB as VCPComm_MotorDB;
            if (vcpComm == null) { return; }

            DOWNLOAD_RESULT ret;
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Filter = Properties.Resources.KEYWORD_MOTORINFOFILE;
                // Cancel returns without any message.
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    return;
                }

                ret = MotorDBSERVO2.DownloadMotorInfoFromFile(vcpComm.Comm, dialog.FileName);
            }
            string message;
            // Same mapping as MotorDBDownload, but with the motor-info texts and title.
            switch (ret)
            {
                case DOWNLOAD_RESULT.DOWNLOAD_ERROR_FILE_OPEN_FAIL:
                    message = Properties.Resources.MESSAGE_MOTORINFO_OPEN_FAIL;
                    break;

                case DOWNLOAD_RESULT.DOWNLOAD_ERROR_WRONG_FILE:
                    message = Properties.Resources.MESSAGE_MOTORINFO_WRONGFILE;
                    break;

                case DOWNLOAD_RESULT.DOWNLOAD_FAIL:
                    message = Properties.Resources.MESSAGE_MOTORINFO_CMDFAIL;
                    break;

                case DOWNLOAD_RESULT.DOWNLOAD_ERROR_NOT_LOADED:
                    message = Properties.Resources.MESSAGE_MOTORINFO_NOTLOADED;
                    break;

                case DOWNLOAD_RESULT.DOWNLOAD_SUCCESS:
                    vcpComm.MotorDB.Reload();
                    MessageBox.Show(Properties.Resources.MESSAGE_MOTORINFO_DOWNLOAD_DONE, Properties.Resources.MSGTITLE_MOTORINFO_DOWNLOAD);
                    return;

                default:
                    message = Properties.Resources.MESSAGE_MOTORINFO_DOWNLOAD_FAIL;
                    break;
            }

            MessageBox.Show(message, Properties.Resources.MSGTITLE_MOTORINFO_DOWNLOAD, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }


        // Implement private functions
        void UpdateMotorDBItem(TreeListNode node, bool bNested)
        {
            // Only the Value cell is refreshed. bNested must match the node's Tag type, or the
            // cast throws InvalidCastException.
            if (bNested == false)
            {
                var itemMotorDB = (MotorDBItem)node.Tag;
                node.SetValue("Value", itemMotorDB.ToString());
            }
            else
            {
                var itemMotorDB = (NestMotorDBItem)node.Tag;
                node.SetValue("Value", itemMotorDB.ToString());
            }
        }

        void EditMotorDBParameter(TreeListNode nodeSelected)
        {
            // check if the row is editable
            if (nodeSelected != null)
            {
                // check whether it's nested or normal row.
                MotorDBItem itemMotorDB = null;
                NestMotorDBItem itemNestMotorDB = null;
                TreeListNode parentNode = null;
                // Level 0 is a parameter row and level 1 is a sub-field row. The tree is never
                // built deeper, so any other level leaves itemMotorDB null and nothing happens.
                if (nodeSelected.Level == 0)
                {
                    // normal row
                    itemMotorDB = (MotorDBItem)nodeSelected.Tag;
                }
                else if (nodeSelected.Level == 1)
                {
                    // nested row
                    parentNode = nodeSelected.ParentNode;
                    // For a sub-field, the editor receives its parent parameter too, because the
                    // read-back below uses the parent's Address.
                    itemMotorDB = (MotorDBItem)parentNode.Tag;
                    itemNestMotorDB = (NestMotorDBItem)nodeSelected.Tag;
                }

                // enable the editor control according to the valid member; MotorDB or Nested MotorDB
                if (itemMotorDB != null)
                {
                    // itemNestMotorDB is null for a top-level row.
                    FormEditor formEditor = new FormEditor(m_MotorDBManager.Comm, itemMotorDB, itemNestMotorDB);
                    DialogResult editorResult = formEditor.ShowDialog();
                    formEditor.Dispose();
                    if (editorResult == DialogResult.OK)
                    {
                        int readValue;
                        // Only the parent parameter is read back, even after a sub-field edit. If
                        // the read fails, nothing is updated and no message appears.
                        if (m_MotorDBManager.Comm.CmdEx_MotorDBReadParam(itemMotorDB.Address, out readValue) == true)
                        {
                            itemMotorDB.Value = readValue;
                            if (parentNode != null)
                            {
                                // Both the sub-field row and its parent row have their Value cell
                                // redrawn after the parent's value is replaced.
                                UpdateMotorDBItem(nodeSelected, true);
                                UpdateMotorDBItem(parentNode, false);
                            }
                            else
                            {
                                UpdateMotorDBItem(nodeSelected, false);
                            }
                            // Only the "Drive" and "Motor" categories, compared case-insensitively
                            // in the current culture, trigger a store command. Other categories
                            // are changed on the device but not stored.
                            if (itemMotorDB.Category.Equals("Drive", StringComparison.CurrentCultureIgnoreCase) == true)
                            {
                                bool bStoreSuccessed = m_MotorDBManager.Comm.CmdEx_MotorDBSaveDriveParam();
                                if (bStoreSuccessed == false)
                                {
                                    MessageBox.Show(Properties.Resources.MESSAGE_DRVPARAM_SAVE_FAIL,
                                        Properties.Resources.MSGTITLE_MOTORDB_DOWNLOAD, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                }
                            }
                            else if (itemMotorDB.Category.Equals("Motor", StringComparison.CurrentCultureIgnoreCase) == true)
                            {
                                bool bStoreSuccessed = m_MotorDBManager.Comm.CmdEx_MotorDBSaveMotorParam();
                                if (bStoreSuccessed == false)
                                {
                                    // A failed motor store shows the same text as a failed drive
                                    // store.
                                    MessageBox.Show(Properties.Resources.MESSAGE_DRVPARAM_SAVE_FAIL,
                                        Properties.Resources.MSGTITLE_MOTORDB_DOWNLOAD, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                }
                            }
                        }
                    }
                }
            }
        }

        // Overrides
        protected override void Dispose(bool disposing)
        {
            // components holds the context menu, which is created on that container in
            // InitializeComponent.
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SubFormMotorDBTable));
            this.treeListMotorDB = new DevExpress.XtraTreeList.TreeList();
            this.contextMenuStripMotorDBTable = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.menuitemMotorDBEdit = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripSeparator();
            this.menuitemMotorDBRefresh = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.menuitemMotorDBShowReserved = new System.Windows.Forms.ToolStripMenuItem();
            ((System.ComponentModel.ISupportInitialize)(this.treeListMotorDB)).BeginInit();
            this.contextMenuStripMotorDBTable.SuspendLayout();
            this.SuspendLayout();
            // 
            // treeListMotorDB
            // 
            this.treeListMotorDB.ContextMenuStrip = this.contextMenuStripMotorDBTable;
            resources.ApplyResources(this.treeListMotorDB, "treeListMotorDB");
            this.treeListMotorDB.Name = "treeListMotorDB";
            this.treeListMotorDB.KeyDown += new System.Windows.Forms.KeyEventHandler(this.treeListMotorDB_KeyDown);
            // 
            // contextMenuStripMotorDBTable
            // 
            this.contextMenuStripMotorDBTable.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuitemMotorDBEdit,
            this.toolStripMenuItem2,
            this.menuitemMotorDBRefresh,
            this.toolStripMenuItem1,
            this.menuitemMotorDBShowReserved});
            this.contextMenuStripMotorDBTable.Name = "contextMenuStripMotorDBTable";
            resources.ApplyResources(this.contextMenuStripMotorDBTable, "contextMenuStripMotorDBTable");
            this.contextMenuStripMotorDBTable.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStripMotorDBTable_Opening);
            // 
            // menuitemMotorDBEdit
            // 
            this.menuitemMotorDBEdit.Name = "menuitemMotorDBEdit";
            resources.ApplyResources(this.menuitemMotorDBEdit, "menuitemMotorDBEdit");
            this.menuitemMotorDBEdit.Click += new System.EventHandler(this.menuitemMotorDBEdit_Click);
            // 
            // toolStripMenuItem2
            // 
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            resources.ApplyResources(this.toolStripMenuItem2, "toolStripMenuItem2");
            // 
            // menuitemMotorDBRefresh
            // 
            this.menuitemMotorDBRefresh.Name = "menuitemMotorDBRefresh";
            resources.ApplyResources(this.menuitemMotorDBRefresh, "menuitemMotorDBRefresh");
            this.menuitemMotorDBRefresh.Click += new System.EventHandler(this.menuitemMotorDBRefresh_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            resources.ApplyResources(this.toolStripMenuItem1, "toolStripMenuItem1");
            // 
            // menuitemMotorDBShowReserved
            // 
            this.menuitemMotorDBShowReserved.Name = "menuitemMotorDBShowReserved";
            resources.ApplyResources(this.menuitemMotorDBShowReserved, "menuitemMotorDBShowReserved");
            this.menuitemMotorDBShowReserved.Click += new System.EventHandler(this.menuitemMotorDBShowReserved_Click);
            // 
            // SubFormMotorDBTable
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.treeListMotorDB);
            this.MinimizeBox = false;
            this.Name = "SubFormMotorDBTable";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SubFormMotorDBTable_FormClosing);
            this.Load += new System.EventHandler(this.SubFormMotorDBTable_Load);
            ((System.ComponentModel.ISupportInitialize)(this.treeListMotorDB)).EndInit();
            this.contextMenuStripMotorDBTable.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private ToolStripMenuItem menuitemMotorDBEdit;
        private ToolStripSeparator toolStripMenuItem2;
        private ToolStripMenuItem menuitemMotorDBRefresh;
        private ToolStripSeparator toolStripMenuItem1;
        private ToolStripMenuItem menuitemMotorDBShowReserved;
        private IContainer components;
        /// <summary>
        /// The tree list is the form's only control; all rows are added in UpdateViewData.
        /// </summary>
        private TreeList treeListMotorDB;
        private ContextMenuStrip contextMenuStripMotorDBTable;
    }
}
