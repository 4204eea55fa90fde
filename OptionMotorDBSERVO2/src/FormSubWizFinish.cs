/*
 * Shows the last wizard page: InitPage turns the calibration outcome stored in the shared
 * CalibrationData into the result label, and the Finish button raises NextPageRequested.
 */
using System;
using System.Windows.Forms;

namespace OptionMotorDBSERVO2
{
	public partial class FormSubWizFinish : Form, ISubWizard
	{
		private CalibrationData m_CalibrationData = null;

		public FormSubWizFinish(NetworkModule.DevicePOS device)
		{
			InitializeComponent();
			// This is the same singleton the progress page fills, so InitPage reads what that page
			// stored.
			m_CalibrationData = CalibrationData.Instance;
		}

		public String Title => Properties.Resources.KEYWORD_FINISH_TITLE;
		public bool ShowPrevButton => false;
		public bool ShowNextButton => true;
		public bool ShowCancelButton => false;
		public string ButtonTextPrev => Properties.Resources.KEYWORD_BTN_PREV;
        public string ButtonTextNext => Properties.Resources.KEYWORD_BTN_FINISH;
		public string ButtonTextCancel => Properties.Resources.KEYWORD_BTN_CANCEL;

		public event EventHandler NextPageRequested;

		public void InitPage()
		{
			if (m_CalibrationData.Result == true)
			{
				String text = Properties.Resources.MESSAGE_ENCCALIB_DONE;
				text += System.Environment.NewLine + System.Environment.NewLine;
				// FBStepSize_Result is the raw device value divided by 65535, so a raw 32768 shows
				// as about 0.5.
				text += String.Format(Properties.Resources.MESSAGEFORMAT_FBSTEPSIZE, m_CalibrationData.FBStepSize_Result, 1);
				labelResult.Text = text;
			}
			else
			{
				labelResult.Text = Properties.Resources.MESSAGE_ENCCALIB_CANCEL;
			}
		}

		public bool TryLeavePage()
		{
			if (NextPageRequested != null)
			{
				// The event is raised with null args, and returning true lets the host move on.
				NextPageRequested(this, null);
			}

			return true;
		}

		public bool TryCancel()
		{
			return true;
		}

		public void CyclicUpdate()
		{
		}
	}
}
