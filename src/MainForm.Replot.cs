/*
 * Turns the per-pixel counts in bgarr into a finished image once a plot ends. finalplot can first
 * shrink a supersampled count grid by averaging 2×2 blocks. It then hands off to replot, or to
 * replot_colmix when stitchme is 3 or more, and afterwards returns the buttons to their idle state
 * and zeroes the position and box fields. replot maps each count through brightness, a contrast
 * curve and a compression curve to a palette level, then looks up colours in colarr2 or colarr3
 * using the colarrlo/colarrhi row tables. Each pass splits the columns among threads workers that
 * all write into one byte buffer, and the calling thread polls thread_done until they finish
 * before copying that buffer into a locked bitmap.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace Fractal
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Finishes a plot. It shrinks the count grid when supersampling applies, renders it, and
        /// only then puts the form back in its idle state, so the idle controls come back after the
        /// image is in place.
        /// </summary>
        private void finalplot()
        {
            // The shrink runs only for a fresh plot (stitchme 0) or a forced replot. Otherwise
            // bgarr is rendered at its current size.
            if (globals.supersample && (globals.stitchme == 0 || doreplot))
            {
                // Halving first makes winsizex and winsizey the target size, which both the
                // averaging loops and every pass in replot then use. An odd size loses its last
                // source column or row: 801 becomes 400, so source column 800 is never read.
                winsizex = (ushort)((int)winsizex / 2);
                winsizey = (ushort)((int)winsizey / 2);
                for (short x = 0; x < (int)winsizex; x = (short)(x + 1))
                {
                    for (short y = 0; y < (int)winsizey; y = (short)(y + 1))
                    {
                        // Each output cell is the mean of its 2×2 source block, truncated by
                        // integer division: 10, 20, 30 and 41 sum to 101 and give 25. Writing in
                        // place works with this loop order. For x ≥ 1 the sources sit in columns
                        // 2x and 2x+1, past any column written so far. For x = 0 they sit in rows
                        // 2y and 2y+1, at or past the row being written. Cells outside the new
                        // size keep their old values.
                        bgarr[x, y] = (bgarr[(int)x * 2, (int)y * 2] + bgarr[(int)x * 2 + 1, (int)y * 2] + bgarr[(int)x * 2 + 1, (int)y * 2 + 1] + bgarr[(int)x * 2, (int)y * 2 + 1]) / 4u;
                    }
                }
            }
            // A stitchme of 3 or more sends rendering to replot_colmix instead of replot. The
            // shrink above applies to both.
            if (globals.stitchme >= 3)
            {
                replot_colmix();
            }
            else
            {
                // replot is declared async but contains no await, so it runs to completion on this
                // thread before the resets below execute.
                replot();
            }
            // Clears the cancel request, swaps the Cancel button back out for the plot button, and
            // zeroes xp, yp and the four box edges ready for the next plot.
            cancel_all = 0;
            buttonCancel.Visible = false;
            buttonCancel.Enabled = false;
            PlotMe.Visible = true;
            PlotMe.Enabled = true;
            xp = 0;
            yp = 0;
            box_right = 0;
            box_bottom = 0;
            box_left = 0;
            box_top = 0;
        }

        /// <summary>
        /// Renders bgarr in up to two passes. The first is a 16-bit-per-channel pass saved to a
        /// file when deepcolor is set. The second is a screen pass: a 32-bit ARGB pass when cmyk is
        /// off, or, when cmyk is on and the readiness check passes, a four-channel pass. Every
        /// worker reads bgarr, minval, bscl, contrast, colpal and the palette tables without locks
        /// while a pass runs.
        /// </summary>
        private async void replot()
        {
            // The threads term compares the field with itself and is always true, so only
            // globals.deepcolor decides whether the 48-bit pass runs.
            if (globals.deepcolor && (int)threads == (int)threads)
            {
                plotting = 1;
                // Convert.ToSingle parses the brightness text with the current culture and throws
                // on text that is not a number, which ends the pass before any thread starts. bscl
                // is the per-count scale every worker uses to turn counts into levels.
                brighten = Convert.ToSingle(textBright.Text) * 4.5f;
                bscl = brighten * bscl2 * 10f;
                // coef makes a level of 5500 map to itself for any contrast, since coef ×
                // 5500^contrast = 5500. With contrast 0.5, coef is about 74.16, so a level of 100
                // becomes 74.16 × 10 ≈ 741.6.
                float coef = (float)Math.Pow(5500.0, 1.0 - contrast);
                thread_done[0] = 0;
                pictureBox1.Image = null;
                pictureBox1.BackgroundImage = null;
                // Format48bppRgb stores 6 bytes per pixel: a 16-bit little-endian value for blue,
                // then green, then red.
                Bitmap image = new Bitmap((int)winsizex, (int)winsizey, PixelFormat.Format48bppRgb);
                BitmapData bits = image.LockBits(new Rectangle(0, 0, (int)winsizex, (int)winsizey), ImageLockMode.ReadWrite, image.PixelFormat);
                // Stride can exceed 6 × winsizex because GDI+ pads each row to a multiple of four
                // bytes. The offsets below therefore use row × Stride rather than row × width.
                int length = bits.Stride * (int)winsizey;
                byte[] pixels = new byte[length];
                IntPtr scan = bits.Scan0;
                // Seeding the buffer from the bitmap keeps the row padding bytes. Every pixel byte
                // in columns 0 to winsizex − 1 is then overwritten by one of the workers.
                Marshal.Copy(scan, pixels, 0, pixels.Length);
                // stripes changes only the palette choice. Both branches split the columns the
                // same way, but this one alternates between the colarr2 and colarr3 tables
                // depending on the count.
                if (stripes)
                {
                    List<Thread> procs = new List<Thread>((int)threads);
                    for (int proc = 0; proc < (int)threads; proc++)
                    {
                        // The delegate captures variables, and a for-loop variable is one variable
                        // shared across iterations. Capturing proc directly could let a thread see
                        // a later or the final value, so each thread gets its own copy.
                        int proc2 = proc;
                        // Cleared before any thread starts, so the wait below cannot count a slot
                        // still set to 1 by an earlier pass.
                        thread_done[proc2] = 0;
                        procs.Add(new Thread(delegate ()
                        {
                            // Per-thread scratch for the high and low bytes of red, green and
                            // blue, at indexes 0, 1 and 2. Keeping them local stops threads from
                            // overwriting each other's colour between computing and storing it.
                            byte[] low = new byte[3];
                            byte[] high = new byte[3];
                            uint count = 0u;
                            // Each thread gets the column band [span × proc2, span × (proc2 + 1)),
                            // cut off at winsizex. The +1 covers widths not divisible by threads:
                            // 800 columns over 3 threads gives span 267 and bands 0–266, 267–533
                            // and 534–799. With 8 columns over 4 threads span is 3, and the last
                            // band starts at 9, so that thread writes nothing but still reports
                            // done.
                            int span = winsizex / (int)threads + 1;
                            short start = (short)(span * proc2);
                            int end = span * (proc2 + 1);
                            for (short row = 0; row < (int)winsizey; row = (short)(row + 1))
                            {
                                int rowOffset = (int)row * bits.Stride;
                                // Cuts the band end back to the bitmap width. After the first row
                                // this has no further effect.
                                if (end > (int)winsizex)
                                {
                                    end = (int)winsizex;
                                }
                                for (short col = start; col < end; col = (short)(col + 1))
                                {
                                    int colOffset = (int)col * 6;
                                    // bgarr is indexed [column, row].
                                    count = bgarr[col, row];
                                    if (count > 0u)
                                    {
                                        // count − minval is unsigned, but the cast to int turns it
                                        // back into a signed difference. Counts below minval
                                        // therefore give a negative product, which is clamped to 1
                                        // next. For example, count 1200, minval 200 and bscl 0.5
                                        // give 1000 × 0.5 + 1 = 501, while count 150 gives −50 ×
                                        // 0.5 + 1 = −24, clamped to 1.
                                        float level = (int)(count - minval) * bscl + 1f;
                                        if (level < 1f)
                                        {
                                            level = 1f;
                                        }
                                        // Power curve around the fixed point 5500 set up by coef.
                                        // With contrast below 1 it lifts levels under 5500 and
                                        // lowers those above. The second clamp keeps the level at
                                        // 1 or more.
                                        level = coef * (float)Math.Pow((double)level, contrast);
                                        if (level < 1f)
                                        {
                                            level = 1f;
                                        }
                                        // For palettes numbered below 14, levels above 5110 are
                                        // compressed with a 0.8 power, so they approach the white
                                        // cut more slowly: 6110 becomes 5110 + 1000^0.8 ≈ 5361.2.
                                        // Other palettes skip this and reach 7670 sooner.
                                        if (level > 5110f & colpal < 14)
                                        {
                                            level = (float)Math.Pow((double)(level - 5110f), 0.8) + 5110f;
                                        }
                                        bool primary = true;
                                        int index = (int)level;
                                        // The two sides match when count / 1000 is even. Counts
                                        // 0–999, 2000–2999 and so on therefore use the colarr3
                                        // tables, and 1000–1999, 3000–3999 and so on use colarr2.
                                        // For example, 1500 gives 0 against 1 (primary), and 2500
                                        // gives 2 against 2 (secondary).
                                        if (count / 2000u * 2u == count / 1000u)
                                        {
                                            primary = false;
                                        }
                                        // Levels of 7670 and above become full white, 0xFFFF in
                                        // every channel. Below that, index is used to read the row
                                        // tables.
                                        if (index < 7670)
                                        {
                                            if (primary)
                                            {
                                                // colarrlo and colarrhi give, for this level and
                                                // channel, a lower and an upper palette row, and
                                                // frac places the level between them. The two 8-bit
                                                // entries are then blended into a 16-bit value. For
                                                // example, level 100.3 with rows 100 and 101 holding
                                                // 40 and 41 gives frac 0.3 and mixed = 0.7 × 10240 +
                                                // 0.3 × 10496 ≈ 10316.
                                                float frac = (level - colarrlo[index, 0]) / (colarrhi[index, 0] - colarrlo[index, 0]);
                                                int mixed = (int)((1f - frac) * ((int)colarr2[colarrlo[index, 0], 0] * 256) + frac * (float)((int)colarr2[colarrhi[index, 0], 0] * 256));
                                                // Splits the 16-bit value into a high and a low
                                                // byte: 10316 gives high 40 and low 76.
                                                high[0] = (byte)(mixed / 256);
                                                low[0] = (byte)(mixed - 256 * (int)high[0]);
                                                frac = (level - colarrlo[index, 1]) / (colarrhi[index, 1] - colarrlo[index, 1]);
                                                mixed = (int)((1f - frac) * ((int)colarr2[colarrlo[index, 1], 1] * 256) + frac * (float)((int)colarr2[colarrhi[index, 1], 1] * 256));
                                                high[1] = (byte)(mixed / 256);
                                                low[1] = (byte)(mixed - 256 * (int)high[1]);
                                                frac = (level - colarrlo[index, 2]) / (colarrhi[index, 2] - colarrlo[index, 2]);
                                                mixed = (int)((1f - frac) * ((int)colarr2[colarrlo[index, 2], 2] * 256) + frac * (float)((int)colarr2[colarrhi[index, 2], 2] * 256));
                                                high[2] = (byte)(mixed / 256);
                                                low[2] = (byte)(mixed - 256 * (int)high[2]);
                                            }
                                            else
                                            {
                                                // Same blend, using the secondary row tables and
                                                // colarr3 for counts whose count / 1000 is even.
                                                float frac = (level - colarrlo3[index, 0]) / (colarrhi3[index, 0] - colarrlo3[index, 0]);
                                                int mixed = (int)((1f - frac) * ((int)colarr3[colarrlo3[index, 0], 0] * 256) + frac * (float)((int)colarr3[colarrhi3[index, 0], 0] * 256));
                                                high[0] = (byte)(mixed / 256);
                                                low[0] = (byte)(mixed - 256 * (int)high[0]);
                                                frac = (level - colarrlo3[index, 1]) / (colarrhi3[index, 1] - colarrlo3[index, 1]);
                                                mixed = (int)((1f - frac) * ((int)colarr3[colarrlo3[index, 1], 1] * 256) + frac * (float)((int)colarr3[colarrhi3[index, 1], 1] * 256));
                                                high[1] = (byte)(mixed / 256);
                                                low[1] = (byte)(mixed - 256 * (int)high[1]);
                                                frac = (level - colarrlo3[index, 2]) / (colarrhi3[index, 2] - colarrlo3[index, 2]);
                                                mixed = (int)((1f - frac) * ((int)colarr3[colarrlo3[index, 2], 2] * 256) + frac * (float)((int)colarr3[colarrhi3[index, 2], 2] * 256));
                                                high[2] = (byte)(mixed / 256);
                                                low[2] = (byte)(mixed - 256 * (int)high[2]);
                                            }
                                        }
                                        else
                                        {
                                            // Levels beyond the tables saturate to white instead
                                            // of being interpolated.
                                            high[0] = byte.MaxValue;
                                            high[1] = byte.MaxValue;
                                            high[2] = byte.MaxValue;
                                            low[0] = byte.MaxValue;
                                            low[1] = byte.MaxValue;
                                            low[2] = byte.MaxValue;
                                        }
                                    }
                                    else
                                    {
                                        // Zero counts render as black in all three channels.
                                        high[0] = 0;
                                        high[1] = 0;
                                        high[2] = 0;
                                        low[0] = 0;
                                        low[1] = 0;
                                        low[2] = 0;
                                    }
                                    // Matches the 48-bit layout: blue (channel 2) in bytes 0–1,
                                    // green in 2–3 and red (channel 0) in 4–5, low byte first in
                                    // each pair.
                                    pixels[rowOffset + colOffset + 1] = high[2];
                                    pixels[rowOffset + colOffset + 3] = high[1];
                                    pixels[rowOffset + colOffset + 5] = high[0];
                                    pixels[rowOffset + colOffset] = low[2];
                                    pixels[rowOffset + colOffset + 2] = low[1];
                                    pixels[rowOffset + colOffset + 4] = low[0];
                                }
                            }
                            // In program order the band's pixels are all written before this
                            // thread's slot is marked, which is what lets the waiting loop move
                            // on.
                            Interlocked.Increment(ref threadfinish);
                            thread_done[proc2] = 1;
                        }));
                    }
                    // All threads are created before any of them starts. Each owns a separate
                    // column band, so no two threads write the same pixel bytes.
                    foreach (Thread thread in procs)
                    {
                        thread.Start();
                    }
                }
                else
                {
                    // Same band split and level mapping as above, but every pixel uses the colarr2
                    // tables whatever its count.
                    List<Thread> procs = new List<Thread>((int)threads);
                    for (int proc = 0; proc < (int)threads; proc++)
                    {
                        int proc2 = proc;
                        thread_done[proc2] = 0;
                        procs.Add(new Thread(delegate ()
                        {
                            byte[] low = new byte[3];
                            byte[] high = new byte[3];
                            uint count = 0u;
                            int span = winsizex / (int)threads + 1;
                            short start = (short)(span * proc2);
                            int end = span * (proc2 + 1);
                            for (short row = 0; row < (int)winsizey; row = (short)(row + 1))
                            {
                                int rowOffset = (int)row * bits.Stride;
                                if (end > (int)winsizex)
                                {
                                    end = (int)winsizex;
                                }
                                for (short col = start; col < end; col = (short)(col + 1))
                                {
                                    int colOffset = (int)col * 6;
                                    count = bgarr[col, row];
                                    if (count > 0u)
                                    {
                                        float level = (int)(count - minval) * bscl + 1f;
                                        if (level < 1f)
                                        {
                                            level = 1f;
                                        }
                                        level = coef * (float)Math.Pow((double)level, contrast);
                                        if (level < 1f)
                                        {
                                            level = 1f;
                                        }
                                        if (level > 5110f & colpal < 14)
                                        {
                                            level = (float)Math.Pow((double)(level - 5110f), 0.8) + 5110f;
                                        }
                                        // With no primary/secondary choice here, index goes
                                        // straight to the colarr2 row tables.
                                        int index = (int)level;
                                        if (index < 7670)
                                        {
                                            float frac = (level - colarrlo[index, 0]) / (colarrhi[index, 0] - colarrlo[index, 0]);
                                            int mixed = (int)((1f - frac) * ((int)colarr2[colarrlo[index, 0], 0] * 256) + frac * (float)((int)colarr2[colarrhi[index, 0], 0] * 256));
                                            high[0] = (byte)(mixed / 256);
                                            low[0] = (byte)(mixed - 256 * (int)high[0]);
                                            frac = (level - colarrlo[index, 1]) / (colarrhi[index, 1] - colarrlo[index, 1]);
                                            mixed = (int)((1f - frac) * ((int)colarr2[colarrlo[index, 1], 1] * 256) + frac * (float)((int)colarr2[colarrhi[index, 1], 1] * 256));
                                            high[1] = (byte)(mixed / 256);
                                            low[1] = (byte)(mixed - 256 * (int)high[1]);
                                            frac = (level - colarrlo[index, 2]) / (colarrhi[index, 2] - colarrlo[index, 2]);
                                            mixed = (int)((1f - frac) * ((int)colarr2[colarrlo[index, 2], 2] * 256) + frac * (float)((int)colarr2[colarrhi[index, 2], 2] * 256));
                                            high[2] = (byte)(mixed / 256);
                                            low[2] = (byte)(mixed - 256 * (int)high[2]);
                                        }
                                        else
                                        {
                                            high[0] = byte.MaxValue;
                                            high[1] = byte.MaxValue;
                                            high[2] = byte.MaxValue;
                                            low[0] = byte.MaxValue;
                                            low[1] = byte.MaxValue;
                                            low[2] = byte.MaxValue;
                                        }
                                    }
                                    else
                                    {
                                        high[0] = 0;
                                        high[1] = 0;
                                        high[2] = 0;
                                        low[0] = 0;
                                        low[1] = 0;
                                        low[2] = 0;
                                    }
                                    pixels[rowOffset + colOffset + 1] = high[2];
                                    pixels[rowOffset + colOffset + 3] = high[1];
                                    pixels[rowOffset + colOffset + 5] = high[0];
                                    pixels[rowOffset + colOffset] = low[2];
                                    pixels[rowOffset + colOffset + 2] = low[1];
                                    pixels[rowOffset + colOffset + 4] = low[0];
                                }
                            }
                            Interlocked.Increment(ref threadfinish);
                            thread_done[proc2] = 1;
                        }));
                    }
                    foreach (Thread thread in procs)
                    {
                        thread.Start();
                    }
                }
                // Blocks the calling thread until every worker has set its thread_done slot to
                // 1. Only those slots are polled here, not the threadfinish counter. The buffer is
                // copied into the bitmap only after this, so no band is copied half-written.
                // thread_done needs at least threads entries.
                int finished = 0;
                while (finished < (int)threads)
                {
                    finished = 0;
                    temp2 = 0;
                    while (temp2 < (int)threads)
                    {
                        finished += (int)thread_done[temp2];
                        temp2++;
                    }
                }
                // Copies the finished buffer back into the locked bitmap memory. UnlockBits then
                // commits it to the image.
                Marshal.Copy(pixels, 0, scan, length);
                image.UnlockBits(bits);
                // The 48-bit image goes only to this file, which is resolved against the current
                // working directory. It is never shown; the screen image comes from a later pass.
                image.Save("deepcolor.png");
                image.Dispose();
                pictureBox1.Image = null;
            }
            // Screen pass. It runs whenever cmyk is off, whether or not the 48-bit pass ran.
            if (!globals.cmyk)
            {
                // Always true, because the threads term compares the field with itself.
                if ((int)threads == (int)threads)
                {
                    plotting = 1;
                    // Only slot 0 is cleared here. The loops below clear each slot before its
                    // thread starts.
                    thread_done[0] = 0;
                    brighten = Convert.ToSingle(textBright.Text) * 4.5f;
                    bscl = brighten * bscl2 * 10f;
                    // Dither is read once into a local, so every worker in this pass uses the same
                    // setting.
                    bool dither = globals.dither;
                    float coef = (float)Math.Pow(5500.0, 1.0 - contrast);
                    pictureBox1.Image = null;
                    pictureBox1.BackgroundImage = null;
                    // The two-argument Bitmap constructor gives Format32bppArgb: 4 bytes per pixel
                    // in blue, green, red, alpha order.
                    Bitmap image = new Bitmap((int)winsizex, (int)winsizey);
                    BitmapData bits = image.LockBits(new Rectangle(0, 0, (int)winsizex, (int)winsizey), ImageLockMode.ReadWrite, image.PixelFormat);
                    int length = bits.Stride * (int)winsizey;
                    byte[] pixels = new byte[length];
                    IntPtr scan = bits.Scan0;
                    Marshal.Copy(scan, pixels, 0, pixels.Length);
                    if (stripes)
                    {
                        List<Thread> procs = new List<Thread>((int)threads);
                        for (int proc = 0; proc < (int)threads; proc++)
                        {
                            int proc2 = proc;
                            thread_done[proc2] = 0;
                            procs.Add(new Thread(delegate ()
                            {
                                uint count = 0u;
                                // Each thread seeds its own Random with 1000 plus its index. The
                                // dither pattern therefore repeats exactly on replots with the
                                // same thread count and width, while changing either one moves the
                                // band boundaries and changes the pattern. A per-thread instance
                                // also means no Random object is shared between threads.
                                Random random = new Random(1000 + proc2);
                                int red = 0;
                                int green = 0;
                                int blue = 0;
                                int span = (int)winsizex / (int)threads + 1;
                                short start = (short)(span * proc2);
                                int end = span * (proc2 + 1);
                                for (short row = 0; row < (int)winsizey; row = (short)(row + 1))
                                {
                                    int rowOffset = (int)row * bits.Stride;
                                    if (end > (int)winsizex)
                                    {
                                        end = (int)winsizex;
                                    }
                                    for (short col = start; col < end; col = (short)(col + 1))
                                    {
                                        int colOffset = (int)col * 4;
                                        count = bgarr[(int)col, (int)row];
                                        // primary starts as true, so a zero count, which never
                                        // reaches the test below, reads row 0 of colarr2.
                                        bool primary = true;
                                        if (count > 0u)
                                        {
                                            float level = (int)(count - minval) * bscl + 1f;
                                            if (level < 1f)
                                            {
                                                level = 1f;
                                            }
                                            level = coef * (float)Math.Pow((double)level, contrast);
                                            if (level < 1f)
                                            {
                                                level = 1f;
                                            }
                                            if (level > 5110f & colpal < 14)
                                            {
                                                level = (float)Math.Pow((double)(level - 5110f), 0.8) + 5110f;
                                            }
                                            // The truncated level is every channel's default row.
                                            // Dithering below may move a channel to its upper row
                                            // instead.
                                            int index = (int)level;
                                            red = index;
                                            green = index;
                                            blue = index;
                                            if (count / 2000u * 2u == count / 1000u)
                                            {
                                                primary = false;
                                            }
                                            // Dithering applies only below index 7668. Above that,
                                            // or with dithering off, each channel keeps the
                                            // truncated level and is capped at 7670 next.
                                            if (dither && index < 7668)
                                            {
                                                if (primary)
                                                {
                                                    // Picks the upper row with probability (level − lo)
                                                    // / (hi − lo) and otherwise keeps the truncated
                                                    // level. For example, with lo 100, hi 102 and level
                                                    // 100.5, NextDouble() × 2 < 0.5 holds a quarter of
                                                    // the time. Red is then 102 in about 25% of pixels
                                                    // and 100 otherwise, which averages to 100.5 over an
                                                    // area.
                                                    if (random.NextDouble() * (colarrhi[index, 0] - colarrlo[index, 0]) < level - colarrlo[index, 0])
                                                    {
                                                        red = colarrhi[index, 0];
                                                    }
                                                    if (random.NextDouble() * (colarrhi[index, 1] - colarrlo[index, 1]) < level - colarrlo[index, 1])
                                                    {
                                                        green = colarrhi[index, 1];
                                                    }
                                                    if (random.NextDouble() * (colarrhi[index, 2] - colarrlo[index, 2]) < level - colarrlo[index, 2])
                                                    {
                                                        blue = colarrhi[index, 2];
                                                    }
                                                }
                                                else
                                                {
                                                    // Secondary-band counts dither against the colarr3
                                                    // row tables instead.
                                                    if (random.NextDouble() * (colarrhi3[index, 0] - colarrlo3[index, 0]) < level - colarrlo3[index, 0])
                                                    {
                                                        red = colarrhi3[index, 0];
                                                    }
                                                    if (random.NextDouble() * (colarrhi3[index, 1] - colarrlo3[index, 1]) < level - colarrlo3[index, 1])
                                                    {
                                                        green = colarrhi3[index, 1];
                                                    }
                                                    if (random.NextDouble() * (colarrhi3[index, 2] - colarrlo3[index, 2]) < level - colarrlo3[index, 2])
                                                    {
                                                        blue = colarrhi3[index, 2];
                                                    }
                                                }
                                            }
                                            // Caps rows at 7670, so colarr2 and colarr3 are read
                                            // at rows 0 to 7670.
                                            if (red > 7670)
                                            {
                                                red = 7670;
                                            }
                                            if (green > 7670)
                                            {
                                                green = 7670;
                                            }
                                            if (blue > 7670)
                                            {
                                                blue = 7670;
                                            }
                                            // The floor of 1 keeps every non-zero count off row 0,
                                            // which only zero counts use.
                                            if (red < 1)
                                            {
                                                red = 1;
                                            }
                                            if (green < 1)
                                            {
                                                green = 1;
                                            }
                                            if (blue < 1)
                                            {
                                                blue = 1;
                                            }
                                        }
                                        else
                                        {
                                            red = 0;
                                            green = 0;
                                            blue = 0;
                                        }
                                        // Writes blue, green, red and then opaque alpha, in
                                        // Format32bppArgb byte order. Palette column 0 is red and
                                        // column 2 is blue.
                                        if (primary)
                                        {
                                            pixels[rowOffset + colOffset] = colarr2[blue, 2];
                                            pixels[rowOffset + colOffset + 1] = colarr2[green, 1];
                                            pixels[rowOffset + colOffset + 2] = colarr2[red, 0];
                                            pixels[rowOffset + colOffset + 3] = byte.MaxValue;
                                        }
                                        else
                                        {
                                            pixels[rowOffset + colOffset] = colarr3[blue, 2];
                                            pixels[rowOffset + colOffset + 1] = colarr3[green, 1];
                                            pixels[rowOffset + colOffset + 2] = colarr3[red, 0];
                                            pixels[rowOffset + colOffset + 3] = byte.MaxValue;
                                        }
                                    }
                                }
                                // Once the slot is set, the calling thread may copy the buffer, so
                                // this has to come after the whole row loop.
                                thread_done[proc2] = 1;
                                Interlocked.Increment(ref threadfinish);
                            }));
                        }
                        foreach (Thread thread in procs)
                        {
                            thread.Start();
                        }
                    }
                    else
                    {
                        // Non-striped variant with the same banding, dithering and clamping, but
                        // the primary tables for every pixel.
                        List<Thread> list = new List<Thread>((int)threads);
                        for (int i = 0; i < (int)threads; i++)
                        {
                            int proc2 = i;
                            thread_done[proc2] = 0;
                            list.Add(new Thread(delegate ()
                            {
                                uint count = 0u;
                                Random random = new Random(1000 + proc2);
                                int red = 0;
                                int green = 0;
                                int blue = 0;
                                int span = (int)winsizex / (int)threads + 1;
                                short start = (short)(span * proc2);
                                int end = span * (proc2 + 1);
                                for (short row = 0; row < (int)winsizey; row = (short)(row + 1))
                                {
                                    int rowOffset = (int)row * bits.Stride;
                                    if (end > (int)winsizex)
                                    {
                                        end = (int)winsizex;
                                    }
                                    for (short col = start; col < end; col = (short)(col + 1))
                                    {
                                        int colOffset = (int)col * 4;
                                        count = bgarr[(int)col, (int)row];
                                        if (count > 0u)
                                        {
                                            float level = (int)(count - minval) * bscl + 1f;
                                            if (level < 1f)
                                            {
                                                level = 1f;
                                            }
                                            level = coef * (float)Math.Pow((double)level, contrast);
                                            if (level < 1f)
                                            {
                                                level = 1f;
                                            }
                                            if (level > 5110f & colpal < 14)
                                            {
                                                level = (float)Math.Pow((double)(level - 5110f), 0.8) + 5110f;
                                            }
                                            int index = (int)level;
                                            red = index;
                                            green = index;
                                            blue = index;
                                            // Dithering here always uses the colarr2 row tables.
                                            if (dither && index < 7668)
                                            {
                                                if (random.NextDouble() * (colarrhi[index, 0] - colarrlo[index, 0]) < level - colarrlo[index, 0])
                                                {
                                                    red = colarrhi[index, 0];
                                                }
                                                if (random.NextDouble() * (colarrhi[index, 1] - colarrlo[index, 1]) < level - colarrlo[index, 1])
                                                {
                                                    green = colarrhi[index, 1];
                                                }
                                                if (random.NextDouble() * (colarrhi[index, 2] - colarrlo[index, 2]) < level - colarrlo[index, 2])
                                                {
                                                    blue = colarrhi[index, 2];
                                                }
                                            }
                                            if (red > 7670)
                                            {
                                                red = 7670;
                                            }
                                            if (green > 7670)
                                            {
                                                green = 7670;
                                            }
                                            if (blue > 7670)
                                            {
                                                blue = 7670;
                                            }
                                            if (red < 1)
                                            {
                                                red = 1;
                                            }
                                            if (green < 1)
                                            {
                                                green = 1;
                                            }
                                            if (blue < 1)
                                            {
                                                blue = 1;
                                            }
                                        }
                                        else
                                        {
                                            red = 0;
                                            green = 0;
                                            blue = 0;
                                        }
                                        // Every pixel, including zero counts at row 0, takes its
                                        // colour from colarr2.
                                        pixels[rowOffset + colOffset] = colarr2[blue, 2];
                                        pixels[rowOffset + colOffset + 1] = colarr2[green, 1];
                                        pixels[rowOffset + colOffset + 2] = colarr2[red, 0];
                                        pixels[rowOffset + colOffset + 3] = byte.MaxValue;
                                    }
                                }
                                Interlocked.Increment(ref threadfinish);
                                thread_done[proc2] = 1;
                            }));
                        }
                        foreach (Thread thread in list)
                        {
                            thread.Start();
                        }
                    }
                    // Same polling wait as the 48-bit pass. The calling thread does no other work
                    // and the bitmap stays locked until every band reports done.
                    int finished = 0;
                    while (finished < (int)threads)
                    {
                        finished = 0;
                        temp2 = 0;
                        while (temp2 < (int)threads)
                        {
                            finished += (int)thread_done[temp2];
                            temp2++;
                        }
                    }
                    // The copy has to follow the wait. Copying earlier would pick up bands still
                    // being written.
                    Marshal.Copy(pixels, 0, scan, pixels.Length);
                    image.UnlockBits(bits);
                    pictureBox1.Image = null;
                    // The image is shown as BackgroundImage with Image cleared. Update then
                    // repaints the picture box at once instead of waiting for the message loop.
                    pictureBox1.BackgroundImage = image;
                    pictureBox1.Update();
                }
                // Clears the busy flag that was set when the pass began.
                plotting = 0;
            }
            // Four-channel screen pass, which takes the place of the ARGB pass when cmyk is set.
            if (globals.cmyk)
            {
                // The four-channel pass runs only if every thread_done slot reads 1. Otherwise
                // nothing is drawn, and plotting is still cleared below.
                int ready = 0;
                // After a 48-bit pass, its wait has left every slot at 1, so this check passes.
                // Without one, the result depends on the slots as the last pass left them.
                for (int i = 0; i < (int)threads; i++)
                {
                    ready += (int)thread_done[i];
                }
                if (ready == (int)threads)
                {
                    plotting = 1;
                    brighten = Convert.ToSingle(textBright.Text) * 4.5f;
                    bscl = brighten * bscl2 * 10f;
                    bool dither = globals.dither;
                    float coef = (float)Math.Pow(5500.0, 1.0 - contrast);
                    pictureBox1.Image = null;
                    pictureBox1.BackgroundImage = null;
                    // Format32bppRgb uses 4 bytes per pixel: blue, green, red, then a fourth byte
                    // that GDI+ does not use as alpha. Here that byte is filled from the fourth
                    // palette channel.
                    Bitmap image = new Bitmap((int)winsizex, (int)winsizey, PixelFormat.Format32bppRgb);
                    BitmapData bits = image.LockBits(new Rectangle(0, 0, (int)winsizex, (int)winsizey), ImageLockMode.ReadWrite, image.PixelFormat);
                    int length = bits.Stride * (int)winsizey;
                    byte[] pixels = new byte[length];
                    IntPtr scan = bits.Scan0;
                    Marshal.Copy(scan, pixels, 0, pixels.Length);
                    if (stripes)
                    {
                        List<Thread> procs = new List<Thread>((int)threads);
                        for (int proc = 0; proc < (int)threads; proc++)
                        {
                            int proc2 = proc;
                            thread_done[proc2] = 0;
                            procs.Add(new Thread(delegate ()
                            {
                                uint count = 0u;
                                Random random = new Random(1000 + proc2);
                                // One row per palette channel. channel0 to channel2 feed red,
                                // green and blue, and channel3 feeds the fourth byte.
                                int channel0 = 0;
                                int channel1 = 0;
                                int channel2 = 0;
                                int channel3 = 0;
                                int span = (int)winsizex / (int)threads + 1;
                                short start = (short)(span * proc2);
                                int end = span * (proc2 + 1);
                                for (short row = 0; row < (int)winsizey; row = (short)(row + 1))
                                {
                                    int rowOffset = (int)row * bits.Stride;
                                    if (end > (int)winsizex)
                                    {
                                        end = (int)winsizex;
                                    }
                                    for (short col = start; col < end; col = (short)(col + 1))
                                    {
                                        int colOffset = (int)col * 4;
                                        count = bgarr[(int)col, (int)row];
                                        bool primary = true;
                                        if (count > 0u)
                                        {
                                            float level = (int)(count - minval) * bscl + 1f;
                                            if (level < 1f)
                                            {
                                                level = 1f;
                                            }
                                            level = coef * (float)Math.Pow((double)level, contrast);
                                            if (level < 1f)
                                            {
                                                level = 1f;
                                            }
                                            if (level > 5110f & colpal < 14)
                                            {
                                                level = (float)Math.Pow((double)(level - 5110f), 0.8) + 5110f;
                                            }
                                            int index = (int)level;
                                            channel0 = index;
                                            channel1 = index;
                                            channel2 = index;
                                            channel3 = index;
                                            if (count / 2000u * 2u == count / 1000u)
                                            {
                                                primary = false;
                                            }
                                            // Dithering here stops at index 2560, lower than the
                                            // 7668 of the ARGB pass. Above it, all four channels
                                            // keep the truncated level, capped at 7670.
                                            if (dither && index < 2560)
                                            {
                                                if (primary)
                                                {
                                                    if (random.NextDouble() * (colarrhi[index, 0] - colarrlo[index, 0]) < level - colarrlo[index, 0])
                                                    {
                                                        channel0 = colarrhi[index, 0];
                                                    }
                                                    if (random.NextDouble() * (colarrhi[index, 1] - colarrlo[index, 1]) < level - colarrlo[index, 1])
                                                    {
                                                        channel1 = colarrhi[index, 1];
                                                    }
                                                    if (random.NextDouble() * (colarrhi[index, 2] - colarrlo[index, 2]) < level - colarrlo[index, 2])
                                                    {
                                                        channel2 = colarrhi[index, 2];
                                                    }
                                                    // The fourth channel dithers against column 3 of the
                                                    // row tables, so when this pass runs those tables
                                                    // are read with four columns.
                                                    if (random.NextDouble() * (colarrhi[index, 3] - colarrlo[index, 3]) < level - colarrlo[index, 3])
                                                    {
                                                        channel3 = colarrhi[index, 3];
                                                    }
                                                }
                                                else
                                                {
                                                    if (random.NextDouble() * (colarrhi3[index, 0] - colarrlo3[index, 0]) < level - colarrlo3[index, 0])
                                                    {
                                                        channel0 = colarrhi3[index, 0];
                                                    }
                                                    if (random.NextDouble() * (colarrhi3[index, 1] - colarrlo3[index, 1]) < level - colarrlo3[index, 1])
                                                    {
                                                        channel1 = colarrhi3[index, 1];
                                                    }
                                                    if (random.NextDouble() * (colarrhi3[index, 2] - colarrlo3[index, 2]) < level - colarrlo3[index, 2])
                                                    {
                                                        channel2 = colarrhi3[index, 2];
                                                    }
                                                    if (random.NextDouble() * (colarrhi3[index, 3] - colarrlo3[index, 3]) < level - colarrlo3[index, 3])
                                                    {
                                                        channel3 = colarrhi3[index, 3];
                                                    }
                                                }
                                            }
                                            // Caps at 7670 and floors at 1 as in the ARGB pass,
                                            // which keeps row 0 for zero counts.
                                            if (channel0 > 7670)
                                            {
                                                channel0 = 7670;
                                            }
                                            if (channel1 > 7670)
                                            {
                                                channel1 = 7670;
                                            }
                                            if (channel2 > 7670)
                                            {
                                                channel2 = 7670;
                                            }
                                            if (channel3 > 7670)
                                            {
                                                channel3 = 7670;
                                            }
                                            if (channel0 < 1)
                                            {
                                                channel0 = 1;
                                            }
                                            if (channel1 < 1)
                                            {
                                                channel1 = 1;
                                            }
                                            if (channel2 < 1)
                                            {
                                                channel2 = 1;
                                            }
                                            if (channel3 < 1)
                                            {
                                                channel3 = 1;
                                            }
                                        }
                                        else
                                        {
                                            channel0 = 0;
                                            channel1 = 0;
                                            channel2 = 0;
                                            channel3 = 0;
                                        }
                                        // Primary pixels take all four bytes from colarr2, the
                                        // fourth from column 3.
                                        if (primary)
                                        {
                                            pixels[rowOffset + colOffset] = colarr2[channel2, 2];
                                            pixels[rowOffset + colOffset + 1] = colarr2[channel1, 1];
                                            pixels[rowOffset + colOffset + 2] = colarr2[channel0, 0];
                                            pixels[rowOffset + colOffset + 3] = colarr2[channel3, 3];
                                        }
                                        else
                                        {
                                            pixels[rowOffset + colOffset] = colarr3[channel2, 2];
                                            pixels[rowOffset + colOffset + 1] = colarr3[channel1, 1];
                                            pixels[rowOffset + colOffset + 2] = colarr3[channel0, 0];
                                            // Secondary pixels set the fourth byte to 255 rather
                                            // than reading colarr3 column 3.
                                            pixels[rowOffset + colOffset + 3] = byte.MaxValue;
                                        }
                                    }
                                }
                                // Setting the slot releases the wait, so it comes after every
                                // pixel of the band has been written.
                                thread_done[proc2] = 1;
                                Interlocked.Increment(ref threadfinish);
                            }));
                        }
                        foreach (Thread thread in procs)
                        {
                            thread.Start();
                        }
                    }
                    else
                    {
                        // Non-striped four-channel variant: colarr2 and its row tables for every
                        // pixel, with the fourth byte from colarr2 column 3.
                        List<Thread> list2 = new List<Thread>((int)threads);
                        for (int proc = 0; proc < (int)threads; proc++)
                        {
                            int proc2 = proc;
                            thread_done[proc2] = 0;
                            list2.Add(new Thread(delegate ()
                            {
                                uint count = 0u;
                                Random random = new Random(1000 + proc2);
                                int channel0 = 0;
                                int channel1 = 0;
                                int channel2 = 0;
                                int channel3 = 0;
                                int span = (int)winsizex / (int)threads + 1;
                                short start = (short)(span * proc2);
                                int end = span * (proc2 + 1);
                                for (short row = 0; row < (int)winsizey; row = (short)(row + 1))
                                {
                                    int rowOffset = (int)row * bits.Stride;
                                    if (end > (int)winsizex)
                                    {
                                        end = (int)winsizex;
                                    }
                                    for (short col = start; col < end; col = (short)(col + 1))
                                    {
                                        int colOffset = (int)col * 4;
                                        count = bgarr[(int)col, (int)row];
                                        if (count > 0u)
                                        {
                                            float level = (int)(count - minval) * bscl + 1f;
                                            if (level < 1f)
                                            {
                                                level = 1f;
                                            }
                                            level = coef * (float)Math.Pow((double)level, contrast);
                                            if (level < 1f)
                                            {
                                                level = 1f;
                                            }
                                            if (level > 5110f & colpal < 14)
                                            {
                                                level = (float)Math.Pow((double)(level - 5110f), 0.8) + 5110f;
                                            }
                                            int index = (int)level;
                                            channel0 = index;
                                            channel1 = index;
                                            channel2 = index;
                                            channel3 = index;
                                            if (dither && index < 2560)
                                            {
                                                if (random.NextDouble() * (colarrhi[index, 0] - colarrlo[index, 0]) < level - colarrlo[index, 0])
                                                {
                                                    channel0 = colarrhi[index, 0];
                                                }
                                                if (random.NextDouble() * (colarrhi[index, 1] - colarrlo[index, 1]) < level - colarrlo[index, 1])
                                                {
                                                    channel1 = colarrhi[index, 1];
                                                }
                                                if (random.NextDouble() * (colarrhi[index, 2] - colarrlo[index, 2]) < level - colarrlo[index, 2])
                                                {
                                                    channel2 = colarrhi[index, 2];
                                                }
                                                if (random.NextDouble() * (colarrhi[index, 3] - colarrlo[index, 3]) < level - colarrlo[index, 3])
                                                {
                                                    channel3 = colarrhi[index, 3];
                                                }
                                            }
                                            if (channel0 > 7670)
                                            {
                                                channel0 = 7670;
                                            }
                                            if (channel1 > 7670)
                                            {
                                                channel1 = 7670;
                                            }
                                            if (channel2 > 7670)
                                            {
                                                channel2 = 7670;
                                            }
                                            if (channel3 > 7670)
                                            {
                                                channel3 = 7670;
                                            }
                                            if (channel0 < 1)
                                            {
                                                channel0 = 1;
                                            }
                                            if (channel1 < 1)
                                            {
                                                channel1 = 1;
                                            }
                                            if (channel2 < 1)
                                            {
                                                channel2 = 1;
                                            }
                                            if (channel3 < 1)
                                            {
                                                channel3 = 1;
                                            }
                                        }
                                        else
                                        {
                                            channel0 = 0;
                                            channel1 = 0;
                                            channel2 = 0;
                                            channel3 = 0;
                                        }
                                        // Zero counts write row 0 of all four colarr2 columns.
                                        pixels[rowOffset + colOffset] = colarr2[channel2, 2];
                                        pixels[rowOffset + colOffset + 1] = colarr2[channel1, 1];
                                        pixels[rowOffset + colOffset + 2] = colarr2[channel0, 0];
                                        pixels[rowOffset + colOffset + 3] = colarr2[channel3, 3];
                                    }
                                }
                                Interlocked.Increment(ref threadfinish);
                                thread_done[proc2] = 1;
                            }));
                        }
                        foreach (Thread thread in list2)
                        {
                            thread.Start();
                        }
                    }
                    // Same polling wait. It has to finish before the copy below.
                    int finished = 0;
                    while (finished < (int)threads)
                    {
                        finished = 0;
                        temp2 = 0;
                        while (temp2 < (int)threads)
                        {
                            finished += (int)thread_done[temp2];
                            temp2++;
                        }
                    }
                    // Copies the whole buffer, including the row padding kept from the bitmap,
                    // back into the locked memory.
                    Marshal.Copy(pixels, 0, scan, pixels.Length);
                    image.UnlockBits(bits);
                    pictureBox1.Image = null;
                    pictureBox1.BackgroundImage = image;
                    pictureBox1.Update();
                }
                // Runs even when the readiness check skipped the pass, so plotting is cleared
                // either way.
                plotting = 0;
            }
        }
    }
}
