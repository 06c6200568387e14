using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace Fractal
{
    public partial class MainForm : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components = null;
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Builds the window: the picture box at the top left with a render area of 800 x 600,
        /// and the controls in a column on its right. The window is 196 px wider and 63 px taller
        /// than the render area, the margins MainForm_Resize keeps.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            timerBrightness = new System.Windows.Forms.Timer(components);
            timerPlot = new System.Windows.Forms.Timer(components);
            timerBrightness.Tick += timerBrightness_Tick;
            timerPlot.Tick += timerPlot_Tick;
            SuspendLayout();

            pictureBox1 = new PictureBox { Location = new Point(0, 0), Size = new Size(804, 604), BorderStyle = BorderStyle.Fixed3D, BackColor = Color.Black };
            pictureBox1.MouseDown += pictureBox1_MouseDown;
            pictureBox1.MouseMove += pictureBox1_MouseMove;
            pictureBox1.MouseUp += pictureBox1_MouseUp;
            pictureBox1.MouseWheel += pictureBox1_MouseWheel;
            pictureBox1.Click += pictureBox1_Click;
            Controls.Add(pictureBox1);
            winsizex = (UInt16)(pictureBox1.Width - 4);
            winsizey = (UInt16)(pictureBox1.Height - 4);

            const int x0 = 810, x1 = 894;
            PlotMe = AddButton("Plot", x0, 4, 80, PlotMe_Click);
            buttonCancel = AddButton("Cancel", x0, 4, 80, buttonCancel_Click);
            buttonCancel.Visible = false;
            buttonInit = AddButton("Init", x1, 4, 80, buttonInit_Click);
            buttonSettings = AddButton("Settings", x0, 32, 80, buttonSettings_Click);
            buttonLoad = AddButton("Load", x1, 32, 38, buttonLoad_Click);
            buttonSave = AddButton("Save", x1 + 42, 32, 38, buttonSave_Click);

            comboEquation = new ComboBox { Location = new Point(x0, 62), Width = 164, DropDownStyle = ComboBoxStyle.DropDownList };
            comboEquation.Items.AddRange(new object[] { "z² + c", "zᴺ + c", "sin(z) + c", "conj(z)² + c", "conj(z)ᴺ + c",
                "az^b + dz^g + c", "(zᴺ - Nz)c", "(zᵃ - bz)c", "eᶻ + c", "Julia z² + c" });
            Controls.Add(comboEquation);
            richTextEquation = new RichTextBox { Location = new Point(x0, 88), Size = new Size(164, 28), ReadOnly = true,
                BorderStyle = BorderStyle.None, ScrollBars = RichTextBoxScrollBars.None, Font = new Font("Microsoft Sans Serif", 12) };
            labelOverline = new Label { Text = "_", Location = new Point(x0 + 28, 78), AutoSize = true, Visible = false };
            labelOverline2 = new Label { Text = "_", Location = new Point(x0 + 40, 78), AutoSize = true, Visible = false };
            Controls.Add(labelOverline);
            Controls.Add(labelOverline2);
            Controls.Add(richTextEquation);

            AddCaption("X", 122);
            textX = AddBox("-0.7", 122);
            AddCaption("Y", 148);
            textY = AddBox("0.0", 148);
            AddCaption("R", 174);
            textR = AddBox("3.0", 174);
            AddCaption("Iterations", 200);
            // 1585 * R^-0.27397738, the count buttonInit_Click gives R 3.
            textIter = AddBox("1173", 200);
            textIter.TextChanged += textIter_TextChanged;
            labelN = AddCaption("N", 226);
            textN = AddBox("2", 226);
            textN.TextChanged += textN_TextChanged;
            labelN.Visible = false;
            textN.Visible = false;
            AddCaption("Brightness", 252);
            textBright = AddBox("100", 252);
            textBright.TextChanged += textBright_TextChanged;
            AddCaption("Precision", 278);
            labelPrec = new Label { Text = "1", Location = new Point(x0 + 70, 278), AutoSize = true };
            Controls.Add(labelPrec);
            checkBoxStripes = new CheckBox { Text = "Stripes", Location = new Point(x0, 298), AutoSize = true };
            checkBoxStripes.CheckedChanged += checkBoxStripes_CheckedChanged;
            Controls.Add(checkBoxStripes);

            AddCaption("Brightness", 324);
            trackBright = AddTrack(340, 0, 100, 50, trackBright_Scroll);
            AddCaption("Iterations", 376);
            trackIter = AddTrack(392, 0, 10, 5, trackIter_Scroll);
            AddCaption("Contrast", 428);
            trackContrast = AddTrack(444, 0, 10, 0, trackContrast_Scroll);

            buttonC1 = AddButton("1", x0, 482, 52, buttonC1_Click);
            buttonC2 = AddButton("2", x0 + 56, 482, 52, buttonC2_Click);
            buttonC3 = AddButton("3", x0 + 112, 482, 52, buttonC3_Click);
            // The image palettes 14 to 32, in the order colorpalette() reads them. Their art is
            // missing: each holds a blank picture of the size colorpalette() reads.
            Button[] images = new Button[19];
            for (int i = 0; i < images.Length; i++)
            {
                images[i] = AddButton("", x0 + (i % 8) * 21, 512 + (i / 8) * 21, 20, buttonImage_Click);
                images[i].Tag = 14 + i;
                images[i].Height = 20;
                images[i].BackgroundImage = new Bitmap(7671, 1, PixelFormat.Format24bppRgb);
                images[i].BackgroundImageLayout = ImageLayout.Stretch;
            }
            buttonPalette14 = images[0]; buttonPalette15 = images[1]; buttonPalette16 = images[2]; buttonPalette17 = images[3];
            buttonPalette18 = images[4]; buttonPalette19 = images[5]; buttonPalette20 = images[6]; buttonPalette21 = images[7];
            buttonPalette22 = images[8]; buttonPalette23 = images[9]; buttonPalette24 = images[10]; buttonPalette25 = images[11];
            buttonPalette26 = images[12]; buttonPalette27 = images[13]; buttonPalette28 = images[14]; buttonPalette29 = images[15];
            buttonPalette30 = images[16]; buttonPalette31 = images[17]; buttonPalette32 = images[18];

            comboEquation.SelectedIndexChanged += comboEquation_SelectedIndexChanged;
            comboEquation.SelectedIndex = 0;

            AutoScaleMode = AutoScaleMode.None;
            Size = new Size(996, 663);
            Text = "Fractal";
            AllowDrop = true;
            Resize += MainForm_Resize;
            SizeChanged += MainForm_SizeChanged;
            DragEnter += MainForm_DragEnter;
            DragDrop += MainForm_DragDrop;
            // Under Mono the wheel goes to the focused control and on to the form, never to the
            // picture box, which takes no focus.
            MouseWheel += pictureBox1_MouseWheel;
            ResumeLayout(false);
        }

        private Button AddButton(string text, int x, int y, int width, EventHandler click)
        {
            Button button = new Button { Text = text, Location = new Point(x, y), Size = new Size(width, 24) };
            if (click != null) { button.Click += click; }
            Controls.Add(button);
            return button;
        }

        private Label AddCaption(string text, int y)
        {
            Label label = new Label { Text = text, Location = new Point(810, y + 3), AutoSize = true };
            Controls.Add(label);
            return label;
        }

        private TextBox AddBox(string text, int y)
        {
            TextBox box = new TextBox { Text = text, Location = new Point(880, y), Width = 94 };
            Controls.Add(box);
            return box;
        }

        private TrackBar AddTrack(int y, int min, int max, int value, EventHandler scroll)
        {
            TrackBar track = new TrackBar { Location = new Point(806, y), Size = new Size(172, 32), Minimum = min, Maximum = max,
                Value = value, TickStyle = TickStyle.None, AutoSize = false };
            if (scroll != null) { track.Scroll += scroll; }
            Controls.Add(track);
            return track;
        }
        #endregion

        private System.Windows.Forms.Timer timerBrightness, timerPlot;
        private Button PlotMe, buttonCancel, buttonInit, buttonSettings, buttonLoad, buttonSave, buttonC1, buttonC2, buttonC3;
        private Button buttonPalette14, buttonPalette15, buttonPalette16, buttonPalette17, buttonPalette18, buttonPalette19, buttonPalette20;
        private Button buttonPalette21, buttonPalette22, buttonPalette23, buttonPalette24, buttonPalette25, buttonPalette26, buttonPalette27;
        private Button buttonPalette28, buttonPalette29, buttonPalette30, buttonPalette31, buttonPalette32;
        private ComboBox comboEquation;
        private TextBox textX, textY, textR, textIter, textN, textBright;
        private Label labelN, labelPrec, labelOverline, labelOverline2;
        private RichTextBox richTextEquation;
        private CheckBox checkBoxStripes;
        private TrackBar trackBright, trackIter, trackContrast;
    }
}
