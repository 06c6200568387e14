/*
 * Plots whole views through TestForm.Plot and checks the result pixel by pixel. The tests cover
 * membership at two points, iteration text that fails to parse, a render that reaches every pixel,
 * and agreement of the Trip, Quadruple and BigRat levels on a deep zoom.
 */
using System;
using System.Drawing;
using Xunit;

namespace Fractal.Tests
{
    public class PlotTests
    {
        [Fact]
        public void PlotDrawsTheMandelbrotSet()
        {
            using (var t = new TestForm())
            {
                Bitmap picture = t.Plot("-0.7", "0.0", "3.0", "500");
                int w = picture.Width, h = picture.Height;
                Assert.True(TestForm.Black(picture.GetPixel(w * 60 / 100, h / 2)), "-0.25 + 0i lies inside the set");
                // With a step of R / width, column w / 20 lies 0.45 R left of the centre: -0.7 -
                // 1.35 = -2.05, beyond -2.
                Assert.False(TestForm.Black(picture.GetPixel(w / 20, h / 10)), "-2.05 + 0.9i lies outside");
            }
        }

        [Fact]
        public void IterationTextThatDoesNotParseKeepsTheCount()
        {
            using (var t = TestForm.Small())
            {
                // Empty text and a word both fail to parse; after each plot attempt the box must
                // read 300 again.
                foreach (string text in new[] { "", "many" })
                {
                    t.Type("textIter", text);
                    t.Click("PlotMe");
                    t.Wait(20);
                    Assert.Equal("300", t.Text("textIter"));
                }
            }
        }

        [Fact]
        public void EveryPixelOfTheRenderIsComputed()
        {
            using (var t = new TestForm())
            {
                // A width just above a multiple of 9 once left its last columns out.
                t.Set("xres", 50);
                t.Set("yres", 36);
                // X 3 with R 1 spans 2.5 to 3.5 across and ±0.36 down the 36 rows, so every point
                // lies beyond modulus 2, outside the Mandelbrot set, and no pixel may be black.
                Bitmap picture = t.Plot("3.0", "0.0", "1.0", "100");
                for (int x = 0; x < 50; x++)
                {
                    for (int y = 0; y < 36; y++) { Assert.False(TestForm.Black(picture.GetPixel(x, y)), "every point escapes, " + x + ", " + y); }
                }
            }
        }

        [Fact]
        public void DeepViewIsTheSameInTripQuadrupleAndBigRat()
        {
            Bitmap[] pictures = new Bitmap[3];
            using (var t = new TestForm())
            {
                // A custom 48 x 36 render, as FormRes leaves it through buttonSettings_Click. Trip keeps
                // 62 bits of the centre (StringToTriple), well under a pixel at R 1e-15.
                t.Set("xres", 48);
                t.Set("yres", 36);
                for (int level = 3; level <= 5; level++)
                {
                    // Levels 3, 4 and 5 fill pictures[0], [1] and [2]; precision is a global, so
                    // it is set back to 0 after the loop.
                    Globals.Set("precision", level);
                    pictures[level - 3] = t.Plot("-0.743643887037158704752191506114774", "0.131825904205311970493132056385139", "1e-15", "8000");
                }
                Globals.Set("precision", 0);
            }
            // The Trip picture is the reference, so it must show detail, or agreement with it
            // would prove little.
            Assert.True(TestForm.Colours(pictures[0]) > 20, "the deep view shows detail");
            for (int i = 1; i < 3; i++)
            {
                int differ = 0;
                for (int x = 0; x < 48; x++)
                {
                    for (int y = 0; y < 36; y++)
                    {
                        Color a = pictures[0].GetPixel(x, y), b = pictures[i].GetPixel(x, y);
                        // Only inside versus outside is compared, not exact colours.
                        if (TestForm.Black(a) != TestForm.Black(b)) { differ++; }
                    }
                }
                // Fewer than 48 × 36 / 50 = 34 pixels, about 2 %, may disagree with the Trip
                // picture.
                Assert.True(differ < 48 * 36 / 50, differ + " pixels differ");
            }
        }
    }
}
