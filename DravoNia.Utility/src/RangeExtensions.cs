/*
 * Adds helpers for Range<double> that move, widen or snap a range to a step grid, and that check
 * ends for NaN or infinity through MathUtil.IsNumeric. Shift and Inflate keep the original
 * interval, while the rounding helpers use the step as the new interval. The NaN-aware helpers
 * tolerate a null range where they check for it.
 */
using DravoNia.Utility;
using System;
using System.Linq;

namespace DravoNia.Utility
{
    public static class RangeExtensions
    {
        [System.Diagnostics.DebuggerStepThrough]
        public static Range<double> Shift(this Range<double> r, Double amount)
        {
            return new Range<double>(r.Min + amount, r.Max + amount, r.Interval);
        }
        [System.Diagnostics.DebuggerStepThrough]
        public static Range<double> Inflate(this Range<double> r, Double amount)
        {
            // Widens both sides by amount, e.g. 2..5 inflated by 1 becomes 1..6; a negative amount
            // narrows it.
            return new Range<double>(r.Min - amount, r.Max + amount, r.Interval);
        }
        [System.Diagnostics.DebuggerStepThrough]
        public static Range<double> RoundIn(this Range<double> r, Double step = 1, Double offset = 0)
        {
            // Min goes through RoundUp and Max through RoundDn, and step becomes the interval;
            // RoundOut below swaps the two calls.
            return new Range<double>(MathUtil.RoundUp(r.Min, step, offset), MathUtil.RoundDn(r.Max, step, offset), step);
        }
        [System.Diagnostics.DebuggerStepThrough]
        public static Range<double> RoundOut(this Range<double> r, Double step = 1, Double offset = 0)
        {
            return new Range<double>(MathUtil.RoundDn(r.Min, step, offset), MathUtil.RoundUp(r.Max, step, offset), step);
        }
        [System.Diagnostics.DebuggerStepThrough]
        public static Range<double> Round(this Range<double> r, Double step, Double offset = 0)
        {
            return new Range<double>(MathUtil.Round(r.Min, step, offset), MathUtil.Round(r.Max, step, offset), step);
        }
        
        [System.Diagnostics.DebuggerStepThrough]
        public static Boolean AlmostEquals(this Range<Double> r, Range<Double> other)
        {
            if (r == null && other == null) return true;
            if (r == null || other == null) return false;

            // Per end, two non-numeric values count as matching, otherwise the values must be
            // within an absolute tolerance of 1e-06.
            return
                ((!MathUtil.IsNumeric(r.Min) && !MathUtil.IsNumeric(other.Min)) || MathUtil.AlmostEquals(r.Min, other.Min, 1e-06)) &&
                ((!MathUtil.IsNumeric(r.Max) && !MathUtil.IsNumeric(other.Max)) || MathUtil.AlmostEquals(r.Max, other.Max, 1e-06));
        }

        [System.Diagnostics.DebuggerStepThrough]
        public static Double MinOrNaN(this Range<double> r)
        {
            // A null range and a non-numeric Min both give NaN, so callers get one sentinel for
            // both cases.
            if (r == null || !MathUtil.IsNumeric(r.Min)) return Double.NaN;
            return r.Min;
        }

        [System.Diagnostics.DebuggerStepThrough]
        public static Double MaxOrNaN(this Range<double> r)
        {
            if (r == null || !MathUtil.IsNumeric(r.Max)) return Double.NaN;
            return r.Max;
        }

        [System.Diagnostics.DebuggerStepThrough]
        public static Boolean IsNumeric(this Range<double> r)
        {
            return MathUtil.IsNumeric(r.Min) && MathUtil.IsNumeric(r.Max);
        }

        [System.Diagnostics.DebuggerStepThrough]
        public static Boolean IsInvalidOrInf(this Range<double> r)
        {
            // True when max is below min or when either end is not numeric.
            return r.IsInvalid || !r.IsNumeric();
        }
    }
}
