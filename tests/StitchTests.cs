/*
 * Tests the Stitcher, which fills in frames between two saved keyframes. Keyframes plots two views
 * at 48 x 36, saves each as a BMP through the Save dialog, which also leaves a .meta beside it,
 * and writes a .stc that names them. Run loads that file through LoadFile, presses Start in the
 * Stitcher dialog and pumps messages until the stitchme global is back to 0. The tests then check
 * the written frames and their .meta strings against the keyframes, and check that a file that
 * fails to parse leaves Start off.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace Fractal.Tests
{
    public class StitchTests
    {
        /// <summary>
        /// Only the first length-prefixed string of the file is read, and the tests compare it
        /// whole.
        /// </summary>
        static string Meta(string file)
        {
            using (var reader = new BinaryReader(File.OpenRead(file))) { return reader.ReadString(); }
        }

        /// <summary>
        /// The range is the text between the first 'r' and the first 'm', parsed in the invariant
        /// culture, so "…r0.3m…" gives 0.3. If 'm' came before 'r', the negative length would make
        /// Substring throw.
        /// </summary>
        static float Range(string meta)
        {
            int r = meta.IndexOf('r'), m = meta.IndexOf('m');
            return float.Parse(meta.Substring(r + 1, m - r - 1), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Saves two BMP keyframes of the current formula through Save, at 48 x 36, and writes a
        /// .stc between them with the given fps and move lines.
        /// </summary>
        static string Keyframes(TestForm t, string dir, string fps, string move)
        {
            t.Set("xres", 48);
            t.Set("yres", 36);
            t.Plot("0", "0", "3", "100");
            t.Save(Path.Combine(dir, "a.bmp"), 3);
            t.Plot("0.2", "0.1", "0.3", "100");
            t.Save(Path.Combine(dir, "b.bmp"), 3);
            string stc = Path.Combine(dir, "keys.stc");
            // The fps and move lines are passed in whole. Output goes to dir/out with names
            // starting with f, which is where the tests look for the frames.
            File.WriteAllLines(stc, new[] { "folder out", "name f", "format bmp", fps, "keyframe a.bmp", move, "keyframe b.bmp" });
            return stc;
        }

        /// <summary>Starts the .stc in the Stitcher and pumps messages until the run is over.</summary>
        static void Run(TestForm t, string stc)
        {
            // Answer starts its timer before LoadFile shows the Stitcher modally, so Start is
            // clicked only once the dialog is up.
            TestForm.Answer("FormStitcher", f => ((FormStitcher)f).buttonStart.PerformClick(), () => t.Call("LoadFile", stc));
            Form progress = t.Get<Form>("pfrm");
            bool shown = false;
            Stopwatch watch = Stopwatch.StartNew();
            // stitchme stays nonzero while the run is going. The loop records whether the progress
            // window was ever seen and gives up after 120 seconds.
            while (Globals.Get<int>("stitchme") != 0)
            {
                shown |= progress.Visible;
                Application.DoEvents();
                System.Threading.Thread.Sleep(5);
                Assert.True(watch.Elapsed.TotalSeconds < 120, "the stitch run did not finish");
            }
            Assert.True(shown, "the progress window shows while stitching");
            Assert.False(progress.Visible);
        }

        /// <summary>
        /// Pixels are read over the expected picture's size, so a smaller actual picture makes
        /// GetPixel throw.
        /// </summary>
        static void AssertSamePicture(string expected, string actual)
        {
            using (Bitmap a = new Bitmap(expected), b = new Bitmap(actual))
            {
                for (int x = 0; x < a.Width; x++)
                {
                    for (int y = 0; y < a.Height; y++) { Assert.Equal(a.GetPixel(x, y), b.GetPixel(x, y)); }
                }
            }
        }

        [Fact]
        public void StitchSavesEveryFrameBetweenTwoKeyframes()
        {
            string dir = TestForm.NewFolder();
            using (var t = new TestForm())
            {
                // (z^N - Nz)c with N 3: the frames' .meta must keep the power, as Save does.
                t.Get<ComboBox>("comboEquation").SelectedIndex = 6;
                t.Type("textN", "3");
                Run(t, Keyframes(t, dir, "fps 5", "move 2 1"));

                string output = Path.Combine(dir, "out");
                // 5 fps times the 2 of the move line gives 10 steps, so there are 11 frames, 10000
                // to 10010. Each frame has a .bmp and a .meta, which makes 22 files.
                for (int i = 10000; i <= 10010; i++)
                {
                    Assert.True(File.Exists(Path.Combine(output, "f" + i + ".bmp")), "frame " + i);
                }
                Assert.Equal(22, Directory.GetFiles(output).Length);
                Assert.Equal(Meta(Path.Combine(dir, "a.meta")), Meta(Path.Combine(output, "f10000.meta")));
                Assert.Equal(Meta(Path.Combine(dir, "b.meta")), Meta(Path.Combine(output, "f10010.meta")));
                float middle = Range(Meta(Path.Combine(output, "f10005.meta")));
                // The keyframe ranges are 3 and 0.3, so a frame in the middle must fall strictly
                // between them.
                Assert.True(middle < 3f && middle > 0.3f, "middle range " + middle);

                // The main window plots again afterwards.
                t.Plot("0", "0", "3", "100");
            }
            Directory.Delete(dir, true);
        }

        [Fact]
        public void JuliaKeyframesStitchWithTheirConstant()
        {
            string dir = TestForm.NewFolder();
            using (var t = new TestForm())
            {
                // Choosing formula 9 from formula 0 takes the constant from the centre.
                t.Type("textX", "-0.123");
                t.Type("textY", "0.745");
                t.Get<ComboBox>("comboEquation").SelectedIndex = 9;
                string stc = Keyframes(t, dir, "fps 4", "move 1 1");
                // The frames take the constant from the keyframes, also from formula 0 as at start.
                t.Get<ComboBox>("comboEquation").SelectedIndex = 0;
                // Clearing the constant means the frames can only take it from the keyframes'
                // .meta.
                Globals.Set("cx", 0f);
                Globals.Set("cy", 0f);

                Run(t, stc);
                string output = Path.Combine(dir, "out");
                Assert.Equal(10, Directory.GetFiles(output).Length);
                AssertSamePicture(Path.Combine(dir, "a.bmp"), Path.Combine(output, "f10000.bmp"));
                AssertSamePicture(Path.Combine(dir, "b.bmp"), Path.Combine(output, "f10004.bmp"));
                Assert.Equal(Meta(Path.Combine(dir, "b.meta")), Meta(Path.Combine(output, "f10004.meta")));

                t.Plot("0", "0", "3", "100");
                t.Get<ComboBox>("comboEquation").SelectedIndex = 0;
            }
            // These are reset after the form is disposed, so the next test starts with a zero
            // constant.
            Globals.Set("cx", 0f);
            Globals.Set("cy", 0f);
            Directory.Delete(dir, true);
        }

        [Fact]
        public void StitchFileThatDoesNotParseKeepsStartOff()
        {
            string dir = TestForm.NewFolder();
            string stc = Path.Combine(dir, "bad.stc");
            File.WriteAllLines(stc, new[] { "folder out", "fps five" });
            using (var t = new TestForm())
            {
                // start begins true, so the assertion also fails if the dialog is never answered.
                bool start = true;
                string error = null;
                TestForm.Answer("FormStitcher", f =>
                {
                    var stitcher = (FormStitcher)f;
                    start = stitcher.buttonStart.Enabled;
                    error = stitcher.labelError.Text;
                    stitcher.buttonCancel.PerformClick();
                }, () => t.Call("LoadFile", stc));
                Assert.False(start, "Start stays off");
                Assert.Contains("line 2", error);
                Assert.Equal(0, Globals.Get<int>("stitchme"));
            }
            Directory.Delete(dir, true);
        }
    }
}
