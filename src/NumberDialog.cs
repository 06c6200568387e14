using System;
using System.Drawing;
using System.Windows.Forms;

namespace Fractal
{
    // A modal dialog of labelled number boxes over one of globals' arrays, which it edits in
    // place on OK: Polynomial and Lambda2.
    public class NumberDialog : Form
    {
        private float[] values;
        private TextBox[] boxes;
        private Button buttonOK;
        private Button buttonCancel;

        /// <summary>
        /// values needs at least names.Length elements. The array itself is kept, not a copy, so OK
        /// changes it for every holder.
        /// </summary>
        protected NumberDialog(string title, string formula, float[] values, params string[] names)
        {
            this.values = values;
            InitializeComponent(title, formula, names);
            for (int i = 0; i < names.Length; i++)
            {
                // Current-culture text, the same culture float.Parse reads back on OK.
                boxes[i].Text = Convert.ToString(values[i]);
            }
        }

        private void InitializeComponent(string title, string formula, string[] names)
        {
            Label labelEquation = new Label();
            labelEquation.Text = formula;
            labelEquation.Location = new Point(12, 12);
            labelEquation.Size = new Size(240, 20);
            Controls.Add(labelEquation);

            boxes = new TextBox[names.Length];
            for (int i = 0; i < names.Length; i++)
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
            buttonOK.Location = new Point(94, 45 + 30 * names.Length);
            buttonOK.Size = new Size(75, 25);
            buttonOK.Click += new EventHandler(buttonOK_Click);
            Controls.Add(buttonOK);

            buttonCancel = new Button();
            buttonCancel.Text = "Cancel";
            buttonCancel.Location = new Point(175, 45 + 30 * names.Length);
            buttonCancel.Size = new Size(75, 25);
            buttonCancel.DialogResult = DialogResult.Cancel;
            Controls.Add(buttonCancel);

            AcceptButton = buttonOK;
            CancelButton = buttonCancel;
            ClientSize = new Size(264, 82 + 30 * names.Length);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = title;
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            // Written element by element: MainForm.polynomial is the same array.
            for (int i = 0; i < boxes.Length; i++)
            {
                try
                {
                    values[i] = float.Parse(boxes[i].Text);
                }
                catch (FormatException)
                {
                    // Text that does not parse keeps the old value.
                }
            }
            // Setting this closes the modal dialog. Cancel closes through its own DialogResult.
            DialogResult = DialogResult.OK;
        }
    }
}
