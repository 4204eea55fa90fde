/*
 * Converts a motor database text file into an output file through EtherCATMotorDBEfwFile. The user
 * picks the source with Open, and CheckConvertable then fills the read-only output folder and name
 * from the source path. It enables Convert only if the source exists. Convert rechecks the source,
 * validates the file name and asks before overwriting. It then calls ConvertMotorDBFile and
 * reports the outcome.
 */
using System;
using System.IO;
using System.Windows.Forms;

using NetworkModule;

namespace OptionEtherCAT
{
    public partial class FormEfwMotorDBConverter : Form
    {
        public FormEfwMotorDBConverter()
        {
            InitializeComponent();
        }

        private void buttonOpen_Click(object sender, EventArgs e)
        {
            OpenFileDialog ofile = new OpenFileDialog();
            ofile.RestoreDirectory = true;
            ofile.Filter = "MotorDB Files (*.txt)|*.txt";

            if (ofile.ShowDialog() == DialogResult.OK)
            {
                string filepath = ofile.FileName;
                this.textBoxSrcFilePath.Text = filepath;
            }
            // The dialog is disposed explicitly because it is not wrapped in a using block.
            ofile.Dispose();

            // Runs even when the dialog is cancelled, so the output fields and the Convert button
            // follow whatever path is in the box.
            CheckConvertable();
        }

        private void buttonConvert_Click(object sender, EventArgs e)
        {
            // Rechecked here because the file may be gone since it was chosen.
            if (!File.Exists(this.textBoxSrcFilePath.Text))
            {
                MessageBox.Show(Properties.Resources.MESSAGE_EFWCONVERT_SRCNOTEXIST, Properties.Resources.TITLE_EFWCONVERTER,
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            string outpath = this.textBoxOutPath.Text;
            string outfilename = this.textBoxOutFilename.Text;

            // Only the file name is checked for invalid characters; the folder comes from the
            // source's own directory.
            if (-1 != outfilename.IndexOfAny(Path.GetInvalidFileNameChars()))
            {
                MessageBox.Show(Properties.Resources.MESSAGE_EFWCONVERT_INVALIDOUTFILENAME, Properties.Resources.TITLE_EFWCONVERTER,
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            string outfilepath = Path.Combine(outpath, outfilename);
            if (File.Exists(outfilepath))
            {
                // Any answer but Yes aborts. After Yes, the existing file is left for
                // ConvertMotorDBFile to replace.
                if (MessageBox.Show(Properties.Resources.MESSAGE_EFWCONVERT_OUTFILEOVERWRITE, Properties.Resources.TITLE_EFWCONVERTER,
                             MessageBoxButtons.YesNo, MessageBoxIcon.Error) != DialogResult.Yes)
                {
                    return;
                }
            }

            if (!EtherCATMotorDBEfwFile.ConvertMotorDBFile(this.textBoxSrcFilePath.Text, outfilepath))
            {
                MessageBox.Show(Properties.Resources.MESSAGE_EFWCONVERT_CONVERT_FAIL, Properties.Resources.TITLE_EFWCONVERTER,
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            MessageBox.Show(Properties.Resources.MESSAGE_EFWCONVERT_CONVERT_SUCCESS);
        }

        /// <summary>
        /// The output folder is the source's directory, or empty when the source does not exist.
        /// The name comes from GenerateOutputFileName even for a missing source. The return value
        /// matches the Convert button's enabled state.
        /// </summary>
        private bool CheckConvertable()
        {
            bool isValidFile = File.Exists(this.textBoxSrcFilePath.Text);

            string outpath = "";
            bool isValidOutPath = false;
            if (isValidFile)
            {
                outpath = Path.GetDirectoryName(this.textBoxSrcFilePath.Text);
                isValidOutPath = true;
            }

            this.textBoxOutPath.Text = outpath;
            this.textBoxOutFilename.Text = EtherCATMotorDBEfwFile.GenerateOutputFileName(this.textBoxSrcFilePath.Text);
            this.buttonConvert.Enabled = isValidOutPath;

            return isValidOutPath;
        }
    }
}
