using System;
using System.Diagnostics;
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
