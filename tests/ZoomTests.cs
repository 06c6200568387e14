/*
 * Exercises a fractal viewer form by calling its private mouse, wheel, slider and button handlers
 * through TestForm, then reading its text boxes and fields. Each test builds its own small form
 * and disposes it through using. A dragged box fills in the centre and span text boxes, a click
 * inside that box plots it, the wheel resizes or closes it, Init restores the default view, and
 * the brightness slider redraws the picture while the plotting field stays 0.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Fractal.Tests
{
    public class ZoomTests
    {
        static void Mouse(TestForm t, string handler, MouseButtons button, int x, int y)
        {
            // The handler name is built as "pictureBox1_" plus the given suffix, with a click
            // count of 1 and a wheel delta of 0.
            t.Call("pictureBox1_" + handler, t.Get<PictureBox>("pictureBox1"), new MouseEventArgs(button, 1, x, y, 0));
        }

        // A drag from (100, 102) to (300, 200), held to the view's 4:3 shape: 200 x 150, centred
        // at (200, 177).
        static void DragBox(TestForm t)
        {
            Mouse(t, "MouseDown", MouseButtons.Left, 100, 102);
            Mouse(t, "MouseMove", MouseButtons.Left, 300, 200);
            Mouse(t, "MouseUp", MouseButtons.Left, 300, 200);
        }

        static void Wheel(TestForm t, int delta)
        {
            // OnMouseWheel is protected on Control, so it is reached by reflection, always at
            // point (200, 150); a delta of 120 is one notch.
            typeof(Control).GetMethod("OnMouseWheel", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(t.Form, new object[] { new MouseEventArgs(MouseButtons.None, 0, 200, 150, delta) });
        }

        static double Number(TestForm t, string box)
        {
            // The current culture is used so a locale with a decimal comma still parses the text
            // box.
            return double.Parse(t.Text(box), CultureInfo.CurrentCulture);
        }

        [Fact]
        public void DraggedBoxIsPlottedByAClickInsideIt()
        {
            using (var t = TestForm.Small())
            {
                // The picture box is 804 x 604 with its centre at (399, 299), and 800 px span R 3.
                DragBox(t);
                // 200 px times 3 / 800 gives R 0.75.
                Assert.Equal(0.75, Number(t, "textR"), 4);
                // The box centre is 199 px left of 399, so X = -0.7 - 0.74625 ≈ -1.446.
                Assert.Equal(-0.7 + (200 - 399) * 3.0 / 800, Number(t, "textX"), 4);
                // Y grows upward: 177 is 122 px above 299, giving Y ≈ 0.4575.
                Assert.Equal((299 - 177) * 3.0 / 800, Number(t, "textY"), 4);
                // (200, 150) lies inside the box (x 100 to 300, y 102 to 252), so this click plots
                // the box rather than starting a new drag.
                Mouse(t, "MouseDown", MouseButtons.Left, 200, 150);
                Mouse(t, "MouseUp", MouseButtons.Left, 200, 150);
                t.Wait();
                Assert.Equal(0.75f, t.Get<float>("xrange"), 3);
            }
        }

        [Fact]
        public void WheelGrowsAndShrinksTheBox()
        {
            using (var t = TestForm.Small())
            {
                DragBox(t);
                double r = Number(t, "textR");
                // Under Mono the wheel reaches the form, not the picture box.
                Wheel(t, 120);
                Assert.True(Number(t, "textR") < r);
                Wheel(t, -120);
                Wheel(t, -120);
                Assert.True(Number(t, "textR") > r);
            }
        }

        [Fact]
        public void WheelThatClosesTheBoxShowsTheWholeView()
        {
            using (var t = TestForm.Small())
            {
                t.Plot("-0.7", "0.0", "1e-8", "300");
                DragBox(t);
                // Eighty notches in one direction are enough to close the box.
                for (int i = 0; i < 80; i++) { Wheel(t, 120); }
                Assert.Equal("2", t.Text("labelPrec"));
            }
        }

        [Fact]
        public void InitBringsBackTheDefaultView()
        {
            using (var t = TestForm.Small())
            {
                t.Plot("0.3", "0.2", "0.01", "300");
                t.Click("buttonInit");
                t.Wait();
                Assert.Equal("-0.7", t.Text("textX"));
                Assert.Equal("0.0", t.Text("textY"));
                Assert.Equal("3.0", t.Text("textR"));
                Assert.Equal(3f, t.Get<float>("xrange"));
            }
        }

        [Fact]
        public void BrightnessSliderRedrawsWithoutAPlot()
        {
            using (var t = TestForm.Small())
            {
                Bitmap before = t.Picture;
                t.Get<TrackBar>("trackBright").Value = 20;
                t.Call("trackBright_Scroll", t.Get<TrackBar>("trackBright"), EventArgs.Empty);
                Assert.Equal("34", t.Text("textBright"));
                Assert.Equal(0, t.Get<short>("plotting"));
                // Pixel (2, 2) must change even though no plot ran.
                Assert.NotEqual(before.GetPixel(2, 2), t.Picture.GetPixel(2, 2));
            }
        }
    }
}
