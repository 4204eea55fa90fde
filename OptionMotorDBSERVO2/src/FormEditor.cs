/*
 * Fills a fixed dialog from either the whole parameter or the chosen bit field, and decides
 * read-only state and the OK button from it. On OK the text is parsed as decimal or 0x-prefixed
 * hex and range-checked, then written by address through the comm link. A bit-field edit first
 * stores the field value, then sends the parent's full value.
 */
using System;
using System.Globalization;
using System.Windows.Forms;

using USB_VCP;
using NetworkModule;
using OptionMotorDBSERVO2.Properties;

namespace OptionMotorDBSERVO2
{
	/// <summary>
	/// Edits one motor DB parameter, or one nested bit field of it, and writes the parameter to
	/// the drive. Closes with DialogResult.OK only when the write succeeded.
	/// </summary>
	public class FormEditor : System.Windows.Forms.Form
	{
		/// <summary>
		/// Link used for the single write on OK; the form does not open or close it.
		/// </summary>
		private readonly IVCPComm m_Comm;
		private readonly MotorDBItem m_Item;
		/// <summary>
		/// Null when the whole parameter is edited; every branch below picks between m_Item and
		/// this field on that test.
		/// </summary>
		private readonly NestMotorDBItem m_NestItem;

		public FormEditor(IVCPComm comm, MotorDBItem item, NestMotorDBItem nestitem)
		{
			InitializeComponent();

			m_Comm = comm;
			m_Item = item;
			m_NestItem = nestitem;

			// a nested row edits its bit field inside the parent's value
			this.Text = (nestitem == null) ? item.Name : item.Name + " - " + nestitem.Name;
			// A bit field is labelled address.offset, so two fields of one address stay apart in
			// the title line.
			labelName.Text = (nestitem == null) ? string.Format("{0} {1}", item.Address, item.Name) : string.Format("{0}.{1} {2}", item.Address, nestitem.Offset, nestitem.Name);
			labelUnit.Text = (nestitem == null) ? item.Unit : nestitem.unit;
			textBoxValue.Text = (nestitem == null) ? item.ToString() : nestitem.ToString();
			textBoxValue.ReadOnly = (nestitem == null) ? item.Readonly : nestitem._readonly;
			// A read-only item leaves no way to confirm; only Cancel or Esc closes the dialog.
			buttonOK.Enabled = !textBoxValue.ReadOnly;
		}

		private void buttonOK_Click(object sender, EventArgs e)
		{
			long value;
			string text = textBoxValue.Text.Trim();
			// HEX parameters show as 0x........, so both forms are taken
			bool bParsed = text.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
				? long.TryParse(text.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value)
				: long.TryParse(text, out value);
			// Example: min 0, max 100: "0x64" parses as hex to 100 and passes, while "150" is
			// refused. With min 0 and max 0 no range applies, so any parsed number passes.
			int min = (m_NestItem == null) ? m_Item.Min : m_NestItem.min;
			int max = (m_NestItem == null) ? m_Item.Max : m_NestItem.max;
			// a range is checked only where the description gives one
			if (bParsed == false || (min < max && (value < min || value > max)))
			{
				MessageBox.Show(Resources.MESSAGE_DRVPARAM_WRONGVALUE, Resources.MSGTITLE_MOTORDB_DOWNLOAD, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			// For a plain item the entered number itself is sent.
			int writeValue = (int)value;
			if (m_NestItem != null)
			{
				m_NestItem.Value = (uint)value;
				// The field is set first so parent_value is read after the change, and the drive
				// gets the whole word at the parent's address.
				writeValue = (int)m_NestItem.parent_value;
			}

			// The address is always the parent item's, also for a bit field.
			if (m_Comm.CmdEx_MotorDBWriteParam(m_Item.Address, writeValue) == false)
			{
				MessageBox.Show(Resources.MESSAGE_DRVPARAM_WRITE_FAIL, Resources.MSGTITLE_MOTORDB_DOWNLOAD, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			// On a failed parse or write the dialog stays open with the text as typed.
			this.DialogResult = DialogResult.OK;
			this.Close();
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.labelName = new System.Windows.Forms.Label();
			this.textBoxValue = new System.Windows.Forms.TextBox();
			this.labelUnit = new System.Windows.Forms.Label();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// labelName
			// 
			this.labelName.Location = new System.Drawing.Point(12, 15);
			this.labelName.Name = "labelName";
			this.labelName.Size = new System.Drawing.Size(300, 20);
			this.labelName.TabIndex = 0;
			// 
			// textBoxValue
			// 
			this.textBoxValue.Location = new System.Drawing.Point(12, 40);
			this.textBoxValue.Name = "textBoxValue";
			this.textBoxValue.Size = new System.Drawing.Size(200, 21);
			this.textBoxValue.TabIndex = 1;
			// 
			// labelUnit
			// 
			this.labelUnit.Location = new System.Drawing.Point(220, 43);
			this.labelUnit.Name = "labelUnit";
			this.labelUnit.Size = new System.Drawing.Size(92, 20);
			this.labelUnit.TabIndex = 2;
			// 
			// buttonOK
			// 
			this.buttonOK.Location = new System.Drawing.Point(136, 75);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(85, 25);
			this.buttonOK.TabIndex = 3;
			this.buttonOK.Text = "OK";
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(227, 75);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(85, 25);
			this.buttonCancel.TabIndex = 4;
			this.buttonCancel.Text = Resources.KEYWORD_BTN_CANCEL;
			// 
			// FormEditor
			// 
			this.AcceptButton = this.buttonOK;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(324, 112);
			this.Controls.Add(this.labelName);
			this.Controls.Add(this.textBoxValue);
			this.Controls.Add(this.labelUnit);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.buttonCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormEditor";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		private System.Windows.Forms.Label labelName;
		private System.Windows.Forms.TextBox textBoxValue;
		private System.Windows.Forms.Label labelUnit;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;
	}
}
