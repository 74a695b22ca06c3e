// Stands in for the Extended WPF Toolkit (WPFToolkit.Extended, namespace Microsoft.Windows.Controls):
// the controls the program's XAML and code use, built on the WPF controls that do the same work.
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Microsoft.Windows.Controls
{
    /// <summary>A rich text box whose Text is the document as RTF.</summary>
    public class RichTextBox : System.Windows.Controls.RichTextBox
    {
        public string Text
        {
            get
            {
                var range = new TextRange(Document.ContentStart, Document.ContentEnd);
                using (var ms = new MemoryStream())
                {
                    range.Save(ms, DataFormats.Rtf);
                    return Encoding.Default.GetString(ms.ToArray());
                }
            }
            set
            {
                var range = new TextRange(Document.ContentStart, Document.ContentEnd);
                if (string.IsNullOrEmpty(value)) { range.Text = string.Empty; return; }
                using (var ms = new MemoryStream(Encoding.Default.GetBytes(value)))
                    range.Load(ms, DataFormats.Rtf);
            }
        }
    }

    /// <summary>A text box that shows a hint while it is empty.</summary>
    public class WatermarkTextBox : TextBox
    {
        /// <summary>
        /// Watermark is only stored in this stub and nothing draws it, so an empty box shows no
        /// hint, unlike the toolkit's WatermarkTextBox, whose template shows the watermark while
        /// the text is empty.
        /// </summary>
        public static readonly DependencyProperty WatermarkProperty =
            DependencyProperty.Register("Watermark", typeof(object), typeof(WatermarkTextBox), new PropertyMetadata(null));

        public object Watermark
        {
            get { return GetValue(WatermarkProperty); }
            set { SetValue(WatermarkProperty, value); }
        }
    }

    /// <summary>Numeric up/down box: a text box holding a value kept between Minimum and Maximum.</summary>
    public abstract class UpDownBase<T> : TextBox where T : struct, IComparable<T>
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(T?), typeof(UpDownBase<T>),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent("ValueChanged",
            RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<object>), typeof(UpDownBase<T>));

        private bool updatingText;

        public T? Value
        {
            get { return (T?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Minimum, Maximum and Increment are plain properties in this stub, so bindings and styles
        /// cannot set them, unlike the toolkit, where they are dependency properties.
        /// </summary>
        public T Minimum { get; set; }
        public T Maximum { get; set; }
        public T Increment { get; set; }
        public string FormatString { get; set; }

        public event RoutedPropertyChangedEventHandler<object> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        protected abstract bool TryParse(string text, out T value);
        protected abstract T Add(T a, T b, int sign);

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = (UpDownBase<T>)d;
            box.updatingText = true;
            box.Text = e.NewValue == null ? string.Empty : string.Format(CultureInfo.CurrentCulture,
                "{0:" + (box.FormatString ?? string.Empty) + "}", e.NewValue);
            box.updatingText = false;
            box.RaiseEvent(new RoutedPropertyChangedEventArgs<object>(e.OldValue, e.NewValue, ValueChangedEvent));
        }

        private T Clamp(T v)
        {
            if (v.CompareTo(Minimum) < 0) return Minimum;
            if (v.CompareTo(Maximum) > 0) return Maximum;
            return v;
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            T v;
            if (!updatingText && TryParse(Text, out v)) Value = Clamp(v);
        }

        protected override void OnPreviewKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            int sign = e.Key == System.Windows.Input.Key.Up ? 1 : e.Key == System.Windows.Input.Key.Down ? -1 : 0;
            if (sign == 0) return;
            Value = Clamp(Add(Value ?? default(T), Increment, sign));
            e.Handled = true;
        }
    }

    public class IntegerUpDown : UpDownBase<int>
    {
        public IntegerUpDown() { Minimum = int.MinValue; Maximum = int.MaxValue; Increment = 1; }
        protected override bool TryParse(string text, out int value) { return int.TryParse(text, NumberStyles.Integer, CultureInfo.CurrentCulture, out value); }
        protected override int Add(int a, int b, int sign) { return a + sign * b; }
    }

    public class DoubleUpDown : UpDownBase<double>
    {
        public DoubleUpDown() { Minimum = double.MinValue; Maximum = double.MaxValue; Increment = 1; }
        protected override bool TryParse(string text, out double value) { return double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out value); }
        protected override double Add(double a, double b, int sign) { return a + sign * b; }
    }

    /// <summary>A named colour of a colour picker's palette.</summary>
    public class ColorItem
    {
        public ColorItem(Color color, string name) { Color = color; Name = name; }
        public Color Color { get; set; }
        public string Name { get; set; }
    }

    /// <summary>Colour picker: a drop-down list of the available colours; SelectedColor follows the choice.</summary>
    public class ColorPicker : ComboBox
    {
        public static readonly DependencyProperty SelectedColorProperty =
            DependencyProperty.Register("SelectedColor", typeof(Color), typeof(ColorPicker),
                new FrameworkPropertyMetadata(Colors.Black, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedColorChanged));

        public static readonly RoutedEvent SelectedColorChangedEvent = EventManager.RegisterRoutedEvent("SelectedColorChanged",
            RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<Color>), typeof(ColorPicker));

        private ObservableCollection<ColorItem> availableColors = new ObservableCollection<ColorItem>();

        /// <summary>
        /// This stub is only a ComboBox listing AvailableColors by name, unlike the toolkit's
        /// ColorPicker, which opens a popup with colour palettes and an advanced colour canvas.
        /// </summary>
        public ColorPicker()
        {
            DisplayMemberPath = "Name";
            ItemsSource = availableColors;
        }

        public ObservableCollection<ColorItem> AvailableColors
        {
            get { return availableColors; }
            set { availableColors = value; ItemsSource = value; }
        }

        /// <summary>With false the list shows the colours without their names.</summary>
        public bool DisplayColorAndName
        {
            get { return DisplayMemberPath == "Name"; }
            set { DisplayMemberPath = value ? "Name" : "Color"; }
        }

        public Color SelectedColor
        {
            get { return (Color)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<Color> SelectedColorChanged
        {
            add { AddHandler(SelectedColorChangedEvent, value); }
            remove { RemoveHandler(SelectedColorChangedEvent, value); }
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            var item = SelectedItem as ColorItem;
            if (item != null) SelectedColor = item.Color;
        }

        private static void OnSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var picker = (ColorPicker)d;
            picker.RaiseEvent(new RoutedPropertyChangedEventArgs<Color>((Color)e.OldValue, (Color)e.NewValue, SelectedColorChangedEvent));
        }
    }

    /// <summary>The toolkit's message box: shows the same dialog as the WPF one.</summary>
    public static class MessageBox
    {
        /// <summary>
        /// Shows the standard WPF system dialog, unlike the toolkit's MessageBox, which is a
        /// styleable WPF window of its own.
        /// </summary>
        public static MessageBoxResult Show(string messageText)
        {
            return System.Windows.MessageBox.Show(messageText);
        }

        public static MessageBoxResult Show(string messageText, string caption, MessageBoxButton button)
        {
            return System.Windows.MessageBox.Show(messageText, caption, button);
        }
    }
}
