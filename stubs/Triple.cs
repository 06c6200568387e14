// Stand-in for the Triple number library (Triple.Trip, an extended-precision float), which no
// package registry serves. Only the members this program calls, computed in the double-double
// core of stubs/DoubleDouble.cs: a 106-bit significand, more than the 64 bits the program picks
// Trip for.
using System;
using System.Numerics;
using Stubs;

namespace Triple
{
    public enum TripleStringFormat { ScientificExact }

    public struct Trip : IComparable<Trip>
    {
        readonly DoubleDouble v;

        Trip(DoubleDouble value) { v = value; }

        public static implicit operator Trip(double d) { return new Trip(d); }
        public static explicit operator Trip(BigInteger b) { return new Trip((DoubleDouble)b); }
        public static explicit operator double(Trip t) { return t.v.Hi + t.v.Lo; }
        public static explicit operator float(Trip t) { return (float)(t.v.Hi + t.v.Lo); }

        public static Trip operator -(Trip a) { return new Trip(-a.v); }
        public static Trip operator +(Trip a, Trip b) { return new Trip(a.v + b.v); }
        public static Trip operator -(Trip a, Trip b) { return new Trip(a.v - b.v); }
        public static Trip operator *(Trip a, Trip b) { return new Trip(a.v * b.v); }
        public static Trip operator /(Trip a, Trip b) { return new Trip(a.v / b.v); }
        public static bool operator <(Trip a, Trip b) { return a.v.CompareTo(b.v) < 0; }
        public static bool operator >(Trip a, Trip b) { return a.v.CompareTo(b.v) > 0; }
        public static bool operator <=(Trip a, Trip b) { return a.v.CompareTo(b.v) <= 0; }
        public static bool operator >=(Trip a, Trip b) { return a.v.CompareTo(b.v) >= 0; }

        public int CompareTo(Trip other) { return v.CompareTo(other.v); }

        public static Trip Pow(Trip a, double b) { return new Trip(DoubleDouble.Pow(a.v, b)); }

        /// <summary>
        /// 21 significant digits, with E and the exponent where that is not zero.
        /// </summary>
        public string ToString(TripleStringFormat format) { return v.ToScientific(21, 'E'); }

        public override string ToString() { return ToString(TripleStringFormat.ScientificExact); }
    }
}
