/*
 * Checks the main form's run controls, stripes checkbox, contrast slider and image-palette
 * buttons. Each test drives the form through TestForm, then reads a private field or compares the
 * shown picture with an earlier one. Each test owns its form in a using block, so that form is
 * disposed when the test ends.
 */
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace Fractal.Tests
{
    public class ControlTests
    {
        /// <summary>
        /// True when every pixel of a matches b at the same place; b must be at least as large as
        /// a, or GetPixel throws past its edge.
        /// </summary>
        static bool Same(Bitmap a, Bitmap b)
        {
            for (int x = 0; x < a.Width; x++)
            {
                for (int y = 0; y < a.Height; y++)
                {
                    if (a.GetPixel(x, y) != b.GetPixel(x, y)) { return false; }
                }
            }
            return true;
        }

        [Fact]
        public void CancelStopsARunningPlot()
        {
            using (var t = new TestForm())
            {
                // Two million iterations keep the plot busy long enough for Cancel still to be
                // shown and pressed.
                t.Type("textIter", "2000000");
                t.Click("PlotMe");
                Assert.True(t.Get<Button>("buttonCancel").Visible);
                t.Click("buttonCancel");
                t.Wait(20);
                Assert.True(t.Get<Button>("PlotMe").Visible);
                Assert.False(t.Get<Button>("buttonCancel").Visible);
            }
        }

        [Fact]
        public void StripesShowOnTheNextRedrawAndGoAgain()
        {
            using (var t = TestForm.Small())
            {
                Bitmap plain = t.Picture;
                t.Get<CheckBox>("checkBoxStripes").Checked = true;
                Assert.True(Same(plain, t.Picture), "ticking alone does not redraw");
                t.Click("buttonC1");
                Assert.False(Same(plain, t.Picture));
                t.Get<CheckBox>("checkBoxStripes").Checked = false;
                // The redraw after unticking must give back exactly the plain picture.
                t.Click("buttonC1");
                Assert.True(Same(plain, t.Picture));
            }
        }

        [Fact]
        public void ContrastSliderRedraws()
        {
            using (var t = TestForm.Small())
            {
                Bitmap before = t.Picture;
                t.Get<TrackBar>("trackContrast").Value = 10;
                // Setting Value in code does not raise TrackBar.Scroll, which only user moves
                // raise, so the handler is called by name.
                t.Call("trackContrast_Scroll", t.Get<TrackBar>("trackContrast"), System.EventArgs.Empty);
                // Slider 10 must leave contrast at 1 / 1.9, about 0.526316, compared to six
                // places.
                Assert.Equal(1 / 1.9, t.Get<double>("contrast"), 6);
                Assert.False(Same(before, t.Picture));
            }
        }

        [Fact]
        public void ImagePaletteButtonsSelectTheirPalette()
        {
            using (var t = TestForm.Small())
            {
                t.Click("buttonPalette27");
                Assert.Equal(27, t.Get<int>("colpal"));
                t.Click("buttonPalette32");
                Assert.Equal(32, t.Get<int>("colpal"));
                // The art is blank, so every escaped pixel is black too.
                Bitmap picture = t.Picture;
                Assert.Equal(Color.Black.ToArgb(), picture.GetPixel(2, 2).ToArgb());
            }
        }
    }
}
