using System;
using System.Drawing;

namespace DravoNia.Imaging
{
    /// <summary>How a channel or mask is drawn over the image: colour, opacity, shown or not, and the intensity window.</summary>
    [Serializable]
    public class OverlayImageDrawingSettings : ICloneable
    {
        public Color Color { get; set; } = Color.White;
        public float Opacity { get; set; } = 1f;
        public bool IsOverlayShowing { get; set; } = true;
        public double LowerThreshold { get; set; } = 0;
        public double UpperThreshold { get; set; } = double.MaxValue;
        /// <summary>Colours that replace the label colour table when the image is coloured by label; null keeps the table.</summary>
        public Color[] OverrideColorByLabelLUT { get; set; }

        public object Clone() => MemberwiseClone();
    }
}
