using System;
using System.Drawing;
using System.Windows.Forms;

namespace Fractal
{
    /// <summary>
    /// Render settings, opened modally by MainForm.buttonSettings_Click. OK stores the choices in
    /// globals; any other close keeps the old ones.
    /// </summary>
    public class FormRes : Form
    {
        private GroupBox groupRes;
        private RadioButton radioBox;
        private RadioButton radioHalf;
        private RadioButton radioCustom;
        private NumericUpDown numWidth;
        private NumericUpDown numHeight;
        private Label labelBy;
        private CheckBox checkSupersample;
        private Label labelPrecision;
        private ComboBox comboPrecision;
        private Label labelShape;
        private ComboBox comboShape;
        private CheckBox checkCmyk;
        private CheckBox checkDither;
        private CheckBox checkDeep;
        private CheckBox checkPerturb;
        private Button buttonOK;
        private Button buttonCancel;

        public FormRes()
        {
            InitializeComponent();

            // PlotMe_Click halves the box size less 4 again for the half-size render.
            radioBox.Text = "Picture box (" + globals.pbsize[0] + " x " + globals.pbsize[1] + ")";
            radioHalf.Text = "Half size (" + (globals.pbsize[0] - 4) / 2 + " x " + (globals.pbsize[1] - 4) / 2 + ")";
            radioBox.Checked = globals.resmode == 0;
            radioHalf.Checked = globals.resmode == 1;
            radioCustom.Checked = globals.resmode == 2;

            checkSupersample.Checked = globals.supersample;
            SetMaximum();
            // Outside custom mode the size boxes start at the picture box size.
            if (globals.resmode == 2)
            {
                SetSize(globals.xres, globals.yres);
            }
            else
            {
                SetSize(globals.pbsize[0], globals.pbsize[1]);
            }

            comboPrecision.SelectedIndex = globals.precision;
            comboShape.SelectedIndex = globals.formratio;
            checkCmyk.Checked = globals.cmyk;
            checkDither.Checked = globals.dither;
            checkDeep.Checked = globals.deepcolor;
            checkPerturb.Checked = globals.perturb;
        }

        // bgarr holds xres_max x yres_max after supersampling, which doubles both sides.
        private void SetMaximum()
        {
            int div = checkSupersample.Checked ? 2 : 1;
            numWidth.Maximum = MainForm.xres_max / div;
            numHeight.Maximum = MainForm.yres_max / div;
        }

        private void SetSize(int w, int h)
        {
            numWidth.Value = Math.Min(Math.Max(w, (int)numWidth.Minimum), (int)numWidth.Maximum);
            numHeight.Value = Math.Min(Math.Max(h, (int)numHeight.Minimum), (int)numHeight.Maximum);
        }

        private void checkSupersample_CheckedChanged(object sender, EventArgs e)
        {
            SetMaximum();
        }

        private void FormRes_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (DialogResult == DialogResult.OK)
            {
                globals.resmode = radioCustom.Checked ? 2 : radioHalf.Checked ? 1 : 0;
                if (globals.resmode == 2)
                {
                    globals.xres = (int)numWidth.Value;
                    globals.yres = (int)numHeight.Value;
                }
                globals.supersample = checkSupersample.Checked;
                globals.precision = comboPrecision.SelectedIndex;
                globals.formratio = comboShape.SelectedIndex;
                globals.cmyk = checkCmyk.Checked;
                globals.dither = checkDither.Checked;
                globals.deepcolor = checkDeep.Checked;
                globals.perturb = checkPerturb.Checked;
            }

            // buttonSettings_Click copies globals.xres and yres into MainForm's xres and yres, which
            // PlotMe_Click reads as 0 for the live picture box size, 1 for half of it, and
            // above 2 for a fixed custom size. Box and half mode therefore store their code
            // here, replacing the box size buttonSettings_Click or LoadFile put there.
            if (globals.resmode == 0)
            {
                globals.xres = 0;
                globals.yres = 0;
            }
            else if (globals.resmode == 1)
            {
                globals.xres = 1;
                globals.yres = 1;
            }
        }

        private void InitializeComponent()
        {
            groupRes = new GroupBox();
            radioBox = new RadioButton();
            radioHalf = new RadioButton();
            radioCustom = new RadioButton();
            numWidth = new NumericUpDown();
            numHeight = new NumericUpDown();
            labelBy = new Label();
            checkSupersample = new CheckBox();
            labelPrecision = new Label();
            comboPrecision = new ComboBox();
            labelShape = new Label();
            comboShape = new ComboBox();
            checkCmyk = new CheckBox();
            checkDither = new CheckBox();
            checkDeep = new CheckBox();
            checkPerturb = new CheckBox();
            buttonOK = new Button();
            buttonCancel = new Button();

            groupRes.Text = "Resolution";
            groupRes.Location = new Point(12, 12);
            groupRes.Size = new Size(290, 104);

            radioBox.Location = new Point(10, 20);
            radioBox.Size = new Size(270, 20);
            radioHalf.Location = new Point(10, 44);
            radioHalf.Size = new Size(270, 20);
            radioCustom.Text = "Custom";
            radioCustom.Location = new Point(10, 70);
            radioCustom.Size = new Size(70, 20);

            // Minimum 3: PlotMe_Click takes xres 0 to 2 as codes, not sizes.
            numWidth.Location = new Point(86, 70);
            numWidth.Size = new Size(70, 20);
            numWidth.Minimum = 3;
            labelBy.Text = "x";
            labelBy.Location = new Point(162, 72);
            labelBy.Size = new Size(14, 16);
            numHeight.Location = new Point(180, 70);
            numHeight.Size = new Size(70, 20);
            numHeight.Minimum = 3;

            groupRes.Controls.Add(radioBox);
            groupRes.Controls.Add(radioHalf);
            groupRes.Controls.Add(radioCustom);
            groupRes.Controls.Add(numWidth);
            groupRes.Controls.Add(labelBy);
            groupRes.Controls.Add(numHeight);

            checkSupersample.Text = "Supersample (render 2 x 2 per pixel)";
            checkSupersample.Location = new Point(14, 124);
            checkSupersample.Size = new Size(288, 20);
            checkSupersample.CheckedChanged += checkSupersample_CheckedChanged;

            labelPrecision.Text = "Precision";
            labelPrecision.Location = new Point(12, 155);
            labelPrecision.Size = new Size(90, 16);
            comboPrecision.DropDownStyle = ComboBoxStyle.DropDownList;
            comboPrecision.Items.AddRange(new object[] { "Automatic", "1", "2", "3", "4", "AP" });
            comboPrecision.Location = new Point(110, 152);
            comboPrecision.Size = new Size(110, 21);

            labelShape.Text = "Window shape";
            labelShape.Location = new Point(12, 183);
            labelShape.Size = new Size(90, 16);
            comboShape.DropDownStyle = ComboBoxStyle.DropDownList;
            comboShape.Items.AddRange(new object[] { "Free", "16:9", "4:3" });
            comboShape.Location = new Point(110, 180);
            comboShape.Size = new Size(110, 21);

            checkCmyk.Text = "CMYK";
            checkCmyk.Location = new Point(14, 210);
            checkCmyk.Size = new Size(288, 20);
            checkDither.Text = "Dither";
            checkDither.Location = new Point(14, 232);
            checkDither.Size = new Size(288, 20);
            checkDeep.Text = "Deep colour (also saves deepcolor.png)";
            checkDeep.Location = new Point(14, 254);
            checkDeep.Size = new Size(288, 20);
            checkPerturb.Text = "Perturbation (Mandelbrot, levels 3 and 4)";
            checkPerturb.Location = new Point(14, 276);
            checkPerturb.Size = new Size(288, 20);

            buttonOK.Text = "OK";
            buttonOK.DialogResult = DialogResult.OK;
            buttonOK.Location = new Point(146, 308);
            buttonOK.Size = new Size(75, 23);
            buttonCancel.Text = "Cancel";
            buttonCancel.DialogResult = DialogResult.Cancel;
            buttonCancel.Location = new Point(227, 308);
            buttonCancel.Size = new Size(75, 23);

            Text = "Render settings";
            ClientSize = new Size(314, 343);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            AcceptButton = buttonOK;
            CancelButton = buttonCancel;
            Controls.Add(groupRes);
            Controls.Add(checkSupersample);
            Controls.Add(labelPrecision);
            Controls.Add(comboPrecision);
            Controls.Add(labelShape);
            Controls.Add(comboShape);
            Controls.Add(checkCmyk);
            Controls.Add(checkDither);
            Controls.Add(checkDeep);
            Controls.Add(checkPerturb);
            Controls.Add(buttonOK);
            Controls.Add(buttonCancel);
            FormClosed += FormRes_FormClosed;
        }
    }
}
