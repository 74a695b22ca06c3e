/*
 * Static WPF helpers used across the presentation layer. They cover view-model-to-view data
 * templates, searches up and down the visual tree, and conversion of bitmaps and colours between
 * GDI+ and WPF. They also create dialog windows that work alongside Windows Forms, dispatch
 * collection-change events to add and remove callbacks, and attach a trace listener that writes
 * binding errors to a file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms.Integration;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Resources;
using ValbeVio.Presentation.Views;
using DravoNia.Utility;

namespace ValbeVio.Presentation.Support
{
    public static class WPFUtil
    {
        /// <summary>
        /// Frees the GDI object created by Bitmap.GetHbitmap, which the garbage collector does not
        /// reclaim.
        /// </summary>
        [DllImport("gdi32.dll")] public static extern bool DeleteObject (IntPtr hObject);


        /// <summary>
        /// The template's DataType is viewModelType, and its visual tree is a single instance of
        /// viewType.
        /// </summary>
        public static DataTemplate createViewModelTemplate (Type viewModelType, Type viewType)
        {
            return new DataTemplate (viewModelType) {VisualTree = new FrameworkElementFactory (viewType)};
        }

        /// <summary>
        /// Dictionary.Add throws if the view model type is already in the selector.
        /// </summary>
        public static void AddTemplate <ViewModel,View> (Dictionary <Type,DataTemplate> selector)
        {
            selector.Add (typeof (ViewModel), createViewModelTemplate (typeof (ViewModel), typeof (View)));
        }

        /// <summary>
        /// The search starts at child's parent, so passing the same object as both arguments
        /// returns false.
        /// </summary>
        public static bool IsParent (DependencyObject parent, DependencyObject child)
        {
            for (var i = VisualTreeHelper.GetParent (child); i != null; i = VisualTreeHelper.GetParent (i))
            {
                if (i == parent)
                    return true;
            }

            return false;
        }

        public static BitmapSource CreateBitmapSource (Bitmap source)
        {
            var hBitmap = source.GetHbitmap();
            BitmapSource target = null;
            try
            {
                // Int32Rect.Empty converts the whole bitmap, and the result keeps the source's
                // width and height.
                target = Imaging.CreateBitmapSourceFromHBitmap (hBitmap, IntPtr.Zero, Int32Rect.Empty,
                                                                BitmapSizeOptions.FromWidthAndHeight (source.Width, source.Height));
            }
            finally
            {
                // The finally block releases the handle even when the conversion throws.
                DeleteObject (hBitmap);
            }
            return target;
        }

        public static Bitmap CreateBitmap (BitmapSource source)
        {
            var wb = new Bitmap (source.PixelWidth, source.PixelHeight, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
            var bmd = wb.LockBits (new System.Drawing.Rectangle (System.Drawing.Point.Empty, wb.Size), System.Drawing.Imaging.ImageLockMode.WriteOnly,
                                   System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
            // CopyPixels writes bytes in the source's own pixel format into a buffer sized from
            // the 32-bit target, so the pixels come out right when the source is Pbgra32, whose
            // byte layout matches Format32bppPArgb.
            source.CopyPixels (Int32Rect.Empty, bmd.Scan0, bmd.Height * bmd.Stride, bmd.Stride);
            wb.UnlockBits (bmd);
            return wb;
        }

        /// <summary>
        /// Depth-first and pre-order: the action runs on an element before any of its descendants.
        /// </summary>
        public static void IterateVisualTree (DependencyObject element, Action<DependencyObject> action)
        {
            action (element);

            int count = VisualTreeHelper.GetChildrenCount (element);
            for (int i = 0; i < count; i++)
                IterateVisualTree (VisualTreeHelper.GetChild (element, i), action);
        }

        public static bool IsDesignTime (DependencyObject obj)
        {
            return DesignerProperties.GetIsInDesignMode (obj);
        }

        /// <summary>
        /// A Replace change carries both lists, so added runs for the new items and then removed
        /// runs for the old ones. A Reset change carries neither list, so neither callback runs.
        /// </summary>
        public static void HandleCollectionEvents <T> (System.Collections.Specialized.NotifyCollectionChangedEventArgs e,
                                                       Action <T> added, Action <T> removed)
        {
            if (added != null && e.NewItems != null)
            {
                foreach (T item in e.NewItems)
                    added (item);
            }
            if (removed != null && e.OldItems != null)
            {
                foreach (T item in e.OldItems)
                    removed (item);
            }
        }

        public static Window CreateDialogWindow (FrameworkElement control, string title)
        {
            var rtn = CreateDialogWindow (title);
            rtn.Content = control;
            return rtn;
        }

        /// <summary>
        /// EnableModelessKeyboardInterop lets the window take keyboard input when it is shown
        /// modelessly from a Windows Forms message loop. CenterOwner only has an effect once an
        /// owner is set, for example through SetOwner.
        /// </summary>
        public static Window CreateDialogWindow (string title)
        {
            var rtn = new Window();
            rtn.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            rtn.Title = title;
            ElementHost.EnableModelessKeyboardInterop (rtn);
            return rtn;
        }

        public static Window CreateDebugWindow (ViewModelBase viewModel)
        {
            var window = CreateDialogWindow (new ViewModelView() {ViewModel = viewModel}, "Debug editor");
            window.Topmost = true;
            window.Width = 400.0;
            window.Height = 400.0;
            return window;
        }

        /// <summary>
        /// Euclidean distance: (0,0) and (3,4) give 5.
        /// </summary>
        public static double getDistance (System.Windows.Point a, System.Windows.Point b)
        {
            double dx = a.X - b.X;
            double dy = a.Y - b.Y;
            return Math.Sqrt(dx * dx + dy * dy);
        }

        /// <summary>
        /// Sets the Win32 owner so the WPF window stays above the Windows Forms form. A null owner
        /// leaves the window unowned.
        /// </summary>
        public static void SetOwner (this Window ownedWindow, System.Windows.Forms.Form owner)
        {
            if (owner != null)
            {
                WindowInteropHelper helper = new WindowInteropHelper(ownedWindow);
                helper.Owner = owner.Handle;
            }
        }

        /// <summary>
        /// Each channel is copied directly, alpha included.
        /// </summary>
        public static System.Drawing.Color ColorTranslate (this System.Windows.Media.Color color)
        {
            return System.Drawing.Color.FromArgb (color.A, color.R, color.G, color.B);
        }

        public static System.Windows.Media.Color ColorTranslate (this System.Drawing.Color color)
        {
            return System.Windows.Media.Color.FromArgb (color.A, color.R, color.G, color.B);
        }

        /// <summary>
        /// Depth-first, visiting each child's subtree before its next sibling and skipping
        /// referenceVisual itself. Only the exact type T matches, not subclasses. Returns null when
        /// nothing matches.
        /// </summary>
        public static T GetVisualChild <T> (this Visual referenceVisual)
                where T : Visual
        {
            Visual child = null;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount (referenceVisual); i++)
            {
                child = VisualTreeHelper.GetChild (referenceVisual, i) as Visual;
                if (child != null && child.GetType() == typeof (T))
                {
                    break;
                }
                else if (child != null)
                {
                    child = GetVisualChild <T> (child);
                    if (child != null && child.GetType() == typeof (T))
                    {
                        break;
                    }
                }
            }
            return child as T;
        }

        /// <summary>
        /// Returns the nearest ancestor that is T or derives from T, skipping child itself, or null
        /// once the root is reached.
        /// </summary>
        public static T FindVisualParent <T>(DependencyObject child)
            where T : DependencyObject
        {
            // get parent item
            DependencyObject parentObject = VisualTreeHelper.GetParent(child);

            if (parentObject == null) return null;

            var parent = parentObject as T;
            if (parent != null)
            {
                return parent;
            }
            else
            {
                return FindVisualParent<T>(parentObject);
            }
        }

        /// <summary>
        /// Unlike GetVisualChild, this includes referenceVisual itself when it is a T and also
        /// matches subclasses. Results come in pre-order.
        /// </summary>
        public static IEnumerable<T> GetVisualChildren <T> (this Visual referenceVisual)
                where T : Visual
        {
            var children = new List <T>();

            getVisualChildrenRecursion (referenceVisual, children);

           return children;
        }

        private static void getVisualChildrenRecursion <T> (Visual referenceVisual, List <T> children)
            where T : Visual
        {
            if (referenceVisual is T)
                children.Add (referenceVisual as T);

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount (referenceVisual); i++)
            {
                var child = VisualTreeHelper.GetChild (referenceVisual, i) as Visual;
                if (child != null)
                {
                    getVisualChildrenRecursion (child, children);
                }
            }
        }

        /// <summary>
        /// Each call adds another listener to the data-binding trace source.
        /// </summary>
        public static void AddBindingErrorListener()
        {
            System.Diagnostics.PresentationTraceSources.DataBindingSource.Listeners.Add (new BindingErrorMonitor());
        }

        private class BindingErrorMonitor: TraceListener
        {
            private StreamWriter outputFile;

            /// <summary>
            /// The relative path resolves against the current working directory, and an existing
            /// file is overwritten. If opening fails, outputFile stays null and the listener drops
            /// every message. AutoFlush sends each write to disk straight away.
            /// </summary>
            public BindingErrorMonitor()
            {
                try
                {
                    outputFile = new StreamWriter ("bindingErrors.txt");
                    outputFile.AutoFlush = true;
                }
                catch(Exception)
                {
                    outputFile = null;
                }
            }

            ~BindingErrorMonitor()
            {
            }


            public override void Write (string message)
            {
                if (outputFile != null)
                    outputFile.Write (message);
            }

            public override void WriteLine (string message)
            {
                if (outputFile != null)
                    outputFile.WriteLine (message);
            }
        }
    }
}
