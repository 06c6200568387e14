// Stand-in: the double-double arithmetic core (a 106-bit significand, about 32 decimal digits)
// behind the stubs/ stand-ins for Triple.Trip and System.Quadruple, two number libraries that
// no package registry serves. It is this project's own code, not the libraries'.
using System;
using System.Globalization;
using System.Numerics;
using System.Text;

namespace Stubs
{
    internal struct DoubleDouble : IComparable<DoubleDouble>
    {
        internal readonly double Hi, Lo;

        internal DoubleDouble(double hi, double lo) { Hi = hi; Lo = lo; }

        internal static readonly DoubleDouble Zero = new DoubleDouble(0, 0);
        internal static readonly DoubleDouble One = new DoubleDouble(1, 0);
        internal static readonly DoubleDouble Pi = new DoubleDouble(3.141592653589793116, 1.224646799147353207e-16);
        internal static readonly DoubleDouble Ln2 = new DoubleDouble(6.931471805599452862e-01, 2.319046813846299558e-17);

        static DoubleDouble QuickTwoSum(double a, double b)
        {
            double s = a + b;
            return new DoubleDouble(s, b - (s - a));
        }

        static DoubleDouble TwoSum(double a, double b)
        {
            double s = a + b;
            double bb = s - a;
            return new DoubleDouble(s, (a - (s - bb)) + (b - bb));
        }

        static void Split(double a, out double hi, out double lo)
        {
            double t = 134217729.0 * a;
            hi = t - (t - a);
            lo = a - hi;
        }

        static DoubleDouble TwoProd(double a, double b)
        {
            double p = a * b;
            Split(a, out double ah, out double al);
            Split(b, out double bh, out double bl);
            return new DoubleDouble(p, ((ah * bh - p) + ah * bl + al * bh) + al * bl);
        }

        public static implicit operator DoubleDouble(double d) { return new DoubleDouble(d, 0); }

        public static explicit operator DoubleDouble(BigInteger b)
        {
            double hi = (double)b;
            if (double.IsInfinity(hi)) return new DoubleDouble(hi, 0);
            return QuickTwoSum(hi, (double)(b - new BigInteger(hi)));
        }

        public static DoubleDouble operator -(DoubleDouble a) { return new DoubleDouble(-a.Hi, -a.Lo); }

        public static DoubleDouble operator +(DoubleDouble a, DoubleDouble b)
        {
            DoubleDouble s = TwoSum(a.Hi, b.Hi);
            DoubleDouble t = TwoSum(a.Lo, b.Lo);
            s = QuickTwoSum(s.Hi, s.Lo + t.Hi);
            return QuickTwoSum(s.Hi, s.Lo + t.Lo);
        }

        public static DoubleDouble operator -(DoubleDouble a, DoubleDouble b) { return a + (-b); }

        public static DoubleDouble operator *(DoubleDouble a, DoubleDouble b)
        {
            DoubleDouble p = TwoProd(a.Hi, b.Hi);
            return QuickTwoSum(p.Hi, p.Lo + (a.Hi * b.Lo + a.Lo * b.Hi));
        }

        public static DoubleDouble operator /(DoubleDouble a, DoubleDouble b)
        {
            double q1 = a.Hi / b.Hi;
            if (double.IsInfinity(q1) || double.IsNaN(q1)) return q1;
            DoubleDouble r = a - b * q1;
            double q2 = r.Hi / b.Hi;
            r = r - b * q2;
            double q3 = r.Hi / b.Hi;
            return QuickTwoSum(q1, q2) + q3;
        }

        public int CompareTo(DoubleDouble b)
        {
            if (Hi != b.Hi) return Hi < b.Hi ? -1 : 1;
            return Lo < b.Lo ? -1 : (Lo > b.Lo ? 1 : 0);
        }

        internal bool IsFinite { get { return !double.IsNaN(Hi) && !double.IsInfinity(Hi); } }

        static DoubleDouble Scale(DoubleDouble a, int exp2)
        {
            double f = Math.Pow(2, exp2);
            return new DoubleDouble(a.Hi * f, a.Lo * f);
        }

        internal static DoubleDouble Sqrt(DoubleDouble a)
        {
            if (a.Hi <= 0) return Math.Sqrt(a.Hi);
            double x = Math.Sqrt(a.Hi);
            // One Newton step from the double root doubles its precision.
            return x + (a - TwoProd(x, x)) / (2 * x);
        }

        internal static DoubleDouble Exp(DoubleDouble a)
        {
            if (a.Hi > 709.8) return double.PositiveInfinity;
            if (a.Hi < -745.2) return Zero;
            double k = Math.Round(a.Hi / Ln2.Hi);
            // e^a = 2^k * (e^(r/1024))^1024 with |r| <= ln2/2.
            DoubleDouble r = Scale(a - Ln2 * k, -10);
            DoubleDouble sum = Zero, term = One;
            for (int n = 1; n < 20; n++)
            {
                term = term * r / n;
                sum = sum + term;
            }
            for (int i = 0; i < 10; i++) sum = sum * sum + sum * 2;
            return Scale(sum + One, (int)k);
        }

        internal static DoubleDouble Log(DoubleDouble a)
        {
            if (a.Hi <= 0) return Math.Log(a.Hi);
            DoubleDouble y = Math.Log(a.Hi);
            // Newton steps on e^y = a.
            for (int i = 0; i < 2; i++) y = y + a * Exp(-y) - One;
            return y;
        }

        internal static DoubleDouble Pow(DoubleDouble a, DoubleDouble b)
        {
            if (a.Hi == 0) return b.Hi == 0 ? One : Zero;
            return Exp(b * Log(a));
        }

        // sin and cos of |r| <= pi/4 by their Taylor series.
        static void SinCosSmall(DoubleDouble r, out DoubleDouble sin, out DoubleDouble cos)
        {
            DoubleDouble r2 = r * r;
            DoubleDouble s = r, c = One, ts = r, tc = One;
            for (int n = 1; n < 16; n++)
            {
                ts = -ts * r2 / ((2 * n) * (2 * n + 1));
                tc = -tc * r2 / ((2 * n - 1) * (2 * n));
                s = s + ts;
                c = c + tc;
            }
            sin = s; cos = c;
        }

        internal static void SinCos(DoubleDouble a, out DoubleDouble sin, out DoubleDouble cos)
        {
            if (!a.IsFinite) { sin = double.NaN; cos = double.NaN; return; }
            DoubleDouble halfPi = Scale(Pi, -1);
            double k = Math.Round((a / halfPi).Hi);
            SinCosSmall(a - halfPi * k, out DoubleDouble s, out DoubleDouble c);
            switch ((int)(((long)k % 4 + 4) % 4))
            {
                case 0: sin = s; cos = c; break;
                case 1: sin = c; cos = -s; break;
                case 2: sin = -s; cos = -c; break;
                default: sin = -c; cos = s; break;
            }
        }

        internal static DoubleDouble Atan2(DoubleDouble y, DoubleDouble x)
        {
            DoubleDouble t = Math.Atan2(y.Hi, x.Hi);
            if (x.Hi == 0 && y.Hi == 0) return t;
            // Newton step on the angle: rotating (x, y) back by t leaves a small angle.
            SinCos(t, out DoubleDouble s, out DoubleDouble c);
            return t + (y * c - x * s) / (x * c + y * s);
        }

        static BigInteger Mantissa(double d, out int exp2)
        {
            long bits = BitConverter.DoubleToInt64Bits(d);
            int e = (int)((bits >> 52) & 0x7FF);
            long m = bits & 0xFFFFFFFFFFFFFL;
            if (e == 0) e = 1; else m |= 1L << 52;
            exp2 = e - 1075;
            return d < 0 ? -m : m;
        }

        /// <summary>
        /// Writes the exact value rounded to digits significant digits as d.ddd, followed by
        /// the letter e and the decimal exponent where that is not zero.
        /// </summary>
        internal string ToScientific(int digits, char e)
        {
            if (!IsFinite) return Hi.ToString(CultureInfo.InvariantCulture);
            if (Hi == 0) return "0";
            BigInteger mh = Mantissa(Hi, out int eh);
            BigInteger ml = Mantissa(Lo, out int el);
            int e0 = Math.Min(eh, el);
            BigInteger n = (mh << (eh - e0)) + (ml << (el - e0));
            bool negative = n.Sign < 0;
            n = BigInteger.Abs(n);
            int k = (int)Math.Floor(Math.Log10(Math.Abs(Hi)));
            BigInteger scaled = RoundScaled(n, e0, digits - 1 - k);
            if (scaled >= BigInteger.Pow(10, digits)) { k++; scaled = RoundScaled(n, e0, digits - 1 - k); }
            else if (scaled < BigInteger.Pow(10, digits - 1)) { k--; scaled = RoundScaled(n, e0, digits - 1 - k); }
            string s = scaled.ToString();
            var sb = new StringBuilder();
            if (negative) sb.Append('-');
            sb.Append(s[0]).Append('.').Append(s, 1, s.Length - 1);
            if (k != 0) sb.Append(e).Append(k.ToString(CultureInfo.InvariantCulture));
            return sb.ToString();
        }

        // n * 2^e0 * 10^p, rounded to the nearest integer.
        static BigInteger RoundScaled(BigInteger n, int e0, int p)
        {
            BigInteger num = n, den = BigInteger.One;
            if (p >= 0) num *= BigInteger.Pow(10, p); else den *= BigInteger.Pow(10, -p);
            if (e0 >= 0) num <<= e0; else den <<= -e0;
            return BigInteger.Divide(num * 2 + den, den * 2);
        }

        /// <summary>
        /// Reads [-]digits[.digits][e|E[+|-]digits].
        /// </summary>
        internal static DoubleDouble Parse(string text)
        {
            string s = text.Trim();
            int i = 0, exp10 = 0;
            bool negative = false;
            if (i < s.Length && (s[i] == '-' || s[i] == '+')) { negative = s[i] == '-'; i++; }
            BigInteger digits = BigInteger.Zero;
            bool point = false, any = false;
            for (; i < s.Length; i++)
            {
                char ch = s[i];
                if (ch >= '0' && ch <= '9') { digits = digits * 10 + (ch - '0'); any = true; if (point) exp10--; }
                else if (ch == '.' && !point) point = true;
                else break;
            }
            if (i < s.Length && (s[i] == 'e' || s[i] == 'E'))
                exp10 += int.Parse(s.Substring(i + 1), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture);
            else if (i < s.Length || !any)
                throw new FormatException("Not a number: " + text);
            DoubleDouble v;
            if (exp10 >= 0) v = (DoubleDouble)(digits * BigInteger.Pow(10, exp10));
            else
            {
                // Keeps 120 bits of the quotient digits / 10^-exp10.
                BigInteger den = BigInteger.Pow(10, -exp10);
                int shift = 120 - (int)(BigInteger.Log(digits + 1, 2) - BigInteger.Log(den, 2));
                v = Scale((DoubleDouble)(shift >= 0 ? (digits << shift) / den : (digits / den) >> -shift), -shift);
            }
            return negative ? -v : v;
        }
    }
}
