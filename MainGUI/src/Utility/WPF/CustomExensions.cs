using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;


namespace ValbeVio.MainGUI.Utility.WPF
{
    public static class CustomExensions
    {
        [DllImport("gdi32")]
        private static extern int DeleteObject(IntPtr o);

        /// <summary>
        /// Population standard deviation (divides by count, not count - 1); lists of zero or one
        /// value give 0.
        /// </summary>
        public static double StdDev(this IList<int> values)
        {
            double ret = 0;
            int count = values.Count();
            if (count > 1)
            {
                double avg = values.Average();
                // Example: values 2 and 4 give avg 3, sum 2, and a result of sqrt(2 / 2) = 1.
                double sum = values.Sum(d => (d - avg) * (d - avg));
                ret = Math.Sqrt(sum / count);
            }
            return ret;
        }

        /// <summary>
        /// Determines whether [is null or empty] [the specified list].
        /// </summary>
        /// <typeparam name="T1">The type of the 1.</typeparam>
        /// <typeparam name="T2">The type of the 2.</typeparam>
        /// <param name="list">The list.</param>
        /// <returns>
        ///   <c>true</c> if [is null or empty] [the specified list]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsNullOrEmpty<T1, T2>(this Dictionary<T1, T2> list)
        {
            return (list == null || list.Count == 0);
        }

        /// <summary>
        /// Containses the key equivalent.
        /// </summary>
        /// <typeparam name="T1">The type of the 1.</typeparam>
        /// <typeparam name="T2">The type of the 2.</typeparam>
        /// <param name="dictionary">The dictionary.</param>
        /// <param name="key">The key.</param>
        /// <returns></returns>
        public static bool ContainsKeyEquivalent<T1, T2>(this Dictionary<T1, T2> dictionary, T1 key)
        {
            if (dictionary.IsNullOrEmpty())
                return false;
            foreach (var x in dictionary.Keys)
            {
                // Uses Equals on each key instead of the dictionary's comparer, so a key stored as
                // null would throw here.
                if (x.Equals(key))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Determines whether [is null or empty] [the specified list].
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list">The list.</param>
        /// <returns>
        ///   <c>true</c> if [is null or empty] [the specified list]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsNullOrEmpty<T>(this IList<T> list)
        {
            return (list == null || list.Count == 0);
        }
 
        /// <summary>
        /// Containses the equivalent.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list">The list.</param>
        /// <param name="item">The item.</param>
        /// <returns></returns>
        public static bool ContainsEquivalent<T>(this IList<T> list, T item)
        {
            if (list.IsNullOrEmpty())
                return false;
            return list.Any(x => x.Equals(item));
        }

        public static BitmapSource ToBitmapSource(this Bitmap source)
        {
            // GetHbitmap creates a GDI handle that the garbage collector does not release, so it
            // must be deleted even when the conversion throws.
            IntPtr ip = source.GetHbitmap();
            BitmapSource bs = null;
            try
            {
                bs = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ip,
                       IntPtr.Zero, Int32Rect.Empty,
                       System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
            }
            finally
            {
                DeleteObject(ip);
            }

            return bs;
        }

        public static Bitmap ToBitmap(this BitmapSource bitmapImage)
        {
            // Encodes to BMP in memory because the Bitmap built on a stream needs that stream to
            // stay open.
            using (var outStream = new MemoryStream())
            {
                BitmapEncoder enc = new System.Windows.Media.Imaging.BmpBitmapEncoder();
                enc.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(bitmapImage));
                enc.Save(outStream);
                var bitmap = new System.Drawing.Bitmap(outStream);
                // Copies into a second Bitmap so the returned image no longer depends on the
                // stream disposed at the end of this block.
                return new System.Drawing.Bitmap(bitmap);
            }
        }
    }
}
