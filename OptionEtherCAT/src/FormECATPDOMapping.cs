/*
 * Shows which PDO mapping objects a connected EtherCAT device has assigned for sending and
 * receiving, each in its own list view. The constructor sets up four columns per list and a
 * placeholder count row of "0". On Load, StartInitialLoading either queues object reads and passes
 * InitECATPDOMappingList as the value-loading callback, or builds the tables at once from the
 * objects already held. InitECATPDOMappingList reads sub-index 1 of each assign object. Only when
 * that index falls in the matching mapping range does UpdatePDOMapTable replace the list's rows
 * with the decoded mapping entries.
 */
using System;
using System.Windows.Forms;

using System.Linq;
using USB_VCP;
using NetworkModule;

namespace OptionEtherCAT
{
    public partial class FormECATPDOMapping : Form
    {
        /// <summary>
        /// Column positions, used as sub-item indexes in every row: COL_NO 0, COL_INDEX 1,
        /// COL_LENGTH 2, COL_NAME 3, and MAX_COLS 4.
        /// </summary>
        private enum COLUMNS
        {
            COL_NO = 0,
            COL_INDEX, COL_LENGTH, COL_NAME,
            MAX_COLS
        }

        #region variable

        /// <summary>
        /// The device the form was opened for. Its Network must be a VCPComm_EtherCAT, or the cast
        /// in the constructor throws InvalidCastException.
        /// </summary>
        private readonly DevicePOS m_TargetDevice = null;
        private readonly VCPComm_EtherCAT m_EtherCAT = null;

        #endregion

        #region constructor

        public FormECATPDOMapping(DevicePOS device)
        {
            InitializeComponent();

            m_TargetDevice = device;
            m_EtherCAT = (VCPComm_EtherCAT)m_TargetDevice.Network;

            // The first column has empty header text because it holds the row number, or the count
            // label on the first row. Both lists get the same four columns.
            listViewTxPDO.Columns.AddRange(new ColumnHeader[]
            {
                new ColumnHeader { Text = ""                                              },
                new ColumnHeader { Text = Properties.Resources.KEYWORD_ECATOBJ_INDEX      },
                new ColumnHeader { Text = Properties.Resources.KEYWORD_ECATOBJ_LENGTH     },
                new ColumnHeader { Text = Properties.Resources.KEYWORD_ECATOBJ_NAME       },
            });

            listViewRxPDO.Columns.AddRange(new ColumnHeader[]
            {
                new ColumnHeader { Text = ""                                              },
                new ColumnHeader { Text = Properties.Resources.KEYWORD_ECATOBJ_INDEX      },
                new ColumnHeader { Text = Properties.Resources.KEYWORD_ECATOBJ_LENGTH     },
                new ColumnHeader { Text = Properties.Resources.KEYWORD_ECATOBJ_NAME       },
            });

            // Placeholder count row of "0", so each list shows something before any loading.
            // UpdatePDOMapTable clears it when it runs for that list.
            ListViewItem item_tx = new ListViewItem();
            item_tx.SubItems.AddRange(Enumerable.Repeat(string.Empty, listViewTxPDO.Columns.Count).ToArray());
            item_tx.SubItems[(int)COLUMNS.COL_NO].Text = Properties.Resources.KEYWORD_ECATOBJ_PDOCOUNT;
            item_tx.SubItems[(int)COLUMNS.COL_INDEX].Text = "0";
            listViewTxPDO.Items.Add(item_tx);

            ListViewItem item_rx = new ListViewItem();
            item_rx.SubItems.AddRange(Enumerable.Repeat(string.Empty, listViewTxPDO.Columns.Count).ToArray());
            item_rx.SubItems[(int)COLUMNS.COL_NO].Text = Properties.Resources.KEYWORD_ECATOBJ_PDOCOUNT;
            item_rx.SubItems[(int)COLUMNS.COL_INDEX].Text = "0";
            listViewRxPDO.Items.Add(item_rx);
        }

        #endregion

        #region event callback

        private void FormECATPDOMapping_Load(object sender, EventArgs e)
        {
            StartInitialLoading();
        }

        /// <summary>
        /// KeyPreview is set, so Escape reaches the form even while a list view has focus. Setting
        /// DialogResult closes the form when it was shown with ShowDialog.
        /// </summary>
        private void FormECATPDOMapping_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                DialogResult = DialogResult.Cancel;
            }
        }

        #endregion

        #region method

        public void StartInitialLoading()
        {
            // The object list is queued before the values, and only the value entry gets the
            // callback. Offline, the tables are built from whatever ECATObjects already holds. A
            // list whose assign object is not found keeps its placeholder row.
            if (m_TargetDevice.IsConnected())
            {
                //Object List
                m_EtherCAT.ECATObjects.AddLoadingQueueObjectList(null);

                //Object Values
                m_EtherCAT.ECATObjects.AddLoadingQueueObjectValue(InitECATPDOMappingList);
            }
            else
            {
                InitECATPDOMappingList();
            }
        }

        private void InitECATPDOMappingList()
        {
            // These are the CoE assign objects: 0x1C12 lists the receive PDOs and 0x1C13 the
            // transmit PDOs. Only sub-index 1, the first assigned PDO, is shown.
            const ushort INDEX_RX = 0x1C12;
            const ushort INDEX_TX = 0x1C13;

            EtherCATObjectBase ecatobj;

            ushort id_pdo_count_assigned;
            ecatobj = m_EtherCAT.ECATObjects.FindEtherCATObject(INDEX_TX, 1);
            // The label shows the assigned index even when it is out of range. The table is
            // rebuilt only for 0x1A00–0x1BFF, the transmit mapping range: 0x1A00 passes, while
            // 0x1600 leaves the placeholder row.
            if (ecatobj != null && ecatobj.ECATDataType == ECAT_DATA_TYPE.ECAT_UINT)
            {
                id_pdo_count_assigned = (ushort)ecatobj.Value();
                this.labelTxPDOAssign.Text = string.Format("0x{0:X4}", id_pdo_count_assigned);
                if (id_pdo_count_assigned >= 0x1A00 && id_pdo_count_assigned < 0x1C00)
                {
                    UpdatePDOMapTable(this.listViewTxPDO, id_pdo_count_assigned);
                }
            }

            ecatobj = null;
            ecatobj = m_EtherCAT.ECATObjects.FindEtherCATObject(INDEX_RX, 1);
            // The receive side uses the 0x1600–0x17FF range instead.
            if (ecatobj != null && ecatobj.ECATDataType == ECAT_DATA_TYPE.ECAT_UINT)
            {
                id_pdo_count_assigned = (ushort)ecatobj.Value();
                this.labelRxPDOAssign.Text = string.Format("0x{0:X4}", id_pdo_count_assigned);
                if (id_pdo_count_assigned >= 0x1600 && id_pdo_count_assigned < 0x1800)
                {
                    UpdatePDOMapTable(this.listViewRxPDO, id_pdo_count_assigned);
                }
            }
        }

        /// <summary>
        /// Rebuilds one list in two parts. The first row holds the entry count, read from the
        /// mapping object's single-index lookup, which must be USINT. Then comes one row per
        /// sub-index from 1 to that count. A missing object or any other type leaves a single
        /// "(READ ERROR!)" row.
        /// </summary>
        private void UpdatePDOMapTable(ListView lstviewTarget, ushort idPDOAssigned)
        {
            // BeginUpdate and EndUpdate bracket both branches, so the list repaints once at the
            // end.
            lstviewTarget.BeginUpdate();
            lstviewTarget.Items.Clear();

            EtherCATObjectInfo ecatobj_pdo_count = m_EtherCAT.ECATObjects.FindEtherCATObject(idPDOAssigned);
            if (ecatobj_pdo_count != null && ecatobj_pdo_count.ECATDataType == ECAT_DATA_TYPE.ECAT_USINT)
            {
                byte pdocount = (byte)ecatobj_pdo_count.Value();

                ListViewItem item = new ListViewItem();
                item.SubItems.AddRange(Enumerable.Repeat(string.Empty, lstviewTarget.Columns.Count).ToArray());
                item.SubItems[(int)COLUMNS.COL_NO].Text = Properties.Resources.KEYWORD_ECATOBJ_PDOCOUNT;
                item.SubItems[(int)COLUMNS.COL_INDEX].Text = pdocount.ToString();
                lstviewTarget.Items.Add(item);

                // With a count of 0, only the count row is added.
                for (byte iSub = 1; iSub <= pdocount; iSub++)
                {
                    EtherCATObjectBase ecatobj_mapping = m_EtherCAT.ECATObjects.FindEtherCATObject(idPDOAssigned, iSub);

                    ListViewItem item_map = new ListViewItem();
                    item_map.SubItems.AddRange(Enumerable.Repeat(string.Empty, lstviewTarget.Columns.Count).ToArray());
                    item_map.SubItems[(int)COLUMNS.COL_NO].Text = iSub.ToString();

                    if (ecatobj_mapping != null)
                    {
                        // Each entry's buffer is read as four bytes: byte 0 is the bit length,
                        // byte 1 the target sub-index, and bytes 2–3 the target index, low byte
                        // first. For example, {0x20, 0x01, 0x34, 0x12} gives "0x1234 Sub 1" and
                        // "32 bit".
                        byte bit_length = ecatobj_mapping.buffer[0];
                        byte subindex_target = ecatobj_mapping.buffer[1];
                        ushort target_index = (ushort)(ecatobj_mapping.buffer[3] << 8 | ecatobj_mapping.buffer[2]);

                        // A target sub-index of 0 is shown without the "Sub" suffix.
                        if (subindex_target == 0)
                        {
                            item_map.SubItems[(int)COLUMNS.COL_INDEX].Text = string.Format("0x{0:X4}", target_index);
                        }
                        else
                        {
                            item_map.SubItems[(int)COLUMNS.COL_INDEX].Text = string.Format("0x{0:X4} Sub {1}", target_index, subindex_target);
                        }

                        item_map.SubItems[(int)COLUMNS.COL_LENGTH].Text = string.Format("{0} bit", bit_length);

                        // The name column is filled only when the target object is known locally.
                        // Otherwise it stays empty, while index and length are still shown.
                        EtherCATObjectBase ecatobj_target = m_EtherCAT.ECATObjects.FindEtherCATObject(target_index, subindex_target);
                        if (ecatobj_target != null)
                        {
                            item_map.SubItems[(int)COLUMNS.COL_NAME].Text = ecatobj_target.Name;
                        }
                    }
                    else
                    {
                        // An entry that cannot be found is flagged only in the name column; its
                        // index and length stay empty.
                        item_map.SubItems[(int)COLUMNS.COL_NAME].Text = "(READ ERROR!)";
                    }

                    lstviewTarget.Items.Add(item_map);
                }

                // Runs after all rows are added, so the widths fit the decoded text. It runs only
                // on the success path.
                foreach (ColumnHeader col in lstviewTarget.Columns)
                {
                    col.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
                    col.AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);
                }
            }
            else
            {
                lstviewTarget.Items.Add("(READ ERROR!)");
            }

            lstviewTarget.EndUpdate();
        }

        #endregion
    }
}
