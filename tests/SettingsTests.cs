using System;
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace Fractal.Tests
{
    /// <summary>The Settings dialog (FormRes behind buttonSettings) and each setting's effect on the next plot.</summary>
    public class SettingsTests : IDisposable
    {
        const string X = "-0.7", Y = "0.0", R = "3.0", Iter = "300";

        /// <summary>Opens Settings (buttonSettings), lets set change FormRes's controls, then presses OK
        /// or Cancel.</summary>
        static void Settings(TestForm t, Action<Form> set, string button = "buttonOK")
        {
            TestForm.Answer("FormRes", f => { set(f); TestForm.Private<Button>(f, button).PerformClick(); }, () => t.Click("buttonSettings"));
        }

        [Fact]
        public void ResolutionModesFromTheSettingsDialog()
        {
            using (var t = new TestForm())
            {
                // A small box keeps the box-sized renders tiny: its render area is 96 x 72.
                t.Get<PictureBox>("pictureBox1").Size = new Size(100, 76);

                Settings(t, d => TestForm.Private<RadioButton>(d, "radioHalf").Checked = true);
                // The half-size render, of the box's shape, is zoomed to fill it.
                Assert.Equal(new Size(46, 34), t.Plot(X, Y, R, Iter).Size); // (96 - 4) / 2 by (72 - 4) / 2
                Assert.Equal(ImageLayout.Zoom, t.Get<PictureBox>("pictureBox1").BackgroundImageLayout);

                Settings(t, d =>
                {
                    TestForm.Private<RadioButton>(d, "radioCustom").Checked = true;
                    TestForm.Private<NumericUpDown>(d, "numWidth").Value = 32;
                    TestForm.Private<NumericUpDown>(d, "numHeight").Value = 20;
                });
                // 32 x 20 zoomed to 96 x 60 leaves a bar of 6 rows above and below.
                Assert.Equal(new Size(32, 20), t.Plot(X, Y, R, Iter).Size);
                Assert.Equal(0, t.Get<short>("ofsx"));
                Assert.Equal(6, t.Get<short>("ofsy"));

                Settings(t, d => TestForm.Private<RadioButton>(d, "radioBox").Checked = true);
                Assert.Equal(new Size(96, 72), t.Plot(X, Y, R, Iter).Size);

                // Cancel keeps the old choice.
                Settings(t, d => TestForm.Private<RadioButton>(d, "radioHalf").Checked = true, "buttonCancel");
                Assert.Equal(new Size(96, 72), t.Plot(X, Y, R, Iter).Size);
            }
        }

        [Fact]
        public void SupersampleBlendsTheEdgeOfTheSet()
        {
            using (var t = new TestForm())
            {
                t.Set("xres", 64);
                t.Set("yres", 48);
                Bitmap plain = t.Plot(X, Y, R, Iter);
                Globals.Set("supersample", true);
                Bitmap smooth = t.Plot(X, Y, R, Iter);
                Assert.Equal(plain.Size, smooth.Size);
                // Each pixel is the mean of four samples, so one partly inside the set is no longer
                // black, and at the edge it comes out darker than the bright boundary beyond it.
                Assert.True(Blacks(smooth) < Blacks(plain) - 20, Blacks(smooth) + " black pixels, plain " + Blacks(plain));
                Assert.Equal(0, Dips(plain));
                Assert.True(Dips(smooth) >= 5, Dips(smooth) + " blended edge pixels");
            }
        }

        static int Blacks(Bitmap p)
        {
            int n = 0;
            for (int x = 0; x < p.Width; x++)
            {
                for (int y = 0; y < p.Height; y++) { if (TestForm.Black(p.GetPixel(x, y))) { n++; } }
            }
            return n;
        }

        /// <summary>Pixels beside the black set that are darker than their other neighbours.</summary>
        static int Dips(Bitmap p)
        {
            int n = 0;
            for (int x = 1; x < p.Width - 1; x++)
            {
                for (int y = 1; y < p.Height - 1; y++)
                {
                    Color c = p.GetPixel(x, y);
                    int edge = 0, lit = 0, sum = 0;
                    foreach (Color d in new[] { p.GetPixel(x - 1, y), p.GetPixel(x + 1, y), p.GetPixel(x, y - 1), p.GetPixel(x, y + 1) })
                    {
                        if (TestForm.Black(d)) { edge++; } else { lit++; sum += d.R + d.G + d.B; }
                    }
                    if (!TestForm.Black(c) && edge > 0 && lit > 0 && c.R + c.G + c.B < sum / lit - 100) { n++; }
                }
            }
            return n;
        }

        [Fact]
        public void ForcedPrecisionLevelIsTheOnePlotted()
        {
            using (var t = new TestForm())
            {
                t.Set("xres", 48);
                t.Set("yres", 36);
                const string x = "-0.743643887037158704752191506114774", y = "0.131825904205311970493132056385139";
                Assert.True(TestForm.Colours(t.Plot(x, y, "1e-12", "6000")) > 100, "automatic (level 2, double) shows detail");
                // Level 1 is float: at R 1e-12 every pixel rounds to the same point.
                Globals.Set("precision", 1);
                Assert.Equal(1, TestForm.Colours(t.Plot(x, y, "1e-12", "6000")));
            }
        }

        [Fact]
        public void CmykFromTheSettingsDialogDrawsInOtherColours()
        {
            using (var t = new TestForm())
            {
                Settings(t, d =>
                {
                    TestForm.Private<RadioButton>(d, "radioCustom").Checked = true;
                    TestForm.Private<NumericUpDown>(d, "numWidth").Value = 48;
                    TestForm.Private<NumericUpDown>(d, "numHeight").Value = 36;
                });
                Bitmap rgb = t.Plot(X, Y, R, Iter);
                Settings(t, d => TestForm.Private<CheckBox>(d, "checkCmyk").Checked = true);
                Bitmap cmyk = t.Plot(X, Y, R, Iter);
                // Stripes at a brightness past the palette's end draw as well.
                string bright = t.Text("textBright");
                t.Get<CheckBox>("checkBoxStripes").Checked = true;
                t.Type("textBright", "5000");
                t.Click("buttonC1");
                Assert.False(TestForm.Black(t.Picture.GetPixel(0, 0)));
                t.Get<CheckBox>("checkBoxStripes").Checked = false;
                t.Type("textBright", bright);
                Settings(t, d => TestForm.Private<CheckBox>(d, "checkCmyk").Checked = false);
                Bitmap back = t.Plot(X, Y, R, Iter);

                // C, M and Y are shown in place of R, G and B. Where red is full (the red and
                // yellow outside, not the white), each channel shows the complement of the RGB one,
                // so red turns cyan and yellow blue.
                int outside = 0;
                for (int x = 0; x < 48; x++)
                {
                    for (int y = 0; y < 36; y++)
                    {
                        Color a = rgb.GetPixel(x, y), b = cmyk.GetPixel(x, y), c = back.GetPixel(x, y);
                        Assert.True(Math.Abs(a.R - c.R) + Math.Abs(a.G - c.G) + Math.Abs(a.B - c.B) < 6, "RGB again at " + x + "," + y);
                        if (a.R == 255 && a.B < 200)
                        {
                            outside++;
                            int off = b.R + Math.Abs(255 - a.G - b.G) + Math.Abs(255 - a.B - b.B);
                            Assert.True(off < 6, a + " became " + b + " at " + x + "," + y);
                        }
                    }
                }
                Assert.True(outside > 100, outside + " red or yellow pixels");
            }
        }

        [Fact]
        public void DitherOffLeavesBandsInAGradient()
        {
            using (var t = new TestForm())
            {
                t.Set("xres", 48);
                t.Set("yres", 36);
                // Low brightness stretches each palette step over several pixels.
                t.Type("textBright", "1");
                Bitmap dithered = t.Plot(X, Y, "30", Iter);
                Globals.Set("dither", false);
                Bitmap banded = t.Plot(X, Y, "30", Iter);
                Assert.True(TestForm.Colours(banded) * 3 / 2 < TestForm.Colours(dithered), TestForm.Colours(banded) + " colours, dithered " + TestForm.Colours(dithered));
                Assert.True(Runs(banded) > Runs(dithered) * 11 / 10, Runs(banded) + " flat steps, dithered " + Runs(dithered));
            }
        }

        /// <summary>Non-black pixels the same colour as the one to their right.</summary>
        static int Runs(Bitmap p)
        {
            int n = 0;
            for (int x = 0; x < p.Width - 1; x++)
            {
                for (int y = 0; y < p.Height; y++)
                {
                    if (!TestForm.Black(p.GetPixel(x, y)) && p.GetPixel(x, y) == p.GetPixel(x + 1, y)) { n++; }
                }
            }
            return n;
        }

        [Fact]
        public void MaximisedWindowFitsThePictureBoxToTheChosenShape()
        {
            // Not shown, so WindowState reads back as set (Mono's X11 windows report Normal).
            using (var form = new MainForm())
            {
                PictureBox box = TestForm.Private<PictureBox>(form, "pictureBox1");
                // Each size change raises Resize, which runs MainForm_Resize. The area is the window
                // less 196 by 63; the box is 4 larger.
                Globals.Set("formratio", 1);
                form.WindowState = FormWindowState.Maximized;
                form.Size = new Size(1796, 1100);
                Assert.Equal(new Size(1604, 904), box.Size); // 1600 x 900, the height cut

                form.WindowState = FormWindowState.Normal;
                form.Size = new Size(996, 663);
                Assert.Equal(new Size(804, 604), box.Size);

                Globals.Set("formratio", 2);
                form.WindowState = FormWindowState.Maximized;
                form.Size = new Size(1796, 1100);
                Assert.Equal(new Size(1386, 1041), box.Size); // 1382 x 1037, the width narrowed
            }
        }

        /// <summary>Puts the settings back as the program starts.</summary>
        public void Dispose()
        {
            Globals.Set("resmode", 0);
            Globals.Set("xres", 640);
            Globals.Set("yres", 480);
            Globals.Set("supersample", false);
            Globals.Set("precision", 0);
            Globals.Set("cmyk", false);
            Globals.Set("dither", true);
            Globals.Set("formratio", 0);
            Globals.Set("winmaximized", false);
        }
    }
}
