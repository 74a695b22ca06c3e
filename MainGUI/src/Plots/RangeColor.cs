using System.Diagnostics.Contracts;
using System.Globalization;
using System.Text;
using System;
using System.Drawing;

using DravoNia.Utility;

using WpfColor = System.Windows.Media.Color;
using WinColor = System.Drawing.Color;
using ValbeVio.Presentation.Support;

namespace ValbeVio.MainGUI.Plots
{
    /// <summary>
    /// Maps a Min-Max range to a color
    /// </summary>
    public class RangeColor : ViewModelBase
    {
        // Keys
        public const string EnabledKey = "Enabled";
        public const string ColorKey = "Color";
        public const string MinKey = "Min";
        public const string MaxKey = "Max";
        public const string NameKey = "Name";

        #region Fields

        /// <summary>
        /// It is Defined
        /// </summary>
        bool enabled = true;

        /// <summary>
        /// The color
        /// </summary>
        Color color = Color.Black;

        /// <summary>
        /// The Min
        /// </summary>
        double min;

        /// <summary>
        /// The Max
        /// </summary>
        double max;

        /// <summary>
        /// The Name
        /// </summary>
        string name;

        #endregion

        #region Properties

        /// <summary>
        /// Whether <see cref="RangeColor"/> is defined
        /// </summary>
        public bool Enabled
        {
            get { return enabled; }
            set
            {
                if (value == enabled)
                    return;
                enabled = value;
                OnPropertyChanged(EnabledKey);
            }
        }

        /// <summary>
        /// The color
        /// </summary>
        public Color Color
        {
            get { return color; }
            set
            {
                if (value == color)
                    return;
                color = value;
                OnPropertyChanged(ColorKey);
            }
        }

        /// <summary>
        /// The color as an HTML color hexadecimal string
        /// </summary>
        public string ColorString
        {
            // ColorString is the form read and written by ToString and TryParse.
            get { return color.ToHexRgb(); }
            set { Color = StringUtil.DecodeHexColor(value); }
        }

        /// <summary>
        /// The range's minimum
        /// </summary>
        public double Min
        {
            get { return min; }
            set
            {
                if (value == min)
                    return;
                min = value;
                OnPropertyChanged(MinKey);
            }
        }

        /// <summary>
        /// The range's maximum
        /// </summary>
        public double Max
        {
            get { return max; }
            set
            {
                if (value == max)
                    return;
                max = value;
                OnPropertyChanged(MaxKey);
            }
        }

        /// <summary>
        /// The optional label that appears in the GUI representing this class
        /// </summary>
        public string Name
        {
            get { return name; }
            set
            {
                if (value == name)
                    return;
                name = value;
                OnPropertyChanged(NameKey);
            }
        }

        /// <summary>
        /// The color
        /// </summary>
        public WpfColor ColorWpf
        {
            get { return WPFUtil.ColorTranslate(Color); }
            set { Color = WPFUtil.ColorTranslate(value); }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Creates an default color range
        /// </summary>
        public RangeColor()
        { }



        /// <summary>
        /// Constructs new <see cref="RangeColor"/>
        /// </summary>
        /// <param name="name">The Name</param>
        /// <param name="min">The Min</param>
        /// <param name="max">The Max</param>
        /// <param name="c">The Color</param>
        public RangeColor(string name, double min, double max, WinColor c)
            : this(name, min, max, c.R, c.G, c.B)
        { }

        /// <summary>
        /// Constructs a new <see cref="RangeColor"/> and sets all properties to the given arguments, the Alpha value is set to full 255
        /// </summary>
        public RangeColor(string name, double min, double max, int r, int g, int b)
        {
            Name = name;
            Min = min;
            Max = max;
            // Alpha is always forced to 255, so any alpha in the WinColor overload is dropped.
            Color = WinColor.FromArgb(255, r, g, b);
        }
        #endregion

        /// <summary>
        /// Returns whether <paramref name="value"/> falls between <see cref="Min"/> and <see cref="Max"/> inclusively.
        /// </summary>
        public bool Contains(double value)
        {
            // Both ends are inclusive, and an empty range with Min > Max matches nothing.
            return value >= Min && value <= Max;
        }

        /// <summary>
        /// Formats this object as a string compatible with Parse
        /// </summary>
        public override string ToString()
        {
            // The "R" format round-trips the doubles, so Parse restores the same Min and Max.
            var builder = new StringBuilder().AppendFormat(CultureInfo.InvariantCulture, "{0} {1:R} {2:R}", ColorString, Min, Max);

            // Quoting the name lets it contain spaces or separators and still come back as a
            // single token.
            if (!string.IsNullOrWhiteSpace(Name))
                builder.AppendFormat(" \"{0}\"", Name);

            if (!Enabled)
                builder.Append(" [off]");

            return builder.ToString();
        }

        /// <summary>
        /// Converts the specified text string into an RangeColor instance
        /// </summary>
        /// <exception cref="FormatException">The text string is not in the correct form, try using <see cref="TryParse"/></exception>
        public static RangeColor Parse(string text)
        {
            RangeColor r;

            if (!TryParse(text, out r))
                throw new FormatException("Unable to convert text into range color information.");

            return r;
        }

        /// <summary>
        /// Attempts to convert the text into a range color
        /// </summary>
        public static bool TryParse(string text, out RangeColor r)
        {
            // The format is color, min, max, an optional quoted name and an optional "[off]". The
            // color, min and max are required, and any failure among them makes this return false.
            r = new RangeColor();
            int position = 0;

            // parse color, min, max, and [on]/[off]
            try
            {
                r.ColorString = NextColumn(text, ref position);

                // double.Parse uses the invariant culture, matching the culture ToString wrote with.
                r.Min = double.Parse(NextColumn(text, ref position), CultureInfo.InvariantCulture);
                r.Max = double.Parse(NextColumn(text, ref position), CultureInfo.InvariantCulture);

                // Enabled is false if "[off]" appears anywhere after the max column, whatever
                // comes before it.
                r.Enabled = text.IndexOf("[off]", position) == -1;
            }
            catch { return false; }

            // try to parse the display label
            try
            {
                // The label is optional, so a missing or bad label still counts as a successful
                // parse.
                var label = NextColumn(text, ref position);

                // When no name was written, the next token is the "[off]" marker itself, which
                // must not become the name.
                if (label != "[off]")
                    r.Name = label;
            }
            catch { }

            return true;
        }

        /// <summary>
        /// A multi column parse token method
        /// Example: steps through all types of valid quote symbols such as " ' and <space>
        /// </summary>
        /// <param name="text">The string to sample from</param>
        /// <param name="i">The stepping index, initialized to zero or to whatever word you want to start with</param>
        /// <returns>A new string containing the next token</returns>
        private static string NextColumn(string text, ref int i)
        {
            // Negative start positions are treated as 0.
            i = Math.Max(0, i);
            // Space, tab, comma and semicolon all separate columns, and runs of them are skipped
            // together.
            var lineSeperators = new[] { ' ', '\t', ',', ';' };

            // skip spaces
            while (i < text.Length && Array.IndexOf(lineSeperators, text[i]) != -1)
                i++;

            int j = i;
            // quotations
            if (i < text.Length && (text[i] == '"' || text[i] == '\''))
            {
                j++;
                // A quoted token ends at the next matching quote of the same kind. When that quote
                // is missing, the token runs to the end of the text. i is left just past the
                // closing quote.
                i = text.IndexOf(text[i], j) + 1;
                if (i == 0) i = text.Length;
                return text.Slice(j, i - 1);
            }

            // parse each word
            while (i < text.Length && Array.IndexOf(lineSeperators, text[i]) == -1)
                i++;

            return text.Slice(j, i);
        }
    }
}
