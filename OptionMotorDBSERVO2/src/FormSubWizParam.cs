/*
 * A wizard page for choosing the mechanism type, pitch size and encoder resolution, and sending
 * them to the drive. InitPage loads the current encoder parameters through a MotorDBSERVO2 object
 * and fills the controls. TryLeavePage checks the connection and the input, turns encoder tracking
 * off, and clears OBJ_USE_ENCCNT when it reads 1, keeping the value read in the shared
 * CalibrationData. It then saves the parameters, switches the drive to calibration mode and raises
 * NextPageRequested. Any failed step shows a message box and keeps the page.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using NLog;

using USB_VCP;
using NetworkModule;
using OptionMotorDBSERVO2.Properties;

namespace OptionMotorDBSERVO2
{
	public class FormSubWizParam : System.Windows.Forms.Form, ISubWizard
	{
		private readonly DevicePOS m_TargetDevice;
		private readonly IVCPComm m_DrvComm;
		private readonly MotorDBSERVO2 m_MotorDB;
		private readonly Logger m_Logger;

		/// <summary>
		/// This is the shared singleton, so the OBJ_USE_ENCCNT value read in TryLeavePage stays
		/// available through CalibrationData.Instance after this page is gone.
		/// </summary>
		private CalibrationData m_CalibrationData;

		public FormSubWizParam(DevicePOS device)
		{
			InitializeComponent();

			m_TargetDevice = device;
			m_DrvComm = m_TargetDevice.Comm;
			m_MotorDB = new MotorDBSERVO2();

			this.m_Logger = LogManager.GetLogger("MotorDB");

			m_CalibrationData = CalibrationData.Instance;
		}

		#region	ISubWizardImpl
		public string Title
		{
			get
			{
				return Resources.KEYWORD_SETPARAM_TITLE;
			}
		}
		public bool ShowPrevButton
		{
			get
			{
				return true;
			}
		}
		public bool ShowNextButton
		{
			get
			{
				return true;
			}
		}
		public bool ShowCancelButton
		{
			get
			{
				return true;
			}
		}

		public string ButtonTextPrev
		{
			get
			{
				return Resources.KEYWORD_BTN_PREV;
			}
		}
		public string ButtonTextNext
		{
			get
			{
				return Resources.KEYWORD_BTN_NEXT;
			}
		}
		public string ButtonTextCancel
		{
			get
			{
				return Resources.KEYWORD_BTN_CANCEL;
			}
		}

		public event EventHandler NextPageRequested;

		public void InitPage()
		{
			// The controls change only when the load succeeds. On failure they keep their previous
			// contents and only an error box is shown.
			if (m_MotorDB.LoadEncoderFromDevice(m_DrvComm) == NetworkModule.DOWNLOAD_RESULT.RESULT_OK)
			{
				// All three buttons are cleared first, so a Param_MechType outside 0 to 2 leaves
				// none checked, and TryLeavePage refuses to leave until one is picked.
				this.radioButtonMotorType0.Checked = false;
				this.radioButtonMotorType1.Checked = false;
				this.radioButtonMotorType2.Checked = false;

				switch (m_MotorDB.Param_MechType)
				{
				case 0:
					radioButtonMotorType0.Checked = true;
					break;
				case 1:
					radioButtonMotorType1.Checked = true;
					break;

				case 2:
					radioButtonMotorType2.Checked = true;
					break;
				}

				textBoxPitchSize.Text = m_MotorDB.Param_PitchSize.ToString();
				textBoxEncRes.Text = m_MotorDB.Param_EncoderResolution.ToString();
			}
			else
			{
				MessageBox.Show(Resources.MESSAGE_ENCCALIB_FAIL_COMMERR,
								Resources.MSGTITLE_ENCCALIBRATION_FAIL,
								MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
		
		public bool TryLeavePage()
		{
			byte bMechType = 0;
			uint nPitchSize = 0;
			uint nEncRes = 0;

			// This is checked before any device command, so a disconnected drive is reported
			// without touching its objects.
			if (m_TargetDevice.IsConnected() == false)
			{
				MessageBox.Show(Resources.MESSAGE_ENCCALIB_DISCONNECTED,
								Resources.MSGTITLE_ENCCALIBRATION_FAIL,
								MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}

			// Types 0, 1 and 2 pass; no selection keeps the page without a message.
			if (radioButtonMotorType0.Checked)
				bMechType = (byte)0;
			else if (radioButtonMotorType1.Checked)
				bMechType = (byte)1;
			else if (radioButtonMotorType2.Checked)
				bMechType = (byte)2;
			else
				return false;

			// The length test plus uint.TryParse rejects empty, negative or non-numeric text and
			// values above 4294967295. Such input keeps the page without a message.
			if ((textBoxPitchSize.Text.Length <= 0) || (uint.TryParse(textBoxPitchSize.Text, out nPitchSize) == false))
				return false;
			if ((textBoxEncRes.Text.Length <= 0) || (uint.TryParse(textBoxEncRes.Text, out nEncRes) == false))
				return false;

			// The pitch size and resolution are checked against the chosen type before anything is
			// written to the drive.
			if ((MotorDBSERVO2.IsEncoderResolutionAvailable(bMechType, nPitchSize, nEncRes) == false))
			{
				MessageBox.Show(Resources.MESSAGE_DRVPARAM_WRONGVALUE,
								Resources.MSGTITLE_ENCCALIBRATION_FAIL,
								MessageBoxButtons.OK, MessageBoxIcon.Error);
				m_Logger.Fatal("CALIB-CRT Failed to Torque Disable!");
				return false;
			}

			byte		bErrorCode = 0;
			// This is the first device write, so if it fails, this method has not yet changed
			// anything on the drive.
			bool bBulkResult = m_TargetDevice.Comm.Command_WriteObject(m_TargetDevice.Objects.OBJ_COMMAND.ID, (byte)CommandValue.CMD_ENCODER_TRACKING_OFF, out bErrorCode);

			if (bBulkResult == false)
			{
				MessageBox.Show(Resources.MESSAGE_ENCCALIB_FAIL_COMMERR,
					Resources.MSGTITLE_ENCCALIBRATION_FAIL,
					MessageBoxButtons.OK, MessageBoxIcon.Error);
				m_Logger.Fatal("CALIB-CRT Failed to Torque Disable! (result: {0})", bErrorCode);
				return false;
			}

			// If the object table has no OBJ_USE_ENCCNT, this step is skipped and
			// CalibrationData.bUseEncCnt keeps whatever value it held before.
			ObjectInfo useEnCntObj = m_TargetDevice.Objects.FindObject("OBJ_USE_ENCCNT");
			if (useEnCntObj != null)
			{
				// The flag is reset before the read, so it is cleared on the drive only when the
				// read stores exactly 0x01. The value read stays in CalibrationData.
				m_CalibrationData.bUseEncCnt = 0x00;
				m_TargetDevice.Comm.Command_ReadObject(useEnCntObj.ID, ref m_CalibrationData.bUseEncCnt);
				if (m_CalibrationData.bUseEncCnt == 0x01)
				{
					if (m_TargetDevice.Comm.Command_WriteObject(useEnCntObj.ID, 0x00, out bErrorCode) == false)
					{
						MessageBox.Show(Resources.MESSAGE_ENCCALIB_FAIL_COMMERR,
							Resources.MSGTITLE_ENCCALIBRATION_FAIL,
							MessageBoxButtons.OK, MessageBoxIcon.Error);
						m_Logger.Fatal("CALIB-CRT Failed to disable encoder count! (result: {0})", bErrorCode);
						return false;
					}
				}
			}

			// These values are copied into m_MotorDB only after every check and every earlier
			// write has succeeded.
			m_MotorDB.Param_MechType = bMechType;
			m_MotorDB.Param_PitchSize = (int)nPitchSize;
			m_MotorDB.Param_EncoderResolution = (int)nEncRes;

			if (m_MotorDB.SaveEncoderToDevice(m_DrvComm) != NetworkModule.DOWNLOAD_RESULT.RESULT_OK)
			{
				MessageBox.Show(Resources.MESSAGE_ENCCALIB_FAIL_COMMERR,
								Resources.MSGTITLE_ENCCALIBRATION_FAIL,
								MessageBoxButtons.OK, MessageBoxIcon.Error);
				m_Logger.Fatal("CALIB-CRT Failed to call Encoder Resolution command!");
				return false;
			}

			// This is the last device step. If it fails, the encoder parameters are already saved
			// and OBJ_USE_ENCCNT is already cleared, and nothing here undoes them.
			if (m_DrvComm.CmdEx_MotorDBSetCalibration(1) == false)
			{
				MessageBox.Show(Resources.MESSAGE_ENCCALIB_FAIL_COMMERR,
								Resources.MSGTITLE_ENCCALIBRATION_FAIL,
								MessageBoxButtons.OK, MessageBoxIcon.Error);
				m_Logger.Fatal("CALIB-CRT Failed to set Calibration Mode!");
				return false;
			}


			// The event is raised only after every step has succeeded, with null event args.
			if (this.NextPageRequested != null)
				this.NextPageRequested(this, null);

			return true;
		}
		/// <summary>
		/// Cancel is always allowed, and nothing that TryLeavePage wrote to the drive is undone
		/// here.
		/// </summary>
		public bool TryCancel()
		{
			return true;
		}
		public void CyclicUpdate()
		{
			return;
		}
		#endregion

		#region Windows Form Designer generated code
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(FormSubWizParam));
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.textBoxPitchSize = new System.Windows.Forms.TextBox();
			this.labelPitchSize = new System.Windows.Forms.Label();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.radioButtonMotorType2 = new System.Windows.Forms.RadioButton();
			this.radioButtonMotorType1 = new System.Windows.Forms.RadioButton();
			this.radioButtonMotorType0 = new System.Windows.Forms.RadioButton();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.labelEncResUnit = new System.Windows.Forms.Label();
			this.textBoxEncRes = new System.Windows.Forms.TextBox();
			this.groupBox2.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.groupBox3.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.textBoxPitchSize);
			this.groupBox2.Controls.Add(this.labelPitchSize);
			resources.ApplyResources(this.groupBox2, "groupBox2");
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.TabStop = false;
			// 
			// textBoxPitchSize
			// 
			resources.ApplyResources(this.textBoxPitchSize, "textBoxPitchSize");
			this.textBoxPitchSize.Name = "textBoxPitchSize";
			// 
			// labelPitchSize
			// 
			resources.ApplyResources(this.labelPitchSize, "labelPitchSize");
			this.labelPitchSize.Name = "labelPitchSize";
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.radioButtonMotorType2);
			this.groupBox1.Controls.Add(this.radioButtonMotorType1);
			this.groupBox1.Controls.Add(this.radioButtonMotorType0);
			resources.ApplyResources(this.groupBox1, "groupBox1");
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.TabStop = false;
			// 
			// radioButtonMotorType2
			// 
			resources.ApplyResources(this.radioButtonMotorType2, "radioButtonMotorType2");
			this.radioButtonMotorType2.Name = "radioButtonMotorType2";
			this.radioButtonMotorType2.TabStop = true;
			this.radioButtonMotorType2.UseVisualStyleBackColor = true;
			this.radioButtonMotorType2.CheckedChanged += new System.EventHandler(this.radioButtonMotorType_CheckedChanged);
			// 
			// radioButtonMotorType1
			// 
			resources.ApplyResources(this.radioButtonMotorType1, "radioButtonMotorType1");
			this.radioButtonMotorType1.Name = "radioButtonMotorType1";
			this.radioButtonMotorType1.TabStop = true;
			this.radioButtonMotorType1.UseVisualStyleBackColor = true;
			this.radioButtonMotorType1.CheckedChanged += new System.EventHandler(this.radioButtonMotorType_CheckedChanged);
			// 
			// radioButtonMotorType0
			// 
			resources.ApplyResources(this.radioButtonMotorType0, "radioButtonMotorType0");
			this.radioButtonMotorType0.Name = "radioButtonMotorType0";
			this.radioButtonMotorType0.TabStop = true;
			this.radioButtonMotorType0.UseVisualStyleBackColor = true;
			this.radioButtonMotorType0.CheckedChanged += new System.EventHandler(this.radioButtonMotorType_CheckedChanged);
			// 
			// groupBox3
			// 
			this.groupBox3.Controls.Add(this.labelEncResUnit);
			this.groupBox3.Controls.Add(this.textBoxEncRes);
			resources.ApplyResources(this.groupBox3, "groupBox3");
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.TabStop = false;
			// 
			// labelEncResUnit
			// 
			resources.ApplyResources(this.labelEncResUnit, "labelEncResUnit");
			this.labelEncResUnit.Name = "labelEncResUnit";
			// 
			// textBoxEncRes
			// 
			resources.ApplyResources(this.textBoxEncRes, "textBoxEncRes");
			this.textBoxEncRes.Name = "textBoxEncRes";
			// 
			// FormSubWizParam
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.Controls.Add(this.groupBox3);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.groupBox1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "FormSubWizParam";
			this.ShowInTaskbar = false;
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.groupBox3.ResumeLayout(false);
			this.groupBox3.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion
		#endregion

		/// <summary>
		/// All three radio buttons share this handler, and it runs for both the button being
		/// unchecked and the one being checked. The result depends only on type 0: when it is
		/// checked, pitch size is disabled and the unit shows [CPR]. Otherwise pitch size is
		/// enabled with [nm / cycle], including when no button is checked.
		/// </summary>
		private void radioButtonMotorType_CheckedChanged(object sender, EventArgs e)
		{
			if (this.radioButtonMotorType0.Checked == true)
			{
				this.textBoxPitchSize.Enabled = false;
				this.labelEncResUnit.Text = "[CPR]";
			}
			else
			{
				this.textBoxPitchSize.Enabled = true;
				this.labelEncResUnit.Text = "[nm / cycle]";
			}
		}

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.RadioButton radioButtonMotorType2;
		private System.Windows.Forms.RadioButton radioButtonMotorType1;
		private System.Windows.Forms.RadioButton radioButtonMotorType0;
		private System.Windows.Forms.TextBox textBoxPitchSize;
		private System.Windows.Forms.Label labelPitchSize;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.Label labelEncResUnit;
		private System.Windows.Forms.TextBox textBoxEncRes;
	}
}
