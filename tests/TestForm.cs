using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Fractal.Tests
{
    /// <summary>The program's static settings class, reached by name.</summary>
    internal static class Globals
    {
        static readonly Type type = typeof(MainForm).Assembly.GetType("Fractal.globals");

        internal static T Get<T>(string name) { return (T)type.GetField(name).GetValue(null); }

        internal static void Set(string name, object value) { type.GetField(name).SetValue(null, value); }
    }

    /// <summary>
    /// Drives a MainForm as Program creates it: reaches its private controls, fields and
    /// handlers by name, and pumps the message loop while a plot runs.
    /// </summary>
    internal sealed class TestForm : IDisposable
    {
        internal readonly MainForm Form;

        internal TestForm()
        {
            Form = new MainForm();
            Form.Show();
            Application.DoEvents();
        }

        internal static bool Black(Color c) { return c.R == 0 && c.G == 0 && c.B == 0; }

        internal static int Colours(Bitmap picture)
        {
            var colours = new System.Collections.Generic.HashSet<int>();
            for (int x = 0; x < picture.Width; x++)
            {
                for (int y = 0; y < picture.Height; y++) { colours.Add(picture.GetPixel(x, y).ToArgb()); }
            }
            return colours.Count;
        }

        /// <summary>A form with a 48 x 36 render of the starting view plotted.</summary>
        internal static TestForm Small()
        {
            var t = new TestForm();
            t.Set("xres", 48);
            t.Set("yres", 36);
            t.Plot("-0.7", "0.0", "3.0", "300");
            return t;
        }

        internal T Get<T>(string name)
        {
            return (T)Field(name).GetValue(Form);
        }

        internal void Set(string name, object value)
        {
            Field(name).SetValue(Form, value);
        }

        internal object Call(string method, params object[] args)
        {
            return typeof(MainForm).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Form, args);
        }

        static FieldInfo Field(string name)
        {
            return typeof(MainForm).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Static);
        }

        /// <summary>
        /// Runs open, which shows a modal dialog, and answers the dialog with act once a visible
        /// form of that title or class name is up. An error in act closes the dialog and fails.
        /// </summary>
        internal static void Answer(string dialog, Action<Form> act, Action open)
        {
            Exception error = null;
            using (var timer = new Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    Form f = Application.OpenForms.Cast<Form>().FirstOrDefault(o => o.Visible && (o.Text == dialog || o.GetType().Name == dialog));
                    if (f == null) { return; }
                    timer.Stop();
                    try { act(f); }
                    catch (Exception ex) { error = ex; f.Close(); }
                };
                timer.Start();
                open();
            }
            if (error != null) { throw new Exception("answering " + dialog + " failed", error); }
        }

        /// <summary>A private field of a dialog, its base classes included.</summary>
        internal static T Private<T>(object o, string name)
        {
            for (Type type = o.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (field != null) { return (T)field.GetValue(o); }
            }
            throw new MissingFieldException(name);
        }

        // Mono's Save and Open dialogs are forms of their own: a file type list, a file name box
        // and Save/Open and Cancel buttons.
        internal static ComboBox NameBox(Form f)
        {
            return f.Controls.OfType<ComboBox>().Single(c => c.DropDownStyle == ComboBoxStyle.DropDown);
        }

        internal static Button Button(Form f, string text)
        {
            return f.Controls.OfType<Button>().Single(b => b.Text == text);
        }

        /// <summary>Saves through Save, picking the file type (from 1) and name in the dialog.</summary>
        internal void Save(string file, int filterIndex)
        {
            Answer("Save an Image File", f =>
            {
                f.Controls.OfType<ComboBox>().Single(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDownList).SelectedIndex = filterIndex - 1;
                NameBox(f).Text = file;
                Button(f, "Save").PerformClick();
            }, () => Click("buttonSave"));
            Assert.True(File.Exists(file), file + " was written");
        }

        /// <summary>Loads through Load, typing the name in the dialog.</summary>
        internal void Open(string file)
        {
            Answer("Load an Image File", f => { NameBox(f).Text = file; Button(f, "Open").PerformClick(); }, () => Click("buttonLoad"));
        }

        internal void Drop(string file)
        {
            var data = new DataObject(DataFormats.FileDrop, new[] { file });
            Call("MainForm_DragDrop", Form, new DragEventArgs(data, 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy));
        }

        /// <summary>A new empty folder for the files a test writes.</summary>
        internal static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "fractal-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        internal string Text(string box) { return Get<Control>(box).Text; }

        internal void Type(string box, string text) { Get<Control>(box).Text = text; }

        internal void Click(string button) { Get<Button>(button).PerformClick(); }

        /// <summary>Pumps messages until the plot is done.</summary>
        internal void Wait(int seconds = 120)
        {
            Stopwatch watch = Stopwatch.StartNew();
            do
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(5);
                Assert.True(watch.Elapsed.TotalSeconds < seconds, "the plot did not finish");
            } while (Get<short>("plotting") != 0 || !Get<Button>("PlotMe").Visible);
        }

        /// <summary>Sets the view and plots it.</summary>
        internal Bitmap Plot(string x, string y, string r, string iterations)
        {
            Type("textX", x);
            Type("textY", y);
            Type("textR", r);
            Type("textIter", iterations);
            Click("PlotMe");
            Wait();
            return Picture;
        }

        internal Bitmap Picture
        {
            get { return new Bitmap(Get<PictureBox>("pictureBox1").BackgroundImage); }
        }

        public void Dispose()
        {
            Form.Dispose();
            Application.DoEvents();
        }
    }
}
