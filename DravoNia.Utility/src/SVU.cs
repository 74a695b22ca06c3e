/*
 * Collects summary statistics over a stream of numbers, keeps lookup tables for image file
 * formats, and supplies job tracking objects that do nothing. RunningStats updates count, sum,
 * extremes and the first four central moments one value at a time through Push. It can also merge
 * two independent accumulations, so parts computed separately combine into one result.
 * DummyJobController and DummyJob satisfy the job interfaces for callers that need a controller
 * but no progress tracking. ImageFormatUtil fills its extension and label tables once in its
 * static constructor, and every later query only reads them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.Remoting;
using System.Security.Principal;
using System.Windows.Forms;
using System.Security;
using System.Security.Permissions;

using System.Collections.Concurrent;
using System.Collections.ObjectModel;


namespace DravoNia.Utility
{
    /// <summary>
    /// M1 holds the mean, while M2, M3 and M4 hold sums of squared, cubed and fourth-power
    /// deviations from that mean, not divided by N; the derived statistics divide only when read.
    /// </summary>
    public class RunningStats
    {
        // constructors
        public RunningStats() { Clear(); }
        /// <summary>
        /// Copies all eight fields, so Clone and GetShifted can change the copy without touching
        /// the source.
        /// </summary>
        public RunningStats(RunningStats a)
        {
            N = a.N;
            Sum = a.Sum;
            Min = a.Min;
            Max = a.Max;
            M1 = a.M1;
            M2 = a.M2;
            M3 = a.M3;
            M4 = a.M4;
        }
        /// <summary>
        /// Starts as a copy of a via this(a), so an empty b returns a unchanged; otherwise combines
        /// both halves with pairwise moment formulas where delta is the difference of the two
        /// means.
        /// </summary>
        public RunningStats(RunningStats a, RunningStats b) : this(a)
        {
            if (b.N < 1)
                return;

            N = a.N + b.N;
            Sum = a.Sum + b.Sum;

            Min = Math.Min(a.Min, b.Min);
            Max = Math.Max(a.Max, b.Max);

            var delta = b.M1 - a.M1;
            var delta2 = delta * delta;
            var delta3 = delta * delta2;
            var delta4 = delta2 * delta2;

            // Count-weighted mean; for a = {2} and b = {4}, M1 = (2 + 4) / 2 = 3 and M2 = 0 + 0 +
            // 4 * 1 * 1 / 2 = 2, the same as pushing 2 then 4.
            M1 = (a.N * a.M1 + b.N * b.M1) / N;
            M2 = a.M2 + b.M2 + delta2 * a.N * b.N / N;
            M3 = a.M3 + b.M3 +
                delta3 * a.N * b.N * (a.N - b.N) / ((double)N * N);
            M3 += 3 * delta * (a.N * b.M2 - b.N * a.M2) / N;

            // Products of counts are cast to double so the cubed count in the denominator is
            // formed in floating point rather than long arithmetic.
            M4 = a.M4 + b.M4 + delta4 * a.N * b.N * ((double)a.N * a.N - (double)a.N * b.N + (double)b.N * b.N) / ((double)N * N * N);
            M4 += 6 * delta2 * ((double)a.N * a.N * b.M2 + (double)b.N * b.N * a.M2) / ((double)N * N) + 4 * delta * (a.N * b.M3 - b.N * a.M3) / N;
        }

        public RunningStats Clone() { return new RunningStats(this); }

        /// <summary>
        /// Min and Max start at the infinities so the first Push replaces both; an empty instance
        /// reports Min +infinity and Max -infinity. Returns this so calls can be chained.
        /// </summary>
        public RunningStats Clear()
        {
            N = 0;
            M1 = M2 = M3 = M4 = 0.0;
            Sum = 0.0;

            Min = Double.PositiveInfinity;
            Max = Double.NegativeInfinity;

            return this;
        }

        /// <summary>
        /// N is incremented first so delta / N uses the new count and never divides by zero. M4, M3
        /// and M2 are updated in that order because each formula reads the previous values of the
        /// lower moments. Pushing 2 then 4 gives M1 = 3 and M2 = 2.
        /// </summary>
        public RunningStats Push(double x)
        {
            N++;

            double delta = x - M1;
            double delta_n = delta / N;
            double delta_n2 = delta_n * delta_n;
            M1 += delta_n;

            double delta_x = delta * (x - M1);
            M4 += delta_x * delta_n2 * (N * N - 3 * N + 3) + 6 * delta_n2 * M2 - 4 * delta_n * M3;
            M3 += delta_x * delta_n * (N - 2) - 3 * delta_n * M2;
            M2 += delta_x;

            Sum += x;
            Min = Math.Min(x, Min);
            Max = Math.Max(x, Max);

            return this;
        }

        /// <summary>
        /// Builds a new merged instance and leaves both operands unchanged.
        /// </summary>
        public static RunningStats operator +(RunningStats a, RunningStats b)
        {
            return new RunningStats(a, b);
        }

        /// <summary>
        /// Moving every value by shift moves the sum, extremes and mean, but deviations from the
        /// mean stay the same, so M2 to M4 are kept. {2, 4} shifted by 10 gives Sum 26, Mean 13,
        /// Min 12, Max 14, Variance 2.
        /// </summary>
        public RunningStats GetShifted(double shift)
        {
            var r = Clone();
            r.Sum += shift * N;
            r.Min += shift;
            r.Max += shift;
            r.M1 += shift;

            return r;
        }

        /// <summary>
        /// On an empty instance this is -infinity minus +infinity, which is -infinity.
        /// </summary>
        public double Range { get { return Max - Min; } }

        public override string ToString()
        {
            return string.Format(
                "Count: {0} Sum: {1} Min: {2} Max: {3} Mean: {4} StdDev: {5} Skew: {6} Kurtosis: {7} ",
                N, Sum, Min, Max, Mean, StdDev, Skewness, Kurtosis
            );

        }

        /// <summary>
        /// Lines end with "\n" whatever the platform's newline is.
        /// </summary>
        public string ToStringLines()
        {
            var sb = new StringBuilder();
            sb.AppendFormat("     count = {0}\n", N);
            sb.AppendFormat("       sum = {0}\n", Sum);
            sb.AppendFormat("   minimum = {0}\n", Min);
            sb.AppendFormat("   maximum = {0}\n", Max);
            sb.AppendFormat("      mean = {0}\n", Mean);
            sb.AppendFormat("   std dev = {0}\n", StdDev);
            sb.AppendFormat("  skewness = {0}\n", Skewness);
            sb.AppendFormat("  kurtosis = {0}\n", Kurtosis);

            return sb.ToString();
        }

        public long N { get; private set; }
        public double Sum { get; private set; }
        public double Min { get; private set; }
        public double Max { get; private set; }

        public double Mean { get { return M1; } }
        /// <summary>
        /// Sample variance divides M2 by N - 1, so fewer than two values return 0 instead of
        /// dividing by zero.
        /// </summary>
        public double Variance
        {
            get
            {
                if (N >= 2)
                    return M2 / (N - 1);
                return 0;
            }
        }
        public double StdDev
        {
            get
            {
                if (N >= 2)
                    return Math.Sqrt(M2 / (N - 1));
                return 0;
            }
        }

        /// <summary>
        /// Population form divides by N; a single value still returns 0.
        /// </summary>
        public double StdDevPop
        {
            get
            {
                if (N >= 2)
                    return Math.Sqrt(M2 / N);
                return 0;
            }
        }

        /// <summary>
        /// Computed as sqrt(N) * M3 / M2^1.5; M2 is zero when there are fewer than two values or
        /// all values are equal, and then 0 is returned.
        /// </summary>
        public double Skewness
        {
            get
            {
                if (M2 != 0)
                    return Math.Sqrt(N) * M3 / Math.Pow(M2, 3.0 / 2.0);
                return 0;
            }
        }

        /// <summary>
        /// Subtracting 3 gives excess kurtosis, for which a normal distribution scores about 0.
        /// </summary>
        public double Kurtosis
        {
            get
            {
                if (M2 != 0)
                    return N * M4 / (M2 * M2) - 3.0;
                return 0;
            }
        }

        /// <summary>
        /// Lets callers select a statistic by enum value; Count comes back as a double, and a value
        /// outside the listed cases throws NotSupportedException.
        /// </summary>
        public double this[Stat stat]
        {
            get
            {
                switch (stat)
                {
                    case Stat.Count:
                        return N;
                    case Stat.Sum:
                        return Sum;
                    case Stat.Min:
                        return Min;
                    case Stat.Max:
                        return Max;
                    case Stat.Mean:
                        return Mean;
                    case Stat.StdDev:
                        return StdDev;
                    case Stat.StdDevPop:
                        return StdDevPop;
                    case Stat.Skewness:
                        return Skewness;
                    case Stat.Kurtosis:
                        return Kurtosis;
                    default:
                        throw new NotSupportedException();
                }
            }
        }

        double M1, M2, M3, M4;
    }

    /// <summary>
    /// Reports zero jobs and never signals abort, and each StartJob overload ignores its arguments
    /// and returns a new DummyJob. The explicitly implemented members can be called only through an
    /// IJobController reference.
    /// </summary>
    public class DummyJobController : IJobController
    {
        // Job management
        int IJobController.JobCount { get { return 0; } }
        IJob IJobController.StartJob()                                      { return new DummyJob(); }
        IJob IJobController.StartJob(bool trackProgress)                    { return new DummyJob(); }
        IJob IJobController.StartJob(string description)                    { return new DummyJob(); }
        public IJob StartJob(int itemCount, string description)             { return new DummyJob(); }
        IJob IJobController.StartNestedJob(double share)                    { return new DummyJob(); }
        IJob IJobController.StartNestedJob(double share, string description){ return new DummyJob(); }
        bool IJobController.IsAbortFlag()                                   { return false; }
        void IJobController.ResetProgress()                                 { }
        public void KillAllJobs()                                           { }
    }

    /// <summary>
    /// Stores nothing: setting Description discards the value, Progress and Elapsed stay zero,
    /// AbortThrow never throws, and Dispose does nothing, so it can sit in a using block.
    /// </summary>
    public class DummyJob : IJob, IDisposable
    {
        public string Description { get { return string.Empty; } set { } }
        public double Progress { get { return 0.0; } }
        public TimeSpan Elapsed { get { return TimeSpan.Zero; } }

        public void Advance()   { }
        public void AbortThrow()    { }
        public void Dispose() { }
    }

    /// <summary>
    /// C# runs static field initializers before the static constructor body, so the four
    /// dictionaries declared at the end already exist when this code fills them.
    /// </summary>
    public static class ImageFormatUtil
    {
        static ImageFormatUtil()
        {
            // FormatLabels are derived (for now) from the ImageFileFormat enums
            foreach (var e in Enum.GetValues(typeof(ImageFileFormat)))
                FormatLabels[(ImageFileFormat)e] = Enum.GetName(typeof(ImageFileFormat), e);

            // Only these six formats get save extensions; formats such as GIF or RAW can be
            // loaded, but GetSaveExtensions returns null for them.
            SaveExtensions[ImageFileFormat.TIFF] = new List<string>() {"tif", "tiff"};
            SaveExtensions[ImageFileFormat.ND2] = new List<string>() {"nd2"};
            SaveExtensions[ImageFileFormat.ICS] = new List<string>() {"ics"};
            SaveExtensions[ImageFileFormat.BMP] = new List<string>() {"bmp", "dib"};
            SaveExtensions[ImageFileFormat.PNG] = new List<string>() {"png"};
            SaveExtensions[ImageFileFormat.JPEG] = new List<string>() {"jpg", "jpeg"};

            // Dictionary.Add throws on a repeated key, which would make type initialization fail,
            // so each extension may appear once. Keys are lowercase with no dot because lookups
            // lowercase their input first.
            LoadFormats.Add("raw", ImageFileFormat.RAW);
            LoadFormats.Add("rle", ImageFileFormat.RLE);
            LoadFormats.Add("bmp", ImageFileFormat.BMP);                // windows bitmap format
            LoadFormats.Add("dib", ImageFileFormat.BMP);
            LoadFormats.Add("tif", ImageFileFormat.TIFF);               // tiff file formats
            LoadFormats.Add("tiff", ImageFileFormat.TIFF);
            LoadFormats.Add("tf8", ImageFileFormat.TIFF);
            LoadFormats.Add("btf", ImageFileFormat.TIFF);
            LoadFormats.Add("stk", ImageFileFormat.TIFF);
            LoadFormats.Add("lsm", ImageFileFormat.TIFF);
            LoadFormats.Add("csv", ImageFileFormat.TIFF);
            LoadFormats.Add("gif", ImageFileFormat.GIF);                // windows formats
            LoadFormats.Add("jpg", ImageFileFormat.JPEG);
            LoadFormats.Add("jpeg", ImageFileFormat.JPEG);
            LoadFormats.Add("jpe", ImageFileFormat.JPEG);
            LoadFormats.Add("jif", ImageFileFormat.JPEG);
            LoadFormats.Add("jfif", ImageFileFormat.JPEG);
            LoadFormats.Add("png", ImageFileFormat.PNG);
            LoadFormats.Add("ome", ImageFileFormat.OME);
            LoadFormats.Add("omez", ImageFileFormat.OME);
            LoadFormats.Add("nd2", ImageFileFormat.ND2);
            LoadFormats.Add("ics", ImageFileFormat.ICS);
            LoadFormats.Add("pic", ImageFileFormat.PIC);
            LoadFormats.Add("avi", ImageFileFormat.AVI);

            // LoadExtensions are derived from LoadFormats
            foreach (var p in LoadFormats) {
                // Reverses LoadFormats into one list per format; TIFF, for example, collects seven
                // extensions including csv.
                if (!LoadExtensions.ContainsKey(p.Value))
                    LoadExtensions[p.Value] = new List<string>();
                LoadExtensions[p.Value].Add(p.Key);
            }
        }

        /// <summary>
        /// A format counts as savable exactly when it has an entry in SaveExtensions.
        /// </summary>
        private static bool IsSavableFormat(ImageFileFormat format)
        {
            return SaveExtensions.ContainsKey(format);
        }

        /// <summary>
        /// Copies the keys into a new array on every call, so changing the array does not affect
        /// the table.
        /// </summary>
        public static string[] KnownExtensions
        {
            get { return LoadFormats.Keys.ToArray(); }
        }

        /// <summary>
        /// A null name returns false; otherwise the last extension is lowercased and looked up in
        /// LoadFormats.
        /// </summary>
        public static bool IsKnownExtension(string fileName) {
            if (fileName == null)
                return false;

            string fileExt = FileUtil.GetLastExtension(fileName).ToLower();
            return LoadFormats.ContainsKey(fileExt);
        }

        /// <summary>
        /// Returns a read-only wrapper so callers cannot change the shared list, or null when the
        /// format has no save entry.
        /// </summary>
        public static ReadOnlyCollection<string> GetSaveExtensions(ImageFileFormat format)
        {
            List<string> extensions = null;
            SaveExtensions.TryGetValue(format, out extensions);

            if (extensions != null)
                return extensions.AsReadOnly();

            return null;
        }

        /// <summary>
        /// Same pattern over the derived load lists; BMP yields bmp and dib.
        /// </summary>
        public static ReadOnlyCollection<string> GetLoadExtensions(ImageFileFormat format)
        {
            List<string> extensions = null;
            LoadExtensions.TryGetValue(format, out extensions);
            if (extensions != null)
                return extensions.AsReadOnly();

            return null;
        }

        /// <summary>
        /// Only BMP, TIFF, GIF, JPEG and PNG have a GDI+ counterpart; any other format, such as
        /// ND2, yields null.
        /// </summary>
        public static System.Drawing.Imaging.ImageFormat GetGdiFormat(ImageFileFormat format)
        {
            switch (format) {
                case ImageFileFormat.BMP:
                    return System.Drawing.Imaging.ImageFormat.Bmp;
                case ImageFileFormat.TIFF:
                    return System.Drawing.Imaging.ImageFormat.Tiff;
                case ImageFileFormat.GIF:
                    return System.Drawing.Imaging.ImageFormat.Gif;
                case ImageFileFormat.JPEG:
                    return System.Drawing.Imaging.ImageFormat.Jpeg;
                case ImageFileFormat.PNG:
                    return System.Drawing.Imaging.ImageFormat.Png;
            }
            return null;
        }

        /// <summary>
        /// GDI+ image formats are objects rather than constants, so they are matched with Equals
        /// one after another; anything unmatched, such as an icon format or null, yields UNKNOWN.
        /// </summary>
        public static ImageFileFormat GetFileFormat(this System.Drawing.Imaging.ImageFormat format) {
            // no switch with Windows types

            if (System.Drawing.Imaging.ImageFormat.Bmp.Equals(format))
                return ImageFileFormat.BMP;

            if (System.Drawing.Imaging.ImageFormat.Tiff.Equals(format))
                return ImageFileFormat.TIFF;

            if (System.Drawing.Imaging.ImageFormat.Gif.Equals(format))
                return ImageFileFormat.GIF;

            if (System.Drawing.Imaging.ImageFormat.Jpeg.Equals(format))
                return ImageFileFormat.JPEG;

            if (System.Drawing.Imaging.ImageFormat.Png.Equals(format))
                return ImageFileFormat.PNG;

            return ImageFileFormat.UNKNOWN;
        }

        /// <summary>
        /// Matching ignores case, so "GZ" gives Gzip; null or any other extension gives None.
        /// </summary>
        public static CompressionType CompressionOfExtension(string ext)
        {
            if (ext != null)
                switch (ext.ToLower()) {
                    case "gz":
                        return CompressionType.Gzip;
                    case "bz2":
                        return CompressionType.Bzip2;
                }

            return CompressionType.None;
        }

        /// <summary>
        /// A null extension leaves UNKNOWN; a known one is matched case-insensitively, so "JPE"
        /// gives JPEG.
        /// </summary>
        public static ImageFileFormat FormatOfExtension(string ext)
        {
            ImageFileFormat format = ImageFileFormat.UNKNOWN;
            if (ext != null)
                LoadFormats.TryGetValue(ext.ToLower(), out format);

            return format;
        }

        /// <summary>
        /// Labels are the enum names, so TIFF gives "TIFF"; an integer cast to a value that is not
        /// in the enum throws KeyNotFoundException.
        /// </summary>
        public static string GetLabel(ImageFileFormat format)
        {
            return FormatLabels[format];
        }

        private static IDictionary<ImageFileFormat, string> FormatLabels =
            new Dictionary<ImageFileFormat, string>();

        private static IDictionary<ImageFileFormat, List<string>> SaveExtensions =
            new Dictionary<ImageFileFormat, List<string>>();

        private static IDictionary<ImageFileFormat, List<string>> LoadExtensions =
            new Dictionary<ImageFileFormat, List<string>>();

        private static IDictionary<string, ImageFileFormat> LoadFormats =
            new Dictionary<string, ImageFileFormat>();
    }
}
