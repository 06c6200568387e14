/*
 * Event handlers for the main fractal window. They turn control changes into shared view state
 * (equation, escape value, palette, contrast, brightness, iteration count and precision tier) and
 * redraw when no plot is running. A plot advances in stages that timerPlot_Tick steps through with
 * the plotting field (1, 2, 3, then 0), each stage gated on threadfinish reaching threads, with
 * compbright run on the UI thread between the first two. cancel_all is only a flag, and that tick
 * acts on it. Saving writes the picture together with a one-letter-keyed text record of the view.
 * Several handlers skip their defaults and dialogs while globals.loading or globals.stitchme is
 * set.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Numerics;
using System.Runtime.Serialization;
using Triple;

namespace Fractal
{
    public partial class MainForm : Form
    {
        private void textN_TextChanged(object sender, EventArgs e)
        {
            // Only equation index 1 (zᴺ + c) reacts to edits of N.
            if (comboEquation.SelectedIndex == 1)
            {
                float n;
                try
                {
                    n = Convert.ToSingle(textN.Text);
                }
                catch (FormatException)
                {
                    // Text that does not parse counts as 0, and 0 matches neither test below, so
                    // the escape value is left alone.
                    n = 0.0f;
                }

                // A negative N lifts any escape value at or below 16 up to 16, so 4 becomes 16.
                if (n < 0.0f & escape_value_sq <= 16)
                {
                    escape_value_sq = 16;
                }

                if (n > 0.0f & escape_value_sq == 16)
                {
                    escape_value_sq = 16;
                }
            }
        }
        private void buttonLoad_Click(object sender, EventArgs e)
        {
            // Create an instance of the open file dialog box.
            OpenFileDialog openFile1 = new OpenFileDialog
            {
                // Set filter options and filter index.
                Filter = "All Graphics types(*.png,*.jpg,*.gif,*.bmp,*.tif,*.stc)|*.png;*.jpg;*.jpeg;*.gif;*.bmp;*.tif;*.tiff;*.stc|Portable Network Graphics(*.png)|*.png|JPEG Compressed Image (*.jpg)|*.jpg;*.jpeg|GIF Image(*.gif)|*.gif|Bitmap Image(*.bmp)|*.bmp|Tagged Image File Format(*.tif)|*.tif;*.tiff|Stitcher data file(*.stc)|*.stc",

                Multiselect = false,

                Title = "Load an Image File",
            };

            // Call the ShowDialog method to show the dialog box.
            openFile1.ShowDialog();

            // Load image.
            string fileToLoad = openFile1.FileName;

            // FileName stays empty when the dialog is dismissed without a choice, and then nothing
            // is loaded.
            if (fileToLoad != "")
            {
                LoadFile(fileToLoad);
            }

        }

        private void MainForm_Resize(object sender, EventArgs e)
        {
            // The maximize button was clicked.
            if (WindowState == FormWindowState.Maximized)
            {
              // winmaximized makes this block run once per change into the maximized state. Resize
              // events while the window stays maximized, or stays normal, leave the picture box
              // alone.
              if (!globals.winmaximized)
              {
                globals.winmaximized = true;
                int yheight = Height;
                int xwidth = Width;

                // The raw window size is recorded before any aspect adjustment.
                globals.ywindowsize = yheight;
                globals.xwindowsize = xwidth;

                // A formratio of 0 means no aspect lock, and the window size is used as it is.
                if (globals.formratio > 0)
                {
                    // 4:3 version
                    if (globals.formratio == 2)
                    {
                        // temp2 is a shared field, and here it holds the window height that fits
                        // the width at 4:3. With width 1796 it is 3*1600/4+63 = 1263.
                        temp2 = (3 * (xwidth - 196) / 4) + 63;
                    }

                    // 16:9 version
                    if (globals.formratio == 1)
                    {
                        // 16:9 case. With width 1796 this is 9*1600/16+63 = 963.
                        temp2 = (9 * (xwidth - 196) / 16) + 63;
                    }


                    if (yheight != temp2)
                    {
                        // A window taller than the ratio allows is cut down to the ratio height. A
                        // shorter one keeps its height, and its width is narrowed instead, so the
                        // render area never grows past the window.
                        if (yheight > temp2)
                        {
                            yheight = temp2;
                        }
                        else
                        {
                            // 4:3 version
                            if (globals.formratio == 2)
                            {
                                // Integer division truncates. With height 1000 this gives
                                // 4*937/3+196 = 1249+196 = 1445.
                                xwidth = (4 * (yheight - 63) / 3) + 196;
                            }

                            // 16:9 version
                            if (globals.formratio == 1)
                            {
                                xwidth = (16 * (yheight - 63) / 9) + 196;
                            }
                        }
                    }
                }

                // Only the picture box is sized. It is 4 pixels larger than the render area, and
                // buttonSettings_Click takes those pixels off again.
                pictureBox1.Height = yheight - 63 + 4;
                // 196 and 63 are the same window margins used in the ratio formulas above, so the
                // render area is 1600 by 937 for a 1796 by 1000 window when no ratio applies.
                pictureBox1.Width = xwidth - 196 + 4;
              }
            }
            else if (globals.winmaximized)
            {
                // On leaving the maximized state, the restored size is used with no aspect
                // adjustment.
                globals.winmaximized = false;
                int yheight = Height;
                int xwidth = Width;

                globals.ywindowsize = yheight;
                globals.xwindowsize = xwidth;

                pictureBox1.Height = yheight - 63 + 4;
                pictureBox1.Width = xwidth - 196 + 4;
            }
        }

        private void saveFileDialog1_FileOk(object sender, System.ComponentModel.CancelEventArgs e)
        {

        }

        /// <summary>
        /// Looks through the codecs returned by GetImageDecoders for one whose FormatID equals the
        /// format's Guid. It returns null if none matches, and that null goes straight into Save
        /// for JPEG.
        /// </summary>
        private ImageCodecInfo GetEncoder(ImageFormat format)
        {
            var codecs = ImageCodecInfo.GetImageDecoders();

            foreach (var codec in codecs)
            {
                if (codec.FormatID == format.Guid)
                {
                    return codec;
                }
            }
            return null;
        }

        /// <summary>
        /// Puts the view text into the picture where the platform can. libgdiplus takes no
        /// property item on an in-memory bitmap, and there the picture is saved without it.
        /// </summary>
        private static void SetViewText(Image image, PropertyItem item)
        {
            try
            {
                // Failing to attach the item is not fatal. Only NotSupportedException and
                // ArgumentException are swallowed, and any other exception still propagates to the
                // caller.
                image.SetPropertyItem(item);
            }
            catch (Exception e) when (e is NotSupportedException || e is ArgumentException)
            {
            }
        }

        private void buttonSave_Click(object sender, EventArgs e)
        {
            SaveFileDialog saveFile1 = new SaveFileDialog();

            // Set filter options and filter index.
            saveFile1.Filter = "Portable Network Graphics|*.png|JPeg Image|*.jpg|Bitmap Image|*.bmp|Gif Image|*.gif|Tagged Image File Format|*.tif";
            saveFile1.Title = "Save an Image File";

            // Call the ShowDialog method to show the dialog box.
            saveFile1.ShowDialog();

            // An empty FileName means the dialog was dismissed, and nothing is written.
            if (saveFile1.FileName != "")
            {
                string metadata = "";
                string metadata2 = "";

                    // The centre is written at the precision tier in use. Tier 0 uses float text,
                    // tier 1 uses round-trip double text, tier 2 uses the exact scientific triple
                    // format, tier 3 uses the q value, and any other tier uses BigRat text. The x
                    // and y chains test tiers 2 and 3 in a different order, but they give the same
                    // result.
                    if (prec == 0)
                {
                    metadata = "x" + Convert.ToString(xcenter);
                }
                else if (prec == 1)
                {
                    metadata = "x" + xcenterd.ToString("R");
                }
                else if (prec == 3)
                {
                    metadata = "x" + globals.xcenterq.ToString();
                }
                else if (prec == 2)
                {
                    metadata = "x" + globals.xcentert.ToString(TripleStringFormat.ScientificExact);
                }
                else
                {
                    metadata = "x" + BigRat.ToString(xcentera);
                }

                if (prec == 0)
                {
                    metadata = metadata + "y" + Convert.ToString(ycenter);
                }
                else if (prec == 1)
                {
                    metadata = metadata + "y" + ycenterd.ToString("R");
                }
                else if (prec == 2)
                {
                    metadata = metadata + "y" + globals.ycentert.ToString(TripleStringFormat.ScientificExact);
                }
                else if (prec == 3)
                {
                    metadata = metadata + "y" + globals.ycenterq.ToString();
                }
                else
                {
                    metadata = metadata + "y" + BigRat.ToString(ycentera);
                }


                // For tier 2, each lowercase e in the coordinate text is uppercased, so the
                // exponent letter differs from the lowercase "e" key that is appended below.
                if (prec == 2)
                {
                    for (int k = 0; k < metadata.Length; k++)
                    {
                        var value = metadata.Substring(k, 1);
                        if (value == "e")
                        {
                            value = "E";
                        }
                        metadata2 = metadata2 + value;
                    }
                    metadata = metadata2;
                }

                // Each further field is a one-letter key followed by its value: r range, m
                // iteration limit, i escape value, e equation index, p power or coefficients, b
                // brightness text, n contrast slider, c palette, s stripes. A full record might
                // read "x-0.7y0r3m1000i16e0p2b100n0c0s0x".
                metadata = metadata + "r" + Convert.ToString(xrange);
                metadata = metadata + "m" + Convert.ToString(escape_iter);
                metadata = metadata + "i" + Convert.ToString(escape_value_sq);
                ushort eqn;
                float npower = 2.0f;
                eqn = Convert.ToUInt16(comboEquation.SelectedIndex);
                // Only equations 1, 4 and 6 take N from the text box, and all others record 2.
                // Text that does not parse throws here, before any file data is written.
                if (eqn == 1 | eqn == 4 | eqn == 6)
                {
                    npower = Convert.ToSingle(textN.Text);
                }
                metadata = metadata + "e" + Convert.ToString(eqn);
                if (eqn != 5)
                {
                    metadata = metadata + "p" + Convert.ToString(npower);
                }
                else
                {
                    // The polynomial equation records its four coefficients as a comma-separated
                    // list instead of a single power.
                    metadata = metadata + "p" + Convert.ToString(polynomial[0]) + "," + Convert.ToString(polynomial[1]) + "," + Convert.ToString(polynomial[2]) + "," + Convert.ToString(polynomial[3]);
                }
                metadata = metadata + "b" + textBright.Text;
                metadata = metadata + "n" + Convert.ToString(trackContrast.Value);
                metadata = metadata + "c" + Convert.ToString(colpal);
                if (checkBoxStripes.Checked)
                {
                    // temp2 is reused here as a 0 or 1 stripes flag.
                    temp2 = 1;
                }
                else
                {
                    temp2 = 0;
                }
                metadata = metadata + "s" + Convert.ToString(temp2);

                // Equation 9 also records the constant c as j (real part) and k (imaginary part).
                if (eqn == 9)
                {
                    metadata = metadata + "j" + Convert.ToString(globals.cx);
                    metadata = metadata + "k" + Convert.ToString(globals.cy);
                }

                // A closing "x" terminates the record.
                metadata += "x";

                // The property item is attached to a copy, so the displayed background image is
                // not changed.
                Bitmap temp = (Bitmap)pictureBox1.BackgroundImage.Clone();

                // PropertyItem has no public constructor, so an uninitialized instance is created
                // and every field the save needs is set by hand.
                var propItem = (PropertyItem)FormatterServices.GetUninitializedObject(typeof(PropertyItem));
                propItem.Id = 0x9286; 
                propItem.Type = 0x2; 
                propItem.Value = System.Text.Encoding.UTF8.GetBytes(metadata);  
                // Len must match the byte count of Value. UTF-8 bytes equal characters only for
                // ASCII text.
                propItem.Len = propItem.Value.Length;


                var fs = (FileStream)saveFile1.OpenFile();

                // FilterIndex is 1-based and follows the save filter order: 1 PNG, 2 JPEG, 3 BMP,
                // 4 GIF, 5 TIFF.
                switch (saveFile1.FilterIndex)
                {
                    case 2:
                        var jpgEncoder = GetEncoder(ImageFormat.Jpeg);
                        var myEncoder = System.Drawing.Imaging.Encoder.Quality;

                        var myEncoderParameters = new EncoderParameters(1);
                        // JPEG is saved at the highest quality setting, 100.
                        var myEncoderParameter = new EncoderParameter(myEncoder, 100L);
                        myEncoderParameters.Param[0] = myEncoderParameter;

                        SetViewText(temp, propItem);
                        temp.Save(fs, jpgEncoder, myEncoderParameters);
                        break;
                    case 3:
                        // BMP and TIFF get a different property id from the other formats before
                        // the item is attached.
                        propItem.Id = 0x0320;
                        SetViewText(temp, propItem);
                        temp.Save(fs, ImageFormat.Bmp);

                        // we can't imbed this into a BMP file, so it is saved as a separate .meta file

                        using (BinaryWriter writer = new BinaryWriter(File.Open(saveFile1.FileName.Substring(0, saveFile1.FileName.Length - 3) + "meta", FileMode.Create)))
                        {
                            // The companion file takes the image name with its last three
                            // characters replaced, so "pic.bmp" becomes "pic.meta".
                            // BinaryWriter.Write(string) stores a length prefix before the text.
                            writer.Write(metadata);
                        }
                        break;
                    case 4:
                        SetViewText(temp, propItem);
                        temp.Save(fs, ImageFormat.Gif);
                        break;
                    case 1:
                        SetViewText(temp, propItem);
                        temp.Save(fs, ImageFormat.Png);
                        break;
                    case 5:
                        propItem.Id = 0x0320;
                        SetViewText(temp, propItem);
                        temp.Save(fs, ImageFormat.Tiff);
                        break;
                }
                // The copy is disposed before the stream is closed. The stream comes from
                // OpenFile, which has already created the file for any filter index.
                temp.Dispose();
                fs.Close();
            }
        }

        /// <summary>
        /// Each branch sets the equation display, shows or hides the N box, and, unless a file is
        /// loading, sets the escape value: 16 for most equations, 256 for sin, 4 for the polynomial
        /// and 4096 for the exponential. A loaded file keeps its own escape value.
        /// </summary>
        private void comboEquation_SelectedIndexChanged(object sender, EventArgs e)
        {


            // remove overlines

            int previous = globals.equate;

            // Both overline labels are hidden first, and only indices 3 and 4 turn one back on.
            labelOverline.Visible = false;
            labelOverline2.Visible = false;


            if (comboEquation.SelectedIndex == 0)
            {
                richTextEquation.Text = "         z² + c";
                labelN.Visible = false;
                textN.Visible = false;

                if (globals.loading == 0)
                {
                    escape_value_sq = 16;
                }
            }

            if (comboEquation.SelectedIndex == 1)
            {
                richTextEquation.Text = " zᴺ + c";
                labelN.Visible = true;
                textN.Visible = true;
                if (globals.loading == 0)
                {
                    escape_value_sq = 16;
                }

            }

            if (comboEquation.SelectedIndex == 2)
            {
                //     sin(z)+c
                richTextEquation.Text = "        sin(z) + c";
                labelN.Visible = false;
                textN.Visible = false;

                if (globals.loading == 0)
                {
                    escape_value_sq = 256;
                }
            }

            if (comboEquation.SelectedIndex == 3)
            {
                richTextEquation.Text = "         z² + c";
                labelN.Visible = false;
                textN.Visible = false;

                if (globals.loading == 0)
                {
                    escape_value_sq = 16;
                }
                labelOverline2.Visible = true;
            }

            if (comboEquation.SelectedIndex == 4)
            {
                richTextEquation.Text = "      zᴺ + c";
                labelN.Visible = true;
                textN.Visible = true;
                if (globals.loading == 0)
                {
                    escape_value_sq = 16;
                }
                labelOverline.Visible = true;
            }

            if (comboEquation.SelectedIndex == 5)        // polynomial
            {
                richTextEquation.Text = "";
                // Rich text is built in runs. Setting SelectionFont and SelectionCharOffset before
                // assigning SelectedText makes the inserted run take that style, so the 8-point
                // runs raised by 6 show as exponents.
                richTextEquation.SelectionFont = new Font("Microsoft Sans Serif", 12, FontStyle.Regular);
                richTextEquation.SelectedText = "   az";
                richTextEquation.SelectionFont = new Font("Microsoft Sans Serif", 8, FontStyle.Regular);
                richTextEquation.SelectionCharOffset = 6;
                richTextEquation.SelectedText = "b";
                richTextEquation.SelectionFont = new Font("Microsoft Sans Serif", 12, FontStyle.Regular);
                richTextEquation.SelectionCharOffset = 0;
                richTextEquation.SelectedText = "+dz";
                richTextEquation.SelectionFont = new Font("Microsoft Sans Serif", 8, FontStyle.Regular);
                richTextEquation.SelectionCharOffset = 6;
                richTextEquation.SelectedText = "g";
                richTextEquation.SelectionFont = new Font("Microsoft Sans Serif", 12, FontStyle.Regular);
                richTextEquation.SelectionCharOffset = 0;
                richTextEquation.SelectedText = " + c";

                labelN.Visible = false;
                textN.Visible = false;

                if (globals.loading == 0)
                {
                    escape_value_sq = 4;
                }
                // The coefficient dialog opens only for an interactive choice, not while loading
                // or stitching. Its result is then copied from globals.polynomial into the form's
                // own array.
                if (globals.stitchme == 0 & globals.loading == 0)
                {
                    Polynomial frm = new Polynomial();
                    frm.ShowDialog();
                    polynomial = globals.polynomial;
                }
            }

            if (comboEquation.SelectedIndex == 6)     // ( z^n - nz)c
            {
                richTextEquation.Text = "";
                richTextEquation.SelectionFont = new Font("Microsoft Sans Serif", 12, FontStyle.Regular);
                richTextEquation.SelectedText = "(z";
                richTextEquation.SelectionFont = new Font("Microsoft Sans Serif", 8, FontStyle.Regular);
                richTextEquation.SelectionCharOffset = 6;
                richTextEquation.SelectedText = "N";
                richTextEquation.SelectionFont = new Font("Microsoft Sans Serif", 12, FontStyle.Regular);
                richTextEquation.SelectionCharOffset = 0;
                richTextEquation.SelectedText = "-Nz)c";
                labelN.Visible = true;
                textN.Visible = true;

                if (globals.loading == 0)
                {
                    escape_value_sq = 16;
                }
            }

            if (comboEquation.SelectedIndex == 7)     // ( z^a - bz)c
            {
                richTextEquation.Text = "";
                richTextEquation.SelectionFont = new Font("Microsoft Sans Serif", 12, FontStyle.Regular);
                richTextEquation.SelectedText = "        (z";
                richTextEquation.SelectionFont = new Font("Microsoft Sans Serif", 8, FontStyle.Regular);
                richTextEquation.SelectionCharOffset = 6;
                richTextEquation.SelectedText = "a";
                richTextEquation.SelectionFont = new Font("Microsoft Sans Serif", 12, FontStyle.Regular);
                richTextEquation.SelectionCharOffset = 0;
                richTextEquation.SelectedText = "-bz)c";
                labelN.Visible = false;
                textN.Visible = false;

                if (globals.loading == 0)
                {
                    escape_value_sq = 16;
                }
                if (globals.stitchme == 0 & globals.loading == 0)
                {
                    // The dialog opens only for an interactive choice. Its result is not read
                    // here.
                    Lambda2 frm = new Lambda2();
                    frm.ShowDialog();
                }
            }

            if (comboEquation.SelectedIndex == 8)
            {
                richTextEquation.Text = "";
                richTextEquation.SelectionFont = new Font("Microsoft Sans Serif", 12, FontStyle.Regular);
                richTextEquation.SelectedText = "        e";
                richTextEquation.SelectionFont = new Font("Microsoft Sans Serif", 8, FontStyle.Regular);
                richTextEquation.SelectionCharOffset = 6;
                richTextEquation.SelectedText = "z";
                richTextEquation.SelectionFont = new Font("Microsoft Sans Serif", 12, FontStyle.Regular);
                richTextEquation.SelectionCharOffset = 0;
                richTextEquation.SelectedText = " + c";

                labelN.Visible = false;
                textN.Visible = false;

                if (globals.loading == 0)
                {
                    escape_value_sq = 4096;
                }
            }

            if (comboEquation.SelectedIndex == 9)
            {
                richTextEquation.Text = "   z² + c   (z-map)";
            
                labelN.Visible = false;
                textN.Visible = false;

                if (globals.loading == 0)
                {
                    escape_value_sq = 16;
                }

                // c is taken from the current view centre only when switching straight from
                // equation 0. Any other previous equation keeps the last stored cx and cy.
                if (globals.stitchme == 0 & globals.loading == 0 && previous == 0)
                {
                    globals.cx = Convert.ToSingle(textX.Text);
                    globals.cy = Convert.ToSingle(textY.Text);
                }

                // At most one Julia window is created, and it is reused while equation 9 stays
                // selected.
                if (globals.fJulia == null)
                {
                    globals.fJulia = new Julia();
                    globals.fJulia.Show();
                }
            }

            // Any other equation disposes the Julia window and clears the reference, so choosing 9
            // again opens a new one.
            if (comboEquation.SelectedIndex != 9)
            {
                if (globals.fJulia != null)
                {
                    globals.fJulia.Dispose();
                }

                globals.fJulia = null;

            }

            if (globals.loading == 0)
            {
                // globals.escape mirrors the new default only for interactive changes.
                globals.escape = escape_value_sq;
            }

            // Recorded last, so the next change reads it as the previous equation.
            globals.equate = comboEquation.SelectedIndex;
        }

        private void buttonC1_Click(object sender, EventArgs e)
        {
            // The three fixed palette buttons set palettes 0, 1 and 2. The tables are rebuilt at
            // once, and a redraw happens only when no plot is running.
            colpal = 0;
            colorpalette();
            if (plotting == 0)
            {
                replot();
            }
        }

        private void buttonC2_Click(object sender, EventArgs e)
        {
            colpal = 1;
            colorpalette();
            if (plotting == 0)
            {
                replot();
            }
        }

        private void buttonC3_Click(object sender, EventArgs e)
        {
            colpal = 2;
            colorpalette();
            if (plotting == 0)
            {
                replot();
            }
        }

        // The image palettes 14 to 32: each button's Tag holds its number.
        private void buttonImage_Click(object sender, EventArgs e)
        {
            // The cast throws if a button's Tag is not a boxed int.
            colpal = (int)((Button)sender).Tag;
            colorpalette();
            if (plotting == 0)
            {
                replot();
            }
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            // This only raises the flag. The plot stops when timerPlot_Tick next finds all threads
            // finished.
            cancel_all = 1;
        }

        // The renderers read stripes; the next redraw shows the change.
        private void checkBoxStripes_CheckedChanged(object sender, EventArgs e)
        {
            stripes = checkBoxStripes.Checked;
        }

        private void trackContrast_Scroll(object sender, EventArgs e)
        {
            // Maps the slider to a factor from 1 downward. A value of 0 gives 1, and 10 gives
            // 1/1.9 ≈ 0.526.
            contrast = 1 / (0.09 * trackContrast.Value + 1);
            if (plotting == 0)
            {
                replot();
            }
        }

        private void textBright_TextChanged(object sender, EventArgs e)
        {
            if (globals.stitchme == 0 & globals.loading == 0)
            {
                // A brightness edit does not redraw at once. timerBrightness_Tick redraws after one second,
                // and only when the box is not empty and no plot is running.
                timerBrightness.Interval = 1000;
                timerBrightness.Start();
            }
        }

        private void timerPlot_Tick(object sender, EventArgs e)
        {
            // Nothing happens until every worker of the current stage has reported finished.
            if (threadfinish == threads)    // the threads are all done
            {
                if (plotting == 1)     // we don't know for certain it is Mandelbrot here either
                {
                    if (cancel_all != 0)
                    {
                        // On cancel, the stage machine returns to idle and the Plot button
                        // replaces Cancel.
                        plotting = 0;
                        cancel_all = 0;
                        buttonCancel.Visible = false;
                        buttonCancel.Enabled = false;
                        PlotMe.Visible = true;
                        PlotMe.Enabled = true;
                    }
                    else
                    {
                        // First stage done. The brightness scaling is computed from its results
                        // before the next stage starts.
                        plotting = 2;
                        threadfinish = 0;
                        compbright();          // we are back at the main thread here

                        if (!(equation == 0 && (globals.perturb) && prec == 2))
                        {

                            PlotMe_part2();
                        }
                        else
                        {
                            // For equation 0 with perturbation at precision tier 2, the middle
                            // stage is skipped. Setting threadfinish to threads makes the next
                            // tick go straight to the final step.
                            plotting = 3;
                            threadfinish = threads;
                        }

                    }

                }
                else if (plotting == 2)
                {
                    if (cancel_all != 0)
                    {
                        plotting = 0;
                        cancel_all = 0;
                        buttonCancel.Visible = false;
                        buttonCancel.Enabled = false;
                        PlotMe.Visible = true;
                        PlotMe.Enabled = true;
                    }
                    else
                    {
                        // Second stage done. The third stage is started except in the same
                        // perturbation case.
                        plotting = 3;
                        threadfinish = 0;
                        if (!(equation == 0 && (globals.perturb) && prec == 2))
                        {
                            PlotMe_part3();
                        }

                    }

                }
                else if (plotting == 3)
                {
                    // Third stage done. The timer stops and the plot is finished before any
                    // stitching.
                    cancel_all = 0;
                    timerPlot.Stop();
                    plotting = 0;
                    finalplot();
                    // If we are stitching graphics produced by N processes, we stitch them now:
                    if (globals.stitchme > 0)
                    {
                        Stitch();
                    }
                }

            }
        }

        /// <summary>
        /// Sets minval to the lowest non-zero count among part 1's coarse samples in medarr, and
        /// bscl2 so that their median non-zero count lands in the middle of the palette at the
        /// starting brightness of 100. During a stitch run brighten * bscl2 and minval are kept
        /// in the override slots: 0 for frame 0, 1 for the end frame and 4 for an anchor frame.
        /// </summary>
        private void compbright()
        {
            // counts holds only the non-zero entries, packed at the front. found is how many there
            // are, and only that prefix is sorted.
            UInt32[] counts = new UInt32[smax * smay];
            int found = 0;
            for (int i = 0; i < counts.Length; i++)
            {
                if (medarr[i] > 0) { counts[found++] = medarr[i]; }
            }
            // With no non-zero samples, minval stays 0 and bscl2 stays 1.
            minval = 0;
            bscl2 = 1;
            if (found > 0)
            {
                Array.Sort(counts, 0, found);
                minval = counts[0];
                // level = (count - minval) * brighten * bscl2 * 10 + 1, with brighten 100 * 4.5.
                bscl2 = 3834f / (Math.Max(counts[found / 2] - minval, 1u) * 4500f);
            }
            // Text in the brightness box that does not parse throws here.
            brighten = Convert.ToSingle(textBright.Text) * 4.5f;
            // Any other stitchme value leaves the override slots untouched.
            int slot = globals.stitchme == 1 ? 0 : globals.stitchme == 2 ? 1 : globals.stitchme == 5 ? 4 : -1;
            if (slot >= 0)
            {
                brightness_override[slot] = brighten * bscl2;
                minvalue_override[slot] = minval;
            }
        }

        private void timerBrightness_Tick(object sender, EventArgs e)
        {
            // The timer is stopped first, so each burst of edits causes at most one redraw.
            timerBrightness.Stop();
            if ((textBright.Text != "") & plotting == 0)
            {
                replot();
            }
        }

        private void comboEquation_Load(object sender, EventArgs e)
        {

        }

        private void trackBright_Scroll(object sender, EventArgs e)
        {
            // Maps the slider onto the brightness value, starting at 25 for position 0. Position
            // 100 gives about 0.008515*44040+25 ≈ 400.
            temp = 0.008514812f * (float)Math.Pow(trackBright.Value, 2.32192809488) + 25f;
            textBright.Text = Convert.ToString(Convert.ToInt32(temp));
            if (plotting == 0)
            {
                replot();
            }
        }

        private void trackIter_Scroll(object sender, EventArgs e)
        {
            // Position 5 gives 6^-5*7776 = 1, position 10 gives 7776, and position 1 gives about
            // 0.078.
            itermodifier = (float)Math.Pow(11 - trackIter.Value, -5) * 7776f;
            temp = Convert.ToSingle(textR.Text);
            // The precision tier is recomputed from the current view. Delta_test is the change in
            // pixel width from one more pixel across, xrange/(w(w+1)).
            prec = 0;
            aspectratio = Convert.ToSingle(winsizex) / Convert.ToSingle(winsizey);
            double ddx = Convert.ToDouble(xrange) / winsizex;
            double dxnext = Convert.ToDouble(xrange) / (winsizex + 1);
            double Delta_test = (ddx - dxnext);
            // aprec estimates the significant digits needed. With xrange 3, width 1000 and centre
            // -0.7: log10 0.7 ≈ -0.155, log10 3.0e-6 ≈ -5.52, so aprec = int(5.37)+1 = 6, which is
            // tier 0.
            aprec = (int)(Math.Log10(Math.Abs(xcenterd)) - Math.Log10(Delta_test)) + 1;

            // The thresholds are checked in rising order, so the last one passed wins: above 9
            // digits tier 1, above 18 tier 2, above 21 tier 3, above 26 tier 4.
            if (aprec > 9)
            {
                prec = 1;
            }

            if (aprec > 18)
            {
                prec = 2;
            }

            if (aprec > 21)
            {
                prec = 3;
            }

            if (aprec > 26)
            {
                prec = 4;
            }

            if (prec < 4)
            {
                // The label shows the tier plus one, and tier 4 shows "AP".
                labelPrec.Text = Convert.ToString(prec + 1);
            }
            else
            {
                labelPrec.Text = "AP";
            }

            // The iteration limit grows as the range shrinks. With xrange 3 and a modifier of 1 it
            // is about 1585*0.740 ≈ 1173.
            temp = (float)(1585 * Math.Pow(xrange, -0.27397738)) * itermodifier;
            textIter.Text = Convert.ToString(Convert.ToUInt64(temp));
        }
        private void buttonSettings_Click(object sender, EventArgs e)
        {
            // In resolution mode 0 the render size follows the picture box minus its 4-pixel
            // border. pbsize is always refreshed so the dialog knows the box size.
            if (globals.resmode == 0)
            {
                globals.xres = pictureBox1.Width - 4;
                globals.yres = pictureBox1.Height - 4;
            }
            globals.pbsize[0] = pictureBox1.Width - 4;
            globals.pbsize[1] = pictureBox1.Height - 4;
            FormRes frm = new FormRes();
            frm.ShowDialog();
            xres = globals.xres;
            yres = globals.yres;
            // Rebuilds the palette tables, in CMYK if that is now chosen.
            colorpalette();
        }

        private void buttonInit_Click(object sender, EventArgs e)
        {
            // Resets the view to the equation's default window. Equation 0 centres at -0.7 with
            // range 3.0. Equation 1 uses range 3.5 and equation 2 uses 10.0. Equations 4 and 6 use
            // 3.0, and every other index above 2 uses 5.0. All but equation 0 centre at x 0.0, and
            // y is always 0.0.
            equation = (ushort)comboEquation.SelectedIndex;
            if (equation == 0)
            {
                textX.Text = "-0.7";
                textR.Text = "3.0";
            }
            else
            {
                textX.Text = "0.0";
            }
            textY.Text = "0.0";
            if (equation == 1)
            {
                textR.Text = "3.5";
            }
            else if (equation == 2)
            {
                textR.Text = "10.0";
            }
            else if (equation > 2)
            {
                if (equation != 4 & equation != 6)
                {
                    textR.Text = "5.0";
                }
                else
                {
                    textR.Text = "3.0";
                }
            }

            xrange = float.Parse(textR.Text);
            double ddx = Convert.ToDouble(xrange) / winsizex;
            double dxnext = Convert.ToDouble(xrange) / (winsizex + 1);
            double Delta_test = (ddx - dxnext);
            // The tier is computed from the current xcenterd, which this method does not update
            // from the new textX.
            aprec = (int)(Math.Log10(Math.Abs(xcenterd)) - Math.Log10(Delta_test)) + 1;
            prec = 0;

            if (aprec > 9)
            {
                prec = 1;
            }

            if (aprec > 18)
            {
                prec = 2;
            }

            if (aprec > 21)
            {
                prec = 3;
            }

            if (aprec > 26)
            {
                prec = 4;
            }

            if (prec < 4)
            {
                labelPrec.Text = Convert.ToString(prec + 1);
            }
            else
            {
                labelPrec.Text = "AP";
            }
            temp = (float)(1585 * Math.Pow(xrange, -0.27397738)) * itermodifier;
            textIter.Text = Convert.ToString(Convert.ToUInt64(temp));

            // The plot is started directly through the Plot button's handler after the defaults
            // are in place.
            PlotMe_Click(ActiveForm, null);

        }
        private void textIter_TextChanged(object sender, EventArgs e)      // this is the iteration box, not zoom depth
        {

        }
    }
}
