/*
 * View model for one floating legend entry. It holds a color, text, tooltip and dash style, and
 * each raises a change notification only when it actually changes. Two read-only projections serve
 * WPF binding: a brush built from the color and a dash array chosen from the style. Both
 * projections are computed on every read.
 */
using System;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using SVCell.Service;
using SVCell.Service.Concrete;
using DravoNia.Utility;

namespace ValbeVio.MainGUI.ViewModels
{
    public class FloatingLegendEntryViewModel : ViewModelBase
    {
        #region Public Fields

        public const string ColorKey = "Color";
        public const string TextKey = "Text";
        public const string TooltipKey = "Tooltip";
        public const string DashTypeKey = "DashType";
        public System.Drawing.Color Color
        {
            get
            {
                return _Color;
            }
            set
            {
                if (this._Color != value)
                {
                    _Color = value;
                    this.OnPropertyChanged(ColorKey);
                }
            }
        }
        /// <summary>
        /// Builds a new WPF SolidColorBrush on every read by copying alpha, red, green and blue
        /// from the System.Drawing color.
        /// </summary>
        public System.Windows.Media.SolidColorBrush ColorBrush
        {
            get
            {
                System.Drawing.Color temp = this.Color;
                return new SolidColorBrush(System.Windows.Media.Color.FromArgb(temp.A, this.Color.R, this.Color.G, this.Color.B));
            }
            private set { }
        }
        public String Text
        {
            get
            {
                return _Text;
            }
            set
            {
                if (this._Text != value)
                {
                    this._Text = value;
                    this.OnPropertyChanged(TextKey);
                }
            }
        }
        public String Tooltip
        {
            get
            {
                return _Tooltip;
            }
            set
            {
                if (this._Tooltip != value)
                {
                    _Tooltip = value;
                    this.OnPropertyChanged(TooltipKey);
                }
            }
        }
        /// <summary>
        /// This is the nested DashStyle enum declared below; a nested type takes precedence over
        /// System.Windows.Media.DashStyle, which the using directive brings in.
        /// </summary>
        public DashStyle DashType
        {
            get
            {
                return _DashType;
            }
            set
            {
                if (this._DashType != value)
                {
                    _DashType = value;
                    this.OnPropertyChanged(DashTypeKey);
                }
            }
        }
        /// <summary>
        /// Maps DashType to one of this instance's dash arrays, so each read for a given style
        /// returns the same DoubleCollection object. Any value outside the enum falls back to
        /// solid.
        /// </summary>
        public DoubleCollection DashDisplay
        {
            get
            {
                DoubleCollection dc = DASH_SOLID;
                switch (this.DashType)
                {
                    case DashStyle.Solid:
                        dc = DASH_SOLID;
                        break;
                    case DashStyle.Dot:
                        dc = DASH_DOT;
                        break;
                    case DashStyle.Dash:
                        dc = DASH_DASH;
                        break;
                    case DashStyle.DashDot:
                        dc = DASH_DASHDOT;
                        break;
                    case DashStyle.DashDotDot:
                        dc = DASH_DASHDOTDOT;
                        break;
                    default:
                        dc = DASH_SOLID;
                        break;

                }
                return dc;
            }
            private set { }
        }

        #endregion Public Fields

        #region Private Fields

        /// <summary>
        /// Dash arrays alternate dash and gap lengths, which WPF measures in multiples of the
        /// stroke thickness. { 1, 0 } has a zero gap and draws a continuous line; { 3, 1, 1, 1 }
        /// draws a dash of 3, a gap of 1, a dot of 1 and a gap of 1.
        /// </summary>
        private readonly DoubleCollection DASH_SOLID = new DoubleCollection() { 1, 0 }; 
            
        private readonly DoubleCollection DASH_DOT = new DoubleCollection() { 1 };
        private readonly DoubleCollection DASH_DASH = new DoubleCollection() { 3, 2 };
        private readonly DoubleCollection DASH_DASHDOT = new DoubleCollection() { 3, 1, 1, 1 };
        private readonly DoubleCollection DASH_DASHDOTDOT = new DoubleCollection() { 3, 1, 1, 1, 1, 1 };

        /// <summary>
        /// Defaults are a white color, empty text and tooltip, and Solid, the enum's first member
        /// with value 0.
        /// </summary>
        protected DashStyle _DashType;
        protected System.Drawing.Color _Color = System.Drawing.Color.White;
        protected String _Text = String.Empty;
        protected String _Tooltip = String.Empty;        

        #endregion Private Fields

        #region Public Enums

		public enum DashStyle {
			Solid,
			Dot,
			Dash,
			DashDot,
			DashDotDot
		}

		#endregion Public Enums

    }
}
