/*
 * A concrete vessel that keeps its type and item count as given and uses its diameter as both
 * container width and container height, with the vessel width and height set to zero.
 */
using DravoNia.Imaging;
using System.Windows.Media;

namespace ValbeVio.MainGUI.Model.BioCT
{
    public class DefaultVessel : Vessel
    {
        public override VesselType ContainerType
        {
            get { return containerType; }
        }

        private VesselType containerType;

        public override int ItemCount { get { return count; } }

        private int count;

        public DefaultVessel(string id, string name, VesselType type, int itemCount,
            ImageSource macroImage, int diameter = 0)
            : base(id, name, 0, 0, diameter, diameter, macroImage)
        {
            containerType = type;
            count = itemCount;
        }
     }
}
