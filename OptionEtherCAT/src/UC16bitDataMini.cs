using System;
using System.Drawing;
using System.Windows.Forms;

namespace OptionEtherCAT
{
    /// <summary>
    /// Collapsed form of UC16bitData: the title and the whole word in hex, with a button that
    /// expands it back to the bit view.
    /// </summary>
    public class UC16bitDataMini : UserControl
    {
        private readonly Label labelTitle = new Label();
        private readonly Label labelValue = new Label();
        private readonly Button buttonExpand = new Button();
        private bool m_bCommand;
        private int m_nDigits = 4;

        public event EventHandler Expanded;

        public UC16bitDataMini()
        {
            this.buttonExpand.SetBounds(0, 0, 20, 20);
            this.buttonExpand.Text = "+";
            this.buttonExpand.Click += (sender, e) => Expanded?.Invoke(this, EventArgs.Empty);
            this.labelTitle.SetBounds(22, 2, 100, 16);
            this.labelTitle.Font = new Font(this.Font, FontStyle.Bold);
            this.labelValue.SetBounds(124, 1, 74, 18);
            this.labelValue.BorderStyle = BorderStyle.FixedSingle;
            this.labelValue.TextAlign = ContentAlignment.MiddleRight;
            this.Controls.Add(this.buttonExpand);
            this.Controls.Add(this.labelTitle);
            this.Controls.Add(this.labelValue);
            this.Size = new Size(200, 22);
        }

        /// <summary>
        /// Same arguments as UC16bitData.Set; a digital I/O word shows 8 hex digits, others 4.
        /// </summary>
        public void Set(string title, bool bCommand, bool bDigitalIO)
        {
            this.labelTitle.Text = title;
            m_bCommand = bCommand;
            m_nDigits = bDigitalIO ? 8 : 4;
        }

        public void UpdateStatus(UInt32 value, byte esm, bool bRefresh)
        {
            this.labelValue.Text = "0x" + value.ToString("X" + m_nDigits);
            this.labelValue.Enabled = m_bCommand ? ((esm & 0x08) != 0) : ((esm & 0x0C) != 0);
        }
    }
}
