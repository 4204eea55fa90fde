/*
 * Loads the encoder settings into its own MotorDBSERVO2 when the form loads, shows them as a
 * mechanism choice and two numbers, and writes them back on Write. A failed load leaves Write
 * disabled, so nothing read only partly can be sent. Write parses both numbers as unsigned, checks
 * the combination with IsEncoderResolutionAvailable, copies them into the same object and saves
 * it, closing with OK only on success.
 */
using System;
using System.Windows.Forms;

using USB_VCP;
using NetworkModule;
using OptionMotorDBSERVO2.Properties;

namespace OptionMotorDBSERVO2
{
	/// <summary>
	/// Reads the encoder parameters (mechanism type, pitch, resolution) from the drive when shown
	/// and writes them back with MotorDBSERVO2.SaveEncoderToDevice.
	/// </summary>
	public class FormSERVO2EncRes : System.Windows.Forms.Form
	{
		private readonly IVCPComm m_Comm;
		/// <summary>
		/// Holds the values between the load in Load and the save in Write; made once per form.
		/// </summary>
		private readonly MotorDBSERVO2 m_MotorDB = new MotorDBSERVO2();

		public FormSERVO2EncRes(IVCPComm comm)
		{
			InitializeComponent();

			m_Comm = comm;
		}

		/// <summary>
		/// Runs once when the form is first shown, before the user can press Write.
		/// </summary>
		private void FormSERVO2EncRes_Load(object sender, EventArgs e)
		{
			if (m_MotorDB.LoadEncoderFromDevice(m_Comm) != DOWNLOAD_RESULT.SUCCESS)
			{
				MessageBox.Show(Resources.MESSAGE_DRVPARAM_LOAD_FAIL, Resources.MSGTITLE_MOTORDB_DOWNLOAD, MessageBoxButtons.OK, MessageBoxIcon.Error);
				buttonWrite.Enabled = false;
				return;
			}

			// Setting Checked raises radioButtonMotorType_CheckedChanged, so the pitch box and the
			// unit label follow the loaded type. A type other than 0, 1 or 2 leaves no button
			// checked.
			radioButtonMotorType0.Checked = (m_MotorDB.Param_MechType == 0);
			radioButtonMotorType1.Checked = (m_MotorDB.Param_MechType == 1);
			radioButtonMotorType2.Checked = (m_MotorDB.Param_MechType == 2);
			textBoxPitchSize.Text = m_MotorDB.Param_PitchSize.ToString();
			textBoxEncRes.Text = m_MotorDB.Param_EncoderResolution.ToString();
		}

		/// <summary>
		/// The pitch box is parsed even while it is disabled for Rotary, so it must still hold a
		/// whole number there.
		/// </summary>
		private void buttonWrite_Click(object sender, EventArgs e)
		{
			// With neither Linear nor Belt checked, type 0 is sent; this also covers a form with
			// no button checked.
			byte bMechType = (byte)(radioButtonMotorType1.Checked ? 1 : radioButtonMotorType2.Checked ? 2 : 0);
			uint nPitchSize;
			uint nEncRes;
			// uint.TryParse refuses a sign, blanks inside and decimals, so "-5" or "1.5" is
			// reported as a wrong value before any range check.
			if (uint.TryParse(textBoxPitchSize.Text, out nPitchSize) == false || uint.TryParse(textBoxEncRes.Text, out nEncRes) == false
				|| MotorDBSERVO2.IsEncoderResolutionAvailable(bMechType, nPitchSize, nEncRes) == false)
			{
				MessageBox.Show(Resources.MESSAGE_DRVPARAM_WRONGVALUE, Resources.MSGTITLE_MOTORDB_DOWNLOAD, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			// The object is changed only after every check has passed, so a refused entry leaves
			// the loaded values as they were.
			m_MotorDB.Param_MechType = bMechType;
			m_MotorDB.Param_PitchSize = (int)nPitchSize;
			m_MotorDB.Param_EncoderResolution = (int)nEncRes;
			// On failure the form stays open and the entered values stay in m_MotorDB, so Write
			// can be pressed again.
			if (m_MotorDB.SaveEncoderToDevice(m_Comm) != DOWNLOAD_RESULT.SUCCESS)
			{
				MessageBox.Show(Resources.MESSAGE_DRVPARAM_WRITE_FAIL, Resources.MSGTITLE_MOTORDB_DOWNLOAD, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			this.DialogResult = DialogResult.OK;
			this.Close();
		}

		/// <summary>
		/// Same units as the calibration wizard's parameter page.
		/// </summary>
		private void radioButtonMotorType_CheckedChanged(object sender, EventArgs e)
		{
			// Pitch size matters only for Linear and Belt, and the resolution unit changes with
			// the type: counts per revolution for Rotary, nanometres per cycle otherwise.
			textBoxPitchSize.Enabled = !radioButtonMotorType0.Checked;
			labelEncResUnit.Text = radioButtonMotorType0.Checked ? "[CPR]" : "[nm / cycle]";
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.radioButtonMotorType0 = new System.Windows.Forms.RadioButton();
			this.radioButtonMotorType1 = new System.Windows.Forms.RadioButton();
			this.radioButtonMotorType2 = new System.Windows.Forms.RadioButton();
			this.labelPitchSize = new System.Windows.Forms.Label();
			this.textBoxPitchSize = new System.Windows.Forms.TextBox();
			this.labelEncRes = new System.Windows.Forms.Label();
			this.textBoxEncRes = new System.Windows.Forms.TextBox();
			this.labelEncResUnit = new System.Windows.Forms.Label();
			this.buttonWrite = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// radioButtonMotorType0
			// 
			this.radioButtonMotorType0.Location = new System.Drawing.Point(12, 12);
			this.radioButtonMotorType0.Name = "radioButtonMotorType0";
			this.radioButtonMotorType0.Size = new System.Drawing.Size(80, 20);
			this.radioButtonMotorType0.TabIndex = 0;
			this.radioButtonMotorType0.Text = "Rotary";
			this.radioButtonMotorType0.CheckedChanged += new System.EventHandler(this.radioButtonMotorType_CheckedChanged);
			// 
			// radioButtonMotorType1
			// 
			this.radioButtonMotorType1.Location = new System.Drawing.Point(98, 12);
			this.radioButtonMotorType1.Name = "radioButtonMotorType1";
			this.radioButtonMotorType1.Size = new System.Drawing.Size(80, 20);
			this.radioButtonMotorType1.TabIndex = 1;
			this.radioButtonMotorType1.Text = "Linear";
			this.radioButtonMotorType1.CheckedChanged += new System.EventHandler(this.radioButtonMotorType_CheckedChanged);
			// 
			// radioButtonMotorType2
			// 
			this.radioButtonMotorType2.Location = new System.Drawing.Point(184, 12);
			this.radioButtonMotorType2.Name = "radioButtonMotorType2";
			this.radioButtonMotorType2.Size = new System.Drawing.Size(80, 20);
			this.radioButtonMotorType2.TabIndex = 2;
			this.radioButtonMotorType2.Text = "Belt";
			this.radioButtonMotorType2.CheckedChanged += new System.EventHandler(this.radioButtonMotorType_CheckedChanged);
			// 
			// labelPitchSize
			// 
			this.labelPitchSize.Location = new System.Drawing.Point(12, 45);
			this.labelPitchSize.Name = "labelPitchSize";
			this.labelPitchSize.Size = new System.Drawing.Size(110, 20);
			this.labelPitchSize.TabIndex = 3;
			this.labelPitchSize.Text = "Pitch Size [µm]";
			// 
			// textBoxPitchSize
			// 
			this.textBoxPitchSize.Location = new System.Drawing.Point(128, 42);
			this.textBoxPitchSize.Name = "textBoxPitchSize";
			this.textBoxPitchSize.Size = new System.Drawing.Size(100, 21);
			this.textBoxPitchSize.TabIndex = 4;
			// 
			// labelEncRes
			// 
			this.labelEncRes.Location = new System.Drawing.Point(12, 75);
			this.labelEncRes.Name = "labelEncRes";
			this.labelEncRes.Size = new System.Drawing.Size(110, 20);
			this.labelEncRes.TabIndex = 5;
			this.labelEncRes.Text = "Encoder Resolution";
			// 
			// textBoxEncRes
			// 
			this.textBoxEncRes.Location = new System.Drawing.Point(128, 72);
			this.textBoxEncRes.Name = "textBoxEncRes";
			this.textBoxEncRes.Size = new System.Drawing.Size(100, 21);
			this.textBoxEncRes.TabIndex = 6;
			// 
			// labelEncResUnit
			// 
			this.labelEncResUnit.Location = new System.Drawing.Point(234, 75);
			this.labelEncResUnit.Name = "labelEncResUnit";
			this.labelEncResUnit.Size = new System.Drawing.Size(80, 20);
			this.labelEncResUnit.TabIndex = 7;
			this.labelEncResUnit.Text = "[CPR]";
			// 
			// buttonWrite
			// 
			this.buttonWrite.Location = new System.Drawing.Point(138, 110);
			this.buttonWrite.Name = "buttonWrite";
			this.buttonWrite.Size = new System.Drawing.Size(85, 25);
			this.buttonWrite.TabIndex = 8;
			this.buttonWrite.Text = "Write";
			this.buttonWrite.Click += new System.EventHandler(this.buttonWrite_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(229, 110);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(85, 25);
			this.buttonCancel.TabIndex = 9;
			this.buttonCancel.Text = Resources.KEYWORD_BTN_CANCEL;
			// 
			// FormSERVO2EncRes
			// 
			this.AcceptButton = this.buttonWrite;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(326, 147);
			this.Controls.Add(this.radioButtonMotorType0);
			this.Controls.Add(this.radioButtonMotorType1);
			this.Controls.Add(this.radioButtonMotorType2);
			this.Controls.Add(this.labelPitchSize);
			this.Controls.Add(this.textBoxPitchSize);
			this.Controls.Add(this.labelEncRes);
			this.Controls.Add(this.textBoxEncRes);
			this.Controls.Add(this.labelEncResUnit);
			this.Controls.Add(this.buttonWrite);
			this.Controls.Add(this.buttonCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormSERVO2EncRes";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Encoder Resolution";
			this.Load += new System.EventHandler(this.FormSERVO2EncRes_Load);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		private System.Windows.Forms.RadioButton radioButtonMotorType0;
		private System.Windows.Forms.RadioButton radioButtonMotorType1;
		private System.Windows.Forms.RadioButton radioButtonMotorType2;
		private System.Windows.Forms.Label labelPitchSize;
		private System.Windows.Forms.TextBox textBoxPitchSize;
		private System.Windows.Forms.Label labelEncRes;
		private System.Windows.Forms.TextBox textBoxEncRes;
		private System.Windows.Forms.Label labelEncResUnit;
		private System.Windows.Forms.Button buttonWrite;
		private System.Windows.Forms.Button buttonCancel;
	}
}
