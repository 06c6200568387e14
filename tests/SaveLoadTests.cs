/*
 * Saves the rendered view through TestForm.Save, reads it back through Open and Drop, and checks
 * that both the picture and its view return. Save's second argument picks the format: 1 PNG, 2
 * JPEG, 3 BMP, 4 GIF, 5 TIFF, as the names in EveryOtherFormatWritesAPictureThatLoads pair them. A
 * BMP gets a .meta file beside it that brings the view back; pictures without one and other kinds
 * of file must leave the view alone. View turns the restorable state into strings so one
 * Assert.Equal compares it all, and Scramble moves that state away first so a restore cannot pass
 * by accident.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Fractal.Tests
{
    public class SaveLoadTests
    {
        [Fact]
        public void BmpRoundTripRestoresTheViewThroughLoadAndDrop()
        {
            // Each test works in its own new folder, deleted at the end.
            string dir = TestForm.NewFolder();
            using (var t = new TestForm())
            {
                t.Set("xres", 48);
                t.Set("yres", 36);
                t.Get<ComboBox>("comboEquation").SelectedIndex = 1;
                t.Type("textN", "3");
                t.Type("textBright", "150");
                // A zoom deep enough for double precision, where the centre needs 17 digits.
                t.Plot("-0.74364388703715445", "0.13182590420531198", "2E-14", "300");
                // R 2E-14 with a 17-digit centre must pick level 1; the round trip then has to
                // keep all 17 digits in textX and textY.
                Assert.Equal(1, t.Get<int>("prec"));
                t.Click("buttonC3");
                t.Get<CheckBox>("checkBoxStripes").Checked = true;
                t.Get<TrackBar>("trackContrast").Value = 6;
                // Setting Value in code raises no Scroll event, so the handler is called by name.
                t.Call("trackContrast_Scroll", t.Form, EventArgs.Empty);
                string[] saved = View(t);
                string bmp = Path.Combine(dir, "view.bmp");
                t.Save(bmp, 3);
                Assert.True(File.Exists(Path.Combine(dir, "view.meta")), "the view goes beside the BMP");
                // Read from disk now, so the later asserts compare with the picture as saved.
                Bitmap picture = Read(bmp);

                Scramble(t);
                t.Open(bmp);
                // Open here, and Drop below, must each restore every entry of View and show the
                // saved pixels.
                Assert.Equal(saved, View(t));
                AssertShows(t, picture);

                Scramble(t);
                t.Drop(bmp);
                Assert.Equal(saved, View(t));
                AssertShows(t, picture);
            }
            Directory.Delete(dir, true);
        }

        [Fact]
        public void BmpKeepsThePolynomialAndTheJuliaConstant()
        {
            string dir = TestForm.NewFolder();
            // A copy, because the dialog writes into the shared array; it is copied back at the
            // end.
            float[] before = (float[])Globals.Get<float[]>("polynomial").Clone();
            using (var t = new TestForm())
            {
                t.Set("xres", 48);
                t.Set("yres", 36);
                // Formula 5 asks for its coefficients in the Polynomial dialog.
                TestForm.Answer("Polynomial", f =>
                {
                    string[] a = { "1.5", "3", "-0.25", "0.00002" };
                    var boxes = f.Controls.OfType<TextBox>().ToArray();
                    for (int i = 0; i < 4; i++) { boxes[i].Text = a[i]; }
                    // 0.00002 checks that a value this small comes back as the same float.
                    TestForm.Button(f, "OK").PerformClick();
                }, () => t.Get<ComboBox>("comboEquation").SelectedIndex = 5);
                t.Plot("0.0", "0.0", "5.0", "50");
                t.Save(Path.Combine(dir, "poly.bmp"), 3);
                // Zeroed before the drop, so the values asserted next can only come from the saved
                // file.
                Array.Clear(Globals.Get<float[]>("polynomial"), 0, 4);
                t.Drop(Path.Combine(dir, "poly.bmp"));
                Assert.Equal(new[] { 1.5f, 3f, -0.25f, 0.00002f }, Globals.Get<float[]>("polynomial"));

                // Choosing formula 9 from formula 0 takes the Julia constant from the centre, and
                // the Julia window shows it.
                t.Get<ComboBox>("comboEquation").SelectedIndex = 0;
                t.Type("textX", "-0.8");
                t.Type("textY", "0.000156");
                // Choosing 9 from 0 seeds cx and cy from the centre, -0.8 + 0.000156i.
                t.Get<ComboBox>("comboEquation").SelectedIndex = 9;
                t.Plot("0.0", "0.0", "4.0", "50");
                t.Save(Path.Combine(dir, "julia.bmp"), 3);
                // Single also demands that exactly one window with this title is open.
                TextBox[] julia = Application.OpenForms.Cast<Form>().Single(f => f.Text == "Julia constant").Controls.OfType<TextBox>().ToArray();
                // Moves the constant away through the window's boxes so the drop has something to
                // restore.
                julia[0].Text = "0.3";
                julia[1].Text = "0.4";
                t.Drop(Path.Combine(dir, "julia.bmp"));
                Assert.Equal(9, t.Get<ComboBox>("comboEquation").SelectedIndex);
                Assert.Equal(-0.8f, Globals.Get<float>("cx"));
                Assert.Equal(0.000156f, Globals.Get<float>("cy"));
                // Looked up again rather than reusing the boxes above, so the check holds whether
                // the drop kept the window or opened another.
                julia = Application.OpenForms.Cast<Form>().Single(f => f.Text == "Julia constant").Controls.OfType<TextBox>().ToArray();
                Assert.Equal(new[] { "-0.8", "0.000156" }, julia.Select(b => b.Text));
                // Back to formula 0, which closes the Julia window, as FormulaTests checks.
                t.Get<ComboBox>("comboEquation").SelectedIndex = 0;
            }
            Array.Copy(before, Globals.Get<float[]>("polynomial"), 4);
            Directory.Delete(dir, true);
        }

        [Fact]
        public void EveryOtherFormatWritesAPictureThatLoads()
        {
            string dir = TestForm.NewFolder();
            using (var t = new TestForm())
            {
                t.Set("xres", 48);
                t.Set("yres", 36);
                t.Plot("-0.7", "0.0", "3.0", "100");
                // Index 3, BMP, is skipped here; the round trips above cover it.
                string[] names = { "view.png", "view.jpg", null, "view.gif", "view.tif" };
                for (int index = 1; index <= 5; index++)
                {
                    if (names[index - 1] == null) { continue; }
                    string file = Path.Combine(dir, names[index - 1]);
                    // Taken before saving, as the picture a lossless format must reproduce.
                    Bitmap shown = t.Picture;
                    t.Save(file, index);
                    Bitmap picture = Read(file);
                    Assert.Equal(new Size(48, 36), picture.Size);
                    // PNG and TIFF keep every pixel.
                    if (index == 1 || index == 5) { AssertSame(shown, picture); }
                    // JPEG and GIF may change pixels, so for them the shown picture is compared
                    // only with the file as read back.
                    Image before = t.Get<PictureBox>("pictureBox1").BackgroundImage;
                    t.Open(file);
                    // Open must put a new image into the picture box, even where its pixels equal
                    // the old one's.
                    Assert.NotSame(before, t.Get<PictureBox>("pictureBox1").BackgroundImage);
                    AssertShows(t, picture);
                }
            }
            Directory.Delete(dir, true);
        }

        [Fact]
        public void FilesWithoutAViewLeaveTheView()
        {
            string dir = TestForm.NewFolder();
            using (var t = new TestForm())
            {
                t.Set("xres", 48);
                t.Set("yres", 36);
                t.Plot("-0.745", "0.11", "0.02", "300");
                string[] view = View(t);
                // 40 x 30 rather than 48 x 36, so AssertShows fails if the shown picture keeps the
                // render's size.
                var picture = new Bitmap(40, 30);
                using (Graphics g = Graphics.FromImage(picture)) { g.Clear(Color.Teal); }
                // Pictures from elsewhere, a PNG and a BMP with no .meta beside it, show and
                // leave the view as it was.
                picture.Save(Path.Combine(dir, "plain.png"), ImageFormat.Png);
                picture.Save(Path.Combine(dir, "plain.bmp"), ImageFormat.Bmp);
                foreach (string name in new[] { "plain.png", "plain.bmp" })
                {
                    t.Drop(Path.Combine(dir, name));
                    AssertShows(t, Read(Path.Combine(dir, name)));
                    Assert.Equal(view, View(t));
                }

                // Another kind of file, dropped or chosen, and cancelled dialogs change nothing.
                Image shown = t.Get<PictureBox>("pictureBox1").BackgroundImage;
                string text = Path.Combine(dir, "notes.txt");
                File.WriteAllText(text, "x1y2r3m4i5e0p2b100n0c0s0x");
                // Neither dropping nor opening a .txt file may change the view or the shown image.
                t.Drop(text);
                t.Open(text);
                // The Save dialog gets a name and is cancelled; no.bmp must not appear.
                TestForm.Answer("Save an Image File", f => { TestForm.NameBox(f).Text = Path.Combine(dir, "no.bmp"); TestForm.Button(f, "Cancel").PerformClick(); },
                    () => t.Click("buttonSave"));
                TestForm.Answer("Load an Image File", f => { TestForm.NameBox(f).Text = text; TestForm.Button(f, "Cancel").PerformClick(); },
                    () => t.Click("buttonLoad"));
                Assert.False(File.Exists(Path.Combine(dir, "no.bmp")));
                Assert.Equal(view, View(t));
                // Same reference: nothing replaced the image, not even with equal pixels.
                Assert.Same(shown, t.Get<PictureBox>("pictureBox1").BackgroundImage);
            }
            Directory.Delete(dir, true);
        }

        /// <summary>Every control and field a saved view restores.</summary>
        static string[] View(TestForm t)
        {
            // Contrast pairs the slider's value with the field it sets, so a restore that moves
            // only one of them fails.
            return new[]
            {
                t.Text("textX"), t.Text("textY"), t.Text("textR"), t.Text("textIter"), t.Text("textN"), t.Text("textBright"),
                "formula " + t.Get<ComboBox>("comboEquation").SelectedIndex, "escape " + t.Get<ushort>("escape_value_sq"),
                "contrast " + t.Get<TrackBar>("trackContrast").Value + " " + t.Get<double>("contrast"),
                "palette " + t.Get<int>("colpal"), "stripes " + t.Get<CheckBox>("checkBoxStripes").Checked,
            };
        }

        /// <summary>Moves every control away from the saved view.</summary>
        static void Scramble(TestForm t)
        {
            // Each entry of View moves off the saved one except escape_value_sq, which is left
            // alone here.
            t.Get<ComboBox>("comboEquation").SelectedIndex = 2;
            t.Type("textX", "0.3");
            t.Type("textY", "-0.2");
            t.Type("textR", "1.0");
            t.Type("textIter", "77");
            t.Type("textN", "5");
            t.Type("textBright", "60");
            t.Click("buttonC1");
            t.Get<CheckBox>("checkBoxStripes").Checked = false;
            t.Get<TrackBar>("trackContrast").Value = 0;
            t.Call("trackContrast_Scroll", t.Form, EventArgs.Empty);
        }

        static void AssertShows(TestForm t, Bitmap expected) { AssertSame(expected, t.Picture); }

        static void AssertSame(Bitmap expected, Bitmap shown)
        {
            // Sizes are checked first so the loops stay inside both bitmaps.
            Assert.Equal(expected.Size, shown.Size);
            for (int x = 0; x < shown.Width; x++)
            {
                // ToArgb compares the 32-bit value alone; Color equality also weighs whether a
                // colour is a named one.
                for (int y = 0; y < shown.Height; y++) { Assert.Equal(expected.GetPixel(x, y).ToArgb(), shown.GetPixel(x, y).ToArgb()); }
            }
        }

        static Bitmap Read(string file)
        {
            // A Bitmap made from a file keeps the file locked while it lives; copying it lets the
            // using dispose the original, so later saves and Directory.Delete can reach the file.
            using (var b = new Bitmap(file)) { return new Bitmap(b); }
        }
    }
}
