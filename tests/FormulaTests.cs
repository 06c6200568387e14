/*
 * Plots the formulas behind comboEquation on a 48 x 36 render and tests set membership one pixel
 * at a time: a point inside must plot black, one outside must not. Choose selects a formula and
 * answers the Polynomial or Lambda2 dialog where one opens. Init plots the formula's own view, and
 * At maps a complex point onto that picture through the X, Y and R boxes. The dialog coefficients
 * and the Julia constant live in Globals, which outlive each form, so each test here that changes
 * them resets them in finally.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace Fractal.Tests
{
    public class FormulaTests
    {
        /// <summary>The pixel of the point x + yi in a picture of the view in the form's boxes.</summary>
        static Color At(TestForm t, Bitmap picture, double x, double y)
        {
            // R spans the picture's width, so one pixel is R / width wide; R 3 on 48 pixels gives
            // a step of 0.0625.
            double r = double.Parse(t.Text("textR")), step = r / picture.Width;
            // Columns count from the centre column, width / 2: with X 0 and step 0.0625, x = -1
            // lands on round(-16 + 24) = column 8.
            int px = (int)Math.Round((x - double.Parse(t.Text("textX"))) / step + picture.Width / 2.0);
            // Rows grow downward while imaginary parts grow upward, hence Y - y rather than y - Y.
            int py = (int)Math.Round((double.Parse(t.Text("textY")) - y) / step + picture.Height / 2.0);
            // A point outside the view gives a pixel off the bitmap, and GetPixel throws.
            return picture.GetPixel(px, py);
        }

        /// <summary>
        /// Chooses a formula as the combo box does. If the choice opens a modal dialog, a timer
        /// fills its boxes (null leaves a box as shown) and presses OK.
        /// </summary>
        static void Choose(TestForm t, int equation, params string[] values)
        {
            bool answered = false;
            // The dialog awaited is titled Polynomial for formula 5 and Lambda2 for any other; the
            // last lambda makes the choice that should open it.
            TestForm.Answer(equation == 5 ? "Polynomial" : "Lambda2", f =>
            {
                answered = true;
                var boxes = TestForm.Private<TextBox[]>(f, "boxes");
                // The dialog must hold exactly one box per value given, so a call that lists too
                // few or too many values fails here.
                Assert.Equal(values.Length, boxes.Length);
                for (int i = 0; i < values.Length; i++)
                {
                    if (values[i] != null) { boxes[i].Text = values[i]; }
                }
                TestForm.Private<Button>(f, "buttonOK").PerformClick();
            }, () => t.Get<ComboBox>("comboEquation").SelectedIndex = equation);
            // Checks both ways: values given means the dialog must have been answered, and no
            // values means it must not have appeared.
            Assert.Equal(values.Length > 0, answered);
        }

        /// <summary>Init: the formula's own view, plotted at its own iteration count.</summary>
        static Bitmap Init(TestForm t)
        {
            t.Click("buttonInit");
            t.Wait();
            return t.Picture;
        }

        static TestForm Small()
        {
            var t = new TestForm();
            t.Set("xres", 48);
            t.Set("yres", 36);
            return t;
        }

        [Fact]
        public void PolynomialPlotsWithTheDialogsValues()
        {
            try
            {
                using (var t = Small())
                {
                    // a z^b + d z^g + c as z² + c: -1 + 0i is inside, 0.5 + 0i outside.
                    Choose(t, 5, "1", "2", "0", "3");
                    Bitmap picture = Init(t);
                    // Under z² + c, -1 cycles 0, -1, 0, -1 and never escapes.
                    Assert.True(TestForm.Black(At(t, picture, -1, 0)), "z² + c: -1 lies inside");
                    // 0.5 runs 0, 0.5, 0.75, 1.0625, 1.63, 3.16 and escapes.
                    Assert.False(TestForm.Black(At(t, picture, 0.5, 0)), "z² + c: 0.5 lies outside");

                    // As z³ + c, through d and g: -1 escapes (-1, -2, -9).
                    Choose(t, 0);
                    // Formula 0 comes first because choosing the formula already selected changes
                    // no SelectedIndex, so no SelectedIndexChanged fires and no dialog opens; the
                    // nulls leave b and g as the dialog shows them.
                    Choose(t, 5, "0", null, "1", null);
                    picture = Init(t);
                    Assert.False(TestForm.Black(At(t, picture, -1, 0)), "z³ + c: -1 lies outside");
                }
            }
            finally
            {
                // Zeroing the shared coefficients keeps this test's values out of later tests,
                // whether it passes or fails.
                Array.Clear(Globals.Get<float[]>("polynomial"), 0, 4);
            }
        }

        [Fact]
        public void LambdaPlotsWithTheDialogsValues()
        {
            try
            {
                using (var t = Small())
                {
                    // (z² - z)c from the critical point 0.5: -1.5 is inside, 1 + i outside.
                    Choose(t, 7, "2", "-1", "1", "0.5", "0");
                    Bitmap picture = Init(t);
                    // From 0.5 with c = -1.5 the orbit runs 0.375, 0.352, ... towards the fixed
                    // point 1 + 1/c = 1/3, where the derivative (2z - 1)c is 0.5, so it stays
                    // bounded.
                    Assert.True(TestForm.Black(At(t, picture, -1.5, 0)), "(z² - z)c: -1.5 lies inside");
                    Assert.False(TestForm.Black(At(t, picture, 1, 1)), "(z² - z)c: 1 + i lies outside");

                    // (z³ - 3z)c from 1: -1.5 escapes.
                    Choose(t, 0);
                    Choose(t, 7, "3", "-3", null, "1", null);
                    picture = Init(t);
                    // With c = -1.5 from 1: (1 - 3)(-1.5) = 3, then (27 - 9)(-1.5) = -27, so the
                    // orbit escapes.
                    Assert.False(TestForm.Black(At(t, picture, -1.5, 0)), "(z³ - 3z)c: -1.5 lies outside");
                }
            }
            finally
            {
                Array.Clear(Globals.Get<float[]>("lambdas"), 0, 5);
            }
        }

        [Fact]
        public void JuliaPlotsWithTheWindowsConstant()
        {
            try
            {
                using (var t = Small())
                {
                    // Chosen from z² + c at its view, c is seeded from the centre -0.7 + 0i, inside
                    // the Mandelbrot set, so the Julia set is connected and holds 0.
                    Choose(t, 9);
                    // Formula 9 opens a window that is not modal, so Choose answers nothing and
                    // the window is fetched from Globals.
                    Form julia = Globals.Get<Form>("fJulia");
                    Assert.True(julia.Visible, "the Julia window opens");
                    var cx = TestForm.Private<TextBox>(julia, "textCx");
                    var cy = TestForm.Private<TextBox>(julia, "textCy");
                    Assert.Equal(-0.7, double.Parse(cx.Text), 6);
                    Assert.Equal(0.0, double.Parse(cy.Text));
                    Bitmap picture = Init(t);
                    // With c = -0.7, 0 runs 0, -0.7, -0.21, -0.656, -0.270 and stays bounded,
                    // while 2 gives 3.3, then 10.19, and escapes.
                    Assert.True(TestForm.Black(At(t, picture, 0, 0)), "c = -0.7: 0 lies in the Julia set");
                    Assert.False(TestForm.Black(At(t, picture, 2, 0)), "c = -0.7: 2 lies outside");

                    // c = 0.285 + 0.01i lies outside the Mandelbrot set: 0 escapes.
                    cx.Text = "0.285";
                    cy.Text = "0.01";
                    // Init must plot with the c typed into the window's boxes, not the seeded one.
                    picture = Init(t);
                    Assert.False(TestForm.Black(At(t, picture, 0, 0)), "c = 0.285 + 0.01i: 0 escapes");

                    Choose(t, 0);
                    // Switching away must both clear the Globals reference and dispose the window.
                    Assert.Null(Globals.Get<Form>("fJulia"));
                    Assert.True(julia.IsDisposed, "choosing another formula closes the Julia window");
                }
            }
            finally
            {
                // The value is set as 0f, not 0, because the tests read cx and cy back as float.
                Globals.Set("cx", 0f);
                Globals.Set("cy", 0f);
            }
        }

        [Fact]
        public void FormulasPlotTheirDefaultViews()
        {
            using (var t = Small())
            {
                t.Type("textN", "3");
                // Formulas 5, 7 and 9 are left out, as they need a dialog or the Julia window; N 3
                // is typed once for the whole loop.
                foreach (int equation in new[] { 1, 2, 3, 4, 6, 8 })
                {
                    Choose(t, equation);
                    Bitmap picture = Init(t);
                    int black = 0;
                    for (int x = 0; x < picture.Width; x++)
                    {
                        for (int y = 0; y < picture.Height; y++) { if (TestForm.Black(picture.GetPixel(x, y))) { black++; } }
                    }
                    // A working formula shows both inside and outside: of 48 x 36 = 1728 pixels,
                    // between 21 and 1707 must be black.
                    Assert.True(black > 20 && black < picture.Width * picture.Height - 20, "formula " + equation + ": " + black + " black pixels");
                    if (equation == 1)
                    {
                        // z³ + c holds 0.9i, which z² + c does not.
                        Assert.True(TestForm.Black(At(t, picture, 0, 0.9)), "zᴺ + c with N 3: 0.9i lies inside");
                    }
                }
            }
        }

        [Fact]
        public void DialogBoxesKeepTheOldValueForTextThatDoesNotParse()
        {
            // Fetched before the dialogs run; the asserts below see the dialogs' values only if
            // they are written into these same arrays.
            float[] polynomial = Globals.Get<float[]>("polynomial"), lambdas = Globals.Get<float[]>("lambdas");
            try
            {
                using (var t = Small())
                {
                    Choose(t, 5, "1", "2", "1", "3");
                    Choose(t, 0);
                    // "x" and "" do not parse, so b and d keep 2 and 1 from the first dialog,
                    // giving {2, 2, 1, 4}.
                    Choose(t, 5, "2", "x", "", "4");
                    Assert.Equal(new float[] { 2, 2, 1, 4 }, polynomial);

                    Choose(t, 7, "2", "-1", "1", "0.5", "0");
                    Choose(t, 0);
                    // "-" and "abc" keep -1 and 0.5, while 3 and 1 overwrite, giving {3, -1, 1,
                    // 0.5, 1}.
                    Choose(t, 7, "3", "-", "1", "abc", "1");
                    Assert.Equal(new float[] { 3, -1, 1, 0.5f, 1 }, lambdas);

                    Choose(t, 9);
                    Form julia = Globals.Get<Form>("fJulia");
                    var cx = TestForm.Private<TextBox>(julia, "textCx");
                    var cy = TestForm.Private<TextBox>(julia, "textCy");
                    cx.Text = "0.25";
                    cy.Text = "0.5";
                    // Each text change is read at once: 0.25 and 0.5 are taken, then "-" and ""
                    // fail to parse and leave them.
                    cx.Text = "-";
                    cy.Text = "";
                    Assert.Equal(0.25f, Globals.Get<float>("cx"));
                    Assert.Equal(0.5f, Globals.Get<float>("cy"));
                    // Switching to formula 0 closes the Julia window, as the Julia test checks.
                    Choose(t, 0);
                }
            }
            finally
            {
                Array.Clear(polynomial, 0, 4);
                Array.Clear(lambdas, 0, 5);
                Globals.Set("cx", 0f);
                Globals.Set("cy", 0f);
            }
        }
    }
}
