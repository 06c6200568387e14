using System.Drawing;
using System.Windows.Forms;

namespace Fractal
{
    /// <summary>
    /// The progress window of a stitch run: the upper bar counts the keyframe pairs, the lower
    /// one the frames of the current pair, both in percent.
    /// </summary>
    public class FormProgress : Form
    {
        private ProgressBar progressAll, progressPair;

        public FormProgress()
        {
            Text = "Stitching";
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ClientSize = new Size(320, 76);
            progressAll = new ProgressBar { Location = new Point(12, 12), Size = new Size(296, 22) };
            progressPair = new ProgressBar { Location = new Point(12, 42), Size = new Size(296, 22) };
            Controls.Add(progressAll);
            Controls.Add(progressPair);
        }

        public int setprogress1
        {
            set { progressAll.Value = value; }
        }

        public int setprogress2
        {
            set { progressPair.Value = value; }
        }
    }
}
