using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Fractal.Tests
{
    public class StitchTests
    {
        static object Private(object o, string name)
        {
            for (Type type = o.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (field != null) { return field.GetValue(o); }
            }
            throw new MissingFieldException(name);
        }

        /// <summary>Runs a handler that opens a modal dialog, answering it with act once it shows.</summary>
        static void Answer(Action open, string dialog, Action<Form> act)
        {
            using (var timer = new Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    foreach (Form f in Application.OpenForms)
                    {
                        if (f.Visible && f.GetType().Name == dialog)
                        {
                            timer.Stop();
                            act(f);
                            return;
                        }
                    }
                };
                timer.Start();
                open();
            }
        }

        /// <summary>
        /// Plots a view and saves it as BMP through Save. Mono shows the SaveFileDialog as a
        /// CommonDialog.DialogForm whose owner is the dialog: type 2 is "Bitmap Image".
        /// </summary>
        static void Keyframe(TestForm t, string file, string x, string y, string r)
        {
            t.Plot(x, y, r, "100");
            Answer(() => t.Click("buttonSave"), "DialogForm", f =>
            {
                object save = Private(f, "owner");
                ((ComboBox)Private(save, "fileTypeComboBox")).SelectedIndex = 2;
                ((ComboBox)Private(save, "fileNameComboBox")).Text = file;
                ((Button)Private(save, "openSaveButton")).PerformClick();
            });
        }

        static string Meta(string file)
        {
            using (var reader = new BinaryReader(File.OpenRead(file))) { return reader.ReadString(); }
        }

        static float Range(string meta)
        {
            int r = meta.IndexOf('r'), m = meta.IndexOf('m');
            return float.Parse(meta.Substring(r + 1, m - r - 1), CultureInfo.InvariantCulture);
        }

        static string Folder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "stitch" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void StitchSavesEveryFrameBetweenTwoKeyframes()
        {
            string dir = Folder();
            using (var t = new TestForm())
            {
                t.Set("xres", 48);
                t.Set("yres", 36);
                // (z^N - Nz)c with N 3: the frames' .meta must keep the power, as Save does.
                t.Get<ComboBox>("comboEquation").SelectedIndex = 6;
                t.Type("textN", "3");
                Keyframe(t, Path.Combine(dir, "a.bmp"), "0", "0", "3");
                Keyframe(t, Path.Combine(dir, "b.bmp"), "0.2", "0.1", "0.3");
                File.WriteAllLines(Path.Combine(dir, "zoom.stc"), new[] {
                    "folder out", "name f", "format bmp", "fps 5", "keyframe a.bmp", "move 2 1", "keyframe b.bmp" });

                Answer(() => t.Call("LoadFile", Path.Combine(dir, "zoom.stc")), "FormStitcher",
                       f => ((FormStitcher)f).buttonStart.PerformClick());
                Form progress = t.Get<Form>("pfrm");
                bool shown = false;
                Stopwatch watch = Stopwatch.StartNew();
                while (Globals.Get<int>("stitchme") != 0)
                {
                    shown |= progress.Visible;
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(5);
                    Assert.True(watch.Elapsed.TotalSeconds < 120, "the stitch run did not finish");
                }
                Assert.True(shown, "the progress window shows while stitching");
                Assert.False(progress.Visible);

                string output = Path.Combine(dir, "out");
                for (int i = 10000; i <= 10010; i++)
                {
                    Assert.True(File.Exists(Path.Combine(output, "f" + i + ".bmp")), "frame " + i);
                }
                Assert.Equal(22, Directory.GetFiles(output).Length);
                Assert.Equal(Meta(Path.Combine(dir, "a.meta")), Meta(Path.Combine(output, "f10000.meta")));
                Assert.Equal(Meta(Path.Combine(dir, "b.meta")), Meta(Path.Combine(output, "f10010.meta")));
                float middle = Range(Meta(Path.Combine(output, "f10005.meta")));
                Assert.True(middle < 3f && middle > 0.3f, "middle range " + middle);

                // The main window plots again afterwards.
                t.Plot("0", "0", "3", "100");
            }
            Directory.Delete(dir, true);
        }

        [Fact]
        public void StitchFileThatDoesNotParseKeepsStartOff()
        {
            string dir = Folder();
            string stc = Path.Combine(dir, "bad.stc");
            File.WriteAllLines(stc, new[] { "folder out", "fps five" });
            using (var t = new TestForm())
            {
                bool start = true;
                string error = null;
                Answer(() => t.Call("LoadFile", stc), "FormStitcher", f =>
                {
                    var stitcher = (FormStitcher)f;
                    start = stitcher.buttonStart.Enabled;
                    error = stitcher.labelError.Text;
                    stitcher.buttonCancel.PerformClick();
                });
                Assert.False(start, "Start stays off");
                Assert.Contains("line 2", error);
                Assert.Equal(0, Globals.Get<int>("stitchme"));
            }
            Directory.Delete(dir, true);
        }
    }
}
