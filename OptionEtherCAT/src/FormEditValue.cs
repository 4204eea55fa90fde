/*
 * Dialog that edits one EtherCAT object value and writes it to the device. The constructor shows
 * the current value and, for value-list objects, fills the combo with choices. Each text change or
 * selection reparses the combo text with GetValue and enables or disables Write. On Write, the
 * parsed value is stored into the object with SetValue and its buffer is sent. The dialog closes
 * with OK only when the device reports result 0.
 */
using System;
using System.Windows.Forms;
using System.Globalization;
using System.Collections.Generic;

using USB_VCP;
using NetworkModule;

namespace OptionEtherCAT
{
    public partial class FormEditValue : Form
    {
        #region variable

        private readonly VCPComm_EtherCAT m_EtherCAT = null;
        private readonly EtherCATObjectBase m_objinfo = null;

        #endregion

        #region constructor

        /// <summary>
        /// The current value is shown and pre-filled as the editable text. For objects with a value list, each
        /// choice is listed as "key: comment", the form GetValue cuts at ':'.
        /// </summary>
        public FormEditValue(VCPComm_EtherCAT comm, EtherCATObjectBase objinfo)
        {
            InitializeComponent();

            m_EtherCAT = comm;
            m_objinfo = objinfo;

            this.Text = objinfo.DetailName;
            // The current value also becomes the starting edit text, so the user can change it in
            // place.
            this.labelCurrentValue.Text = this.comboBoxNewValue.Text = objinfo.ToString();

            // Only COMMENT_TYPE.VALUE adds choices. Other types leave the list empty and accept
            // typed values only.
            switch (objinfo.CommentType)
            {
                case COMMENT_TYPE.VALUE:
                    {
                        List<int> keys = objinfo.GetKeyList();
                        List<string> comments = new List<string>();
                        foreach (int key in keys)
                        {
                            comments.Add(string.Format("{0}: {1}", key, objinfo.GetValueComment(key)));
                        }
                        this.comboBoxNewValue.Items.AddRange(comments.ToArray());
                    }
                    break;
            }
        }
        #endregion

        #region event callback

        private void FormEditValue_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                DialogResult = DialogResult.Cancel;
            }
        }

        /// <summary>
        /// Wired to both TextUpdate and SelectedIndexChanged, so typing and picking from the list
        /// both recheck the text.
        /// </summary>
        private void comboBoxNewValue_TextUpdate(object sender, EventArgs e)
        {
            this.buttonWrite.Enabled = this.GetValue(out _);
        }

        private void buttonWrite_Click(object sender, EventArgs e)
        {
            if (this.GetValue(out int newvalue) == false) { return; }

            // SetValue runs before the write; if it returns false, nothing is sent. Otherwise the
            // object's buffer and Length carry the encoded value to
            // Command_ECAT_WriteObjectBuffer.
            if (m_objinfo.SetValue(newvalue) == false) { return; }

            // A true return means the exchange completed, and result then holds the device's code.
            // Only 0 counts as success.
            if (m_EtherCAT.Comm.Command_ECAT_WriteObjectBuffer(m_objinfo.ID, m_objinfo.SubIndex, m_objinfo.buffer, m_objinfo.Length, out ushort result, 50) == true)
            {
                if (result == (ushort)0)
                {
                    this.DialogResult = DialogResult.OK;
                }
                else
                {
                    MessageBox.Show(ConvertEtherCATResultMsg(result), Properties.Resources.TITLE_ECATOBJ_WRITE,
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            else
            {
                MessageBox.Show(Properties.Resources.MESSAGE_ECATOBJ_WRITE_COMM_FAIL, Properties.Resources.TITLE_ECATOBJ_WRITE,
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        #endregion

        #region method

        /// <summary>
        /// Parses the combo text in a fixed order. It cuts at the first ':', then tries a lowercase
        /// "0x" prefix as invariant hex, then the object's key lookup, then plain decimal. For
        /// example, "0x1F" gives 31 and "12: text" is parsed as "12". An empty text, or one
        /// starting with ':', returns false with value 0. "0X1F" skips the hex branch.
        /// </summary>
        private bool GetValue(out int value)
        {
            string sText = this.comboBoxNewValue.Text;
            bool isvalid = false;
            value = 0;

            //입력값에 이름이 같이 있으면 이름을 제외한 값만 추출
            int pos_comment = sText.IndexOf(':');
            if (pos_comment >= 0)
            {
                sText = sText.Substring(0, pos_comment);
            }

            if (sText.Length > 0) //not empty string
            {
                //0x로 시작할 경우 16진수값
                if (sText.StartsWith("0x"))
                {
                    isvalid = int.TryParse(sText.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture,
                                    out value);
                }
                else
                {
                    isvalid = m_objinfo.GetKey(sText, out value);
                    if (isvalid == false)
                    {
                        isvalid = int.TryParse(sText, out value);
                    }
                }
            }

            return isvalid;
        }

        /// <summary>
        /// Maps the listed device result codes to messages. Any other code gets the generic failure
        /// message with the code in decimal, so 0x20 shows "(32)". It is public static so other
        /// forms can call it.
        /// </summary>
        public static string ConvertEtherCATResultMsg(ushort result)
        {
            string resultMsg;
            switch (result)
            {
                case 0x08:  resultMsg = Properties.Resources.MESSAGE_ECATOBJ_WRITE_OBJECT_NOT_EXIST; break;
                case 0x11:  resultMsg = Properties.Resources.MESSAGE_ECATOBJ_WRITE_SUBINDEX_NOT_EXIST; break;
                case 0x12:  resultMsg = Properties.Resources.MESSAGE_ECATOBJ_WRITE_VALUE_EXCEED; break;
                case 0x13:  resultMsg = Properties.Resources.MESSAGE_ECATOBJ_WRITE_TOO_BIG; break;
                case 0x14:  resultMsg = Properties.Resources.MESSAGE_ECATOBJ_WRITE_TOO_SMALL; break;
                case 0x16:  resultMsg = Properties.Resources.MESSAGE_ECATOBJ_WRITE_MIN_MAX_ERROR; break;
                case 0x19:  resultMsg = Properties.Resources.MESSAGE_ECATOBJ_WRITE_LOCAL_ERROR; break;
                default:    resultMsg = string.Format("{0} ({1})", Properties.Resources.MESSAGE_ECATOBJ_WRITE_FAIL, result); break;
            }

            return resultMsg;
        }
        #endregion
    }
}
