/*
 * Loads fractal views back from saved images and renders keyframe animations between them.
 * LoadFile shows a dropped image and parses the view text stored in it into the view fields and
 * controls; an .stc file opens the stitcher dialog instead. The text is a run of values, each
 * ended by a letter. If globals.stitchme is positive afterwards, a run starts. Stitch handles one
 * frame per call: it saves the picture box image with the same kind of text, picks the next frame,
 * reads both keyframe images when a pair starts, then blends centre, range, brightness and palette
 * before starting the next plot. Run state persists between calls in frame, pframe, subframe,
 * subframeint, keyframe, totalframes, the stitch_ arrays and globals.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Windows.Forms;

namespace Fractal
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Allocates the work buffers at their largest sizes once and sets the view fields that the
        /// first plot and the first Stitch call read.
        /// </summary>
        public MainForm()
        {
            InitializeComponent();
            // Both bounds include the maximum index, so bgarr[xres_max, yres_max] is a valid
            // element.
            bgarr = new UInt32[xres_max + 1, yres_max + 1];
            // The 8x8 sample grid of the largest render.
            smarr = new int[xres_max / 8 + 1, yres_max / 8 + 1];
            // One entry for each cell of smarr, flattened into a single row of
            // (xres_max/8+1)*(yres_max/8+1) elements.
            medarr = new UInt32[(xres_max / 8 + 1) * (yres_max / 8 + 1)];
            // Evaluated left to right in integers, so the length is (16*xres_max)/9, rounded down.
            grid = new UInt16[2 * 8 * xres_max / 9];
            // One slot per logical processor reported by the runtime.
            thread_done = new UInt16[Environment.ProcessorCount];
            // Each palette table holds 7671 rows of four bytes. Stitch rebuilds colarr2 and
            // colarr3 through colorpalette and copies them into the A (start) and B (end) sets. It
            // writes the blend into the C set, touching columns 0 to 2 only.
            colarr2 = new byte[7671, 4]; colarr3 = new byte[7671, 4];
            colarr2A = new byte[7671, 4]; colarr2B = new byte[7671, 4]; colarr2C = new byte[7671, 4];
            colarr3A = new byte[7671, 4]; colarr3B = new byte[7671, 4]; colarr3C = new byte[7671, 4];
            colarrlo = new int[7671, 4]; colarrhi = new int[7671, 4];
            colarrlo3 = new int[7671, 4]; colarrhi3 = new int[7671, 4];
            // Stitch uses slots 0 and 1 for the start and end keyframe values and slot 2 for the
            // frame being drawn. Slots 3 and 4 are the two anchors around the current brightness
            // segment. minvalue_override uses the same layout.
            brightness_override = new float[5];
            minvalue_override = new float[5];
            // Every stitch_ array has two slots: index 0 holds the values read from the current
            // keyframe image, index 1 those of the next one. Stitch fills both when a pair starts.
            stitch_r = new float[2]; stitch_range_kf = new float[2]; stitch_x = new float[2];
            stitch_y = new float[2]; stitch_power = new float[2]; stitch_bright = new float[2];
            stitch_xd = new double[2]; stitch_yd = new double[2]; stitch_contrast = new double[2];
            stitch_xa = new BigRat[2]; stitch_ya = new BigRat[2];
            stitch_iter = new uint[2];
            stitch_equation = new int[2]; stitch_color = new int[2]; stitch_stripes = new int[2];
            stitch_escape_vs = new double[2];
            // LoadFile and Stitch fill polynomial by index and then assign it back to
            // globals.polynomial.
            polynomial = globals.polynomial;
            // The starting view of the boxes, and the neutral iteration and contrast sliders.
            xcenterd = -0.7;
            xrange = 3f;
            itermodifier = 1;
            contrast = 1;
            colpal = 0;
            // Runs after colpal is set, because the palette is built for the current colpal.
            colorpalette();
            // Created once and only shown or hidden afterwards: LoadFile shows it when a stitch
            // run begins, and Stitch hides it when the last pair is done.
            pfrm = new FormProgress();
            myPen = new Pen(Color.White);
            // Frame 0 of a stitch run is drawn with the choice left from before, so a run starts
            // by drawing.
            doreplot = true;
        }

        /// <summary>
        /// Branches on the last four characters of the path. An .stc path goes to the stitcher
        /// dialog. An image path is displayed, and any view text stored with it is parsed back into
        /// the fields and controls. In both cases a positive globals.stitchme afterwards starts a
        /// stitch run. The comparison is case-sensitive, and a path shorter than four characters
        /// makes Substring throw.
        /// </summary>
        private void LoadFile(string fln) //for loading things dropped in
        {
            string ext = fln.Substring(fln.Length - 4, 4);

            if (ext == ".stc")
            {
                globals.stitcherfile = fln;

                // globals.xres and yres follow the xres size mode. Mode 0 is the picture box less
                // a 4-pixel border, and mode 1 is half of that, so an 804 by 604 box gives 800 by
                // 600 or 400 by 300. Other modes leave the globals as they were.
                if (xres == 0)
                {
                    globals.xres = pictureBox1.Width - 4;
                    globals.yres = pictureBox1.Height - 4;
                }
                else if (xres == 1)
                {
                    globals.xres = (pictureBox1.Width - 4) / 2;
                    globals.yres = (pictureBox1.Height - 4) / 2;
                }
                // Modal: LoadFile continues only after the dialog closes, and then reaches the
                // globals.stitchme check below, so a run set up in the dialog begins at once.
                FormStitcher fstitcher = new FormStitcher();
                fstitcher.ShowDialog();
            }
            else if ((ext == ".gif") || (ext == ".png") || (ext == ".jpg") || (ext == ".bmp") || (ext == ".tif"))
            {
                // PropertyItem has no public constructor, so an empty instance is made without
                // running one. The BMP branch fills it from the sidecar file; the other branches
                // replace it with the item read from the image.
                PropertyItem property_inst = (PropertyItem)FormatterServices.GetUninitializedObject(typeof(PropertyItem));

                if (fln != "")
                {
                    string stb2 = "";
                    string num = "";
                    // readone becomes 1 at the opening x of the text, so the next x is taken as
                    // the closing one.
                    int readone = 0;
                    int eqn = 0;
                    float npower = 2;
                    // nometa set to 1 skips the parsing below; usecont set to 1 makes the parser
                    // step two bytes per character.
                    short nometa = 0;
                    short usecont = 0;

                    Bitmap srcimg = new Bitmap(fln);
                    Image loadedimg;

                    switch (ext)
                    {
                        case ".jpg":
                            try
                            {
                                // 37510 is the EXIF user comment tag, where Stitch stores the view
                                // text. A file without it throws here and is then shown without
                                // restoring any parameters.
                                property_inst = srcimg.GetPropertyItem(37510);
                            }
                            catch (Exception)
                            {
                                nometa = 1;
                            }

                            // JPEG text is read at even byte offsets only, because the loop below
                            // takes one extra step per character when usecont is 1.
                            usecont = 1;
                            break;
                        case ".png":
                            try
                            {
                                property_inst = srcimg.GetPropertyItem(37510);
                            }
                            catch (Exception)
                            {
                                nometa = 1;
                            }
                            break;
                        case ".bmp":
                            // BMP keeps the text in a sidecar named by replacing the last three
                            // characters of the path, so a.bmp is read from a.meta. ReadString
                            // expects the length-prefixed string that BinaryWriter.Write produces
                            // in Stitch. Only a missing sidecar is caught; other I/O errors
                            // propagate.
                            string meta = fln.Substring(0, fln.Length - 3) + "meta";
                            try
                            {
                                using (BinaryReader readit = new BinaryReader(
                                       File.Open(meta, FileMode.Open)))
                                {
                                    temps = readit.ReadString();
                                    property_inst.Value = Encoding.UTF8.GetBytes(temps);
                                    // Len is the character count, while the parser reads one byte
                                    // per index; the two agree only while every character is a
                                    // single UTF-8 byte.
                                    property_inst.Len = temps.Length;
                                }
                            }
                            catch (FileNotFoundException)
                            {
                                nometa = 1;
                            }
                            break;
                        case ".gif":
                            try
                            {
                                property_inst = srcimg.GetPropertyItem(37510);
                            }
                            catch (Exception)
                            {
                                nometa = 1;
                            }
                            break;
                        case ".tif":
                            try
                            {
                                // TIFF text is looked up under id 800, the id Stitch assigns when
                                // it saves TIFF.
                                property_inst = srcimg.GetPropertyItem(800);
                            }
                            catch (Exception)
                            {
                                nometa = 1;
                            }
                            break;
                    }

                    // The displayed copy is built from a temporary Bitmap inside using, so the
                    // file is not held open by the image on screen. GDI+ keeps a file-backed
                    // Bitmap's file locked while that Bitmap lives.
                    using (Bitmap btm = new Bitmap(fln))
                    {
                        loadedimg = new Bitmap(btm);
                    }
                    srcimg.Dispose();

                    pictureBox1.Image = null;
                    // The picture box has a 2-pixel border on each side. An image matching the
                    // inner size is shown 1:1; any other size is zoomed to fit.
                    if ((loadedimg.Height != pictureBox1.Height - 4) || (loadedimg.Width != pictureBox1.Width - 4))
                    {
                        pictureBox1.BackgroundImageLayout = ImageLayout.Zoom;
                    }
                    else
                    {
                        pictureBox1.BackgroundImageLayout = ImageLayout.None;
                    }
                    pictureBox1.BackgroundImage = loadedimg;

                    srcimg.Dispose();

                    // The text starts with x, and each later letter ends the value before it. y
                    // ends the x centre, r the y centre, m the range, i the iterations, e the
                    // escape value, p the equation, b the power, n the brightness, c the contrast
                    // slider, s the palette, and the final x the stripes flag. For equation 9, j
                    // ends the stripes flag, k ends cx and the final x ends cy. So "x-0.5y0r..."
                    // sets the x centre to -0.5 and y to 0. Other characters (digits, sign, point,
                    // comma, E) are appended to num.
                    if (nometa == 0)
                    {
                        Encoding texten = Encoding.UTF8;

                        for (int i = 0; i < property_inst.Len; i++)
                        {
                            stb2 = texten.GetString(property_inst.Value, i, 1);

                            if (stb2 == "x")
                            {
                                if (readone == 0)
                                {
                                    readone = 1;
                                    num = "";
                                }
                                else
                                {
                                    // Except for equation 9, num now holds the stripes flag: 1
                                    // checks the box, and any other number clears it.
                                    if (eqn != 9)
                                    {
                                        temp2 = Convert.ToInt32(num);
                                        if (temp2 == 1)
                                        {
                                            checkBoxStripes.Checked = true;
                                        }
                                        else
                                        {
                                            checkBoxStripes.Checked = false;
                                        }
                                    }
                                    else
                                    {
                                        globals.cy = Convert.ToSingle(num);
                                        num = "";
                                    }

                                    // loading is raised while the controls are set from the parsed
                                    // values and cleared afterwards.
                                    globals.loading = 1;

                                    readone = 0;
                                    // Ending the loop here ignores anything stored after the
                                    // closing x.
                                    i = property_inst.Len;
                                    // Clearing the choice first runs the change handler even for the same
                                    // formula, so a Julia window is made again with the loaded constant.
                                    comboEquation.SelectedIndex = -1;
                                    comboEquation.SelectedIndex = eqn;
                                    // The text boxes are written after the combo change, from the
                                    // fields that the earlier letters filled.
                                    textR.Text = Convert.ToString(xrange);
                                    textIter.Text = Convert.ToString(escape_iter);
                                    textN.Text = Convert.ToString(npower);
                                    textBright.Text = Convert.ToString(brighten);
                                    // Rebuilt for the colpal value read before s.
                                    colorpalette();

                                    globals.loading = 0;
                                }
                            }
                            else if (stb2 == "y")
                            {
                                // aprec is the character count of the number text, sign and point
                                // included, so -0.75 gives 5. The same text is parsed into the
                                // BigRat, Quadruple, Triple and double forms, and the float comes
                                // from the double, so each precision mode starts from the stored
                                // digits.
                                aprec = num.Length;
                                textX.Text = num;
                                xcentera = BigRat.StringToBigRat(num, aprec);
                                globals.xcenterq = Quadruple.FromString(num);
                                globals.xcentert = BigRat.StringToTriple(num);
                                xcenterd = Convert.ToDouble(num);
                                xcenter = Convert.ToSingle(xcenterd);

                                num = "";
                            }
                            else if (stb2 == "r")
                            {
                                // Same as the x centre, for y.
                                aprec = num.Length;
                                textY.Text = num;
                                ycentera = BigRat.StringToBigRat(num, aprec);
                                globals.ycenterq = Quadruple.FromString(num);
                                globals.ycentert = BigRat.StringToTriple(num);
                                ycenterd = Convert.ToDouble(num);
                                ycenter = Convert.ToSingle(ycenterd);

                                num = "";
                            }
                            else if (stb2 == "m")
                            {
                                // m closes the value that Stitch writes after r, the range across
                                // the view.
                                xrange = Convert.ToSingle(num);
                                num = "";
                            }
                            else if (stb2 == "i")
                            {
                                escape_iter = Convert.ToUInt32(num);
                                num = "";
                            }
                            else if (stb2 == "e")
                            {
                                escape_value_sq = Convert.ToUInt16(num);
                                num = "";
                            }
                            else if (stb2 == "p")
                            {
                                eqn = Convert.ToInt16(num);
                                num = "";
                            }
                            else if (stb2 == "b")
                            {
                                // For equation 5 the value is a list of four coefficients. Each
                                // comma stores the item before it at the next index, and the last
                                // item goes to index 3, so "1,0,-2,0.5" gives polynomial[0..3] =
                                // 1, 0, -2, 0.5. Other equations store a single power.
                                if (eqn != 5)
                                {
                                    npower = Convert.ToSingle(num);
                                    num = "";
                                }
                                else
                                {
                                    int j1 = 0;
                                    string j2;
                                    string j3 = "";

                                    for (int j = 0; j < num.Length; j++)
                                    {
                                        j2 = num.Substring(j, 1);

                                        if (j2 != ",")
                                        {
                                            j3 += j2;
                                        }
                                        else
                                        {
                                            polynomial[j1] = Convert.ToSingle(j3);
                                            j3 = "";
                                            j1++;
                                        }
                                    }
                                    polynomial[3] = Convert.ToSingle(j3);

                                    globals.polynomial = polynomial;

                                    num = "";
                                }
                            }
                            else if (stb2 == "n")
                            {
                                brighten = Convert.ToSingle(num);
                                num = "";
                            }
                            else if (stb2 == "c")
                            {
                                // The slider position is stored and mapped to contrast = 1/(0.09v
                                // + 1): 0 gives 1, and 10 gives about 0.526. A value outside the
                                // slider's range throws on assignment.
                                trackContrast.Value = Convert.ToInt32(num);
                                num = "";
                                contrast = 1.0 / (0.09 * (double)trackContrast.Value + 1.0);
                            }
                            else if (stb2 == "s")
                            {
                                colpal = Convert.ToInt32(num);
                                num = "";
                            }
                            else if (stb2 == "j")
                            {
                                // Reached only for equation 9, where j ends the stripes flag
                                // before the Julia constant.
                                temp2 = Convert.ToInt32(num);
                                if (temp2 == 1)
                                {
                                    checkBoxStripes.Checked = true;
                                }
                                else
                                {
                                    checkBoxStripes.Checked = false;
                                }
                                num = "";
                            }
                            else if (stb2 == "k")
                            {
                                globals.cx = Convert.ToSingle(num);
                                num = "";
                            }
                            else
                            {
                                num = num + stb2;
                            }
                            // Together with the loop's own i++, this advances two bytes per
                            // character for JPEG.
                            if (usecont == 1)
                            { i++; }
                        }
                    }

                }
            }

            // Counters for a fresh run. Frame -1 makes Stitch's first call settle on frame 0, save
            // nothing and load the first keyframe pair. The totalframes value of 100 lasts only
            // until that load recomputes it from timebetween and fps.
            if (globals.stitchme > 0)
            {
                keyframe = 0;
                frame = -1;
                pframe = -1;
                lastkeyframe = globals.lastkeyframe;
                totalframes = 100;

                // Both bars start at zero: setprogress1 tracks keyframe pairs, and setprogress2
                // tracks frames within a pair.
                pfrm.Show();
                pfrm.setprogress1 = 0;
                pfrm.setprogress2 = 0;

                Stitch();
            }
        }
        private void MainForm_SizeChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Every dropped path is written to the console, but only the first is loaded.
        /// </summary>
        private void MainForm_DragDrop(object sender, DragEventArgs e)
        {
            string[] fileList = (string[])e.Data.GetData(DataFormats.FileDrop);

            foreach (string file in fileList)
            {
                Console.WriteLine(file);
            }
            LoadFile(fileList[0]);
        }
        /// <summary>
        /// Each call saves the image now in the picture box under the frame number held in pframe
        /// and then advances frame. At the start of each keyframe pair it also reads both keyframe
        /// images. It then blends their parameters for the new frame and starts drawing it. Because
        /// the counters carry over between calls, each call depends on the state left by the one
        /// before.
        /// </summary>
        private void Stitch()
        {
            PropertyItem property_inst = (PropertyItem)FormatterServices.GetUninitializedObject(typeof(PropertyItem));
            string wrt = "";
            string stb = "";

            // Within a pair, frame 0 and the end frame are drawn first, then the frames between.
            // Without anchors, 101 frames go 0, 100, 1, 2 ... 99. With an anchor every subframeint
            // frames, each anchor is drawn before the frames leading up to it. For subframeint 8
            // the order is 0, 100, 8, 1 ... 7, 16, 9 ... 15, and so on.
            if ((frame > 0) & (frame < (totalframes - 1)))
            {
                if ((subframeint == 0) | (frame < (subframe - 1)))
                {
                    frame++;
                }
                else if (frame == subframe)
                {
                    // An anchor has just been drawn, so go back to the first frame after the
                    // previous anchor (from anchor 8 back to frame 1) and draw the segment as
                    // ordinary frames.
                    frame = subframe - subframeint + 1;
                    globals.stitchme = 3;
                }
                else
                {
                    // The frame before an anchor is done, so move on to the next anchor. With 101
                    // frames and subframeint 8, the anchor after 96 would be 104, past 101-2-8/3 =
                    // 97. The last segment therefore starts at 97 and runs to the end frame
                    // instead.
                    subframe = subframe + subframeint;
                    frame = subframe;
                    if (frame > totalframes - 2 - subframeint / 3)
                    {
                        // Final segment: its width becomes totalframes - frame + 2. Its lower
                        // brightness anchor is the last anchor drawn, its upper one is the end
                        // frame's value from slot 1, and the range pair moves on to the end
                        // keyframe's range.
                        frame = subframe - subframeint + 1;
                        subframeint = totalframes - frame + 2;

                        brightness_override[3] = brightness_override[4];
                        minvalue_override[3] = minvalue_override[4];

                        brightness_override[4] = brightness_override[1];
                        minvalue_override[4] = minvalue_override[1];

                        globals.stitchme = 3;

                        stitch_range_kf[0] = stitch_range_kf[1];
                        stitch_range_kf[1] = stitch_r[1];

                        subframe = totalframes - 1;
                    }
                    else
                    {
                        // The previous anchor's value in slot 4 becomes the lower anchor, and
                        // stitchme 5 marks the coming frame as an anchor.
                        brightness_override[3] = brightness_override[4];
                        minvalue_override[3] = minvalue_override[4];

                        globals.stitchme = 5;
                    }
                }
            }
            else if (frame == 0)
            {
                // After frame 0, the end frame is drawn next.
                frame = totalframes - 1;
            }
            else if (frame == (totalframes - 1))
            {
                if (subframeint == 0)
                {
                    frame = 1;
                }
                else
                {
                    // The end frame is done. The first segment's lower anchor is frame 0's value,
                    // and the first anchor frame, subframe, comes next.
                    brightness_override[3] = brightness_override[0];
                    minvalue_override[3] = minvalue_override[0];
                    frame = subframe;
                    globals.stitchme = 5;
                }
            }
            // Reached only on the first call of a run, where frame starts at -1.
            if (frame == -1) { frame = 0; }

            // The last in-between frame of the pair is done. Reset to frame 0 of the next pair and
            // clear the previous-view values. stitchme 4 tells the saving step below to move
            // outputindex on.
            if ((pframe == totalframes - 2))
            {
                frame = 0;
                globals.pxcenterq = (Quadruple)0;
                globals.pycenterq = (Quadruple)0;
                pxrange = 0;

                keyframe = keyframe + 1;
                globals.stitchme = 4;
            }

            // & binds tighter than |. So this saves when a frame inside a pair is pending, or when
            // a new pair begins or the run ends after the first pair. The very first call, frame 0
            // with keyframe 0, only makes sure the output folder exists.
            if ((frame != 0) & (keyframe < lastkeyframe) | (frame == 0) & (keyframe > 0))
            {
                string outfln = globals.outputfolder;

                if (outfln.Substring(outfln.Length - 1, 1) != "\\")
                {
                    outfln = outfln + "\\";
                }

                outfln = outfln + globals.outputfilename;
                // The file number is outputindex plus the frame just drawn. When a pair ends,
                // outputindex grows by totalframes - 1. With 101 frames, the first pair writes 0
                // to 100, and the next pair's frame 0 is saved again as 100, the keyframe both
                // pairs share.
                outfln = outfln + Convert.ToString(globals.outputindex + pframe);

                if (globals.stitchme == 4)
                {
                    globals.outputindex = globals.outputindex + totalframes - 1;
                    globals.stitchme = 1;
                    pfrm.setprogress2 = 0;
                    // Overall bar: pairs done out of lastkeyframe, so 1 of 4 shows 25.
                    pfrm.setprogress1 = (keyframe) * 100 / (lastkeyframe);
                    pfrm.Refresh();
                }
                else if (pframe == (totalframes - 1))
                {
                    // The end frame is the second frame drawn, so it reports two frames' worth:
                    // 200/101 = 1 in integers for 101 frames.
                    pfrm.setprogress2 = 200 / totalframes;
                }
                else if (pframe == 0)
                {
                    pfrm.setprogress2 = 100 / totalframes;
                }
                else
                {
                    // For the frames between, frame 50 of 101 reports 51*100/101 = 50.
                    pfrm.setprogress2 = (pframe + 1) * 100 / (totalframes);
                }

                if (globals.outputformat == 0)
                {
                    outfln = outfln + ".png";
                }
                if (globals.outputformat == 1)
                {
                    outfln = outfln + ".jpg";
                }
                if (globals.outputformat == 2)
                {
                    outfln = outfln + ".bmp";
                }
                if (globals.outputformat == 3)
                {
                    outfln = outfln + ".gif";
                }
                if (globals.outputformat == 4)
                {
                    outfln = outfln + ".tif";
                }

                string pstring = "";
                // The centres are written in the form of the current precision mode: 0 float, 1
                // double, 2 Triple, 3 Quadruple, and any higher value BigRat.
                if (prec == 0)
                {
                    wrt = "x" + Convert.ToString(xcenter);
                }
                else if (prec == 1)
                {
                    wrt = "x" + Convert.ToString(xcenterd);
                }
                else if (prec == 3)
                {
                    wrt = "x" + globals.xcenterq.ToString();
                }
                else if (prec == 2)
                {
                    wrt = "x" + globals.xcentert.ToString(Triple.TripleStringFormat.ScientificExact);
                }
                else
                {
                    wrt = "x" + BigRat.ToString(xcentera);
                }

                if (prec == 0)
                {
                    wrt = wrt + "y" + Convert.ToString(ycenter);
                }
                else if (prec == 1)
                {
                    wrt = wrt + "y" + Convert.ToString(ycenterd);
                }
                else if (prec == 2)
                {
                    wrt = wrt + "y" + globals.ycentert.ToString(Triple.TripleStringFormat.ScientificExact);
                }
                else if (prec == 3)
                {
                    wrt = wrt + "y" + globals.ycenterq.ToString();
                }
                else
                {
                    wrt = wrt + "y" + BigRat.ToString(ycentera);
                }
                // Triple's scientific text uses a lowercase e, which the readers would take as the
                // letter ending the escape value, so it is upper-cased. E is appended to the
                // number like a digit.
                if (prec == 2)
                {
                    foreach (char c in wrt)
                    {
                        stb = c.ToString();
                        if (stb == "e")
                        {
                            stb = "E";
                        }
                        pstring = pstring + stb;
                    }
                    wrt = pstring;
                }
                // Each letter here comes before its value, while the readers treat a letter as the
                // end of the value before it. The two agree because every value is followed by the
                // next letter and the text closes with x.
                wrt = wrt + "r" + Convert.ToString(xrange);
                wrt = wrt + "m" + Convert.ToString(escape_iter);
                wrt = wrt + "i" + Convert.ToString(escape_value_sq);

                float npower = 2;
                ushort eqn;

                // Power is taken from textN only for equations 1, 4 and 6. Other equations record 2.
                eqn = Convert.ToUInt16(comboEquation.SelectedIndex);
                if ((eqn == 1) | (eqn == 4) | (eqn == 6))
                {
                    npower = Convert.ToSingle(textN.Text);
                }
                wrt = wrt + "e" + Convert.ToString(eqn);
                if (eqn != 5)
                {
                    wrt = wrt + "p" + Convert.ToString(npower);
                }
                else
                {
                    wrt = wrt + "p" + Convert.ToString(polynomial[0]) + "," + Convert.ToString(polynomial[1]) + "," + Convert.ToString(polynomial[2]) + "," + Convert.ToString(polynomial[3]);
                }
                // Brightness is copied from the text box as typed, and contrast is stored as the
                // slider position rather than the derived contrast factor.
                wrt = wrt + "b" + textBright.Text;
                wrt = wrt + "n" + Convert.ToString(trackContrast.Value);
                wrt = wrt + "c" + Convert.ToString(colpal);
                if (checkBoxStripes.Checked == true)
                {
                    temp2 = 1;
                }
                else
                {
                    temp2 = 0;
                }
                wrt = wrt + "s" + Convert.ToString(temp2);
                // As Save does, equation 9 keeps its Julia constant, which its readers expect.
                if (eqn == 9)
                {
                    wrt = wrt + "j" + Convert.ToString(globals.cx);
                    wrt = wrt + "k" + Convert.ToString(globals.cy);
                }

                wrt = wrt + "x";

                // The clone is what gets tagged and saved, so the picture box keeps its own image.
                // The cast requires the background to be a Bitmap.
                Bitmap storeimage = (Bitmap)((Bitmap)pictureBox1.BackgroundImage).Clone();

                // Type 2 is the EXIF ASCII type; Len must be the byte count of the UTF-8 text.
                property_inst.Id = 37510;
                property_inst.Type = 2;
                property_inst.Value = Encoding.UTF8.GetBytes(wrt);
                property_inst.Len = property_inst.Value.Length;

                // Create file to save the image to.
                using (FileStream fs = new FileStream(outfln, FileMode.Create))
                {
                    // FileMode.Create overwrites any earlier file of the same name, such as the
                    // keyframe frame that two pairs share.
                    switch (globals.outputformat)
                    {
                        case 1:
                            ImageCodecInfo codec = GetEncoder(ImageFormat.Jpeg);
                            System.Drawing.Imaging.Encoder encoder = System.Drawing.Imaging.Encoder.Quality;
                            EncoderParameters encoderParams = new EncoderParameters(1);
                            // Quality 100 for JPEG.
                            EncoderParameter encParam = new EncoderParameter(encoder, 100L);
                            encoderParams.Param[0] = encParam;
                            SetViewText(storeimage, property_inst);
                            storeimage.Save(fs, codec, encoderParams);
                            break;
                        case 2:
                            // BMP and TIFF tag the image with id 800, the id the readers look up
                            // for TIFF. BMP readers use the sidecar instead: it gets the same
                            // text, written length-prefixed by BinaryWriter, with meta replacing
                            // the last three characters of the path.
                            property_inst.Id = 800;
                            SetViewText(storeimage, property_inst);
                            storeimage.Save(fs, ImageFormat.Bmp);
                            using (BinaryWriter writeit = new BinaryWriter(
                                   File.Open(outfln.Substring(0, outfln.Length - 3) + "meta", FileMode.Create)))
                            {
                                writeit.Write(wrt);
                            }
                            break;
                        case 3:
                            SetViewText(storeimage, property_inst);
                            storeimage.Save(fs, ImageFormat.Gif);
                            break;
                        case 0:
                            SetViewText(storeimage, property_inst);
                            storeimage.Save(fs, ImageFormat.Png);
                            break;
                        case 4:
                            property_inst.Id = 800;
                            SetViewText(storeimage, property_inst);
                            storeimage.Save(fs, ImageFormat.Tiff);
                            break;

                    }
                }
                storeimage.Dispose();

            }
            else
            {
                // Reached with nothing to save; the folder is created so the first save of the run
                // has somewhere to go.
                if (!Directory.Exists(globals.outputfolder))
                {
                    Directory.CreateDirectory(globals.outputfolder);
                }
            }
            // While pairs remain, set up and draw the next frame; otherwise the run ends.
            if (keyframe < lastkeyframe)
            {
                if (frame == 0)
                {
                    pframe = 0;
                    // j takes the values 0 and 1: slot 0 comes from the current keyframe file and
                    // slot 1 from the next, so filenames needs lastkeyframe + 1 entries.
                    for (int j = 0; j < 1.5; j++) //load both (current frame and next frame)
                    {
                        wrt = "";
                        string fln = globals.filenames[keyframe + j];
                        string ext = fln.Substring(fln.Length - 4, 4);
                        // Only the metadata is wanted, so the image is disposed right after the
                        // tag is read.
                        Bitmap srcimage = new Bitmap(fln);
                        int readone = 0;
                        int eqn = 0;
                        float npower = 2;
                        short nometa = 0;
                        short usecont = 0;
                        switch (ext)
                        {
                            case ".jpg":
                                try
                                {
                                    property_inst = srcimage.GetPropertyItem(37510);
                                }
                                catch (Exception)
                                {
                                    nometa = 1;
                                }
                                usecont = 1;
                                break;
                            case ".gif":
                                try
                                {
                                    property_inst = srcimage.GetPropertyItem(37510);
                                }
                                catch (Exception)
                                {
                                    nometa = 1;
                                }
                                break;
                            case ".bmp":
                                string meta = fln.Substring(0, fln.Length - 3) + "meta";
                                try
                                {
                                    using (BinaryReader readit = new BinaryReader(
                                           File.Open(meta, FileMode.Open)))
                                    {
                                        temps = readit.ReadString();
                                        property_inst.Value = Encoding.UTF8.GetBytes(temps);
                                        property_inst.Len = temps.Length;
                                    }
                                }
                                catch (FileNotFoundException)
                                {
                                    nometa = 1;
                                }
                                break;
                            case ".png":
                                try
                                {
                                    property_inst = srcimage.GetPropertyItem(37510);
                                }
                                catch (Exception)
                                {
                                    nometa = 1;
                                }
                                break;
                            case ".tif":
                                try
                                {
                                    property_inst = srcimage.GetPropertyItem(800);
                                }
                                catch (Exception)
                                {
                                    nometa = 1;
                                }
                                break;
                        }

                        srcimage.Dispose();

                        // Same letter format as LoadFile, except that at the closing x the values
                        // go into slot j of the stitch_ arrays instead of into the controls. A
                        // file without the text leaves slot j as it was.
                        if (nometa == 0)
                        {
                            Encoding texten = Encoding.UTF8;

                            for (int i = 0; i < property_inst.Len; i++)
                            {
                                stb = texten.GetString(property_inst.Value, i, 1);

                                if (stb == "x")
                                {
                                    if (readone == 0)
                                    {
                                        readone = 1;
                                    }
                                    else
                                    {
                                        globals.loading = 1;
                                        readone = 0;
                                        // As in LoadFile, equation 9 ends on cy; its stripes
                                        // came before j.
                                        if (eqn != 9) { temp2 = Convert.ToInt32(wrt); }
                                        else { globals.cy = Convert.ToSingle(wrt); }
                                        i = property_inst.Len;

                                        // Each value read so far went through the shared view
                                        // fields and is copied here into slot j; those fields are
                                        // overwritten by the blend below.
                                        stitch_stripes[j] = temp2;

                                        stitch_x[j] = xcenter;
                                        stitch_y[j] = ycenter;

                                        stitch_xd[j] = xcenterd;
                                        stitch_yd[j] = ycenterd;

                                        globals.stitch_xq[j] = globals.xcenterq;
                                        globals.stitch_yq[j] = globals.ycenterq;

                                        stitch_xa[j] = xcentera;
                                        stitch_ya[j] = ycentera;

                                        stitch_r[j] = xrange;
                                        stitch_iter[j] = escape_iter;
                                        stitch_equation[j] = eqn;
                                        stitch_power[j] = npower;
                                        stitch_bright[j] = brighten;
                                        stitch_contrast[j] = contrast;
                                        stitch_color[j] = colpal;
                                        stitch_escape_vs[j] = escape_value_sq;

                                        globals.loading = 0;
                                    }
                                }
                                else if (stb == "y")
                                {
                                    aprec = wrt.Length;
                                    xcentera = BigRat.StringToBigRat(wrt, aprec);
                                    globals.xcenterq = Quadruple.FromString(wrt);
                                    globals.xcentert = BigRat.StringToTriple(wrt);
                                    xcenterd = Convert.ToDouble(wrt);
                                    xcenter = Convert.ToSingle(xcenterd);

                                    wrt = "";
                                }
                                else if (stb == "r")
                                {
                                    aprec = wrt.Length;
                                    ycentera = BigRat.StringToBigRat(wrt, aprec);
                                    globals.ycenterq = Quadruple.FromString(wrt);
                                    globals.ycentert = BigRat.StringToTriple(wrt);
                                    ycenterd = Convert.ToDouble(wrt);
                                    ycenter = Convert.ToSingle(ycenterd);

                                    wrt = "";
                                }
                                else if (stb == "m")
                                {
                                    xrange = Convert.ToSingle(wrt);
                                    wrt = "";
                                }
                                else if (stb == "i")
                                {
                                    escape_iter = Convert.ToUInt32(wrt);
                                    wrt = "";
                                }
                                else if (stb == "e")
                                {
                                    escape_value_sq = Convert.ToUInt16(wrt);
                                    wrt = "";
                                }
                                else if (stb == "p")
                                {
                                    eqn = Convert.ToInt16(wrt);
                                    wrt = "";
                                }
                                else if (stb == "b")
                                {
                                    if (eqn != 5)
                                    {
                                        npower = Convert.ToSingle(wrt);
                                        wrt = "";
                                    }
                                    else
                                    {
                                        int j1 = 0;
                                        string j2;
                                        string j3 = "";

                                        for (int j3123 = 0; j3123 < wrt.Length; j3123++)
                                        {
                                            j2 = wrt.Substring(j3123, 1);

                                            if (j2 != ",")
                                            {
                                                j3 = j3 + j2;
                                            }
                                            else
                                            {
                                                polynomial[j1] = Convert.ToSingle(j3);
                                                j3 = "";
                                                j1++;
                                            }
                                        }
                                        polynomial[3] = Convert.ToSingle(j3);

                                        globals.polynomial = polynomial;

                                        wrt = "";
                                    }
                                }
                                else if (stb == "n")
                                {
                                    brighten = Convert.ToSingle(wrt);
                                    wrt = "";
                                }
                                else if (stb == "c")
                                {
                                    // Unlike LoadFile, contrast keeps the raw slider value here;
                                    // the blend is converted to the contrast factor only after
                                    // mixing.
                                    trackContrast.Value = Convert.ToInt32(wrt);
                                    contrast = Convert.ToDouble(wrt);
                                    wrt = "";
                                }
                                else if (stb == "s")
                                {
                                    colpal = Convert.ToInt32(wrt);
                                    wrt = "";
                                }
                                else if (stb == "j")
                                {
                                    // Only the stripes flag is kept here; the checkbox is set
                                    // later from stitch_stripes.
                                    temp2 = Convert.ToInt32(wrt);
                                    wrt = "";
                                }
                                else if (stb == "k")
                                {
                                    globals.cx = Convert.ToSingle(wrt);
                                    wrt = "";
                                }
                                else
                                {
                                    wrt = wrt + stb;
                                }
                                if (usecont == 1)
                                { i++; }
                            }
                        }
                    }
                    // Frames in the pair count both ends: 4 seconds at 25 fps gives 101 frames,
                    // numbered 0 to 100. Convert.ToInt32 rounds half to even.
                    totalframes = Convert.ToInt32(globals.timebetween[keyframe] * globals.fps) + 1;
                    // Twice the rounded number of decades between the two ranges sets how many
                    // brightness anchors split the pair. A ratio of 1e6 gives 12, and with 101
                    // frames that makes subframeint 8. Under half a decade rounds to 0, so anchors
                    // is either 0 or at least 2.
                    int anchors = 2 * Convert.ToInt32(Math.Abs(Math.Log10(stitch_r[0] / stitch_r[1])));
                    if (anchors > 1)
                    {
                        subframeint = totalframes / anchors;
                    }
                    else
                    {
                        subframeint = 0;
                    }

                    // The first anchor is frame subframeint.
                    subframe = subframeint;
                }
                // mixing runs from 0 at frame 0 to 1 at the end frame. mixing2 is its cosine ease,
                // (1 - cos(pi t))/2, and is used for the palette blend whatever the linker is.
                globals.mixing = (Quadruple)(frame) / (Quadruple)(totalframes - 1);
                globals.mixing2 = -(Quadruple.Cos((globals.mixing) * Quadruple.Pi) - 1) / 2;

                // The pair's linker reshapes mixing: 0 is a cosine ease, 2 the curve 2t^2 - t^3, 3
                // its mirror 1 - f(1 - t), and any other value leaves it linear. At t = 0.5 these
                // give 0.5, 0.375 and 0.625.
                if (globals.linkers[keyframe] == 0)
                {
                    globals.mixing = -(Quadruple.Cos((globals.mixing) * Quadruple.Pi) - 1) / 2;
                }
                else if (globals.linkers[keyframe] == 2)
                {
                    globals.mixing = 2 * (globals.mixing) * (globals.mixing) - (globals.mixing) * (globals.mixing) * (globals.mixing);
                }
                else if (globals.linkers[keyframe] == 3)
                {
                    globals.mixing = 1 - globals.mixing;
                    globals.mixing = 2 * (globals.mixing) * (globals.mixing) - (globals.mixing) * (globals.mixing) * (globals.mixing);
                    globals.mixing = 1 - globals.mixing;
                }

                // The range moves geometrically, r0^(1-m) * r1^m. From 3 to 3e-6, m = 0.5 gives
                // 3e-3, so equal steps of m zoom by equal factors.
                xrange = stitch_r[0] * (float)Math.Pow(stitch_r[1], (double)globals.mixing) / (float)Math.Pow((double)stitch_r[0], (double)globals.mixing);
                // Frame 0 seeds the range pair that the anchor frames shift along.
                if (frame == 0)
                {
                    stitch_range_kf[1] = xrange;
                }
                if (frame == subframe)
                {
                    stitch_range_kf[0] = stitch_range_kf[1];
                    stitch_range_kf[1] = xrange;
                }

                // When the ranges differ by more than 10%, the centre moves in step with the
                // linear range rather than with time. In the zoom above, m = 0.5 gives (3e-3 -
                // 3)/(3e-6 - 3), about 0.999, so the centre is nearly at its target while the zoom
                // continues. Near-equal ranges would make that denominator tiny, so plain mixing
                // is used for them.
                if ((stitch_r[0] / stitch_r[1] > 1.1) | (stitch_r[0] / stitch_r[1] < 0.9))
                {
                    globals.mixinglog = (Quadruple)(((double)xrange - (double)(stitch_r[0])) / ((double)(stitch_r[1]) - (double)(stitch_r[0])));
                }
                else
                {
                    globals.mixinglog = globals.mixing;
                }

                // Brightness and minimum value for frames between the ends. Without anchors they
                // are a straight blend of the end values in slots 0 and 1; with anchors, a blend
                // of the segment anchors in slots 3 and 4. End and anchor frames leave slot 2
                // unchanged.
                if (subframeint == 0)
                {
                    if (frame != 0)
                    {
                        if (frame != totalframes - 1)
                        {
                            brightness_override[2] = brightness_override[1] * (float)(double)globals.mixing + brightness_override[0] * (1 - (float)(double)globals.mixing);
                            minvalue_override[2] = minvalue_override[1] * (float)(double)globals.mixing + minvalue_override[0] * (1 - (float)(double)globals.mixing);
                        }
                    }
                }
                else if (frame != 0)
                {
                    if (frame != subframe)
                    {
                        if (frame != totalframes - 1)
                        {
                            if ((stitch_range_kf[0] / stitch_range_kf[1] < 1.1) & (stitch_range_kf[0] / stitch_range_kf[1] > 0.9))
                            {
                                // If the segment's two ranges are within 10%, the position is the
                                // frame's place within the segment. Otherwise it is how far log10
                                // of the current range lies between the segment's two anchor
                                // ranges, so brightness follows the zoom depth.
                                globals.mixing3 = (Quadruple)((double)((float)(frame - subframe + subframeint) / (float)(subframeint)));
                            }
                            else
                            {
                                globals.mixing3 = (Quadruple)((Math.Log10((double)xrange) - Math.Log10((double)(stitch_range_kf[0]))) / (Math.Log10((double)(stitch_range_kf[1])) - Math.Log10((double)(stitch_range_kf[0]))));
                            }

                            brightness_override[2] = brightness_override[4] * (float)(double)globals.mixing3 + brightness_override[3] * (1 - (float)(double)globals.mixing3);
                            minvalue_override[2] = minvalue_override[4] * (float)(double)globals.mixing3 + minvalue_override[3] * (1 - (float)(double)globals.mixing3);
                        }
                    }
                }

                // The centre is blended in Quadruple, and the double, Triple and float copies are
                // all derived from it, so Triple carries only double precision here.
                globals.xcenterq = globals.stitch_xq[1] * globals.mixinglog + globals.stitch_xq[0] * (1 - globals.mixinglog);
                globals.ycenterq = globals.stitch_yq[1] * globals.mixinglog + globals.stitch_yq[0] * (1 - globals.mixinglog);

                xcenterd = (double)globals.xcenterq;
                ycenterd = (double)globals.ycenterq;

                globals.xcentert = ((Triple.Trip)xcenterd);
                globals.ycentert = ((Triple.Trip)ycenterd);

                xcenter = (float)xcenterd;
                ycenter = (float)ycenterd;

                // aprec is the digit count needed to tell pixels apart at this centre. With x =
                // -0.75, range 3e-6 and 1000 pixels, each pixel is 3e-9, and log10(2.5e8) = 8.4
                // gives 9.
                double px = xrange / globals.xres;
                aprec = (int)(Math.Log10(Math.Abs(xcenterd) / px)) + 1;

                // BigRat centres are mixed with integer weights scaled by 10000, so mixinglog 0.25
                // gives weights 2500 and 7500. The sum is scaled back by dividing its n field by
                // 10000.
                xcentera = BigRat.Add(BigRat.MultiplyByInt(stitch_xa[1], (int)(globals.mixinglog * 10000)), BigRat.MultiplyByInt(stitch_xa[0], (int)(((Quadruple)1 - globals.mixinglog) * 10000)));
                xcentera.n = xcentera.n / 10000;

                ycentera = BigRat.Add(BigRat.MultiplyByInt(stitch_ya[1], (int)(globals.mixinglog * 10000)), BigRat.MultiplyByInt(stitch_ya[0], (int)(((Quadruple)1 - globals.mixinglog) * 10000)));
                ycentera.n = ycentera.n / 10000;

                // Iterations, escape value, power, brightness and contrast blend linearly by the
                // shaped mixing. The equation number is rounded, so two different equations switch
                // near the middle of the pair: 0 and 1 give 0 up to 0.5 (half rounds to even) and
                // 1 after.
                escape_iter = Convert.ToUInt32(stitch_iter[1] * (double)globals.mixing + stitch_iter[0] * (1.0 - (double)globals.mixing));
                equation = Convert.ToUInt16(stitch_equation[1] * (double)globals.mixing + stitch_equation[0] * (1.0 - (double)globals.mixing));
                power = stitch_power[1] * (float)(double)globals.mixing + stitch_power[0] * (1.0f - (float)(double)globals.mixing);
                brighten = stitch_bright[1] * (float)(double)globals.mixing + stitch_bright[0] * (1.0f - (float)(double)globals.mixing);
                contrast = stitch_contrast[1] * (float)(double)globals.mixing + stitch_contrast[0] * (1.0f - (float)(double)globals.mixing);

                // Frame 0 builds the start palette into the A tables, and the end frame builds the
                // end palette into the B tables. Both are drawn first, so A and B are ready for
                // every frame between, where C is their cosine-eased blend of channels 0 to 2.
                if (frame == 0)
                {
                    colpal = stitch_color[0];
                    colorpalette();
                    Array.Copy(colarr2, colarr2A, colarr2.Length);
                    Array.Copy(colarr3, colarr3A, colarr3.Length);
                    if (stitch_stripes[0] == 1)
                    {
                        checkBoxStripes.Checked = true;
                    }
                    else
                    {
                        checkBoxStripes.Checked = false;
                    }
                }
                else if (frame == (totalframes - 1))
                {
                    colpal = stitch_color[1];
                    colorpalette();
                    Array.Copy(colarr2, colarr2B, colarr2.Length);
                    Array.Copy(colarr3, colarr3B, colarr3.Length);
                    if (stitch_stripes[1] == 1)
                    {
                        checkBoxStripes.Checked = true;
                    }
                    else
                    {
                        checkBoxStripes.Checked = false;
                    }
                    // If start and end share centre and range, no new plot is needed: doreplot
                    // goes false and the end brightness is scaled from the start by the ratio of
                    // the two brightness values. Stitch sets doreplot only here, so the choice
                    // holds for the frames between and for the next pair's frame 0.
                    if ((globals.stitch_yq[0] == globals.stitch_yq[1]) & (globals.stitch_xq[0] == globals.stitch_xq[1]) & (stitch_r[0] == stitch_r[1]))
                    {
                        doreplot = false;
                    }
                    else
                    {
                        doreplot = true;
                    }

                    if (!doreplot)
                    {
                        brightness_override[1] = brightness_override[0] * stitch_bright[1] / stitch_bright[0];
                    }
                }
                else
                {
                    for (int i3 = 0; i3 < 3; i3++)
                    {
                        for (int j3 = 0; j3 < 7671; j3++)
                        {
                            colarr2C[j3, i3] = (byte)(colarr2B[j3, i3] * (double)globals.mixing2 + colarr2A[j3, i3] * (1.0 - (double)globals.mixing2));
                            colarr3C[j3, i3] = (byte)(colarr3B[j3, i3] * (double)globals.mixing2 + colarr3A[j3, i3] * (1.0 - (double)globals.mixing2));
                        }
                    }

                    // When only one end has stripes, the box is forced on and the second table
                    // fades between its own blend and colarr2C. It fades toward colarr2C when the
                    // start has stripes, and away from it when the end has.
                    if (stitch_stripes[0] + stitch_stripes[1] == 1)
                    {
                        checkBoxStripes.Checked = true;
                        if (stitch_stripes[0] == 1)
                        {
                            for (int i3 = 0; i3 < 3; i3++)
                            {
                                for (int j3 = 0; j3 < 7671; j3++)
                                {
                                    colarr3C[j3, i3] = (byte)(colarr2C[j3, i3] * (double)globals.mixing2 + colarr3C[j3, i3] * (1.0 - (double)globals.mixing2));
                                }
                            }
                        }
                        else
                        {
                            for (int i3 = 0; i3 < 3; i3++)
                            {
                                for (int j3 = 0; j3 < 7671; j3++)
                                {
                                    colarr3C[j3, i3] = (byte)(colarr3C[j3, i3] * (double)globals.mixing2 + colarr2C[j3, i3] * (1.0 - (double)globals.mixing2));
                                }
                            }
                        }
                    }
                }

                escape_value_sq = Convert.ToUInt16(stitch_escape_vs[1] * (double)globals.mixing + stitch_escape_vs[0] * (1.0 - (double)globals.mixing));
                // Precision modes below 4 show the Quadruple centre in the text boxes; higher
                // modes show the BigRat centre.
                if (prec < 4)
                {
                    textX.Text = Convert.ToString(globals.xcenterq);
                    textY.Text = Convert.ToString(globals.ycenterq);
                }
                else
                {
                    textX.Text = BigRat.ToString(xcentera); 
                    textY.Text = BigRat.ToString(ycentera);
                }

                textR.Text = Convert.ToString(xrange);
                textIter.Text = Convert.ToString(escape_iter);
                comboEquation.SelectedIndex = equation;
                textN.Text = Convert.ToString(power);
                textBright.Text = Convert.ToString(brighten);
                // The slider takes the blended raw value before contrast is turned into the factor
                // 1/(0.09v + 1); swapping these two lines would feed the factor to the slider.
                trackContrast.Value = Convert.ToInt32(contrast);
                contrast = 1 / (0.09 * contrast + 1);

                // stitchme for the frame about to be drawn is 3 for frames between and 2 for the
                // end frame. Anchor frames keep 5, and frame 0 keeps the value it already had.
                if ((frame > 0) & (frame != subframe))
                {
                    globals.stitchme = 3;
                }
                if (frame == (totalframes - 1))
                {
                    globals.stitchme = 2;
                }

                if (doreplot)
                {
                    // Form.ActiveForm is passed as the sender, with null event args.
                    PlotMe_Click(Form.ActiveForm, null);
                }
                else
                {
                    // Instead of a full plot, threadfinish is set to threads, plotting is set to
                    // 3, and timerPlot takes over after 10 ms.
                    threadfinish = threads;
                    plotting = 3;
                    timerPlot.Interval = 10;
                    timerPlot.Start();
                }
                // Records the frame now being drawn; the next call uses it to name that frame's
                // file and to detect the end of the pair.
                pframe = frame;
            }
            else
            {
                // All pairs are done: stitchme 0 ends the run and the progress window is hidden.
                globals.stitchme = 0;
                pfrm.Hide();
            }
        }
        private void MainForm_DragEnter(object sender, DragEventArgs e)
        {
            // file drop only
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // Only file drops get the copy effect; other data leaves the effect unchanged.
                e.Effect = DragDropEffects.Copy;
            }
        }

    }
}
