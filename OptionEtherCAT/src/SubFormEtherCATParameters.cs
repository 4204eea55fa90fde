/*
 * Shows the drive's EtherCAT objects that are flagged for saving, with their values and comments,
 * and lets the user edit one object at a time. The form does not read from the drive directly: it
 * queues work on the shared ECATObjects collection of the device's VCPComm_EtherCAT and redraws
 * when that collection raises ObjectValueLoaded, which the constructor subscribes to and
 * FormClosing unsubscribes from. Loading happens in two queued steps: the row list is built first
 * (InitECATObjectListView), then the values are filled in (UpdateObjectValue). The static helpers
 * work without the form: they store or restore parameters on the drive, export or import them as
 * an INI file, and run a firmware update through the device's loader queue.
 */
using NetworkModule;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using USB_VCP;

namespace OptionEtherCAT
{
	public partial class SubFormEtherCATParameters : Form, ISubForm
	{
		/// <summary>
		/// Indexes into each row's SubItems. MAX_VIEWCOL is the column count (4), so a new row gets
		/// MAX_VIEWCOL - 1 = 3 empty sub-items added to the one a ListViewItem already has.
		/// </summary>
		private enum VIEW_COLUMNS
		{
			VIEWCOL_ID = 0,
			VIEWCOL_NAME,
			VIEWCOL_VALUE,
			VIEWCOL_COMMENT,
			MAX_VIEWCOL
		}

		private readonly DevicePOS m_TargetDevice = null;
		private readonly VCPComm_EtherCAT m_EtherCAT = null;

		// 参数表视图对象显示的列标题
		public SubFormEtherCATParameters(DevicePOS device)
		{
			InitializeComponent();
			m_TargetDevice = device;
			// This is a direct cast, so constructing the form for a device whose Network is not a
			// VCPComm_EtherCAT throws here, before any handler is attached.
			m_EtherCAT = (VCPComm_EtherCAT)m_TargetDevice.Network;
			// This handler runs on every value load of the shared collection, including loads
			// started elsewhere. It is detached in FormClosing so that the collection stops
			// calling into a closed form.
			m_EtherCAT.ECATObjects.ObjectValueLoaded += ECATObjects_ObjectValueLoaded;

			// 初始化参数表视图
			// 双缓存式绘图，绘图部分在内存中运行，然后再绘制到屏幕，这样可以有效解决闪烁的问题
			listViewECATSaveObject.GetType().GetProperty("DoubleBuffered", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
											.SetValue(listViewECATSaveObject, true, null);
			listViewECATSaveObject.View = View.Details;
			listViewECATSaveObject.FullRowSelect = true;
			listViewECATSaveObject.GridLines = true;
			listViewECATSaveObject.MultiSelect = false;

			// The order of these headers must match VIEW_COLUMNS, because rows address their cells
			// by those enum values.
			listViewECATSaveObject.Columns.AddRange(new[]
			{
				new ColumnHeader() { Text = Properties.Resources.KEYWORD_ECATOBJ_INDEX },
				new ColumnHeader() { Text = Properties.Resources.KEYWORD_ECATOBJ_NAME },
				new ColumnHeader() { Text = Properties.Resources.KEYWORD_ECATOBJ_VALUE, TextAlign = HorizontalAlignment.Right },
				new ColumnHeader() { Text = Properties.Resources.KEYWORD_ECATOBJ_COMMENT }
			});
		}
		#region Form动作

		// 窗口加载时开始读取数据
		private void SubFormEtherCATParameters_Load(object sender, EventArgs e)
		{
			StartInitialLoading();
		}
		private void SubFormEtherCATParameters_FormClosing(object sender, FormClosingEventArgs e)
		{
			m_EtherCAT.ECATObjects.ObjectValueLoaded -= ECATObjects_ObjectValueLoaded;
		}

		// 打开右键菜单之前，根据当前选择项修改菜单的状态
		private void contextMenuStripECATParam_Opening(object sender, CancelEventArgs e)
		{
			// Edit requires both a connection and exactly one selected row, which is the same
			// condition EditValue checks. Refresh only requires a connection.
			menuitemECATParamEdit.Enabled = (m_TargetDevice.IsConnected() && (listViewECATSaveObject.SelectedItems.Count == 1));
			menuitemECATParamRefresh.Enabled = m_TargetDevice.IsConnected();
		}

		// 右键菜单 - 编辑数据
		private void menuitemECATParamEdit_Click(object sender, EventArgs e)
		{
			EditValue();
		}

		// 右键菜单 - 重新读取数据
		private void menuitemECATParamRefresh_Click(object sender, EventArgs e)
		{
			// This only asks the collection to reload. The grid is updated when ObjectValueLoaded
			// fires and reaches ECATObjects_ObjectValueLoaded.
			m_EtherCAT.ECATObjects.ReloadObjectValue();
		}

		// 在参数表上按回车键或双击鼠标左键时编辑数据
		private void listViewECATSaveObject_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Enter) EditValue();
		}
		private void listViewECATSaveObject_MouseDoubleClick(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left) EditValue();
		}
		private void ECATObjects_ObjectValueLoaded(object sender, EventArgs e)
		{
			// The event can be raised off the UI thread. Invoke runs the update on the UI thread
			// and blocks the raiser until the update finishes.
			if (InvokeRequired)
				Invoke(new Action(delegate () { UpdateObjectValue(); }));
			else UpdateObjectValue();
		}
		#endregion

		#region IForm 类成员

		// 下一个操作开始时呼叫
		public void StartInitialLoading()
		{
			// When connected, both steps are queued in this order so the rows exist before values
			// are written into them. When offline, the list is built at once from whatever the
			// collection already holds, and it returns early if nothing was loaded.
			if (m_TargetDevice.IsConnected())
			{
				m_EtherCAT.ECATObjects.AddLoadingQueueObjectList(InitECATObjectListView);
				m_EtherCAT.ECATObjects.AddLoadingQueueObjectValue(UpdateObjectValue);
			}
			else InitECATObjectListView();
		}
		/// <summary>
		/// Nothing is polled. The view changes only through load events, edits and refresh.
		/// </summary>
		public void CyclicUpdateViewData() { }

		#endregion

		// 创建对象表的对象
		// 根据型号描述中的ECATParameters/Param节点更新对象注释，然后将需要保存的对象加入列表
		private void InitECATObjectListView()
		{
			// Returns without touching the view until the object list has been loaded, so any
			// existing rows stay as they are.
			if (!m_EtherCAT.ECATObjects.ListLoaded) return;
			// 更新列表方针评论
			if (m_TargetDevice.ModelDesc != null && m_TargetDevice.ModelDesc.NetworkFunction != null)
			{
				// For each Param node, "index" is parsed as hex and "sub" as decimal. For example,
				// index="6040" sub="2" gives 0x6040 and 2. A missing attribute makes xindex or
				// xsubindex null, and the resulting exception is caught below, so that node is
				// skipped.
				foreach (XmlNode nonode in m_TargetDevice.ModelDesc.NetworkFunction.SelectNodes("ECATParameters/Param"))
				{
					XmlAttribute xindex = nonode.Attributes["index"];
					XmlAttribute xsubindex = nonode.Attributes["sub"];
					UInt16 sw_index = 0;
					byte sb_subindex = 0;
					try
					{
						sw_index = Convert.ToUInt16(xindex.Value, 16);
						sb_subindex = Convert.ToByte(xsubindex.Value);
					}
					catch (Exception)
					{
						continue;
					}
					EtherCATObjectBase ecatobj = m_EtherCAT.ECATObjects.FindEtherCATObject(sw_index, sb_subindex);
					// Nodes whose index/sub pair is not in the loaded list are ignored.
					if (ecatobj != null)
						ecatobj.LoadComments(nonode);
				}
			}
			// Rows are collected first and added with a single AddRange inside
			// BeginUpdate/EndUpdate, so the view repaints once.
			List<ListViewItem> lvitems = new List<ListViewItem>();
			// 更新列表项目
			listViewECATSaveObject.BeginUpdate();
			listViewECATSaveObject.Items.Clear();
			foreach (var obj in m_EtherCAT.ECATObjects.ObjectsInfo)
			{
				// A parent's row and its sub-object rows are chosen independently. A parent that
				// is not saved can still contribute sub rows.
				if (obj.IsSaving)
				{
					// 此对象不子对象或have子对象, 但直接对象应该处理需要掌握
					ListViewItem lvi = new ListViewItem();
					// The Tag holds the object itself. UpdateObjectValue and EditValue read values
					// back through it.
					lvi.Tag = obj;
					lvi.SubItems.AddRange(Enumerable.Repeat(string.Empty, (int)VIEW_COLUMNS.MAX_VIEWCOL - 1).ToArray());
					lvi.SubItems[(int)VIEW_COLUMNS.VIEWCOL_ID].Text = $"0x{obj.ID:X4}";
					lvi.SubItems[(int)VIEW_COLUMNS.VIEWCOL_NAME].Text = obj.Name;
					lvi.SubItems[(int)VIEW_COLUMNS.VIEWCOL_VALUE].Text = obj.ToString();
					lvi.SubItems[(int)VIEW_COLUMNS.VIEWCOL_COMMENT].Text = obj.GetValueComment();

					lvitems.Add(lvi);
				}

				if (obj.HasSubObjects)
				{
					foreach (var subobj in obj.SubObjects)
					{
						if (subobj.IsSaving)
						{
							ListViewItem lvi = new ListViewItem();
							lvi.Tag = subobj;
							lvi.SubItems.AddRange(Enumerable.Repeat(string.Empty, (int)VIEW_COLUMNS.MAX_VIEWCOL - 1).ToArray());
							// A sub-object row is labelled with its parent. For example, ID 0x6040
							// sub 2 shows "0x6040 Sub 2", and the name shows as "Parent - Child".
							lvi.SubItems[(int)VIEW_COLUMNS.VIEWCOL_ID].Text = $"0x{subobj.ID:X4} Sub {subobj.SubIndex}";
							lvi.SubItems[(int)VIEW_COLUMNS.VIEWCOL_NAME].Text = $"{obj.Name} - {subobj.Name}";
							lvi.SubItems[(int)VIEW_COLUMNS.VIEWCOL_VALUE].Text = subobj.ToString();
							lvi.SubItems[(int)VIEW_COLUMNS.VIEWCOL_COMMENT].Text = subobj.GetValueComment();

							lvitems.Add(lvi);
						}
					}
				}
			}

			listViewECATSaveObject.Items.AddRange(lvitems.ToArray());
			// 随着内容调整大小
			foreach (ColumnHeader columnHeader in listViewECATSaveObject.Columns)
			{
				// ColumnContent fits the cells first. The HeaderSize call then keeps the column at
				// least as wide as its header text.
				columnHeader.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
				columnHeader.AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);
			}
			// With HeaderSize, the last column can stretch to fill the rest of the view, so it is
			// sized back to its content.
			if (listViewECATSaveObject.Columns.Count > 0)
				listViewECATSaveObject.Columns[listViewECATSaveObject.Columns.Count - 1].AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);	// 最后一列自动调节为blank处
			listViewECATSaveObject.EndUpdate();
		}

		// 更新的评论和内容中保存对象视图
		// 对象列表更新稳定，没有添加 / 除掉对象，只更新了对象的价值
		private void UpdateObjectValue()
		{
			if (!m_EtherCAT.ECATObjects.ListLoaded) return;

			// 更新列表项目
			listViewECATSaveObject.BeginUpdate();
			// The index advances only when a row is kept, because RemoveAt shifts later rows down.
			// For example, with rows [A, B, C] where B is not editable: A is kept (i becomes 1), B
			// is removed, and C moves to index 1 and is checked next. Rows whose object is saved
			// but not editable, or no longer exists, are dropped on the first value update.
			for (int i = 0; i < listViewECATSaveObject.Items.Count;)
			{
				EtherCATObjectBase ecatobj = (EtherCATObjectBase)listViewECATSaveObject.Items[i].Tag;
				if (ecatobj != null && ecatobj.IsExist && ecatobj.IsEditable) i++;
				else listViewECATSaveObject.Items.RemoveAt(i);
			}
			// Only the Value and Comment cells change. The ID and Name text stay as built by
			// InitECATObjectListView.
			foreach (ListViewItem item in listViewECATSaveObject.Items)
			{
				EtherCATObjectBase ecatobj = (EtherCATObjectBase)item.Tag;
				if (ecatobj != null)
				{
					item.SubItems[(int)VIEW_COLUMNS.VIEWCOL_VALUE].Text = ecatobj.ToString();
					item.SubItems[(int)VIEW_COLUMNS.VIEWCOL_COMMENT].Text = ecatobj.GetValueComment();
				}
			}
			// 随着内容调整大小
			foreach (ColumnHeader columnHeader in listViewECATSaveObject.Columns)
			{
				columnHeader.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
				columnHeader.AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);
			}
			if (listViewECATSaveObject.Columns.Count > 0)
				listViewECATSaveObject.Columns[listViewECATSaveObject.Columns.Count - 1].AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);	// 最后一列自动调节为blank处
			listViewECATSaveObject.EndUpdate();
		}
		// 即修改对象的值
		private void EditValue()
		{
			if (listViewECATSaveObject.SelectedItems.Count == 1)
			{
				ListViewItem lvi = listViewECATSaveObject.SelectedItems[0];
				EtherCATObjectBase ecatobj = (EtherCATObjectBase)lvi.Tag;
				// Rows whose object is not editable do nothing, whether reached by Enter,
				// double-click or the menu.
				if (ecatobj != null && ecatobj.IsEditable)
				{
					using (FormEditValue dlgedit = new FormEditValue(m_EtherCAT, ecatobj))
					if (dlgedit.ShowDialog() == DialogResult.OK)
					{
						byte[] readdata;
						UInt16 wresult;
						// After the dialog returns OK, the value is read back from the drive
						// instead of being taken from the dialog. The row is updated only when the
						// read succeeds with result code 0; otherwise it keeps its previous text.
						if (m_EtherCAT.Comm.Command_ECAT_ReadObjectBuffer(ecatobj.ID, ecatobj.SubIndex, out readdata, out wresult) && wresult == 0)
						{
							// 更新它价值并且显示是接近
							ecatobj.UpdateValueBuffer(readdata);
							lvi.SubItems[(int)VIEW_COLUMNS.VIEWCOL_VALUE].Text = ecatobj.ToString();
							lvi.SubItems[(int)VIEW_COLUMNS.VIEWCOL_COMMENT].Text = ecatobj.GetValueComment();
						}
					}
				}
			}
		}

		/// <summary>
		///serial端口存储的参数Register來保存參數
		/// </summary>
		/// <param name="device">repeater端口的装置</param>
		public static void ParamSave(DevicePOS device)
		{
			// The `as` cast means a device on a different network type simply does nothing. The
			// other static helpers use the same guard.
			VCPComm_EtherCAT commEthercat = device.Network as VCPComm_EtherCAT;
			if (device.IsConnected() && commEthercat != null)
			{
				if (MessageBox.Show(Properties.Resources.MESSAGE_ECATOBJ_SAVE, Properties.Resources.TITLE_ECATOBJ_SAVE, MessageBoxButtons.YesNo) == DialogResult.Yes)
				{
					UInt16 wresult;
					// Writes the four ASCII bytes "save" to object 0x1010 sub 1. A message appears
					// only when the exchange itself completes; a result code of 0 means done and
					// any other code means failed.
					byte[] data = new byte[] { (byte)'s', (byte)'a', (byte)'v', (byte)'e' };
					if (commEthercat.Comm.Command_ECAT_WriteObjectBuffer(0x1010, 1, data, (UInt16)data.Length, out wresult, 1000))
					{
						if (wresult == 0) MessageBox.Show(Properties.Resources.MESSAGE_ECATOBJ_SAVE_DONE);
						else MessageBox.Show(Properties.Resources.MESSAGE_ECATOBJ_SAVE_FAIL);
					}
				}
			}
		}
		/// <summary>
		/// serial端口参数初始化
		/// </summary>
		/// <param name="device">repeater端口的装置</param>
		public static void ParamSetToDefault(DevicePOS device)
		{
			VCPComm_EtherCAT commEthercat = device.Network as VCPComm_EtherCAT;
			if (device.IsConnected() && commEthercat != null)
			{
				if (MessageBox.Show(Properties.Resources.MESSAGE_ECATOBJ_DEFAULT, Properties.Resources.TITLE_ECATOBJ_DEFAULT, MessageBoxButtons.YesNo) == DialogResult.Yes)
				{
					UInt16 wresult;
					// Writes the four ASCII bytes "load" to object 0x1011 sub 1. The outcome is
					// reported the same way as in ParamSave.
					byte[] data = new byte[] { (byte)'l', (byte)'o', (byte)'a', (byte)'d' };
					if (commEthercat.Comm.Command_ECAT_WriteObjectBuffer(0x1011, 1, data, (UInt16)data.Length, out wresult, 1000))
					{
						if (wresult == 0) MessageBox.Show(Properties.Resources.MESSAGE_ECATOBJ_DEFAULT_DONE);
						else MessageBox.Show(Properties.Resources.MESSAGE_ECATOBJ_DEFAULT_FAIL);
					}
				}
			}
		}

		/// <summary>
		///serial端口保存参数文档
		/// </summary>
		/// <param name="device">repeater端口的装置</param>
		public static void ParamExport(DevicePOS device)
		{
			VCPComm_EtherCAT commEthercat = device.Network as VCPComm_EtherCAT;
			if (device.IsConnected() && commEthercat != null)
			{
				SaveFileDialog dlgsave = new SaveFileDialog();
				dlgsave.Filter = Properties.Resources.KEYWORD_LOADPARAMFILE_FILTER;
				// AddExtension appends the filter's extension when the user types a name without
				// one.
				dlgsave.AddExtension = true;
				dlgsave.RestoreDirectory = true;
				if (dlgsave.ShowDialog() == DialogResult.OK)
				{
					// The export uses the values the collection currently holds in memory; it does
					// not read them from the drive again.
					SaveToFile(commEthercat, dlgsave.FileName);
				}
				dlgsave.Dispose();
			}
		}
		/// <summary>
		///serial端口参数文档输入
		/// </summary>
		/// <param name="device">repeater端口的装置</param>
		public static void ParamImport(DevicePOS device)
		{
			VCPComm_EtherCAT commEthercat = device.Network as VCPComm_EtherCAT;
			if (device.IsConnected() && commEthercat != null)
			{
				OpenFileDialog dlgopen = new OpenFileDialog();
				dlgopen.Filter = Properties.Resources.KEYWORD_LOADPARAMFILE_FILTER;
				if (dlgopen.ShowDialog() == DialogResult.OK)
				{
					// The current model description is passed so the file can be checked against
					// the connected drive before anything is written.
					LoadFromFile(commEthercat, device.ModelDesc, dlgopen.FileName);
				}
				dlgopen.Dispose();
			}
		}

		/// <summary>
		/// Writes a chosen .efw file to the drive through DevicePOS.WorkFirmwareUpdate, run as a
		/// loader job, then shows the message for its FWUPDATE_RESULT. A job that ends without a
		/// result (cancelled when the drive disconnects) shows the cancel message.
		/// </summary>
		public static void FirmwareUpdate(DevicePOS device)
		{
			if (device.IsConnected())
			{
				OpenFileDialog dlgopen = new OpenFileDialog();
				dlgopen.Filter = Properties.Resources.KEYWORD_FWFILE_FILTER;
				dlgopen.Title = Properties.Resources.TITLE_FWUPDATE;
				if (dlgopen.ShowDialog() == DialogResult.OK)
				{
					device.FirmwareFileName = dlgopen.FileName;
					// The work lambda and the completion lambda share this captured variable. The
					// work lambda stores e.Result in it, and the completion lambda reads it
					// afterwards.
					object result = null;
					device.DataLoaderMng.AddLoadingQueue(new DataLoader((sender, e) => { device.WorkFirmwareUpdate(sender, e); result = e.Result; }), () =>
					{
						string msg;
						// The `as` conversion yields null when no result was stored or the result
						// is not a FWUPDATE_RESULT, and that case falls to the cancel message.
						switch (result as FWUPDATE_RESULT?)
						{
							case FWUPDATE_RESULT.RESULT_SUCCESS: msg = Properties.Resources.MESSAGE_FWUPDATE_SUCCESS; break;
							case FWUPDATE_RESULT.RESULT_SUCCESS_REBOOT: msg = Properties.Resources.MESSAGE_FWUPDATE_SUCCESS_REBOOT; break;
							case FWUPDATE_RESULT.RESULT_ERR_FILENOTEXIST: msg = Properties.Resources.MESSAGE_FWUPDATE_FAIL_FILENOTEXIST; break;
							case FWUPDATE_RESULT.RESULT_ERR_FILEACCESS: msg = Properties.Resources.MESSAGE_FWUPDATE_FAIL_FILEACCESS; break;
							case FWUPDATE_RESULT.RESULT_ERR_FILECHECKSUM: msg = Properties.Resources.MESSAGE_FWUPDATE_FAIL_FILECHECKSUM; break;
							case FWUPDATE_RESULT.RESULT_ERR_NOTMATCH: msg = Properties.Resources.MESSAGE_FWUPDATE_FAIL_NOTMATCH; break;
							case FWUPDATE_RESULT.RESULT_ERR_ROMAREA: msg = Properties.Resources.MESSAGE_FWUPDATE_FAIL_ROMAREA; break;
							case FWUPDATE_RESULT.RESULT_ERR_COMM: msg = Properties.Resources.MESSAGE_FWUPDATE_FAIL_COMM; break;
							default: msg = Properties.Resources.MESSAGE_FWUPDATE_CANCEL; break;
						}
						MessageBox.Show(msg, Properties.Resources.TITLE_FWUPDATE);
					});
				}
				dlgopen.Dispose();
			}
		}

		// 保存参数文档
		private static bool SaveToFile(VCPComm_EtherCAT commEthercat, string sfilename)
		{
			IniFile settings = new IniFile(sfilename);
			string sKeyName;

			EtherCATObjectInfo objModel = commEthercat.ECATObjects.FindEtherCATObject(0x1008);
			EtherCATObjectInfo objSWVersion = commEthercat.ECATObjects.FindEtherCATObject(0x100A);
			EtherCATObjectInfo objMotorNo = commEthercat.ECATObjects.FindEtherCATObject(0x200A);

			// The file is emptied first, so keys from an earlier export do not survive.
			settings.ClearAll();

			// Model and Version are taken from objects 0x1008 and 0x100A. LoadFromFile later
			// compares these same values when importing.
			settings.SetString("Info", "Model", objModel.ToString());
			settings.SetString("Info", "Version", objSWVersion.ToString());
			// Motor No is written only when the drive has object 0x200A.
			if (objMotorNo != null) settings.SetString("Info", "Motor No", objMotorNo.ToString());
			settings.SetString("Info", "Date", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
			foreach (EtherCATObjectInfo eoi in commEthercat.ECATObjects.ObjectsInfo)
			{
				if (eoi.IsSaving)
				{
					// The key is the 4-digit hex ID followed by the 2-digit hex low byte of the
					// sub-index. For example, ID 0x6040 with sub 0x11 gives "0x604011", and sub 0
					// gives "0x604000". Parents use their own SubIndex in the same format.
					sKeyName = string.Format("0x{0:X04}{1:X02}", eoi.ID, (eoi.SubIndex & 0xff));
					settings.SetString("Parameter", sKeyName, eoi.ToString());
				}
				if (eoi.HasSubObjects)
				{
					foreach (EtherCATSubObjectInfo esoi in eoi.SubObjects)
					{
						if (esoi.IsSaving)
						{
							sKeyName = string.Format("0x{0:X04}{1:X02}", esoi.ID, (esoi.SubIndex & 0xff));
							settings.SetString("Parameter", sKeyName, esoi.ToString());
						}
					}
				}
			}

			MessageBox.Show(Properties.Resources.MESSAGE_SAVEPARAMFILE_DONE);
			// Returns true in every path that reaches this point.
			return true;
		}

		// 参数表文档下载
		private static bool LoadFromFile(VCPComm_EtherCAT commEthercat, ModelDescription currModelDesc, string sfilename)
		{
			IniFile settings = new IniFile(sfilename);
			EtherCATObjectInfo objModel = commEthercat.ECATObjects.FindEtherCATObject(0x1008);
			string modelname = settings.GetString("Info", "Model");
			// 确认价值文档包含了对象信息
			string sSectionParam = "Parameter";
			// The file must contain both the Parameter and Info sections before any checks are
			// made against the drive.
			if (!settings.FindSection(sSectionParam) || !settings.FindSection("Info"))
			{
				MessageBox.Show(Properties.Resources.MESSAGE_LOADPARAMFILE_WRONG_FILE, Properties.Resources.TITLE_ECATOBJ_LOAD, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}
			// 已保存文字和比较模型名期间模型文字
			if (!modelname.Equals(objModel.ToString(), StringComparison.CurrentCultureIgnoreCase))
			{
				MessageBox.Show(Properties.Resources.MESSAGE_LOADPARAMFILE_DIFF_MODEL, Properties.Resources.TITLE_ECATOBJ_LOAD, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}
			// 获取当前模型信息描述文档，比较模型号和软件版本
			string sKeyNameTemp, sValueTemp, sCommName;
			UInt16 wresult;
			bool isErrorFlag = false;

			// Looks up the description for the file's model and version, then compares its
			// ProductCode with the connected drive's. A difference in software version only
			// triggers a Yes/No warning, and answering No stops the import before any write.
			ModelDescription targetModelDesc = ModelDescription.FindModelDesc(
				new ModelDescCompare
				{
					network = "EtherCAT",
					devicename = modelname,
					swver = VCPComm_EtherCAT.ConvertVersionToArray(settings.GetString("Info", "Version"))
				}
			);
			// 比较模型号
			if (targetModelDesc.ProductCode != currModelDesc.ProductCode)
			{
				MessageBox.Show(Properties.Resources.MESSAGE_LOADPARAMFILE_DIFF_MODEL, Properties.Resources.TITLE_ECATOBJ_LOAD, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}
			// 比较软件版本
			if (!targetModelDesc.SWVersion.Equals(currModelDesc.SWVersion) &&
				MessageBox.Show(Properties.Resources.MESSAGE_LOADPARAMFILE_DIFF_VERSION, Properties.Resources.TITLE_ECATOBJ_LOAD, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
				return false;
			// 做为在一个一对象保存优化参数
			wresult = 0;
			isErrorFlag = false;
			// Objects are written in list order. An object whose key is missing from the file is
			// skipped. Any failure shows a message and returns, and objects already written before
			// it stay written.
			foreach (var cbobj in commEthercat.ECATObjects.ObjectsInfo)
			{
				if (cbobj.IsSaving)
				{
					sKeyNameTemp = string.Format("0x{0:X04}{1:X02}", cbobj.ID, (cbobj.SubIndex & 0xff));
					sCommName = string.Format("Object 0x{0:X4}", cbobj.ID);
					if (settings.FindValue(sSectionParam, sKeyNameTemp))
					{
						//设置一个目标
						sValueTemp = settings.GetString(sSectionParam, sKeyNameTemp);
						// SetValue parses the file text into the object's buffer, which is then
						// written using its Length. If SetValue returns false, the import aborts
						// with the conversion message.
						if (cbobj.SetValue(sValueTemp))
						{
							// A parent write that completes with a non-zero result code aborts at
							// once, with the text from FormEditValue.ConvertEtherCATResultMsg.
							if (commEthercat.Comm.Command_ECAT_WriteObjectBuffer(
								cbobj.ID, cbobj.SubIndex, cbobj.buffer, cbobj.Length, out wresult, 50))
							{
								// 继电器检验标准值
								if (wresult != 0)
								{
									string sresult = FormEditValue.ConvertEtherCATResultMsg(wresult);
									MessageBox.Show(string.Format(Properties.Resources.MESSAGE_LOADPARAMFILE_WRITE_FAIL, sCommName, sresult), Properties.Resources.TITLE_ECATOBJ_LOAD, MessageBoxButtons.OK, MessageBoxIcon.Error);
									return false;
								}
							}
							else
							{
								MessageBox.Show(Properties.Resources.MESSAGE_LOADPARAMFILE_COMM_FAIL, Properties.Resources.TITLE_ECATOBJ_LOAD, MessageBoxButtons.OK, MessageBoxIcon.Error);
								return false;
							}
						}
						else
						{
							MessageBox.Show(string.Format(Properties.Resources.MESSAGE_LOADPARAMFILE_CONVERT_FAIL, sCommName), Properties.Resources.TITLE_ECATOBJ_LOAD, MessageBoxButtons.OK, MessageBoxIcon.Error);
							return false;
						}
					}
				}

				if (cbobj.HasSubObjects)
				{
					// The flag is reset for each parent, so a retry pass covers only the
					// sub-objects of the parent being processed.
					isErrorFlag = false;
					// 做为一个编的目标参数保存第一个目标
					foreach (var cbsobj in cbobj.SubObjects)
					{
						if (cbsobj.IsSaving)
						{
							sKeyNameTemp = string.Format("0x{0:X04}{1:X02}", cbsobj.ID, (cbsobj.SubIndex & 0xff));
							sCommName = string.Format("Object 0x{0:X4} subindex {1}", cbsobj.ID, cbsobj.SubIndex);
							if (settings.FindValue(sSectionParam, sKeyNameTemp))
							{
								sValueTemp = settings.GetString(sSectionParam, sKeyNameTemp);
								if (cbsobj.SetValue(sValueTemp))
								{
									if (commEthercat.Comm.Command_ECAT_WriteObjectBuffer(
										cbsobj.ID, cbsobj.SubIndex, cbsobj.buffer, cbsobj.Length, out wresult, 50))
									{
										// 返回值不为0时设置isErrorFlag，稍后再写一次
										if (wresult != 0) isErrorFlag = true;
									}
									else
									{
										MessageBox.Show(Properties.Resources.MESSAGE_LOADPARAMFILE_COMM_FAIL, Properties.Resources.TITLE_ECATOBJ_LOAD, MessageBoxButtons.OK, MessageBoxIcon.Error);
										return false;
									}
								}
								else
								{
									MessageBox.Show(string.Format(Properties.Resources.MESSAGE_LOADPARAMFILE_CONVERT_FAIL, sCommName), Properties.Resources.TITLE_ECATOBJ_LOAD, MessageBoxButtons.OK, MessageBoxIcon.Error);
									return false;
								}
							}
						}
					}
					// 编一个子对象时，我再保存目标参数。所有复数的子对象应当还是传递SUB0对象或其判定值中子0对对象。 但是目标参数值不写入SUB0。 因此，我做的Parameter的目标参数最后再保存编将所有子对象出给予标准后。
					if (isErrorFlag)
					{
						// On the second pass every saved sub-object of this parent found in the
						// file is written again, including ones that already succeeded. Any
						// non-zero result code now aborts the import.
						foreach (var cbsobj in cbobj.SubObjects)
						{
							if (cbsobj.IsSaving)
							{
								sKeyNameTemp = string.Format("0x{0:X04}{1:X02}", cbsobj.ID, (cbsobj.SubIndex & 0xff));
								sCommName = string.Format("Object 0x{0:X4} subindex {1}", cbsobj.ID, cbsobj.SubIndex);
								if (!settings.FindValue(sSectionParam, sKeyNameTemp)) continue;
								sValueTemp = settings.GetString(sSectionParam, sKeyNameTemp);
								if (cbsobj.SetValue(sValueTemp))
								{
									if (commEthercat.Comm.Command_ECAT_WriteObjectBuffer(
										cbsobj.ID, cbsobj.SubIndex, cbsobj.buffer, cbsobj.Length, out wresult, 50))
									{
										// 继电器检验的标准值 0 - 联系+失败
										if (wresult != 0)
										{
											string sresult = FormEditValue.ConvertEtherCATResultMsg(wresult);
											MessageBox.Show(string.Format(Properties.Resources.MESSAGE_LOADPARAMFILE_WRITE_FAIL, sCommName, sresult), Properties.Resources.TITLE_ECATOBJ_LOAD, MessageBoxButtons.OK, MessageBoxIcon.Error);
											return false;
										}
									}
									else
									{
										MessageBox.Show(Properties.Resources.MESSAGE_LOADPARAMFILE_COMM_FAIL, Properties.Resources.TITLE_ECATOBJ_LOAD, MessageBoxButtons.OK, MessageBoxIcon.Error);
										return false;
									}
								}
								else
								{
									MessageBox.Show(string.Format(Properties.Resources.MESSAGE_LOADPARAMFILE_CONVERT_FAIL, sCommName), Properties.Resources.TITLE_ECATOBJ_LOAD, MessageBoxButtons.OK, MessageBoxIcon.Error);
									return false;
								}
							}
						}
					}
				}
			}

			// Reloading makes ObjectValueLoaded fire, so an open parameter form shows the newly
			// written values.
			commEthercat.ECATObjects.ReloadObjectValue();
			MessageBox.Show(Properties.Resources.MESSAGE_LOADPARAMFILE_DONE, Properties.Resources.TITLE_ECATOBJ_LOAD);
			return true;
		}
	}
}
