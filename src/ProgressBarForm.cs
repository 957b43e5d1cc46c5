using System.Windows.Forms;

namespace BLEOTATool
{
    /// <summary>
    /// The dialog shown while an image is sent. It is hidden, not disposed, when closed, so the
    /// next download shows it again.
    /// </summary>
    public partial class ProgressBarForm : Form
    {
        public ProgressBarForm()
        {
            InitializeComponent();
        }

        public void SetAllProgress()
        {
            progressBar1.Maximum = 100;
            progressBar1.Value = 0;
        }

        public void SetProgress(int maximum, int value)
        {
            progressBar1.Maximum = maximum;
            progressBar1.Value = value;
        }

        /// <summary>
        /// Ends the ShowDialog that ShowForm opened. Does nothing while the dialog is not shown.
        /// </summary>
        public void CloseBar()
        {
            DialogResult = DialogResult.OK;
        }
    }
}
