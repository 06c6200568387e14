using System;
using System.Drawing;
using System.Windows.Forms;

namespace Fractal
{
    // Modal dialog for equation 7, z = c·(z^p1 + k·z^p2). It edits globals.lambdas in place:
    // [0] first power, [1] factor k, [2] second power, [3] and [4] the starting z.
    public class Lambda2 : Form
    {
        private TextBox[] boxes = new TextBox[5];
        private Button buttonOK;
        private Button buttonCancel;

        public Lambda2()
        {
            InitializeComponent();
            for (int i = 0; i < 5; i++)
            {
                boxes[i].Text = Convert.ToString(globals.lambdas[i]);
            }
        }

        private void InitializeComponent()
        {
            string[] names = { "First power", "Factor", "Second power", "Start z, real", "Start z, imaginary" };

            Label labelEquation = new Label();
            labelEquation.Text = "z = c·(z^first + factor·z^second)";
            labelEquation.Location = new Point(12, 12);
            labelEquation.Size = new Size(240, 20);
            Controls.Add(labelEquation);

            for (int i = 0; i < 5; i++)
            {
                Label label = new Label();
                label.Text = names[i];
                label.Location = new Point(12, 43 + 30 * i);
                label.Size = new Size(120, 20);
                Controls.Add(label);

                boxes[i] = new TextBox();
                boxes[i].Location = new Point(140, 40 + 30 * i);
                boxes[i].Size = new Size(110, 20);
                Controls.Add(boxes[i]);
            }

            buttonOK = new Button();
            buttonOK.Text = "OK";
            buttonOK.Location = new Point(94, 195);
            buttonOK.Size = new Size(75, 25);
            buttonOK.Click += new EventHandler(buttonOK_Click);
            Controls.Add(buttonOK);

            buttonCancel = new Button();
            buttonCancel.Text = "Cancel";
            buttonCancel.Location = new Point(175, 195);
            buttonCancel.Size = new Size(75, 25);
            buttonCancel.DialogResult = DialogResult.Cancel;
            Controls.Add(buttonCancel);

            AcceptButton = buttonOK;
            CancelButton = buttonCancel;
            ClientSize = new Size(264, 232);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Lambda";
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            // Written element by element: the render threads share this array.
            for (int i = 0; i < 5; i++)
            {
                try
                {
                    globals.lambdas[i] = float.Parse(boxes[i].Text);
                }
                catch (FormatException)
                {
                    // Text that does not parse keeps the old value.
                }
            }
            DialogResult = DialogResult.OK;
        }
    }
}
