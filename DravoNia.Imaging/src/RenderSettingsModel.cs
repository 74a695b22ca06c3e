using System.Drawing;

namespace DravoNia.Imaging
{
    /// <summary>
    /// Display settings of one kind of 3-D renderable (masks, contacts, tracks, surfaces, the volume) that the
    /// settings panels edit and the volume renderer keeps per kind and channel.
    /// </summary>
    public class RenderSettingsModel
    {
        public RenderSettingsModel()
        {
            Shown = true;
            Opacity = 1f;
            Color = Color.White;
        }

        public NodeTag.NodeTypes Type { get; set; }

        public bool Shown { get; set; }

        /// <summary>Only the Shown setting is being changed.</summary>
        public bool OnlyEditShow { get; set; }

        /// <summary>The Shown setting is left as it is.</summary>
        public bool DontEditShow { get; set; }

        public float Opacity { get; set; }

        public Color Color { get; set; }
    }
}
