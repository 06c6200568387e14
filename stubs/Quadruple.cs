// Stand-in for QPFloat's System.Quadruple (a quadruple-precision float), which no package
// registry serves. Only the members this program calls, computed in the double-double core of
// stubs/DoubleDouble.cs: about 32 significant digits, more than the 26 the program picks it for.
using System.Globalization;
using Stubs;

namespace System
{
    /// <summary>
    /// A true quadruple float has a 113-bit significand and reaches about 1e4932. This one keeps
    /// 106 bits and overflows past about 1.8e308, as double does.
    /// </summary>
    public struct Quadruple : IComparable<Quadruple>
    {
        readonly DoubleDouble v;

        Quadruple(DoubleDouble value) { v = value; }

        public static readonly Quadruple Pi = new Quadruple(DoubleDouble.Pi);

        public static implicit operator Quadruple(double d) { return new Quadruple(d); }
        public static explicit operator double(Quadruple q) { return q.v.Hi + q.v.Lo; }
        public static explicit operator int(Quadruple q) { return (int)(q.v.Hi + q.v.Lo); }

        public static Quadruple operator -(Quadruple a) { return new Quadruple(-a.v); }
        public static Quadruple operator +(Quadruple a, Quadruple b) { return new Quadruple(a.v + b.v); }
        public static Quadruple operator -(Quadruple a, Quadruple b) { return new Quadruple(a.v - b.v); }
        public static Quadruple operator *(Quadruple a, Quadruple b) { return new Quadruple(a.v * b.v); }
        public static Quadruple operator /(Quadruple a, Quadruple b) { return new Quadruple(a.v / b.v); }
        public static bool operator <(Quadruple a, Quadruple b) { return a.v.CompareTo(b.v) < 0; }
        public static bool operator >(Quadruple a, Quadruple b) { return a.v.CompareTo(b.v) > 0; }
        public static bool operator <=(Quadruple a, Quadruple b) { return a.v.CompareTo(b.v) <= 0; }
        public static bool operator >=(Quadruple a, Quadruple b) { return a.v.CompareTo(b.v) >= 0; }
        public static bool operator ==(Quadruple a, Quadruple b) { return a.v.CompareTo(b.v) == 0; }
        public static bool operator !=(Quadruple a, Quadruple b) { return a.v.CompareTo(b.v) != 0; }

        public override bool Equals(object obj) { return obj is Quadruple q && this == q; }
        public override int GetHashCode() { return v.Hi.GetHashCode() ^ v.Lo.GetHashCode(); }
        public int CompareTo(Quadruple other) { return v.CompareTo(other.v); }

        public static void Add(ref Quadruple a, ref Quadruple b, out Quadruple c) { c = a + b; }
        public static void Sub(ref Quadruple a, ref Quadruple b, out Quadruple c) { c = a - b; }
        public static void Mul(ref Quadruple a, ref Quadruple b, out Quadruple c) { c = a * b; }

        public static Quadruple Sqrt(Quadruple a) { return new Quadruple(DoubleDouble.Sqrt(a.v)); }
        public static Quadruple Exp(Quadruple a) { return new Quadruple(DoubleDouble.Exp(a.v)); }
        public static Quadruple Pow(Quadruple a, Quadruple b) { return new Quadruple(DoubleDouble.Pow(a.v, b.v)); }
        public static Quadruple ATan2(Quadruple y, Quadruple x) { return new Quadruple(DoubleDouble.Atan2(y.v, x.v)); }

        public static Quadruple Cos(Quadruple a)
        {
            DoubleDouble.SinCos(a.v, out DoubleDouble sin, out DoubleDouble cos);
            return new Quadruple(cos);
        }

        public static Quadruple Sin(Quadruple a)
        {
            DoubleDouble.SinCos(a.v, out DoubleDouble sin, out DoubleDouble cos);
            return new Quadruple(sin);
        }

        public static Quadruple FromString(string s) { return new Quadruple(DoubleDouble.Parse(s)); }

        /// <summary>
        /// 30 significant digits, with a capital E and the exponent where that is not zero.
        /// </summary>
        public override string ToString() { return v.ToScientific(30, 'E'); }
    }
}
