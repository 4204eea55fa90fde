/*
 * The first wizard page shows the welcome text, hides Prev, and lets the wizard advance only once
 * the device's object table is loaded. CyclicUpdate queues an object-info load while the device is
 * connected, the loader is idle and nothing is loaded yet. TryLeavePage then checks Objects.Loaded
 * and raises NextPageRequested.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using NLog;

using USB_VCP;
using NetworkModule;
using OptionMotorDBSERVO2.Properties;


namespace OptionMotorDBSERVO2
{
	public class FormSubWizWelcome : System.Windows.Forms.Form, ISubWizard
	{
		private readonly DevicePOS m_TargetDevice;
		private readonly Logger m_Logger;
		
		#region	ISubWizardImpl
		public string Title
		{
			get
			{
				return Resources.KEYWORD_WELCOME_TITLE;
			}
		}
		public bool ShowPrevButton
		{
			get
			{
				return false;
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
			labelWelcome.Text = Resources.MESSAGE_CALIB_WELCOME;
		}
		public bool TryLeavePage()
		{
			// Until loading has finished, Next does nothing and shows no message.
			if (m_TargetDevice.Objects.Loaded == true)
			{
				if (this.NextPageRequested != null)
					this.NextPageRequested(this, null);

				return true;
			}

			return false;
		}
		public bool TryCancel()
		{
			return true;
		}
		public void CyclicUpdate()
		{
			// The IsBusy check stops a second load from being queued while one is running, and
			// queuing stops once Objects.Loaded is true.
			if (m_TargetDevice.IsConnected() && (m_TargetDevice.DataLoaderMng.IsBusy == false) && (m_TargetDevice.Objects.Loaded == false))
			{
				m_TargetDevice.Objects.AddLoadingQueueObjectInfo(OnLoadingFinished);
			}
		}
		#endregion

		public FormSubWizWelcome(DevicePOS device)
		{
			InitializeComponent();

			m_TargetDevice = device;

			this.m_Logger = LogManager.GetLogger("MotorDB");
		}
		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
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

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.labelWelcome = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// labelWelcome
			// 
			this.labelWelcome.Location = new System.Drawing.Point(110, 70);
			this.labelWelcome.Name = "labelWelcome";
			this.labelWelcome.Size = new System.Drawing.Size(451, 110);
			this.labelWelcome.TabIndex = 0;
			// 
			// FormSubWizWelcome
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(670, 250);
			this.Controls.Add(this.labelWelcome);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "FormSubWizWelcome";
			this.ShowInTaskbar = false;
			this.Text = "FormWizardWelcom";
			this.ResumeLayout(false);

		}
		#endregion

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label labelWelcome;
		
		/// <summary>
		/// This callback is empty, so the page sees completion only through Objects.Loaded in later
		/// CyclicUpdate and TryLeavePage calls.
		/// </summary>
		private void OnLoadingFinished()
		{
		}

	}
}
