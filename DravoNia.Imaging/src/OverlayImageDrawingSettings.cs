using System;
using System.Drawing;

namespace DravoNia.Imaging
{
    /// <summary>How a channel or mask is drawn over the image: colour, opacity, shown or not, and the intensity window.</summary>
    [Serializable]
    public class OverlayImageDrawingSettings : ICloneable
    {
        private Color color = Color.White;
        private float opacity = 1f;

        /// <summary>Raised after Color or Opacity changes.</summary>
        [field: NonSerialized]
        public event Action<OverlayImageDrawingSettings> SettingsChanged;

        public Color Color { get { return color; } set { color = value; SettingsChanged?.Invoke(this); } }
        public float Opacity { get { return opacity; } set { opacity = value; SettingsChanged?.Invoke(this); } }
        public bool IsOverlayShowing { get; set; } = true;
        public double LowerThreshold { get; set; } = 0;
        public double UpperThreshold { get; set; } = double.MaxValue;
        /// <summary>Colours that replace the label colour table when the image is coloured by label; null keeps the table.</summary>
        public Color[] OverrideColorByLabelLUT { get; set; }

        public object Clone() { var c = (OverlayImageDrawingSettings)MemberwiseClone(); c.SettingsChanged = null; return c; }
    }
}
