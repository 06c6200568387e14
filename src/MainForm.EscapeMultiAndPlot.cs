/*
 * Computes a packed escape value for one point under formulas 3 to 9, once with the Triple.Trip
 * number type and once with System.Quadruple, and starts a plot from the form's input fields. Both
 * checkpoint methods choose the formula by the equation number and iterate from a start value.
 * They stop at the first step whose squared modulus exceeds escape_value_sq, then fold the escape
 * step and a smoothing term into one uint; any other equation number returns 0. PlotMe_Click reads
 * formula, power, iteration count, view centre and range into shared form fields, sizes the
 * drawing area, picks a precision level from zoom depth, clears the bin array, then starts
 * timerPlot and calls PlotMe_part1.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Numerics;
using Trip = Triple.Trip;

namespace Fractal
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Returns 0 when the point does not escape within escape_iter steps, and otherwise the
        /// escape step rf times 2500 combined with the smoothing term et. variables carries
        /// per-formula parameters, and which slot means what differs by equation. When et lies
        /// between 0 and 2499, dividing the result by 2500 gives the step back.
        /// </summary>
        private static uint checkpointmultit(int equation, Trip x, Trip y, uint escape_iter, uint escape_value_sq, float[] variables)
        {
            // et is the signed smoothing term and rf the escape step; both stay 0 for a point that
            // does not escape, and equation 8 never sets et.
            int et = 0;
            uint rf = 0;
            // Equation 3 iterates z = conj(z)^2 + c with c = (x, y); the negated 2 * zx * zy term
            // is the conjugate. It first runs two steps per pass, then refines one step at a time.
            if (equation == 3)
            {
                uint k = 1;
                Trip zx = x;
                Trip zy = y;
                // Pairs run while k < escape_iter / 2, so the pair loop covers about escape_iter
                // single steps.
                var itmax2 = escape_iter / 2;
                Trip zxold = 0;
                Trip zyold = 0;

                while (k < itmax2)
                {
                    // The state before each pair is saved so that, after an escape inside a pair,
                    // the second loop can redo that pair singly and find which of its two steps
                    // crossed the bound.
                    zxold = zx;
                    zyold = zy;

                    // Two steps of the formula: zx2 and the new zy form the first step, and the
                    // next two lines use them for the second, so the order of these assignments
                    // matters.
                    var zx2 = zx * zx - zy * zy + x;
                    zy = -2 * zx * zy + y;
                    zx = zx2 * zx2 - zy * zy + x;
                    zy = -2 * zx2 * zy + y;

                    if (zx * zx + zy * zy > escape_value_sq)
                    {
                        // Setting k to itmax2 ends the loop after the increment. With escape found
                        // in pass k = 5, rf becomes 6 and the refine loop restarts at k = 6 * 2 -
                        // 2 = 10 from the values saved at the start of that pass.
                        rf = k + 1;
                        k = itmax2;
                    }
                    k++;
                }

                if (rf != 0)
                {
                    k = rf * 2 - 2;
                    zx = zxold;
                    zy = zyold;
                    // Single steps of the same formula; rf is replaced by the step count k at
                    // which the bound is crossed.
                    while (k < escape_iter)
                    {
                        var zxt = zx * zx - zy * zy;
                        zy = -2 * zx * zy + y;
                        zx = zxt + x;
                        if (zx * zx + zy * zy > escape_value_sq)
                        {
                            rf = k;
                            k = escape_iter;
                        }
                        k++;
                    }
                    // Smoothing from the final modulus: ln|z| is ln(norm2) / 2, and 1 - ln(ln|z|)
                    // * rln2 is scaled by 2500 and truncated toward zero into et, which may come
                    // out negative; the packing at the end handles both signs.
                    var nsmooth = 1 - Math.Log(Math.Log((double)(zx * zx + zy * zy)) / 2) * rln2;
                    nsmooth *= 2500;
                    et = (int)nsmooth;
                }
            }
            else if (equation==4)
            {
                // Equation 4 raises z to the real power fn = variables[0] in polar form and adds
                // c. z starts at c, and k starts at 2, so the first computed value counts as step
                // 2.
                float fn = variables[0];
                // The smoothing scale 1 / ln(fn) is only taken for a positive power; for fn <= 0
                // et stays 0 and the result is the plain step times 2500.
                double rlnk = 0.0;
                if (fn > 0) {
                    rlnk = 1 / Math.Log(fn);
                }
                uint k = 2;
                Trip zx = x;
                Trip zy = y;
                Trip norm2, ztheta;
                float n2 = fn / 2;
                norm2 = zx * zx + zy * zy;
                while (k < escape_iter)
                {
                    // Angle of the conjugate of z, since the imaginary part is negated;
                    // multiplying it by fn and taking cos and sin gives the direction of
                    // conj(z)^fn.
                    ztheta = Math.Atan2((double)(-zy), (double)zx);
                    // |z|^fn is computed as norm2^(fn / 2), with no square root. For fn = 3 and
                    // norm2 = 4 this is 4^1.5 = 8 = 2^3.
                    Trip temppow = Math.Pow((double)norm2, n2);
                    zx = temppow * Math.Cos((double)ztheta * fn) + x;
                    zy = temppow * Math.Sin((double)ztheta * fn) + y;
                    norm2 = zx * zx + zy * zy;

                    // norm2 is both the escape test and the modulus carried into the next step's
                    // power.
                    if (norm2 > escape_value_sq)
                    {
                        rf = k;
                        k = escape_iter;
                        if (fn > 0)
                        {
                            // Same smoothing as equation 3, with the double logarithm scaled by 1
                            // / ln(fn) instead of rln2.
                            var rn = Math.Log((double)norm2) / 2f;
                            rn = 1 - Math.Log(rn) * rlnk;
                            rn *= 2500;
                            et = (int)rn;
                        }
                    }
                    k++;
                }

            }
            else if (equation == 5)
            {
                // Equation 5 sums two power terms, r0 * z^nr + r1 * z^rn1, plus c, with its four
                // parameters in variables[0] to variables[3]. z starts at 0 and k at 0.
                float nr = variables[1];
                float rn1 = variables[3];
                float r0 = variables[0];
                float r1 = variables[2];
                double rlnk;
                // The smoothing scale uses the larger exponent; with nr = 2 and rn1 = 3 it is 1 /
                // ln 3.
                if (rn1>nr) {
                    rlnk = 1 / Math.Log(rn1);
                } else {
                    rlnk = 1 / Math.Log(nr);
                }
                uint k = 0;
                Triple.Trip zx = 0, zy = 0;
                Trip norm2,ztheta,
                    pows, pows2;
                var n12 = nr / 2;
                var n32 = rn1 / 2;
                norm2 = zx * zx + zy * zy;
                // A start value already beyond the bound counts as escape at step 1 without
                // iterating.
                if (norm2 > escape_value_sq)
                {
                    rf = 1;
                    var rn = Math.Log((double)norm2) / 2f;
                    rn = 1 - Math.Log(rn) * rlnk;
                    rn *= 2500;
                    et = (int)rn;
                }
                else
                {
                    while (k < escape_iter)
                    {
                        // Both terms share the angle of z and each is turned by its own exponent;
                        // the r1 term takes its cos and sin from qcos and qsin on the Trip angle.
                        ztheta = Math.Atan2((double)zy, (double)zx);
                        pows = Trip.Pow(norm2, n12);
                        pows2 = Trip.Pow(norm2, n32);
                        zx = r0 * pows * Math.Cos((double)ztheta * nr) + (Triple.Trip)r1 * pows2 * qcos(ztheta * rn1) + x;
                        zy = r0 * pows * Math.Sin((double)ztheta * nr) + (Triple.Trip)r1 * pows2 * qsin(ztheta * rn1) + y;
                        norm2 = zx * zx + zy * zy;

                        if (norm2 > escape_value_sq)
                        {
                            rf = k;
                            k = escape_iter;
                            var rn = Math.Log((double)norm2) / 2f;
                            rn = 1 - Math.Log(rn) * rlnk;
                            rn *= 2500;
                            et = (int)rn;
                        }
                        k++;
                    }
                }

            }
            else if (equation == 6)
            {
                // Equation 6 iterates z = c * (z^fn - fn * z) with z starting at 1 + 0i; the lines
                // that assign zx and zy write out the complex product with c = (x, y).
                float fn = variables[0];
                Triple.Trip znx, zny;
                uint k = 2;
                double rlnk = 1 / Math.Log(fn);
                Triple.Trip zx = 1, zy = 0, norm2;
                double ztheta;

                norm2 = zx * zx + zy * zy;
                if (norm2 > escape_value_sq)
                {
                    rf = 1;
                    var rn = Math.Log((double)norm2) / 2f;
                    rn = 1 - Math.Log(rn) * rlnk;
                    rn *= 2500;
                    et = (int)rn;
                }
                else
                {

                    // Half the power, so norm2^fnn equals |z|^fn.
                    float fnn = fn / 2;
                    while (k < escape_iter)
                    {

                        ztheta = Math.Atan2((double)zy, (double)zx);
                        Triple.Trip temppow = Math.Pow((double)norm2, (double)fnn);
                        // With fn = 2 and z = 1 on the first pass, z^2 - 2z = 1 - 2 = -1, so the
                        // first new z is -c.
                        znx = temppow * Math.Cos(ztheta * fn) - fn * zx;
                        zny = temppow * Math.Sin(ztheta * fn) - fn * zy;

                        zx = znx * x - zny * y;
                        zy = znx * y + zny * x;
                        norm2 = zx * zx + zy * zy;
                        if (norm2 > escape_value_sq)
                        {
                            rf = k;
                            k = escape_iter;
                            var rn = Math.Log((double)norm2) / 2f;
                            rn = 1 - Math.Log(rn) * rlnk;
                            rn *= 2500;
                            et = (int)rn;
                        }
                        k++;
                    }
                }
            }
            else if (equation == 7)
            {
                // Equation 7 iterates z = c * (z^fd + et1 * z^fn), with fd, et1 and fn in
                // variables[0] to variables[2] and the start value of z in variables[3] and
                // variables[4].
                float fd = variables[0];
                float fn = variables[2];
                float et1 = variables[1];
                double rlnk;
                // As in equation 5, the larger exponent sets the smoothing scale.
                if (fn > fd) {
                    rlnk = 1 / Math.Log(fn);
                } else {
                    rlnk = 1 / Math.Log(fd);
                }
                Triple.Trip znx, zny;
                uint k = 2;
                Triple.Trip zx = variables[3], zy = variables[4];
                Triple.Trip norm2;
                double ztheta;
                var p1 = fd / 2;
                var p2 = fn / 2;
                norm2 = zx * zx + zy * zy;
                // A start value from variables that is already outside the bound escapes at step 1
                // with its own smoothing term, and the loop is skipped.
                if (norm2 > escape_value_sq)
                {
                    rf = 1;
                    var rn = Math.Log((double)norm2) / 2f;
                    rn = 1 - Math.Log(rn) * rlnk;
                    rn *= 2500;
                    et = (int)rn;
                }
                else
                {
                    while (k < escape_iter)
                    {
                        ztheta = Math.Atan2((double)zy, (double)zx);
                        Triple.Trip temppow = Math.Pow((double)norm2, p1);
                        Triple.Trip temppow2 = Math.Pow((double)norm2, p2);

                        // For fd = 2 and et1 = 0 this reduces to z = c * z^2.
                        znx = temppow * Math.Cos(ztheta * fd) + et1 * temppow2 * Math.Cos(ztheta * fn);
                        zny = temppow * Math.Sin(ztheta * fd) + et1 * temppow2 * Math.Sin(ztheta * fn);

                        zx = znx * x - zny * y;
                        zy = znx * y + zny * x;
                        norm2 = zx * zx + zy * zy;
                        if (norm2 > escape_value_sq)
                        {
                            rf = k;
                            k = escape_iter;
                            var rn = Math.Log((double)norm2) / 2f;
                            rn = 1 - Math.Log(rn) * rlnk;
                            rn *= 2500;
                            et = (int)rn;
                        }
                        k++;
                    }
                }
            }
            else if (equation == 8)
            {
                // Equation 8 iterates z = exp(z) + c as exp(zx) * (cos zy + i sin zy) + c; it sets
                // no smoothing term, so an escape packs as the plain step times 2500.
                uint k = 0;
                Triple.Trip zx = x, zy = y;

                while (k < escape_iter)
                {
                    Triple.Trip temppow = Math.Exp((double)zx);
                    zx = temppow * Math.Cos((double)zy) + x;
                    zy = temppow * Math.Sin((double)zy) + y;

                    if (zx * zx + zy * zy > escape_value_sq)
                    {
                        rf = k;
                        k = escape_iter;
                    }
                    k++;
                }
            }
            else if (equation == 9)
            {
                // Equation 9 follows the two-step scheme of equation 3, but z starts at the point
                // (x, y) and the added constant is (variables[0], variables[1]). The formula is
                // z^2 + c without conjugation, since 2 * zx * zy keeps its sign.
                uint k = 1;
                Trip zx = x;
                Trip zy = y;
                Trip nx = variables[0];
                Trip ny = variables[1];
                var itmax2 = escape_iter / 2;

                Trip zxold = 0;
                Trip zyold = 0;

                while (k < itmax2)
                {
                    zxold = zx;
                    zyold = zy;

                    // Same two-step order as equation 3: the second step reads zx2 and the updated
                    // zy.
                    var zx2 = zx * zx - zy * zy + nx;
                    zy = 2 * zx * zy + ny;
                    zx = zx2 * zx2 - zy * zy + nx;
                    zy = 2 * zx2 * zy + ny;

                    if (zx * zx + zy * zy > escape_value_sq)
                    {
                        rf = k + 1;
                        k = itmax2;
                        // The smoothing term is first taken at the end of the pair; the refine
                        // loop overwrites it once it finds the single step of escape.
                        var rn = 1 - Math.Log(Math.Log((double)(zx * zx + zy * zy)) / 2) * rln2;
                        rn *= 2500;
                        et = (int)rn;
                    }
                    k++;
                }

                if (rf != 0)
                {
                    // Restart two steps before the end of the pair, from the saved state, as in
                    // equation 3.
                    k = rf * 2 - 2;
                    zx = zxold;
                    zy = zyold;
                    while (k < escape_iter)
                    {
                        var zxt = zx * zx - zy * zy;
                        zy = 2 * zx * zy + ny;
                        zx = zxt + nx;
                        if (zx * zx + zy * zy > escape_value_sq)
                        {
                            rf = k;
                            var rn = 1 - Math.Log(Math.Log((double)(zx * zx + zy * zy)) / 2) * rln2;
                            rn *= 2500;
                            et = (int)rn;
                            k = escape_iter;
                        }

                        k++;
                    }
                }
            }
            // Packing is the step times 2500 plus et. With rf = 10 and et = 1200 the result is
            // 26200; with et = -300 it is 24700.
            if (et > 0)
            {
                // rf * 2500 stays within uint only while rf is at most uint.MaxValue / 2500, that
                // is 1,717,986.
                rf = rf * 2500 + (uint)et;
            }
            else
            {
                rf = rf * 2500;
                // If a negative et would bring the result to zero or below, an escaped point
                // becomes 1 and stays distinct from the 0 of a point that never escaped. For
                // example rf = 1 and et = -3000 gives 2500 - 3000 <= 0, so the result is 1. A
                // point that never escaped stays 0.
                if (rf > (uint)(-et))
                {
                    rf = rf - (uint)(-et);
                }
                else if (rf != 0)
                {
                    rf = 1;
                }
            }
            return rf;
        }
        /// <summary>
        /// Same formulas and packing as checkpointmultit, in System.Quadruple.
        /// </summary>
        private static uint checkpointmultiq(int equation, System.Quadruple x, System.Quadruple y, uint escape_iter, uint escape_value_sq, float[] variables)
        {
            // Each branch follows the same-numbered branch of checkpointmultit with
            // System.Quadruple state; the notes below mark where the arithmetic path differs.
            uint rf = 0;
            int et = 0;
            if (equation == 3)
            {
                uint k = 1;
                System.Quadruple zx = x;
                System.Quadruple zy = y;
                var itmax2 = escape_iter / 2;
                System.Quadruple zxold = 0;
                System.Quadruple zyold = 0;

                while (k < itmax2)
                {
                    zxold = zx;
                    zyold = zy;

                    var zx2 = zx * zx - zy * zy + x;
                    zy = -2 * zx * zy + y;
                    zx = zx2 * zx2 - zy * zy + x;
                    zy = -2 * zx2 * zy + y;

                    // The bound is converted to float before it is compared with the Quadruple
                    // modulus.
                    if (zx * zx + zy * zy > (float)escape_value_sq)
                    {
                        rf = k + 1;
                        k = itmax2;
                    }
                    k++;
                }

                if (rf != 0)
                {
                    k = rf * 2 - 2;
                    zx = zxold;
                    zy = zyold;
                    while (k < escape_iter)
                    {
                        var zxt = zx * zx - zy * zy;
                        zy = -2 * zx * zy + y;
                        zx = zxt + x;
                        if (zx * zx + zy * zy > (float)escape_value_sq)
                        {
                            rf = k;
                            k = escape_iter;
                        }
                        k++;
                    }
                    // Smoothing is computed in double from the converted modulus, as in the Trip
                    // branch.
                    var nsmooth = 1 - Math.Log(Math.Log((double)(zx * zx + zy * zy)) / 2) * rln2;
                    nsmooth *= 2500;
                    et = (int)nsmooth;
                }
            }
            else if (equation == 4)
            {
                float fn = variables[0];
                uint k = 2;
                System.Quadruple zx = x;
                System.Quadruple zy = y;
                System.Quadruple norm2, ztheta;
                double rlnk = 0.0;
                if (fn > 0) {
                    rlnk = 1 / Math.Log(fn);
                }
                float n2 = fn / 2;
                norm2 = zx * zx + zy * zy;
                while (k < escape_iter)
                {
                    // Angle, power, cos and sin are taken in double on converted values; only the
                    // sums with c are formed in Quadruple.
                    ztheta = Math.Atan2((double)(-zy), (double)zx);
                    System.Quadruple temppow = Math.Pow((double)norm2, n2);
                    zx = temppow * Math.Cos((double)ztheta * fn) + x;
                    zy = temppow * Math.Sin((double)ztheta * fn) + y;
                    norm2 = zx * zx + zy * zy;

                    if (norm2 > escape_value_sq)
                    {
                        rf = k;
                        k = escape_iter;
                        if (fn > 0)
                        {
                            var rn = Math.Log((double)norm2) / 2f;
                            rn = 1 - Math.Log(rn) * rlnk;
                            rn *= 2500;
                            et = (int)rn;
                        }
                    }
                    k++;
                }

            }
            else if (equation == 5)
            {
                // Same parameter slots as the Trip branch of equation 5, with r0 named rr1 here. z
                // starts at 0 and the loop runs straight away.
                float nr = variables[1];
                float rn1 = variables[3];
                float rr1 = variables[0];
                float r1 = variables[2];
                double rlnk;
                if (rn1 > nr) {
                    rlnk = 1 / Math.Log(rn1);
                } else {
                    rlnk = 1 / Math.Log(nr);
                }
                uint k = 0;
                System.Quadruple zx = 0, zy = 0;
                System.Quadruple norm2, ztheta,
                    pows, pows2;
                var n12 = nr / 2;
                var n32 = rn1 / 2;
                norm2 = zx * zx + zy * zy;
                while (k < escape_iter)
                {
                    ztheta = Math.Atan2((double)zy, (double)zx);
                    pows = System.Quadruple.Pow(norm2, n12);
                    pows2 = System.Quadruple.Pow(norm2, n32);
                    // Here cos and sin come from System.Quadruple's own functions on the Quadruple
                    // angle products.
                    zx = rr1 * pows * System.Quadruple.Cos(ztheta * nr) + r1 * pows2 * System.Quadruple.Cos(ztheta * rn1) + x;
                    zy = rr1 * pows * System.Quadruple.Sin(ztheta * nr) + r1 * pows2 * System.Quadruple.Sin(ztheta * rn1) + y;
                    norm2 = zx * zx + zy * zy;

                    if (norm2 > escape_value_sq)
                    {
                        rf = k;
                        k = escape_iter;
                        var rn = Math.Log((double)norm2) / 2f;
                        rn = 1 - Math.Log(rn) * rlnk;
                        rn *= 2500;
                        et = (int)rn;
                    }
                    k++;
                }

            }
            else if (equation == 6)
            {
                float fn = variables[0];
                uint k = 2;
                System.Quadruple zx = 1, zy = 0;
                System.Quadruple znx, zny;
                double rlnk = 1 / Math.Log(fn);
                System.Quadruple norm2;
                double ztheta;
                // fnn is held as Quadruple and converted to double for Math.Pow.
                System.Quadruple fnn = fn / 2;
                norm2 = zx * zx + zy * zy;
                while (k < escape_iter)
                {
                    ztheta = Math.Atan2((double)zy, (double)zx);
                    System.Quadruple temppow = Math.Pow((double)norm2, (double)fnn);
                    znx = temppow * Math.Cos(ztheta * fn) - fn * zx;
                    zny = temppow * Math.Sin(ztheta * fn) - fn * zy;

                    zx = znx * x - zny * y;
                    zy = znx * y + zny * x;
                    norm2 = zx * zx + zy * zy;
                    if (norm2 > escape_value_sq)
                    {
                        rf = k;
                        k = escape_iter;
                        var rn = Math.Log((double)norm2) / 2f;
                        rn = 1 - Math.Log(rn) * rlnk;
                        rn *= 2500;
                        et = (int)rn;
                    }
                    k++;
                }
            }
            else if (equation == 7)
            {
                float fd = variables[0];
                float fn = variables[2];
                float et1 = variables[1];
                uint k = 2;
                // The start value of z comes from variables[3] and variables[4], as in the Trip
                // branch.
                System.Quadruple zx = variables[3], zy = variables[4];
                System.Quadruple znx, zny;
                System.Quadruple norm2;
                double ztheta;
                double rlnk;
                if (fn > fd) {
                    rlnk = 1 / Math.Log(fn);
                } else {
                    rlnk = 1 / Math.Log(fd);
                }
                System.Quadruple p1 = fd / 2;
                System.Quadruple p2 = fn / 2;
                norm2 = zx * zx + zy * zy;
                if (norm2 > escape_value_sq)
                {
                    rf = 1;
                    var rn = Math.Log((double)norm2) / 2f;
                    rn = 1 - Math.Log(rn) * rlnk;
                    rn *= 2500;
                    et = (int)rn;
                }
                else
                {
                    while (k < escape_iter)
                    {
                        ztheta = Math.Atan2((double)zy, (double)zx);
                        System.Quadruple temppow = Math.Pow((double)norm2, (double)p1);
                        System.Quadruple temppow2 = Math.Pow((double)norm2, (double)p2);

                        znx = temppow * Math.Cos(ztheta * fd) + et1 * temppow2 * Math.Cos(ztheta * fn);
                        zny = temppow * Math.Sin(ztheta * fd) + et1 * temppow2 * Math.Sin(ztheta * fn);

                        zx = znx * x - zny * y;
                        zy = znx * y + zny * x;
                        norm2 = zx * zx + zy * zy;
                        if (norm2 > escape_value_sq)
                        {
                            rf = k;
                            k = escape_iter;
                            var rn = Math.Log((double)norm2) / 2f;
                            rn = 1 - Math.Log(rn) * rlnk;
                            rn *= 2500;
                            et = (int)rn;
                        }
                        k++;
                    }
                }
            }
            else if (equation == 8)
            {
                uint k = 0;
                System.Quadruple zx = x, zy = y;

                while (k < escape_iter)
                {
                    // exp, cos and sin all use System.Quadruple functions, so the whole step stays
                    // in that type.
                    System.Quadruple temppow = System.Quadruple.Exp(zx);
                    zx = temppow * System.Quadruple.Cos(zy) + x;
                    zy = temppow * System.Quadruple.Sin(zy) + y;

                    if (zx * zx + zy * zy > escape_value_sq)
                    {
                        rf = k;
                        k = escape_iter;
                    }
                    k++;
                }
            }
            else if (equation == 9)
            {
                uint k = 1;
                System.Quadruple zx = x;
                System.Quadruple zy = y;
                System.Quadruple nx = variables[0];
                System.Quadruple ny = variables[1];
                var itmax2 = escape_iter / 2;
                System.Quadruple zxold = 0;
                System.Quadruple zyold = 0;

                // Two steps per pass with the saved state, then refinement from 2 * rf - 2, as in
                // the Trip branch of equation 9.
                while (k < itmax2)
                {
                    zxold = zx;
                    zyold = zy;

                    var zx2 = zx * zx - zy * zy + nx;
                    zy = 2 * zx * zy + ny;
                    zx = zx2 * zx2 - zy * zy + nx;
                    zy = 2 * zx2 * zy + ny;

                    if (zx * zx + zy * zy > escape_value_sq)
                    {
                        rf = k + 1;
                        k = itmax2;
                        var rn = 1 - Math.Log(Math.Log((double)(zx * zx + zy * zy)) / 2) * rln2;
                        rn *= 2500;
                        et = (int)rn;
                    }
                    k++;
                }

                if (rf != 0)
                {
                    k = rf * 2 - 2;
                    zx = zxold;
                    zy = zyold;
                    while (k < escape_iter)
                    {
                        var zxt = zx * zx - zy * zy;
                        zy = 2 * zx * zy + ny;
                        zx = zxt + nx;
                        if (zx * zx + zy * zy > escape_value_sq)
                        {
                            rf = k;
                            var rn = 1 - Math.Log(Math.Log((double)(zx * zx + zy * zy)) / 2) * rln2;
                            rn *= 2500;
                            et = (int)rn;
                            k = escape_iter;
                        }

                        k++;
                    }
                }
            }
            // Same packing as checkpointmultit; for example rf = 4 and et = 0 gives 10000.
            if (et > 0)
            {
                rf = rf * 2500 + (uint)et;
            }
            else
            {
                rf = rf * 2500;
                if (rf > (uint)(-et))
                {
                    rf = rf - (uint)(-et);
                }
                else if (rf != 0)
                {
                    rf = 1;
                }
            }
            return rf;
        }

        /// <summary>
        /// Reads the form's inputs into shared fields and derives the drawing size and precision
        /// level. It then starts timerPlot at 10 ms and calls PlotMe_part1.
        /// </summary>
        private async void PlotMe_Click(object sender, EventArgs e)
        {
            // Hides and disables the plot button and shows an enabled cancel button in its place.
            PlotMe.Visible = false;
            buttonCancel.Visible = true;
            buttonCancel.Enabled = true;
            PlotMe.Enabled = false;
            // One thread per logical processor; smaxt below splits the tile columns by this count.
            threads = Convert.ToInt16(Environment.ProcessorCount);
            equation = Convert.ToUInt16(comboEquation.SelectedIndex);
            // Only equations 1, 4 and 6 read a power from textN. Text that fails to parse falls
            // back to 2 and is written back, and rlnk and rlnks take 1 / ln(power).
            if (equation == 1 | equation == 4 | equation == 6)
            {
                try
                {
                    power = Convert.ToSingle(textN.Text);
                }
                catch (FormatException)
                {
                    power = 2;
                    textN.Text = "2";
                }
                rlnk = 1 / Math.Log(power);
                rlnks = (float)rlnk;
            }
            // The value is parsed as 64-bit and then narrowed, so anything above uint.MaxValue
            // keeps only its low 32 bits. Text that does not parse keeps the previous count and
            // is written back, as for the view below.
            try
            {
                escape_iter = (uint)Convert.ToUInt64(textIter.Text);
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException)
            {
                textIter.Text = Convert.ToString(escape_iter);
            }
            // The drawing area is the box less 4 pixels each way, so an 804 x 604 box gives 800 x
            // 600.
            winsizex = (ushort)(pictureBox1.Width - 4);
            winsizey = (ushort)(pictureBox1.Height - 4);
            binsize2 = 8;
            ofsx = 0;
            ofsy = 0;
            // xres == 1 halves the area and doubles binsize2 from 8 to 16; 800 x 600 becomes (800
            // - 4) / 2 = 398 by 298.
            if (xres == 1)
            {
                winsizex = (ushort)((winsizex - 4) / 2);
                winsizey = (ushort)((winsizey - 4) / 2);
                binsize2 = 16;
            }
            // Any xres above 2 is a fixed output size taken from xres and yres instead of the box.
            if (xres > 2)
            {
                winsizex = (ushort)xres;
                winsizey = (ushort)yres;
            }

            aspectratio = Convert.ToSingle(winsizex) / Convert.ToSingle(winsizey);

            // With a fixed size, binsize2 is scaled to fit the box and an offset centres the image
            // on the side with spare room. For an 800 x 600 area (1.333) and 1920 x 1080 (1.778),
            // the box is narrower, so binsize2 = 8 * 800 / 1920 = 3.33 and ofsy = (600 - 800 /
            // 1.778) / 2 = 75.
            if (xres > 2)
            {
                aspectratio2 = (float)(pictureBox1.Width - 4) / (float)(pictureBox1.Height - 4);
                if (aspectratio2 < aspectratio)
                {
                    binsize2 = 8 * ((float)(pictureBox1.Width - 4) / (float)xres);
                    ofsy = Convert.ToInt16(((pictureBox1.Height - 4) - ((pictureBox1.Width - 4) / aspectratio)) / 2);
                }
                else
                {
                    binsize2 = 8 * ((float)(pictureBox1.Height - 4) / (float)yres);
                    ofsx = Convert.ToInt16(((pictureBox1.Width - 4) - ((pictureBox1.Height - 4) * aspectratio)) / 2);
                }
            }

            // Supersampling doubles both dimensions after aspect ratio, binsize2 and offsets are
            // fixed, so those keep their values from before the doubling.
            if (globals.supersample)
            {
                winsizex *= 2; winsizey *= 2;
            }
            // bgarr rows are yres_max + 1 apart. winsizey must therefore stay at yres_max or less
            // after supersampling, or each clear runs into the next row.
            for (var i = 0; i < winsizex + 1; i++)
            {
                Array.Clear(bgarr, (yres_max + 1) * i, winsizey + 1);
            }

            prec = 0;

            // A view field that fails to parse keeps its previous value, and its text box is reset
            // to that value. xcenterd and ycenterd keep double precision, while xcenter and
            // ycenter are float copies.
            try
            {
                xrange = float.Parse(textR.Text);
            }
            catch (FormatException)
            {
                textR.Text = Convert.ToString(xrange);
            }
            try
            {
                xcenterd = double.Parse(textX.Text);
                xcenter = (float)xcenterd;
            }
            catch (FormatException)
            {
                textX.Text = Convert.ToString(xcenter);
            }
            try
            {
                ycenterd = double.Parse(textY.Text);
                ycenter = (float)ycenterd;
            }
            catch (FormatException)
            {
                textY.Text = Convert.ToString(ycenter);
            }
            prec = 0;
            // binwd - binsd equals xrange / (w * (w + 1)) for width w, using the width after any
            // supersampling; it feeds the digit estimate below.
            var binwd = (double)xrange / (double)winsizex;


            var binsd = (double)xrange / (double)(winsizex + 1);

            var binsdiff = binwd - binsd;

            // aprec is roughly the decimal digits needed to tell neighbouring pixels apart at the
            // larger of the centre's coordinates. With centre 0.5, xrange 1e-6 and width 800,
            // binsdiff is 1.56e-12, giving (int)(-0.30 + 11.81) + 1 = 12 and level 1.
            aprec = (int)(Math.Log10(Math.Max(Math.Abs(xcenterd), Math.Abs(ycenterd))) - Math.Log10(binsdiff)) + 1;

            // aprec maps to a level: above 9 gives prec 1, above 18 gives 2, above 21 gives 3 and
            // above 26 gives 4. The label shows the level plus one, and level 4 shows as AP.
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
            // A nonzero globals.precision overrides the level with precision - 1, after the label
            // has already shown the automatic choice.
            if (globals.precision > 0)
            {
                prec = globals.precision - 1;
            }
            // At level 4, aprec is recomputed from the larger centre coordinate in pixel units,
            // plus 5, with a floor of 8. For xcenter 1, xrange 1e-20, width 800 and a y term no
            // larger, log10(8e22) truncates to 22, giving aprec 27.
            if (prec == 4)
            {
                var nmag = (int)Math.Log10(Math.Abs(xcenter) / xrange * Convert.ToSingle(winsizex));
                var nmag2 = (int)Math.Log10(Math.Abs((ycenter) / xrange * Convert.ToSingle(winsizex) / aspectratio));
                if (nmag > nmag2)
                {
                    aprec = nmag + 5;
                }
                else
                {
                    aprec = nmag2 + 5;
                }
                if (aprec < 8)
                {
                    aprec = 8;
                }
            }

            // scl is the width of one pixel in plane units, after any supersampling doubling.
            scl = xrange / Convert.ToSingle(winsizex);

            pictureBox1.Image = null;
            pictureBox1.BackgroundImage = null;
            pictureBox1.BackgroundImageLayout = ImageLayout.Zoom;
            // smax and smay count 8-pixel tiles across and down, plus one; smaxt is the number of
            // tile columns per thread. With 800 pixels and 8 threads, smax = 101 and smaxt = 12.
            smax = (ushort)(winsizex / 8 + 1);
            smay = (ushort)(winsizey / 8 + 1);
            smaxt = (ushort)(smax / threads);
            // The finish count is reset and plotting is set to 1 before timerPlot starts ticking
            // every 10 ms and PlotMe_part1 is called.
            threadfinish = 0;
            plotting = 1;

           
            timerPlot.Interval = 10;
            timerPlot.Start();
            PlotMe_part1();
        }
    }
}
