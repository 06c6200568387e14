using System;
using System.Drawing;
using System.Windows.Forms;

namespace Fractal
{
    // Modeless window for equation 9. It shows the Julia constant c = (globals.cx, globals.cy)
    // and writes every edit straight back, so the next plot uses it. MainForm keeps it in
    // globals.fJulia and disposes it when another equation is chosen; closing it with X only
    // disposes it early, which that later Dispose() tolerates.
    public class Julia : Form
    {
        private TextBox textCx;
        private TextBox textCy;

        public Julia()
        {
            InitializeComponent();
            textCx.Text = Convert.ToString(globals.cx);
            textCy.Text = Convert.ToString(globals.cy);
            // Hooked after filling, so only the user's edits reach globals.
            textCx.TextChanged += new EventHandler(textCx_TextChanged);
            textCy.TextChanged += new EventHandler(textCy_TextChanged);
        }

        private void InitializeComponent()
        {
            Label labelCx = new Label();
            labelCx.Text = "c, real";
            labelCx.Location = new Point(12, 15);
            labelCx.Size = new Size(90, 20);
            Controls.Add(labelCx);

            textCx = new TextBox();
            textCx.Location = new Point(110, 12);
            textCx.Size = new Size(110, 20);
            Controls.Add(textCx);

            Label labelCy = new Label();
            labelCy.Text = "c, imaginary";
            labelCy.Location = new Point(12, 45);
            labelCy.Size = new Size(90, 20);
            Controls.Add(labelCy);

            textCy = new TextBox();
            textCy.Location = new Point(110, 42);
            textCy.Size = new Size(110, 20);
            Controls.Add(textCy);

            ClientSize = new Size(234, 76);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ShowInTaskbar = false;
            Text = "Julia constant";
        }

        // Text that does not parse (yet) keeps the old value.
        private void textCx_TextChanged(object sender, EventArgs e)
        {
            try
            {
                globals.cx = float.Parse(textCx.Text);
            }
            catch (FormatException)
            {
            }
        }

        private void textCy_TextChanged(object sender, EventArgs e)
        {
            try
            {
                globals.cy = float.Parse(textCy.Text);
            }
            catch (FormatException)
            {
            }
        }
    }
}
