/*
 * Computes escape-time values for the fractal renderer and drives the selection rectangle drawn
 * over the picture. Each checkpoint routine iterates one point c, given as x and y, under z ->
 * sin(z) + c, z -> z^2 + c or z -> z^power + c, at float, double, Trip, Quadruple or BigRat
 * precision. Each routine packs its result into one uint as escape step * 2500 plus a smoothing
 * fraction, and returns 0 for points that never escape. The mouse handlers share form fields:
 * mousedraw holds the mode (1 new box, 2 drag box, 3 right-drag resize), xp and yp hold the anchor
 * or grab offset, and box_left, box_top, box_right and box_bottom hold the rectangle. MouseDown
 * sets the mode before MouseMove or MouseWheel reshape the box, redraw it over the saved bitmap
 * bmarr and refresh the range, precision and iteration fields.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Numerics;
using Triple;
namespace Fractal
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Iterates z -&gt; sin(z) + c starting from z = c, writing the complex sine as sin x cosh
        /// y + i cos x sinh y. Here r = e^-y and s = e^y, so 0.5(r + s) is cosh y and 0.5(s - r) is
        /// sinh y. The result is 0 if the orbit stays inside the radius for escape_iter steps, and
        /// otherwise the escape step * 2500 plus a fraction from 1 to 2499.
        /// </summary>
        static uint checkpoint3(float xf, float yf, uint escape_iter, uint escape_value_sq)
        {//a new Mandelbrot orbit calculator using complex exponential trig transform, not very fast or accurate 
            uint i = 0, t;
            int ix = 0;
            float x, y, x2, y2, xt, yt, r, s;
            double a, b, c, q;
            // x2 and y2 always hold the previous orbit point, which the escape step rescales;
            // before the first step they hold c itself.
            x = xf; y = yf; x2 = xf; y2 = yf;
            t = 0;
            while (i < escape_iter)
            {
                xt = (float)Math.Cos(x);
                yt = (float)Math.Sin(x);
                r = (float)Math.Exp(-y);
                s = (float)Math.Exp(y);
                // Both new parts use xt, yt, r and s taken from the old point, so assigning y
                // before x does not feed the new y into x.
                y = -0.5f * (r * xt - s * xt) + yf;
                x = 0.5f * (r * yt + s * yt) + xf;
                if (x * x + y * y > escape_value_sq)
                {
                    // t is the one-based count of steps taken, and setting i to escape_iter ends
                    // the loop after this pass.
                    t = i + 1;
                    i = escape_iter;
                    // a is |z| after escaping, c is |z| of the previous point and b is the escape
                    // radius. q scales the previous point onto the circle of radius b, and one
                    // more sine step from there gives a reference modulus.
                    a = Math.Sqrt(x * x + y * y);
                    c = Math.Sqrt(x2 * x2 + y2 * y2);
                    b = Math.Sqrt(escape_value_sq);
                    q = b / c;
                    xt = (float)Math.Cos(x2 * q);
                    yt = (float)Math.Sin(x2 * q);
                    r = (float)Math.Exp(-y2 * q);
                    s = (float)Math.Exp(y2 * q);
                    y = -0.5f * (r * xt - s * xt) + yf;
                    x = 0.5f * (r * yt + s * yt) + xf;
                    c = Math.Sqrt(x * x + y * y);
                    // The fraction is 2500 * (1 - ln(a - b) / ln(c - b)); Pow(..., 1) returns its
                    // argument unchanged. Example: a - b = e and c - b = e^4 give a ratio of 0.25
                    // and ix = 1875.
                    ix = ((int)(2500f * (0.5f - Math.Pow((Math.Log(a - b) / Math.Log(c - b) - 0.5f), 1))));
                    // Clamping keeps ix within 1..2499, so an escaped point always takes the
                    // positive branch below and stays inside its own band of 2500.
                    if (ix <= 0) { ix = 1; }
                    if (ix >= 2500) { ix = 2499; }
                }
                i = i + 1;
                // After an escape this stores the rescaled reference point, which is not read
                // again because the loop then ends.
                x2 = x; y2 = y;
            }
            // Escaped points become t * 2500 + ix, e.g. escape after 5 steps with ix = 1250 gives
            // 13750. The other branch handles ix of zero or less: it subtracts |ix| from t * 2500
            // when the result stays positive, and otherwise gives 1 for an escaped point and 0 for
            // one that never escaped.
            if (ix > 0)
            {
                t = t * 2500 + ((uint)(ix));
            }
            else
            {
                t = t * 2500;
                if (t > -ix) { t = t - (uint)(-ix); }
                else
                {
                    if (t != 0) { t = 1; }
                }
            }
            return t;
        }

        /// <summary>
        /// Same orbit, escape test and fraction as the float routine above, carried in double.
        /// </summary>
        static uint checkpointdouble3(double xf, double yf, uint escape_iter, uint escape_value_sq)
        {//the double precision (64 bit) version of the above algorithm
            uint i = 0, t;
            int ix = 0;
            double x, y, x2, y2, xt, yt;
            double a, b, c, r, s;
            x = xf; y = yf; x2 = xf; y2 = yf;
            t = 0;
            while (i < escape_iter)
            {
                xt = Math.Cos(x);
                yt = Math.Sin(x);
                r = Math.Exp(-y);
                s = Math.Exp(y);
                y = -0.5 * (r * xt - s * xt) + yf;
                x = 0.5 * (r * yt + s * yt) + xf;
                if (x * x + y * y > escape_value_sq)
                {
                    t = i + 1;
                    i = escape_iter;
                    a = Math.Sqrt(x * x + y * y);
                    c = Math.Sqrt(x2 * x2 + y2 * y2);
                    b = Math.Sqrt(escape_value_sq);
                    // s holds the scale b / c for a moment; the next three lines read it before
                    // the fourth overwrites it with e^(y2 * s), so these assignments must keep
                    // their order.
                    s = b / c;
                    // The reference step is rounded through float, so the fraction carries single
                    // precision even in this double routine.
                    xt = (float)Math.Cos(x2 * s);
                    yt = (float)Math.Sin(x2 * s);
                    r = (float)Math.Exp(-y2 * s);
                    s = (float)Math.Exp(y2 * s);
                    y = -0.5 * (r * xt - s * xt) + yf;
                    x = 0.5 * (r * yt + s * yt) + xf;
                    c = Math.Sqrt(x * x + y * y);
                    ix = ((int)(2500f * (0.5f - Math.Pow((Math.Log(a - b) / Math.Log(c - b) - 0.5f), 1))));
                    if (ix <= 0) { ix = 1; }
                    if (ix >= 2500) { ix = 2499; }
                }
                i = i + 1;
                x2 = x; y2 = y;
            }
            if (ix > 0)
            {
                t = t * 2500 + ((uint)(ix));
            }
            else
            {
                t = t * 2500;
                if (t > -ix) { t = t - (uint)(-ix); }
                else
                {
                    if (t != 0) { t = 1; }
                }
            }
            return t;
        }

        /// <summary>
        /// The orbit runs in Trip through qcos, qsin and qexp. The previous point x2, y2 and the
        /// whole fraction step run in double, which is enough for a value that ends up between 1
        /// and 2499.
        /// </summary>
        static uint checkpointTrip3(Trip xf, Trip yf, uint escape_iter, uint escape_value_sq)
        {//the Trip version of the above algorithm
            uint i = 0, t;
            int ix = 0;
            Trip x, y, xt, yt;
            Trip r, s;
            double a, b, c, q, x2, y2;
            // The explicit casts keep x2 and y2 as double copies; they are refreshed from the Trip
            // point at the end of every pass.
            x = xf; y = yf; x2 = (double)xf; y2 = (double)yf;
            t = 0;
            while (i < escape_iter)
            {
                xt = qcos(x);
                yt = qsin(x);
                r = qexp(-y);
                s = qexp(y);
                y =  (Trip)(-0.5) * (r * xt - s * xt) + yf;
                x =  (Trip)(0.5) * (r * yt + s * yt) + xf;
                // The escape test compares in Trip after converting escape_value_sq, so the orbit
                // itself never drops to double.
                if (x * x + y * y >  (Trip)escape_value_sq)
                {
                    t = i + 1;
                    i = escape_iter;
                    a = Math.Sqrt((double)x * (double)x + (double)y * (double)y);
                    c = Math.Sqrt(x2 * x2 + y2 * y2);
                    b = Math.Sqrt(escape_value_sq);
                    q = b / c;
                    xt =  (Trip)(float)Math.Cos(x2 * q);
                    yt =  (Trip)(float)Math.Sin(x2 * q);
                    r =  (Trip)(float)Math.Exp(-y2 * q);
                    s =  (Trip)(float)Math.Exp(y2 * q);
                    y =  (Trip)(-0.5) * (r * xt - s * xt) + yf;
                    x =  (Trip)0.5 * (r * yt + s * yt) + xf;
                    c = Math.Sqrt((double)x * (double)x + (double)y * (double)y);
                    ix = ((int)(2500f * (0.5f - Math.Pow((Math.Log(a - b) / Math.Log(c - b) - 0.5f), 1))));
                    if (ix <= 0) { ix = 1; }
                    if (ix >= 2500) { ix = 2499; }
                }
                i = i + 1;
                x2 = (double)x; y2 = (double)y;
            }
            if (ix > 0)
            {
                t = t * 2500 + ((uint)(ix));
            }
            else
            {
                t = t * 2500;
                if (t > -ix) { t = t - (uint)(-ix); }
                else
                {
                    if (t != 0) { t = 1; }
                }
            }
            return t;
        }

        /// <summary>
        /// The orbit and the rescaled reference step stay in System.Quadruple; only the escape
        /// radius b and the logarithms of the fraction use double.
        /// </summary>
        static uint checkpointQuadruple3(System.Quadruple xf, System.Quadruple yf, uint escape_iter, uint escape_value_sq)
        {//the Quadruple version of the above algorithm
            uint i = 0, t;
            int ix = 0;
            System.Quadruple x, y, x2, y2, xt, yt;
            System.Quadruple r, s;
            System.Quadruple a, c;
            double b;
            x = xf; y = yf; x2 = xf; y2 = yf;
            t = 0;
            while (i < escape_iter)
            {
                xt = System.Quadruple.Cos(x);
                yt = System.Quadruple.Sin(x);
                r = System.Quadruple.Exp(-y);
                s = System.Quadruple.Exp(y);
                y = (System.Quadruple)(-0.5) * (r * xt - s * xt) + yf;
                x = (System.Quadruple)0.5 * (r * yt + s * yt) + xf;
                if (x * x + y * y > (System.Quadruple)escape_value_sq)
                {
                    t = i + 1;
                    i = escape_iter;
                    a = System.Quadruple.Sqrt(x * x + y * y);
                    c = System.Quadruple.Sqrt(x2 * x2 + y2 * y2);
                    b = Math.Sqrt(escape_value_sq);
                    // s holds the scale b / c and is read by the next three lines before it is
                    // overwritten.
                    s = (System.Quadruple)b / c;
                    xt = System.Quadruple.Cos(x2 * s);
                    yt = System.Quadruple.Sin(x2 * s);
                    r =  System.Quadruple.Exp(-y2 * s);
                    s =  System.Quadruple.Exp(y2 * s);
                    y = (System.Quadruple)(-0.5) * (r * xt - s * xt) + yf;
                    x = (System.Quadruple)0.5 * (r * yt + s * yt) + xf;
                    // The reference modulus is measured in double and converted back, and both
                    // moduli are cast to double again for Math.Log.
                    c = (System.Quadruple)Math.Sqrt((double)x * (double)x + (double)y * (double)y);
                    ix = ((int)(2500f * (0.5f - Math.Pow((Math.Log((double)a - b) / Math.Log((double)c - b) - 0.5f), 1))));
                    if (ix <= 0) { ix = 1; }
                    if (ix >= 2500) { ix = 2499; }
                }
                i = i + 1;
                x2 = x; y2 = y;
            }
            if (ix > 0)
            {
                t = t * 2500 + ((uint)(ix));
            }
            else
            {
                t = t * 2500;
                if (t > -ix) { t = t - (uint)(-ix); }
                else
                {
                    if (t != 0) { t = 1; }
                }
            }
            return t;
        }

        /// <summary>
        /// Iterates z -&gt; z^2 + c starting from z = c. Each pass takes two steps, so the escape
        /// test runs half as often, over passes 1 to er - 1 with er = escape_iter / 2. When a pass
        /// escapes, the code returns to the point saved before that pass and single-steps to find
        /// the exact escape step, then derives a smooth fraction from the final modulus.
        /// </summary>
        static uint checkpoint(float xf, float yf, uint escape_iter, uint escape_value_sq)
        {//a faster algorithm using the Linas Vepstas method of doing things, it calculates twice as fast as the basic form, especially on images where stars are missing in the main bulb
            uint i = 1, t, er;
            int ix = 0;
            float x, y, x2, y2, zd, wd;
            x = xf; y = yf;
            t = 0;
            er = escape_iter / 2;
            x2 = 0;
            y2 = 0;
            while (i < er)
            {
                // x2 and y2 save the point before each pair of steps; only the copy from the
                // escaping pass is used afterwards.
                x2 = x;
                y2 = y;
                // zd is the real part of the intermediate point, and y briefly holds its imaginary
                // part before the second step.
                zd = x * x - y * y + xf;
                y = 2 * x * y + yf;
                x = zd * zd - y * y + xf;
                y = 2 * zd * y + yf;
                if (x * x + y * y > escape_value_sq)
                {
                    // i starts at 1, so escaping in pass i sets t = i + 1 and the single-step
                    // counter restarts at 2t - 1; e.g. escape in pass 3 gives t = 4 and a restart
                    // at 7.
                    t = i + 1;
                    i = er;
                }
                i = i + 1;
            }
            // t stays 0 when no pass escaped, so such points skip the refinement and return 0.
            if (t != 0)
            {
                i = t * 2 - 1;
                x = x2;
                y = y2;
                while (i < escape_iter)
                {
                    wd = x * x - y * y;
                    y = 2 * x * y + yf;
                    x = wd + xf;
                    if ((x * x + y * y) > escape_value_sq)
                    {
                        // t becomes the exact single-step counter at escape; if the counter
                        // reaches escape_iter first, t keeps the value set by the pass.
                        t = i;
                        i = escape_iter;
                    }
                    i = i + 1;
                }
                // Half of ln(x*x + y*y) is ln|z|, so ix = 2500 * (1 - ln(ln|z|) * rln2). This
                // value is not clamped, and a zero or negative ix takes the subtracting branch
                // below.
                ix = ((int)((1 - Math.Log(Math.Log(x * x + y * y) * 0.5) * rln2) * 2500));
            }
            if (ix > 0)
            {
                t = t * 2500 + ((uint)(ix));
            }
            else
            {
                t = t * 2500;
                // Example for a negative fraction: t = 10 and ix = -300 give 25000 - 300 = 24700.
                if (t > -ix) { t = t - (uint)(-ix); }
                else
                {
                    if (t != 0) { t = 1; }
                }
            }
            return t;
        }

        /// <summary>
        /// Iterates z -&gt; z^power + c in polar form. zd holds |z|^2, so Pow(zd, power / 2) is
        /// |z|^power, and the Atan2 angle, which lies in (-pi, pi], is multiplied by power.
        /// </summary>
        static uint checkpoint2(float xf, float yf, uint escape_iter, uint escape_value_sq, float power)
        {//algorithm for fractals with arbirtrary integer powers greater than 2
            float rlog;
            // rlog is 1 / ln(power) for positive power and 0 otherwise; it is negative for power
            // between 0 and 1. Because of the rlog > 0 test below, the fraction is only computed
            // for power of at least 1.
            if (power > 0) { rlog = Convert.ToSingle(1 / Math.Log(power)); }
            else { rlog = 0; }
            uint i = 1, t;
            int ix = 0;
            float x, y, zd, wd;
            x = xf; y = yf;
            t = 0;
            // zd starts as |c|^2 because the first pass raises c itself to the power.
            zd = x * x + y * y;
            float powhalf = power / 2;
            while (i < escape_iter)
            {
                wd = Convert.ToSingle(Math.Atan2(y, x));
                zd = Convert.ToSingle(Math.Pow(zd, powhalf));
                x = zd * Convert.ToSingle(Math.Cos(wd * power)) + xf;
                y = zd * Convert.ToSingle(Math.Sin(wd * power)) + yf;
                zd = x * x + y * y;
                if (zd > escape_value_sq)
                {
                    // i starts at 1, so t is the one-based step count at escape.
                    t = i;
                    i = escape_iter;
                    if (rlog > 0)
                    {
                        // ix = 2500 * (1 - ln(ln|z|) / ln(power)). Example: power 3 and |z|^2 =
                        // e^4 give ln|z| = 2, ln 2 / ln 3 ≈ 0.631 and ix = 922.
                        ix = ((int)((1 - Math.Log(Math.Log(x * x + y * y) * 0.5) * rlog) * 2500));
                    }
                }
                    
                i = i + 1;
            }
            // With no fraction, as for power below 1, an escaped point is stored as exactly t *
            // 2500.
            if (ix > 0)
            {
                t = t * 2500 + ((uint)(ix));
            }
            else
            {
                t = t * 2500;
                if (t > -ix) { t = t - (uint)(-ix); }
                else
                {
                    if (t != 0) { t = 1; }
                }
            }
            return t;
        }

        /// <summary>
        /// Double version of the power routine; the counter again starts at 1, while powhalf and
        /// power remain float.
        /// </summary>
        static uint checkpointdouble2(double xf, double yf, uint escape_iter, uint escape_value_sq, float power)
        {//the double precision (64 bit) version of the above algorithm
            double rlog;
            if (power > 0) { rlog = 1 / Math.Log(power); }
            else { rlog = 0; }
            uint i = 1, t;
            int ix = 0;
            double x, y, zd, wd;
            x = xf; y = yf;
            t = 0;
            zd = x * x + y * y;
            float powhalf = power / 2;
            while (i < escape_iter)
            {
                wd = Math.Atan2(y, x);
                zd = Math.Pow(zd, powhalf);
                x = zd * Math.Cos(wd * power) + xf;
                y = zd * Math.Sin(wd * power) + yf;
                zd = x * x + y * y;
                if (zd > escape_value_sq)
                {
                    t = i;
                    i = escape_iter;
                    if (rlog > 0)
                    {
                        ix = ((int)((1 - Math.Log(Math.Log(x * x + y * y) * 0.5) * rlog) * 2500));
                    }
                }
                    
                i = i + 1;
            }
            if (ix > 0)
            {
                t = t * 2500 + ((uint)(ix));
            }
            else
            {
                t = t * 2500;
                if (t > -ix) { t = t - (uint)(-ix); }
                else
                {
                    if (t != 0) { t = 1; }
                }
            }
            return t;
        }

        /// <summary>
        /// Raises the magnitude with Trip.Pow, but computes the angle, cosine and sine in double
        /// and converts them back. The counter starts at 0, so t is one lower than in the float and
        /// double versions for the same orbit, and a point escaping on the first pass gets t = 0.
        /// </summary>
        static uint checkpointTrip2(Trip xf, Trip yf, uint escape_iter, uint escape_value_sq, float power)
        {//the trip version of the above algorithm
            double rlog;
            if (power > 0) { rlog = 1 / Math.Log(power); }
            else { rlog = 0; }
            uint i = 0, t;
            int ix = 0;
            Trip x, y, zd, wd;
            x = xf; y = yf;
            t = 0;
            zd = x * x + y * y;
            float powhalf = power / 2;
            while (i < escape_iter)
            {
                wd = (Trip)Math.Atan2((double)y, (double)x);
                zd = Trip.Pow(zd, (double)powhalf);
                x = zd * (Trip)Math.Cos((double)wd * power) + xf;
                y = zd * (Trip)Math.Sin((double)wd * power) + yf;
                zd = x * x + y * y;
                if (zd >  (Trip)escape_value_sq)
                {
                    t = i;
                    i = escape_iter;
                    if (rlog > 0)
                    {
                        // zd is used directly as |z|^2, the same value as x*x + y*y just computed.
                        ix = ((int)((1 - Math.Log(Math.Log((double)zd) * 0.5) * rlog) * 2500));
                    }
                }
                    
                i = i + 1;
            }
            if (ix > 0)
            {
                t = t * 2500 + ((uint)(ix));
            }
            else
            {
                t = t * 2500;
                if (t > -ix) { t = t - (uint)(-ix); }
                else
                {
                    if (t != 0) { t = 1; }
                }
            }
            return t;
        }

        /// <summary>
        /// The angle, the power, the cosine and the sine all stay in System.Quadruple, and only the
        /// fraction drops to double. The counter is zero-based, as in the Trip version.
        /// </summary>
        static uint checkpointQuadruple2(System.Quadruple xf, System.Quadruple yf, uint escape_iter, uint escape_value_sq, float power)
        {//the Quadruple version of the above algorithm
            double rlog;
            if (power > 0) { rlog = 1 / Math.Log(power); }
            else { rlog = 0; }
            uint i = 0, t;
            int ix = 0;
            System.Quadruple x, y, zd, wd;
            x = xf; y = yf;
            t = 0;
            zd = x * x + y * y;
            float powhalf = power / 2;
            while (i < escape_iter)
            {
                wd = System.Quadruple.ATan2(y, x);
                zd = System.Quadruple.Pow(zd, (System.Quadruple)powhalf);
                x = zd * System.Quadruple.Cos(wd * (System.Quadruple)power) + xf;
                y = zd * System.Quadruple.Sin(wd * (System.Quadruple)power) + yf;
                zd = x * x + y * y;
                if (zd > (System.Quadruple)escape_value_sq)
                {
                    t = i;
                    i = escape_iter;
                    if (rlog > 0)
                    {
                        ix = ((int)((1 - Math.Log(Math.Log((double)zd) * 0.5) * rlog) * 2500));
                    }
                }
                    
                i = i + 1;
            }
            if (ix > 0)
            {
                t = t * 2500 + ((uint)(ix));
            }
            else
            {
                t = t * 2500;
                if (t > -ix) { t = t - (uint)(-ix); }
                else
                {
                    if (t != 0) { t = 1; }
                }
            }
            return t;
        }

        /// <summary>
        /// Keeps the point in fixed point: x.n and y.n are read as numerators over 2^x.dp, so y
        /// must share x's dp. Each pass takes the angle from double copies, raises |z|^2 as a
        /// Quadruple to power / 2, and adds the scaled real and imaginary parts of z^power to the
        /// exact numerators of c.
        /// </summary>
        static uint checkpointBigRat2(BigRat x, BigRat y, uint escape_iter, uint escape_value_sq, float power)
        {//the BigRat version of the above algorithm
            double rlog;
            if (power > 0) { rlog = 1 / Math.Log(power); }
            else { rlog = 0; }
            uint i = 0;
            int ix = 0;
            double dpower = power;
            BigInteger xm = x.n;
            BigInteger ym = y.n;
            // bim = 2^dp is the fixed-point scale and freebim its reciprocal; e.g. with dp = 4, n
            // = 24 stands for 1.5.
            BigInteger bim = BigInteger.Pow(2, x.dp);
            double freebim = 1 / (double)bim;
            uint interval = 0;
            // Dividing by bim once keeps zd on the same scale, since (n_x^2 + n_y^2) / 2^dp is
            // |z|^2 * 2^dp, truncated by the integer division.
            BigInteger zd = BigInteger.Divide(xm * xm + ym * ym,bim);
            float powhalf = power / 2;
            double xd = (double)xm * freebim;
            double yd = (double)ym * freebim;
            System.Quadruple zq;
            zq = (System.Quadruple)((double)zd * freebim);
            while (i < escape_iter)
            {
                double oq;
                double col;
                System.Quadruple eq;
                // Because the angle comes from xd and yd, only the stored numerators keep full
                // precision, not the angle.
                oq = (double)System.Quadruple.ATan2((System.Quadruple)yd, (System.Quadruple)xd);
                eq = System.Quadruple.Pow(zq, (System.Quadruple)powhalf);
                // col is the real part of z^power times bim; the BigInteger cast truncates it to
                // whole fixed-point units before it is added to c's numerator. xm is not updated
                // after setup, because the new real numerator lives in cind.
                col = Math.Cos(oq * dpower) * (double)bim * (double)eq;
                BigInteger cind = x.n + (BigInteger)col;
                col = Math.Sin(oq * dpower) * (double)bim * (double)eq;
                ym = y.n + (BigInteger)(col);
                zd = BigInteger.Divide(cind * cind + ym * ym, bim);
                xd = (double)cind * freebim;
                yd = (double)ym * freebim;
                zq = (System.Quadruple)((double)zd * freebim);
                // The escape test uses the Quadruple copy of |z|^2, and interval counts from 0 as
                // in the Trip version.
                if (zq > (System.Quadruple)escape_value_sq)
                {
                    interval = i;
                    i = escape_iter;
                    if (rlog > 0)
                    {
                        ix = ((int)((1 - Math.Log(Math.Log((double)zq) * 0.5) * rlog) * 2500));
                    }
                }
                    
                i = i + 1;
            }
            if (ix > 0)
            {
                interval = interval * 2500 + ((uint)(ix));
            }
            else
            {
                interval = interval * 2500;
                if (interval > -ix) { interval = interval - (uint)(-ix); }
                else
                {
                    if (interval != 0) { interval = 1; }
                }
            }
            return interval;
        }

        /// <summary>
        /// Double version of the two-steps-per-pass routine. Its pass counter starts at 0, so it
        /// runs er passes, and escaping in pass i gives t = i + 1 and a restart at 2t - 1; e.g. the
        /// first pass gives t = 1 and a restart at 1.
        /// </summary>
        static uint checkpointdouble(double xd, double yd, uint escape_iter, uint escape_value_sq)
        {//the double precision (64 bit) version of checkpoint
            uint i = 0, t;
            int ix = 0;
            double x, y, x2, y2, zd, wd;
            x = xd; y = yd;
            t = 0;
            uint er = escape_iter / 2;
            x2 = 0;
            y2 = 0;
            while (i < er)
            {
                x2 = x;
                y2 = y;
                zd = x * x - y * y + xd;
                y = 2 * x * y + yd;
                x = zd * zd - y * y + xd;
                y = 2 * zd * y + yd;
                if (x * x + y * y > escape_value_sq)
                {
                    t = i + 1;
                    i = er;
                }
                i = i + 1;
            }
            if (t != 0)
            {
                i = t * 2 - 1;
                x = x2;
                y = y2;
                while (i < escape_iter)
                {
                    wd = x * x - y * y;
                    y = 2 * x * y + yd;
                    x = wd + xd;
                    if (x * x + y * y > escape_value_sq)
                    {
                        t = i;
                        i = escape_iter;
                    }
                    i = i + 1;
                }
                ix = ((int)((1 - Math.Log(Math.Log(x * x + y * y) * 0.5) * rln2) * 2500));
            }
            if (ix > 0)
            {
                t = t * 2500 + ((uint)(ix));
            }
            else
            {
                t = t * 2500;
                if (t > -ix) { t = t - (uint)(-ix); }
                else
                {
                    if (t != 0) { t = 1; }
                }
            }
            return t;
        }
        /// <summary>
        /// Runs on every mouse move and, apart from clearing pointclick, does nothing unless
        /// MouseDown has set mousedraw to 1, 2 or 3.
        /// </summary>
        private void pictureBox1_MouseMove(object sender, MouseEventArgs e)
        {//deals with drawing the selection square for both zooming by selection and dragging images around
            pointclick = 0;
         if (mousedraw == 1) 
         {
                // Putting bmarr back and calling Update repaints the picture, which erases the
                // rectangle drawn on the previous move; the old Graphics is disposed before this
                // move creates a new one.
                pictureBox1.Image = bmarr;
                pictureBox1.Update();
                g?.Dispose(); g = pictureBox1.CreateGraphics();
                // The cursor gives one corner, and the anchor (xp, yp) set by MouseDown gives the
                // other.
                box_right = Convert.ToInt16(e.X); box_bottom = Convert.ToInt16(e.Y);
                box_left = xp; box_top = yp;
                // Swap so that (box_left,box_top) is top-left and (box_right,box_bottom) is
                // bottom-right, whatever the drag direction.
                if (box_right < xp){box_left = box_right; box_right = xp;}
                if (box_bottom < yp) { box_top = box_bottom; box_bottom = yp; }
                // aspectratio2 is the width-to-height ratio of the dragged box, and a zero height
                // falls back to aspectratio instead of dividing by zero.
                if (box_bottom != box_top) { aspectratio2 = Convert.ToSingle(box_right - box_left) / Convert.ToSingle(box_bottom - box_top); }
                else { aspectratio2 = aspectratio; }
                // The box is forced to aspectratio: a box wider than that keeps its width and gets
                // height width / aspectratio, and otherwise keeps its height and gets width height
                // * aspectratio. Example: aspectratio 1.5 and a 300 by 100 drag (ratio 3) become
                // 300 by 200.
                if (aspectratio2 > aspectratio)
                {
                    temp2 = box_right - box_left;
                    // After the swap, yp differs from box_bottom only when the anchor is the top
                    // edge. In that case the box grows down; otherwise it grows up from the bottom.
                    if (yp != box_bottom)
                    {
                        temp = yp + temp2 / aspectratio;
                        box_bottom = (short)temp;
                    }
                    else
                    {
                        temp = yp - temp2 / aspectratio;
                        box_top = (short)temp;
                    }
                }
                else
                {
                    temp2 = box_bottom - box_top;
                    // After the swap, xp differs from box_right only when the anchor is the left
                    // edge, so the box grows to the right; otherwise it grows left from the right
                    // edge.
                    if (xp != box_right)
                    {
                        temp = xp + temp2 * aspectratio;
                        box_right = (short)temp;
                    }
                    else
                    {
                        temp = xp - temp2 * aspectratio;
                        box_left = (short)temp;
                    }
                }
                g.DrawRectangle(myPen, box_left, box_top, box_right - box_left, box_bottom - box_top);
            }
         else if (mousedraw == 2)
            {
                // Mode 2 moves the box without resizing it: xp and yp hold the grab offset inside
                // the box, so the top-left corner follows the cursor minus that offset, and temp2
                // carries each size over.
                pictureBox1.Image = bmarr;
                pictureBox1.Update();
                g?.Dispose(); g = pictureBox1.CreateGraphics();
                temp2 = box_right - box_left;
                box_left = (short)((short)e.X - xp);
                box_right = (short)(box_left + temp2);
                temp2 = box_bottom - box_top;
                box_top = (short)(e.Y - yp);
                box_bottom = (short)(box_top + temp2);
                g.DrawRectangle(myPen, box_left, box_top, box_right - box_left, box_bottom - box_top);
            }
            else if (mousedraw == 3)
            {
                // Mode 3 resizes with vertical motion only: moving up by sgn pixels grows the box
                // by sgn at both top and bottom, and moving down shrinks it. yp is reset to the
                // cursor so each event applies only the new movement.
                sgn = Convert.ToInt16(yp - e.Y);
                if (sgn != 0)
                {
                    box_top = (short)(box_top - sgn);
                    box_bottom = (short)(box_bottom + sgn);
                    yp = (short)e.Y;
                    temp2 = box_bottom - box_top;
                    if (temp2 > 0)
                    {
                        // The width is rebuilt from the new height times aspectratio around the
                        // unchanged horizontal centre, and xp is reused for the new left edge.
                        temp = (Convert.ToSingle(box_right + box_left)) / 2;
                        temp3 = Convert.ToSingle(temp2) * aspectratio / 2;
                        xp = Convert.ToInt16(temp - temp3);
                        box_right = Convert.ToInt16(temp + temp3);
                        box_left = xp;
                        pictureBox1.Image = bmarr;
                        pictureBox1.Update();
                        g?.Dispose(); g = pictureBox1.CreateGraphics();
                        g.DrawRectangle(myPen, box_left, box_top, box_right - box_left, box_bottom - box_top);
                        temp2 = box_right - box_left;
                        // temp is the box width as a fraction of the picture width less 4 pixels,
                        // so temp * xrange is the range the selection will cover.
                        temp = Convert.ToSingle(temp2) / (Convert.ToSingle (pictureBox1.Width - 4));
                        textR.Text = Convert.ToString(temp * xrange);
                        prec = 0;
                        aspectratio = Convert.ToSingle(winsizex) / Convert.ToSingle(winsizey);
                        double d, l, m;
                        // d and l are the spacings of that range over winsizex and over winsizex +
                        // 1 pixels, and their difference m is about range / (winsizex * (winsizex
                        // + 1)).
                        d = (double)((float)(xrange * temp)) / (double)winsizex;
                        l = (double)((float)(xrange * temp)) / (double)(winsizex+1);
                        m = d - l;
                        // aprec estimates the decimal digits needed: log10 of the centre's
                        // magnitude minus log10 of m, plus 1. Example: range 3e-10, winsizex 1000
                        // and xcenterd -0.75 give m ≈ 3e-16, aprec = 16 and prec 1, shown as 2.
                        aprec = (int)(Math.Log10(Math.Abs(xcenterd)) - Math.Log10(m)) + 1;
                        // The thresholds 9, 18, 21 and 26 pick prec 0 to 4; each later test
                        // overrides the earlier ones, and level 4 is labelled AP instead of a
                        // number.
                        if (aprec > (float)9) { prec = 1; }
                        if (aprec > 18) { prec = 2; }
                        if (aprec > 21) { prec = 3; }
                        if (aprec > 26) { prec = 4; }
                        if (prec < 4) { labelPrec.Text = Convert.ToString(prec + 1); }
                        else { labelPrec.Text = "AP"; }
                        // The suggested iteration count is 255 * (3 / range)^0.3 * itermodifier,
                        // e.g. 255 * itermodifier at range 3, and it rises as the range shrinks.
                        temp = 255 * Convert.ToSingle(Math.Pow(3.0 / (temp * xrange), 0.3)) * itermodifier;
                        textIter.Text = Convert.ToString(Convert.ToInt64(temp));
                    }
                    else
                    {
                        // A height of zero or less cancels the selection: the mode and box are
                        // reset, the saved bitmap is restored, and the fields are refilled for the
                        // full current view.
                        mousedraw = 0;
                        xp = 0; yp = 0; box_right = 0; box_bottom = 0; box_left = 0; box_top = 0;
                        pictureBox1.Image = bmarr;
                        pictureBox1.Update();
                        textR.Text = Convert.ToString(xrange);
                        prec = 0;
                        aspectratio = Convert.ToSingle(winsizex) / Convert.ToSingle(winsizey);
                        double k, l, m;
                        k = (double)xrange / (winsizex);
                        l = xrange/ (double)((winsizex+1));
                        m = k - l;
                        aprec = (int)(Math.Log10(Math.Abs(xcenterd)) - Math.Log10(m)) + 1;
                        if (aprec > (float)9) { prec = 1; }
                        if (aprec > 18) { prec = 2; }
                        if (aprec > 21) { prec = 3; }
                        if (aprec > 26) { prec = 4; }
                        if (prec < 4) { labelPrec.Text = Convert.ToString(prec + 1); }
                        else { labelPrec.Text = "AP"; }
                        temp = 255 * Convert.ToSingle(Math.Pow(3.0 / xrange, 0.3)) *itermodifier;
                        textIter.Text = Convert.ToString(Convert.ToUInt64(temp));
                        // The centre is shown from xcenter, xcenterd, globals.xcentert,
                        // globals.xcenterq or xcentera for precision levels 0, 1, 2, 3 and 4.
                        if (prec == 0) { textX.Text = Convert.ToString(xcenter); textY.Text = Convert.ToString(ycenter); }
                        else if (prec == 1) { textX.Text = Convert.ToString(xcenterd); textY.Text = Convert.ToString(ycenterd); }
                        else if (prec == 3) { textX.Text = globals.xcenterq.ToString(); textY.Text = globals.ycenterq.ToString(); }
                        else if (prec == 2) { textX.Text = globals.xcentert.ToString(Triple.TripleStringFormat.ScientificExact); textY.Text = globals.ycentert.ToString(Triple.TripleStringFormat.ScientificExact); }
                        else if (prec == 4) { textX.Text = BigRat.ToString(xcentera); textY.Text = BigRat.ToString(ycentera); }
                    }
                }
            }
        }

        /// <summary>
        /// Ignored while globals.stitchme or plotting is nonzero. A left press strictly inside the
        /// current box starts dragging with the grab offset in xp and yp, and a press anywhere else
        /// starts a new box anchored at the cursor. A right press starts mode 3 only when a box
        /// exists, meaning box_right and box_bottom are positive.
        /// </summary>
        private void pictureBox1_MouseDown(object sender, MouseEventArgs e)
        {//Records the points clicked so that the mousewheel can scroll or zoom the screen
            if (globals.stitchme == 0 & plotting == 0)
            {
                if (e.Button == System.Windows.Forms.MouseButtons.Left)
                {
                    if (e.X > box_left & e.X < box_right & e.Y > box_top & e.Y < box_bottom)
                    {
                        temp2 = e.X - box_left;
                        xp = (short)temp2;
                        temp2 = e.Y - box_top;
                        yp = (short)temp2;
                        mousedraw = 2;
                        pointclick = 1;
                    }
                    else
                    {
                        xp = (short)e.X; yp = (short)e.Y; mousedraw = 1;
                        // Subtracting 4 pixels matches the width that MouseMove and MouseWheel use
                        // when they turn the box size into a range.
                        aspectratio = Convert.ToSingle (pictureBox1.Width - 4)/ Convert.ToSingle (pictureBox1.Height - 4); 
                    }
                }
                else if (e.Button == System.Windows.Forms.MouseButtons.Right)
                {
                    if (box_right > 0 & box_bottom > 0)
                    {
                        mousedraw = 3; xp = (short)e.X; yp = (short)e.Y;
                    }
                }
            }
        }

        /// <summary>
        /// Each wheel event changes the box height by 2 pixels: a positive Delta shrinks it, and a
        /// zero or negative Delta grows it. The event is ignored while there is no valid box or
        /// while mode 3 is active.
        /// </summary>
        private void pictureBox1_MouseWheel(object sender, MouseEventArgs e)
        {//does the zooming, plus the like on the screen to allow for the buttons to be loaded with the appropriate values
            if ((box_right > box_left) & (box_bottom > box_top) & (!(mousedraw == 3)))
            {
                sgn = 1;
                if (e.Delta > 0) { sgn = -1; }
                box_top = (short)(box_top - sgn);
                box_bottom = (short)(box_bottom + sgn);
                // yp follows the new top edge.
                yp = box_top;
                temp2 = box_bottom - box_top;
                if (temp2 > 0)
                {
                    temp = (Convert.ToSingle(box_right + box_left)) / 2;
                    // The width uses aspectratio as it stands, before it is reset to winsizex /
                    // winsizey at the end of this branch.
                    temp3 = Convert.ToSingle(temp2) * aspectratio / 2;
                    xp = Convert.ToInt16(temp - temp3);
                    box_right = Convert.ToInt16(temp + temp3);
                    box_left = xp;
                    pictureBox1.Image = bmarr;
                    pictureBox1.Update();
                    g?.Dispose(); g = pictureBox1.CreateGraphics();
                    g.DrawRectangle(myPen, box_left, box_top, box_right - box_left, box_bottom - box_top);
                    temp2 = box_right - box_left;
                    temp = Convert.ToSingle(temp2) / (Convert.ToSingle(pictureBox1.Width - 4));
                    textR.Text = Convert.ToString(temp * xrange);
                    double k, l, m;
                    // Same digit estimate as in the resize mode, here computed entirely in double
                    // from the selection's range.
                    k = (double)xrange * (double)(temp) / winsizex;
                    l = ((double)xrange * (double)(temp)) / (winsizex+1);
                    m = k - l;
                    aprec = (int)(Math.Log10(Math.Abs(xcenterd)) - Math.Log10(m)) + 1;//decides how many digits precision are necssary
                    prec = 0;
                    if (aprec > (float)9) { prec = 1; }
                    if (aprec > 18) { prec = 2; }
                    if (aprec > 21) { prec = 3; }
                    if (aprec > 26) { prec = 4; }
                    if (prec < 4) { labelPrec.Text = Convert.ToString(prec + 1); }
                    else { labelPrec.Text = "AP"; }
                    // Example: range 3 gives 1585 * 3^-0.274 ≈ 1173 times itermodifier.
                    temp = (float)(1585*Math.Pow(temp * xrange, -0.27397738)) * itermodifier;//empirical value for adjusting maximum number of iterations for the object, I used a very small number of escape iterations in this program, modern machine speeds allow for more iterations to be done
                    textIter.Text = Convert.ToString(Convert.ToInt64(temp));
                    aspectratio = Convert.ToSingle(winsizex) / Convert.ToSingle(winsizey);
                }
                else
                {
                    // The box collapsed to zero height, so the selection is cleared and the fields
                    // show the full current view again.
                    mousedraw = 0;
                    xp = 0; yp = 0; box_right = 0; box_bottom = 0; box_left = 0; box_top = 0;
                    pictureBox1.Image = bmarr;
                    pictureBox1.Update();
                    textR.Text = Convert.ToString(xrange);
                    prec = 0;
                    aspectratio = Convert.ToSingle(winsizex) / Convert.ToSingle(winsizey);
                    double k, l, m;
                    k = (double)xrange / winsizex;
                    l = (double)xrange / (winsizex +1);
                    m = k - l;
                    aprec = (int)(Math.Log10(Math.Abs(xcenterd)) - Math.Log10(m)) + 1;
                    if (aprec > (float) 9) { prec = 1; }
                    if (aprec > 18) { prec = 2; }
                    if (aprec > 21) { prec = 3; }
                    if (aprec > 26) { prec = 4; }
                    if (prec < 4) { labelPrec.Text = Convert.ToString(prec + 1); }
                    else { labelPrec.Text = "AP"; }
                    // The full-view suggestion uses the current xrange in place of the selection's
                    // range.
                    temp = (float)(1585*Math.Pow(xrange, -0.27397738)) * itermodifier;
                    textIter.Text = Convert.ToString(Convert.ToUInt64(temp));
                    if (prec == 0) { textX.Text = Convert.ToString(xcenter); textY.Text = Convert.ToString(ycenter); }
                    else if (prec == 1) { textX.Text = Convert.ToString(xcenterd); textY.Text = Convert.ToString(ycenterd); }
                    else if (prec == 3) { textX.Text = globals.xcenterq.ToString(); textY.Text = globals.ycenterq.ToString(); }
                    else if (prec == 2) { textX.Text = globals.xcentert.ToString(Triple.TripleStringFormat.ScientificExact); textY.Text = globals.ycentert.ToString(Triple.TripleStringFormat.ScientificExact); }
                    else if (prec == 4) { textX.Text = BigRat.ToString(xcentera); textY.Text = BigRat.ToString(ycentera); }
                }
            }
        }
        private void pictureBox1_Click(object sender, EventArgs e)
        {}

    }
}
