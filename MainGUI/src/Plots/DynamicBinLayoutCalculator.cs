/*
 * Computes a bin layout from one or more data sets. It finds the range of all values and a
 * separate range of strictly positive values, then either pads them in decimal mode or rounds them
 * to whole numbers and offers candidate bin factors in integer mode.
 */
using System.Collections.Generic;
using System.Linq;
using DravoNia.Utility;


namespace ValbeVio.MainGUI.Plots
{
    public class DynamicBinLayoutCalculator : IBinLayoutCalculator
    {
        public DynamicModeType Mode;

        public DynamicBinLayoutCalculator(DynamicModeType mode=DynamicModeType.Decimal)
        {
            Mode = mode;
        }

        public BinLayout CalculateBins(double[][] data, int bins)
        {
            // Null or empty input gives a default layout. If every inner set is empty, the ranges
            // keep the infinities they start with.
            if (data == null || data.Length == 0)
            {
                return new BinLayout();
            }

            // Fewer than two bins is raised to two.
            bins = System.Math.Max(bins, 2);

            double min = double.PositiveInfinity;
            double max = double.NegativeInfinity;
            double min1= double.PositiveInfinity;
            double max1 = double.NegativeInfinity;
            SortedSet<int> factors = null;
            foreach (var dsetOfData in data)
            {
                foreach (var vx in dsetOfData)
                {
                    double v = vx;
                    if (max < v)
                    {
                        max = v;
                    }
                    if (min > v)
                    {
                        min = v;
                    }

                    //CtImageData FOR CT
                    if (v > 0)
                    {
                        if (max1 < v)
                        {
                            max1 = v;
                        }
                        if (min1 > v)
                        {
                            min1 = v;
                        }
                    }
                }
            }
            if (Mode == DynamicModeType.Decimal)
            {
                double delta = max - min;
                // A single repeated value v becomes 0 to 2v if positive, 2v to 0 if negative, or
                // -1 to 1 if zero.
                if (delta == 0)
                {
                    if (min == 0)
                    {
                        min = -1;
                        max = 1;
                    }
                    else if (min > 0)
                    {
                        min = 0;
                        max *= 2;
                    }
                    else
                    {
                        min *= 2;
                        max = 0;
                    }
                }
                else if (delta > 0)
                {
                    // A range above zero that lies no farther from zero than its own width is
                    // pinned at zero, and max grows by the width. Data 2 to 5 gives 0 to 8, and -5
                    // to -2 mirrors to -8 to 0.
                    if (min > 0 && min <= delta)
                    {
                        min = 0;
                        max += delta - min;
                    }
                    else if (max < 0 && max >= -delta)
                    {
                        max = 0;
                        min -= delta - max;
                    }
                    else
                    {
                        // Otherwise half the width pads each side, so 10 to 14 becomes 8 to 16.
                        delta /= 2.0;
                        min -= delta;
                        max += delta;
                    }
                }
                //For CtData to get Interval
                delta = max1 - min1;
                // A single positive value p gives p/2 to 2p. With no positive values, the
                // infinities are left unchanged.
                if (delta == 0)
                {
                    min1 /= 2.0;
                    max1 *= 2.0;
                }
            }
            else if (Mode == DynamicModeType.Integer)
            {
                // Integer mode adds no padding. It offers as bin choices the factors, other than
                // 1, of the number of integers in the rounded range; for example, 0 to 11 uses the
                // factors of 12.
                min = System.Math.Floor(min);
                max = System.Math.Ceiling(max);
                min1 = System.Math.Floor(min1);
                max1 = System.Math.Ceiling(max1);
                factors = new SortedSet<int>();
                foreach (int f in MathUtil.GetFactors((int)(max - min + 1.0)))
                {
                    if (f != 1)
                    {
                        factors.Add(f);
                    }
                }
            }
            return new BinLayout(min, max, min1, max1, bins, factors);
        }
    }

}
