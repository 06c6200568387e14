using System;
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace Fractal.Tests
{
    /// <summary>Typed centres at the deep levels, plotted through Plot at 48 x 36.</summary>
    public class PrecisionTests
    {
        static Bitmap PlotAt(TestForm t, int level, string x, string y, string r, string iterations)
        {
            Globals.Set("precision", level);
            try { return t.Plot(x, y, r, iterations); }
            finally { Globals.Set("precision", 0); }
        }

        /// <summary>Pixels whose colours are further apart than a palette step or two.</summary>
        static int Differ(Bitmap a, Bitmap b)
        {
            int differ = 0;
            for (int x = 0; x < a.Width; x++)
            {
                for (int y = 0; y < a.Height; y++)
                {
                    Color p = a.GetPixel(x, y), q = b.GetPixel(x, y);
                    if (Math.Abs(p.R - q.R) + Math.Abs(p.G - q.G) + Math.Abs(p.B - q.B) > 24) { differ++; }
                }
            }
            return differ;
        }

        [Fact]
        public void ShortCentreAtLevel3IsReadAsItsLongForm()
        {
            using (var t = TestForm.Small())
            {
                Bitmap shortForm = PlotAt(t, 3, "-2", "0", "1e-15", "3000");
                Bitmap longForm = PlotAt(t, 3, "-2.00000000000000000000", "0", "1e-15", "3000");
                Assert.True(TestForm.Colours(longForm) > 5, "the tip of the set shows a gradient");
                for (int x = 0; x < 48; x++)
                {
                    for (int y = 0; y < 36; y++) { Assert.Equal(longForm.GetPixel(x, y), shortForm.GetPixel(x, y)); }
                }
            }
        }

        [Fact]
        public void ForcedApWithAZeroCoordinateDrawsTheLevel4Picture()
        {
            using (var t = TestForm.Small())
            {
                // Y 0 once lost the corner's offset at AP; X 0 once counted no digits at all.
                foreach (string[] centre in new[] { new[] { "-1.5", "0" }, new[] { "0", "1" } })
                {
                    Bitmap level4 = PlotAt(t, 4, centre[0], centre[1], "1e-20", "3000");
                    Bitmap ap = PlotAt(t, 5, centre[0], centre[1], "1e-20", "3000");
                    Assert.True(TestForm.Colours(level4) > 5, "the view shows detail");
                    // Level 4 lets the points of the real axis escape, AP keeps them in the set.
                    Assert.True(Differ(level4, ap) < 48 * 36 / 20, "AP matches level 4 at " + centre[0] + ", " + centre[1]);
                }
            }
        }

        [Fact]
        public void ForcedApDrawsAViewCentredNearTheOriginAsLevel4()
        {
            using (var t = TestForm.Small())
            {
                // Formula 1 at its Init view, and just off it: the centre is far smaller than R.
                t.Get<ComboBox>("comboEquation").SelectedIndex = 1;
                foreach (string x in new[] { "0.0", "0.0000001" })
                {
                    Bitmap level4 = PlotAt(t, 4, x, "0.0", "3.5", "300");
                    Bitmap ap = PlotAt(t, 5, x, "0.0", "3.5", "300");
                    Assert.True(Differ(level4, ap) < 48 * 36 / 50, "AP matches level 4 at X " + x);
                }
                t.Get<ComboBox>("comboEquation").SelectedIndex = 0;
            }
        }

        [Fact]
        public void CentresWithAnExponentPastTheirDigitsAreRead()
        {
            // Level 3 reads X through StringToTriple; Load reads it at as many digits as its text.
            Assert.Equal(1.5, (double)MainForm.BigRat.StringToTriple("1.5E21") / 1e21, 12);
            Assert.Equal(1.5, MainForm.BigRat.ToDouble(MainForm.BigRat.StringToBigRat("1.5E+21", 7)) / 1e21, 12);
        }

        [Fact]
        public void LevelIsPickedFromTheNewCentre()
        {
            using (var t = TestForm.Small())
            {
                t.Plot("0.0000000000000000000000001", "1", "1e-20", "100");
                t.Plot("-1.5", "0.1", "1e-20", "100");
                Assert.Equal("4", t.Text("labelPrec"));
            }
        }
    }
}
