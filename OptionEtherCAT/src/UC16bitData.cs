using System;
using System.Drawing;
using System.Windows.Forms;

namespace OptionEtherCAT
{
    /// <summary>
    /// Bit view of one monitored word for SubFormEtherCATMonitor: a title with a collapse button,
    /// then one lamp and name per bit (16 bits, or 32 for the digital inputs and outputs).
    /// </summary>
    public class UC16bitData : UserControl
    {
        private readonly Label labelTitle = new Label();
        private readonly Button buttonShrink = new Button();
        private Label[] lampBits = new Label[0];
        private Label[] labelBits = new Label[0];
        private bool m_bCommand;
        private UInt32 value_backup;
        private byte esm_backup = 0xFF;

        public event EventHandler Shrinked;

        public UC16bitData()
        {
            this.labelTitle.SetBounds(22, 2, 170, 16);
            this.labelTitle.Font = new Font(this.Font, FontStyle.Bold);
            this.buttonShrink.SetBounds(0, 0, 20, 20);
            this.buttonShrink.Text = "-";
            this.buttonShrink.Click += (sender, e) => Shrinked?.Invoke(this, EventArgs.Empty);
            this.Controls.Add(this.buttonShrink);
            this.Controls.Add(this.labelTitle);
            this.Size = new Size(200, 22);
        }

        /// <summary>
        /// bCommand marks a word the master writes (lamps lit only in Operational), bDigitalIO a
        /// 32-bit digital input or output word shown in two columns of 16.
        /// </summary>
        public void Set(string title, bool bCommand, bool bDigitalIO)
        {
            this.labelTitle.Text = title;
            m_bCommand = bCommand;
            int count = bDigitalIO ? 32 : 16;
            if (this.lampBits.Length != count)
            {
                SuspendLayout();
                foreach (var lbl in this.lampBits) { this.Controls.Remove(lbl); }
                foreach (var lbl in this.labelBits) { this.Controls.Remove(lbl); }
                this.lampBits = new Label[count];
                this.labelBits = new Label[count];
                for (int i = 0; i < count; i++)
                {
                    int x = (i / 16) * 200, y = 24 + (i % 16) * 18;
                    this.lampBits[i] = new Label { Bounds = new Rectangle(x + 4, y + 2, 12, 12), BorderStyle = BorderStyle.FixedSingle };
                    this.labelBits[i] = new Label { Bounds = new Rectangle(x + 20, y, 178, 16), Text = $"{i}" };
                    this.Controls.Add(this.lampBits[i]);
                    this.Controls.Add(this.labelBits[i]);
                }
                this.Size = new Size((count / 16) * 200, 24 + 16 * 18);
                ResumeLayout();
            }
            UpdateStatus(this.value_backup, this.esm_backup, true);
        }

        /// <summary>
        /// Lights the lamp of each set bit. A command word is valid only in Operational (ESM bit
        /// 0x08), a status word in Safe-Operational or Operational (0x0C), as for the monitor's
        /// related objects. bRefresh repaints even when nothing changed.
        /// </summary>
        public void UpdateStatus(UInt32 value, byte esm, bool bRefresh)
        {
            if (!bRefresh && value == this.value_backup && esm == this.esm_backup) { return; }
            this.value_backup = value;
            this.esm_backup = esm;
            bool valid = m_bCommand ? ((esm & 0x08) != 0) : ((esm & 0x0C) != 0);
            Color colorOn = m_bCommand ? Color.Orange : Color.LimeGreen;
            for (int i = 0; i < this.lampBits.Length; i++)
            {
                this.lampBits[i].BackColor = (valid && ((value >> i) & 1) != 0) ? colorOn : SystemColors.Control;
                this.labelBits[i].Enabled = valid;
            }
        }

        /// <summary>
        /// Names each bit from the base names; a non-null entry of modeNames (the active mode of
        /// operation) replaces the base name of that bit.
        /// </summary>
        public void UpdateStatusName(string[] baseNames, string[] modeNames)
        {
            for (int i = 0; i < this.labelBits.Length; i++)
            {
                string name = (modeNames != null && i < modeNames.Length && modeNames[i] != null) ? modeNames[i]
                    : ((baseNames != null && i < baseNames.Length) ? baseNames[i] : "");
                this.labelBits[i].Text = $"{i}: {name}";
            }
        }
    }
}
