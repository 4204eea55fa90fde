/*
 * Runs a five-page encoder calibration for one DevicePOS. All pages are built up front as child
 * forms of a single panel, and the wizard switches between them by index. Going back is a direct
 * index step, but going forward waits for the shown page's own event. Closing without OK first
 * asks the page to cancel. The cyclic timer stops only when the close goes through.
 */
using System;
using System.Windows.Forms;

using NetworkModule;

namespace OptionMotorDBSERVO2
{
	/// <summary>
	/// Host of the encoder calibration pages (ISubWizard). Each page is embedded in panelPage;
	/// InitPage runs on entry, a timer calls CyclicUpdate of the shown page, Next calls
	/// TryLeavePage and the page moves on by raising NextPageRequested, Cancel and closing call
	/// TryCancel. Past the last page the wizard closes with DialogResult.OK.
	/// </summary>
	public class FormCalibrationWizard : System.Windows.Forms.Form
	{
		private readonly Form[] m_Pages;
		private int m_nPage = -1;

		public FormCalibrationWizard(DevicePOS device)
		{
			InitializeComponent();

			m_Pages = new Form[] {
				new FormSubWizWelcome(device),
				new FormSubWizParam(device),
				new FormSubWizMotion(device),
				new FormSubWizProgress(device),
				new FormSubWizFinish(device),
			};
			foreach (Form page in m_Pages)
			{
				// A form must stop being top-level before it can be added to another control's
				// Controls collection, or WinForms throws.
				page.TopLevel = false;
				page.Dock = DockStyle.Fill;
				((ISubWizard)page).NextPageRequested += Page_NextPageRequested;
				panelPage.Controls.Add(page);
			}

			ShowPage(0);
		}

		private ISubWizard CurrentPage
		{
			get { return (ISubWizard)m_Pages[m_nPage]; }
		}

		private void ShowPage(int nPage)
		{
			// With five pages, the Finish page requesting the next page gives index 5 and closes
			// the wizard with OK. The index stays at 4, and the OK result lets FormClosing skip
			// TryCancel.
			if (nPage >= m_Pages.Length)
			{
				this.DialogResult = DialogResult.OK;
				this.Close();
				return;
			}

			// The index starts at -1, so the first call hides nothing.
			if (m_nPage >= 0)
				m_Pages[m_nPage].Hide();
			m_nPage = nPage;

			ISubWizard page = CurrentPage;
			labelTitle.Text = page.Title;
			this.Text = page.Title;
			buttonPrev.Visible = page.ShowPrevButton;
			buttonNext.Visible = page.ShowNextButton;
			buttonCancel.Visible = page.ShowCancelButton;
			buttonPrev.Text = page.ButtonTextPrev;
			buttonNext.Text = page.ButtonTextNext;
			buttonCancel.Text = page.ButtonTextCancel;

			m_Pages[m_nPage].Show();
			page.InitPage();
		}

		/// <summary>
		/// Only the shown page moves the wizard on, so a page that raises the event again later
		/// (the progress page when its worker ends) does not skip a page.
		/// </summary>
		private void Page_NextPageRequested(object sender, EventArgs e)
		{
			if (m_nPage >= 0 && sender == m_Pages[m_nPage])
				ShowPage(m_nPage + 1);
		}

		private void buttonPrev_Click(object sender, EventArgs e)
		{
			// Going back skips TryLeavePage, so the page is not asked before it is left.
			if (m_nPage > 0)
				ShowPage(m_nPage - 1);
		}

		private void buttonNext_Click(object sender, EventArgs e)
		{
			CurrentPage.TryLeavePage();
		}

		private void buttonCancel_Click(object sender, EventArgs e)
		{
			this.Close();
		}

		private void timerCyclic_Tick(object sender, EventArgs e)
		{
			CurrentPage.CyclicUpdate();
		}

		private void FormCalibrationWizard_FormClosing(object sender, FormClosingEventArgs e)
		{
			// The Cancel button and the window's close box both arrive here. A page that returns
			// false keeps the wizard open, and the timer keeps running.
			if (this.DialogResult != DialogResult.OK && CurrentPage.TryCancel() == false)
			{
				e.Cancel = true;
				return;
			}
			timerCyclic.Stop();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
				foreach (Form page in m_Pages)
				{
					page.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.labelTitle = new System.Windows.Forms.Label();
			this.panelPage = new System.Windows.Forms.Panel();
			this.buttonPrev = new System.Windows.Forms.Button();
			this.buttonNext = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.timerCyclic = new System.Windows.Forms.Timer(this.components);
			this.SuspendLayout();
			// 
			// labelTitle
			// 
			this.labelTitle.Font = new System.Drawing.Font(System.Drawing.SystemFonts.DefaultFont.FontFamily, 12F, System.Drawing.FontStyle.Bold);
			this.labelTitle.Location = new System.Drawing.Point(12, 9);
			this.labelTitle.Name = "labelTitle";
			this.labelTitle.Size = new System.Drawing.Size(646, 25);
			this.labelTitle.TabIndex = 0;
			// 
			// panelPage
			// 
			this.panelPage.Location = new System.Drawing.Point(0, 40);
			this.panelPage.Name = "panelPage";
			this.panelPage.Size = new System.Drawing.Size(670, 250);
			this.panelPage.TabIndex = 1;
			// 
			// buttonPrev
			// 
			this.buttonPrev.Location = new System.Drawing.Point(391, 300);
			this.buttonPrev.Name = "buttonPrev";
			this.buttonPrev.Size = new System.Drawing.Size(85, 28);
			this.buttonPrev.TabIndex = 2;
			this.buttonPrev.Click += new System.EventHandler(this.buttonPrev_Click);
			// 
			// buttonNext
			// 
			this.buttonNext.Location = new System.Drawing.Point(482, 300);
			this.buttonNext.Name = "buttonNext";
			this.buttonNext.Size = new System.Drawing.Size(85, 28);
			this.buttonNext.TabIndex = 3;
			this.buttonNext.Click += new System.EventHandler(this.buttonNext_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.Location = new System.Drawing.Point(573, 300);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(85, 28);
			this.buttonCancel.TabIndex = 4;
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			// 
			// timerCyclic
			// 
			this.timerCyclic.Enabled = true;
			this.timerCyclic.Interval = 200;
			this.timerCyclic.Tick += new System.EventHandler(this.timerCyclic_Tick);
			// 
			// FormCalibrationWizard
			// 
			this.ClientSize = new System.Drawing.Size(670, 340);
			this.Controls.Add(this.labelTitle);
			this.Controls.Add(this.panelPage);
			this.Controls.Add(this.buttonPrev);
			this.Controls.Add(this.buttonNext);
			this.Controls.Add(this.buttonCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormCalibrationWizard";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormCalibrationWizard_FormClosing);
			this.ResumeLayout(false);
		}
		#endregion

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label labelTitle;
		private System.Windows.Forms.Panel panelPage;
		private System.Windows.Forms.Button buttonPrev;
		private System.Windows.Forms.Button buttonNext;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Timer timerCyclic;
	}
}
