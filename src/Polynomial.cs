using System;
using System.Drawing;
using System.Windows.Forms;

namespace Fractal
{
    // Modal dialog for equation 5, a·z^b + d·z^g + c. It edits globals.polynomial in place:
    // [0] a, [1] b, [2] d, [3] g.
    public class Polynomial : Form
    {
        private TextBox[] boxes = new TextBox[4];
        private Button buttonOK;
        private Button buttonCancel;

        public Polynomial()
        {
            InitializeComponent();
            for (int i = 0; i < 4; i++)
            {
                boxes[i].Text = Convert.ToString(globals.polynomial[i]);
            }
        }

        private void InitializeComponent()
        {
            string[] names = { "a (factor of z^b)", "b (power)", "d (factor of z^g)", "g (power)" };

            Label labelEquation = new Label();
            labelEquation.Text = "a·z^b + d·z^g + c";
            labelEquation.Location = new Point(12, 12);
            labelEquation.Size = new Size(240, 20);
            Controls.Add(labelEquation);

            for (int i = 0; i < 4; i++)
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
            buttonOK.Location = new Point(94, 165);
            buttonOK.Size = new Size(75, 25);
            buttonOK.Click += new EventHandler(buttonOK_Click);
            Controls.Add(buttonOK);

            buttonCancel = new Button();
            buttonCancel.Text = "Cancel";
            buttonCancel.Location = new Point(175, 165);
            buttonCancel.Size = new Size(75, 25);
            buttonCancel.DialogResult = DialogResult.Cancel;
            Controls.Add(buttonCancel);

            AcceptButton = buttonOK;
            CancelButton = buttonCancel;
            ClientSize = new Size(264, 202);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Polynomial";
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            // Written element by element: MainForm.polynomial may be the same array.
            for (int i = 0; i < 4; i++)
            {
                try
                {
                    globals.polynomial[i] = float.Parse(boxes[i].Text);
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
