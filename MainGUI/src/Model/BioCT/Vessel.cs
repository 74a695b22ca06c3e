/*
 * Abstract base for a vessel description whose ID, name, sizes and macro image are set once by the
 * constructor and cannot change afterwards. Subclasses supply the item count and the vessel type.
 */
using DravoNia.Imaging;
using System.Windows.Media;

namespace ValbeVio.MainGUI.Model.BioCT
{
    public abstract class Vessel
    {
        public string ID { get; private set; }

        public string Name { get; private set; }

        public float Width { get; private set; }

        public float Height { get; private set; }

        public abstract int ItemCount { get; }

        /// <summary>
        /// Always millimeters; no constructor argument changes it.
        /// </summary>
        public DistanceUnit Unit { get { return DistanceUnit.Millimeter; } }

        public float ContainerWidth { get; private set; }

        public float ContainerHeight { get; private set; }

        public abstract VesselType ContainerType { get; }

        public ImageSource MacroImage { get; private set; }

        public Vessel(string id, string name,
            float width, float height,
            float containerWidth, float containerHeight,
            ImageSource macroImage)
        {
            ID = id;
            Name = name;
            Width = width;
            Height = height;
            ContainerWidth = containerWidth;
            ContainerHeight = containerHeight;
            MacroImage = macroImage;
        }
    }
}
