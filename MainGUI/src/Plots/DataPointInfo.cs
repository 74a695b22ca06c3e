/*
 * Identifies one point on a chart by its chart, its series position and its point position, with
 * an optional group object and a label colour. The live series, point and values are looked up on
 * each read. Each accessor catches any failure of that lookup and returns null or NaN, so a
 * reference whose series or point no longer exists reads as missing instead of throwing. Equality
 * needs the same point index plus either the same resolved series or an equal non-null group.
 */
using System;
using System.Diagnostics;
using System.Drawing;

using Dundas.Charting.WinControl;

namespace ValbeVio.MainGUI.Plots
{
    public struct DataPointInfo
    {
        public Chart Chart;
        /// <summary>
        /// The series is held by its position in Chart.Series. The info therefore refers to
        /// whatever series sits at that position when it is read.
        /// </summary>
        public int SeriesIndex;
        public int Index;
        public object Group;
        public Color LabelColor;


        public DataPointInfo(Chart chart, int series, int index)
        {
            Chart = chart;
            SeriesIndex = series;
            Index = index;
            Group = null;
            LabelColor = Color.Empty;
        }

        public DataPointInfo(Chart chart, Series series, int index)
        {
            Chart = chart;
            // The series object is turned into its position here, so later reads go through
            // Chart.Series by index like the int constructors.
            SeriesIndex = chart.Series.IndexOf(series);
            Index = index;
            Group = null;
            LabelColor = Color.Empty;
        }


        public DataPointInfo(Chart chart, int series, int index, object group)
        {
            Chart = chart;
            SeriesIndex = series;
            Index = index;
            Group = group;
            LabelColor = Color.Empty;
        }

        public DataPointInfo(Chart chart, Series series, int index, object group)
        {
            Chart = chart;
            SeriesIndex = chart.Series.IndexOf(series);
            Index = index;
            Group = group;
            LabelColor = Color.Empty;
        }

        #region Properties
        public Series Series
        {
            [DebuggerStepThrough]
            get
            {
                try
                {
                    // Any failure, such as a null Chart or an index out of range, is swallowed and
                    // gives null.
                    return Chart.Series[SeriesIndex];
                }
                catch { }
                return null;
            }
        }

        public DataPoint DataPoint
        {
            [DebuggerStepThrough]
            get
            {
                try
                {
                    // A null Series throws inside this try, so a missing series also ends as a
                    // null point.
                    return Series.Points[Index];
                }
                catch { }
                return null;
            }
        }

        public double XValue
        {
            [DebuggerStepThrough]
            get
            {
                try
                {
                    return DataPoint.XValue;
                }
                catch { }
                return double.NaN;
            }
        }

        public double YValue
        {
            [DebuggerStepThrough]
            get
            {
                try
                {
                    // Only the first Y value is returned. It is NaN when the point cannot be
                    // resolved or has no Y values.
                    return DataPoint.YValues[0];
                }
                catch { }
                return double.NaN;
            }
        }

        public double[] YValues
        {
            [DebuggerStepThrough]
            get
            {
                try
                {
                    return DataPoint.YValues;
                }
                catch { }
                return null;
            }
        }
        #endregion

        public override bool Equals(object obj)
        {
            if (object.ReferenceEquals(obj, null)) { return false; }
            if (!(obj is DataPointInfo)) { return false; }
            DataPointInfo other = (DataPointInfo)obj;
            // Example: two infos with Index 3 in different series are equal if this Group is "A"
            // and the other's is also "A". With a null Group here they need the same resolved
            // series. Two infos whose series both fail to resolve compare null with null, so they
            // are equal when their indexes match.
            return other.Index == Index && (object.Equals(other.Series, Series) || (Group != null && object.Equals(Group, other.Group)));
        }

        public override int GetHashCode()
        {
            // Equal points may differ in group or in series, so the hash uses the index alone
            // to keep equal points hashing alike.
            return Index.GetHashCode();
        }

        public static bool operator ==(DataPointInfo x, DataPointInfo y)
        {
            return x.Equals(y);
        }

        public static bool operator !=(DataPointInfo x, DataPointInfo y)
        {
            return !x.Equals(y);
        }

        public override string ToString()
        {
            // The colour is left empty if the point no longer resolves, because DataPoint is then null.
            return string.Format("DataPointInfo {0}:{1} {2}", SeriesIndex, Index, DataPoint != null ? (object)DataPoint.Color : null);
        }
    }
}
