/*
 * Shows a device's EtherCAT object dictionary as a read-only tree and keeps its value cells
 * current. The constructor builds four columns and subscribes to the shared object list's
 * ObjectValueLoaded event, which is routed onto the UI thread and into UpdateObjectValue. On Load,
 * a connected device gets two queued jobs: first building the tree, then filling its values. A
 * disconnected device gets the tree built at once from whatever list is already loaded. Each
 * node's Tag holds its object, so later refreshes rewrite cells in place without rebuilding.
 * Pressing Enter rereads the selected object from the device.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;
using NetworkModule;
using OptionEtherCAT.Properties;
using USB_VCP;

namespace OptionEtherCAT
{
	/// <summary>
	/// Of the ISubForm members, StartInitialLoading does the work; CyclicUpdateViewData has an
	/// empty body, so values change only through events, the Refresh menu item or the Enter key.
	/// </summary>
	public class SubFormEtherCATObjectList : Form, ISubForm
	{
		private enum VIEW_COLUMNS
		{
			VIEWCOL_ID,
			VIEWCOL_NAME,
			VIEWCOL_VALUE,
			VIEWCOL_HEXVALUE,
			MAX_VIEWCOL
		}

		private readonly DevicePOS m_TargetDevice;

		private readonly VCPComm_EtherCAT m_EtherCAT;

		private IContainer components;

		private TreeList treeListEtherCATObjects;

		private ContextMenuStrip contextMenuStripECATObjectList;

		private ToolStripMenuItem menuitemECATObjectListRefresh;

		public SubFormEtherCATObjectList(DevicePOS device)
		{
			InitializeComponent();
			m_TargetDevice = device;
			// The device's Network must be a VCPComm_EtherCAT; any other type makes this cast
			// throw InvalidCastException.
			m_EtherCAT = (VCPComm_EtherCAT)m_TargetDevice.Network;
			// Unsubscribed in FormClosing so a closed form is no longer updated by the shared
			// object list.
			m_EtherCAT.ECATObjects.ObjectValueLoaded += ECATObjects_ObjectValueLoaded;
			treeListEtherCATObjects.BeginUpdate();
			treeListEtherCATObjects.Columns.Clear();
			treeListEtherCATObjects.Columns.AddRange(new TreeListColumn[4]
			{
				new TreeListColumn
				{
					// Each column's Name is the resource keyword, and SetValue looks cells up by
					// that key, so Name must stay equal to the keyword used in
					// CreateObjectListTable and UpdateObjectValue.
					Name = Resources.KEYWORD_ECATOBJ_INDEX,
					Caption = Resources.KEYWORD_ECATOBJ_INDEX,
					VisibleIndex = 0
				},
				new TreeListColumn
				{
					Name = Resources.KEYWORD_ECATOBJ_NAME,
					Caption = Resources.KEYWORD_ECATOBJ_NAME,
					VisibleIndex = 1
				},
				new TreeListColumn
				{
					Name = Resources.KEYWORD_ECATOBJ_VALUE,
					Caption = Resources.KEYWORD_ECATOBJ_VALUE,
					VisibleIndex = 2
				},
				new TreeListColumn
				{
					Name = Resources.KEYWORD_ECATOBJ_HEXVALUE,
					Caption = Resources.KEYWORD_ECATOBJ_HEXVALUE,
					VisibleIndex = 3
				}
			});
			treeListEtherCATObjects.EndUpdate();
			// Editing, sorting and filtering are switched off, so rows stay in the order
			// CreateObjectListTable appends them.
			treeListEtherCATObjects.OptionsBehavior.Editable = false;
			treeListEtherCATObjects.OptionsBehavior.ReadOnly = true;
			treeListEtherCATObjects.OptionsBehavior.AllowExpandAnimation = DefaultBoolean.False;
			treeListEtherCATObjects.OptionsCustomization.AllowFilter = false;
			treeListEtherCATObjects.OptionsCustomization.AllowSort = false;
			treeListEtherCATObjects.OptionsMenu.EnableColumnMenu = false;
			treeListEtherCATObjects.OptionsSelection.EnableAppearanceFocusedCell = false;
			treeListEtherCATObjects.OptionsView.AutoWidth = false;
			treeListEtherCATObjects.OptionsView.ShowIndicator = false;
			treeListEtherCATObjects.OptionsView.ShowHorzLines = false;
			treeListEtherCATObjects.OptionsView.ShowVertLines = false;
		}

		private void SubFormEtherCATObjectList_Load(object sender, EventArgs e)
		{
			StartInitialLoading();
		}

		private void SubFormEtherCATObjectList_FormClosing(object sender, FormClosingEventArgs e)
		{
			m_EtherCAT.ECATObjects.ObjectValueLoaded -= ECATObjects_ObjectValueLoaded;
		}

		private void contextMenuStripECATObjectList_Opening(object sender, CancelEventArgs e)
		{
			// Checked each time the menu opens, so Refresh is greyed out whenever the device is
			// disconnected at that moment.
			menuitemECATObjectListRefresh.Enabled = m_TargetDevice.IsConnected();
		}

		private void menuitemECATObjectListRefresh_Click(object sender, EventArgs e)
		{
			m_EtherCAT.ECATObjects.ReloadObjectValue();
		}

		private void treeListEtherCATObjects_KeyDown(object sender, KeyEventArgs e)
		{
			// Only the first selected node is reread, and only after the object list has loaded.
			if (e.KeyCode == Keys.Return && treeListEtherCATObjects.Selection.Count > 0 && m_EtherCAT.ECATObjects.ListLoaded)
			{
				TreeListNode node = treeListEtherCATObjects.Selection[0];
				// Tags are set in CreateObjectListTable to either an EtherCATObjectInfo or an
				// EtherCATSubObjectInfo; both are read here through EtherCATObjectBase.
				EtherCATObjectBase ecatObject = (EtherCATObjectBase)node.Tag;
				if (ecatObject != null)
				{
					byte[] buffer;
					ushort result;
					// If the device is offline or the read fails, the cells are redrawn from the
					// cached buffer.
					if (m_TargetDevice.IsConnected() && m_EtherCAT.Comm.Command_ECAT_ReadObjectBuffer(ecatObject.ID, ecatObject.SubIndex, out buffer, out result) && result == 0)
					{
						ecatObject.buffer = buffer;
					}
					node.SetValue(Resources.KEYWORD_ECATOBJ_VALUE, ecatObject.ToString());
					// Entries with sub-objects keep an empty hex cell, matching how the tree was
					// built.
					if (!(ecatObject is EtherCATObjectInfo objectInfo && objectInfo.HasSubObjects))
					{
						node.SetValue(Resources.KEYWORD_ECATOBJ_HEXVALUE, ecatObject.ToHexString());
					}
				}
			}
		}

		private void ECATObjects_ObjectValueLoaded(object sender, EventArgs e)
		{
			if (InvokeRequired)
			{
				// The event may be raised off the UI thread; Invoke runs the update on the UI
				// thread and blocks the caller until it finishes.
				Invoke((Action)delegate
				{
					UpdateObjectValue();
				});
			}
			else
			{
				UpdateObjectValue();
			}
		}

		/// <summary>
		/// Runs from the form's Load handler.
		/// </summary>
		public void StartInitialLoading()
		{
			if (m_TargetDevice.IsConnected())
			{
				// Queued in this order so the tree exists before values are written into it.
				m_EtherCAT.ECATObjects.AddLoadingQueueObjectList(CreateObjectListTable);
				m_EtherCAT.ECATObjects.AddLoadingQueueObjectValue(UpdateObjectValue);
			}
			else
			{
				// Offline, the tree shows whatever list is already loaded, or stays empty if none
				// is.
				CreateObjectListTable();
			}
		}

		public void CyclicUpdateViewData()
		{
		}

		/// <summary>
		/// Returns without touching existing nodes if no list is loaded. Otherwise it clears and
		/// rebuilds every node, so calling it again does not duplicate rows.
		/// </summary>
		private void CreateObjectListTable()
		{
			if (!m_EtherCAT.ECATObjects.ListLoaded)
			{
				return;
			}
			// BeginUnboundLoad and EndUnboundLoad bracket the appends so the tree is not redrawn
			// after each node.
			treeListEtherCATObjects.BeginUnboundLoad();
			treeListEtherCATObjects.Nodes.Clear();
			foreach (EtherCATObjectInfo item in m_EtherCAT.ECATObjects.ObjectsInfo)
			{
				// The index is shown as four hex digits, e.g. ID 4096 gives "0x1000".
				TreeListNode parentNode = treeListEtherCATObjects.AppendNode(new object[4]
				{
					string.Format("0x{0:X4}", item.ID),
					item.Name,
					item.ToString(),
					item.HasSubObjects ? "" : item.ToHexString()
				}, null);
				parentNode.Tag = item;
				if (!item.HasSubObjects)
				{
					continue;
				}
				foreach (EtherCATSubObjectInfo subObject in item.SubObjects)
				{
					// Sub-objects with Access 0 or zero Length get no node.
					if (subObject.Access != 0 && subObject.Length > 0)
					{
						// Sub-object rows show the subindex in decimal, so SubIndex 3 gives
						// "Subindex 3", and the name is indented by four spaces under its parent.
						treeListEtherCATObjects.AppendNode(new object[4]
						{
							string.Format("Subindex {0}", subObject.SubIndex),
							"    " + subObject.Name,
							subObject.ToString(),
							subObject.ToHexString()
						}, parentNode).Tag = subObject;
					}
				}
			}
			treeListEtherCATObjects.EndUnboundLoad();
			// Columns are fitted after all rows exist, so widths account for every value.
			treeListEtherCATObjects.BestFitColumns();
		}

		/// <summary>
		/// Rewrites only the value and hex cells of existing nodes from their tags. The index and
		/// name cells, and the set of nodes, stay as CreateObjectListTable left them.
		/// </summary>
		private void UpdateObjectValue()
		{
			// Nothing to update until the tree has been built from a loaded list.
			if (!m_EtherCAT.ECATObjects.ListLoaded || treeListEtherCATObjects.Nodes.Count <= 0)
			{
				return;
			}
			// Nodes holds only top-level entries; their sub-object children are walked one level
			// down.
			foreach (TreeListNode item in treeListEtherCATObjects.Nodes)
			{
				// A node whose tag is missing or of another type keeps its cells unchanged.
				EtherCATObjectInfo objectInfo = item.Tag as EtherCATObjectInfo;
				if (objectInfo != null)
				{
					item.SetValue(Resources.KEYWORD_ECATOBJ_VALUE, objectInfo.ToString());
					if (!objectInfo.HasSubObjects)
					{
						item.SetValue(Resources.KEYWORD_ECATOBJ_HEXVALUE, objectInfo.ToHexString());
					}
				}
				if (!item.HasChildren)
				{
					continue;
				}
				foreach (TreeListNode node in item.Nodes)
				{
					EtherCATSubObjectInfo subObjectInfo = node.Tag as EtherCATSubObjectInfo;
					if (subObjectInfo != null)
					{
						node.SetValue(Resources.KEYWORD_ECATOBJ_VALUE, subObjectInfo.ToString());
						node.SetValue(Resources.KEYWORD_ECATOBJ_HEXVALUE, subObjectInfo.ToHexString());
					}
				}
			}
			// Refitting follows the value updates because new values may be wider or narrower than
			// the previous ones.
			treeListEtherCATObjects.BestFitColumns();
		}

		/// <summary>
		/// Disposes the container that owns the context menu before the base form is disposed.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Creates the tree and its context menu and applies the layout from resources. It also
		/// wires the KeyDown, Opening, Click, Load and FormClosing handlers that the rest of the
		/// class depends on.
		/// </summary>
		private void InitializeComponent()
		{
			components = new Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(SubFormEtherCATObjectList));
			treeListEtherCATObjects = new TreeList();
			contextMenuStripECATObjectList = new ContextMenuStrip(components);
			menuitemECATObjectListRefresh = new ToolStripMenuItem();
			((ISupportInitialize)treeListEtherCATObjects).BeginInit();
			contextMenuStripECATObjectList.SuspendLayout();
			SuspendLayout();
			treeListEtherCATObjects.ContextMenuStrip = contextMenuStripECATObjectList;
			resources.ApplyResources(treeListEtherCATObjects, "treeListEtherCATObjects");
			treeListEtherCATObjects.Name = "treeListEtherCATObjects";
			treeListEtherCATObjects.OptionsSelection.EnableAppearanceFocusedCell = false;
			treeListEtherCATObjects.OptionsSelection.EnableAppearanceFocusedRow = false;
			treeListEtherCATObjects.OptionsView.FocusRectStyle = DrawFocusRectStyle.RowFocus;
			treeListEtherCATObjects.KeyDown += new KeyEventHandler(treeListEtherCATObjects_KeyDown);
			contextMenuStripECATObjectList.Items.AddRange(new ToolStripItem[1] { menuitemECATObjectListRefresh });
			contextMenuStripECATObjectList.Name = "contextMenuStripECATObjectList";
			resources.ApplyResources(contextMenuStripECATObjectList, "contextMenuStripECATObjectList");
			contextMenuStripECATObjectList.Opening += new CancelEventHandler(contextMenuStripECATObjectList_Opening);
			menuitemECATObjectListRefresh.Name = "menuitemECATObjectListRefresh";
			resources.ApplyResources(menuitemECATObjectListRefresh, "menuitemECATObjectListRefresh");
			menuitemECATObjectListRefresh.Click += new EventHandler(menuitemECATObjectListRefresh_Click);
			resources.ApplyResources(this, "$this");
			AutoScaleMode = AutoScaleMode.Dpi;
			Controls.Add(treeListEtherCATObjects);
			base.MinimizeBox = false;
			base.Name = "SubFormEtherCATObjectList";
			ShowIcon = false;
			ShowInTaskbar = false;
			base.FormClosing += new FormClosingEventHandler(SubFormEtherCATObjectList_FormClosing);
			base.Load += new EventHandler(SubFormEtherCATObjectList_Load);
			((ISupportInitialize)treeListEtherCATObjects).EndInit();
			contextMenuStripECATObjectList.ResumeLayout(false);
			ResumeLayout(false);
		}
	}
}
