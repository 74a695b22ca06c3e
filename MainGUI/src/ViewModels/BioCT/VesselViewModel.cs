/*
 * Exposes a vessel model to WPF bindings. The base class passes read-only values through from
 * whatever Vessel a subclass supplies, and adds a display width and height that live only in the
 * view model and raise change notifications. DefaultVesselViewModel is the subclass that wraps a
 * DefaultVessel.
 */
using ValbeVio.MainGUI.Model.BioCT;
using System.Windows.Media;

namespace ValbeVio.MainGUI.ViewModels.BioCT
{
    public abstract class VesselViewModelBase : DravoNia.Utility.ViewModelBase
    {
        public const string DisplayWidthKey = "DisplayWidth";
        public const string DisplayHeightKey = "DisplayHeight";

        #region Fields
        private float displayWidth;
        private float displayHeight;
        #endregion

        /// <summary>
        /// Supplied by subclasses; the pass-through properties read it on every access and raise no
        /// change notifications of their own when the model changes.
        /// </summary>
        public abstract Vessel Vessel { get; }

        /// <summary>
        /// Set once by the constructor; this class does not read it otherwise.
        /// </summary>
        protected PlateViewModel Plate { get; private set; }

        public ImageSource MacroImage
        {
            get
            {
                return Vessel.MacroImage;
            }
        }

        public float Width
        {
            get
            {
                return Vessel.Width;
            }
        }

        public float Height
        {
            get
            {
                return Vessel.Height;
            }
        }

        /// <summary>
        /// Separate from the model's Width; assigning an equal value raises no notification.
        /// </summary>
        public float DisplayWidth
        {
            get { return displayWidth; }
            set
            {
                if (displayWidth != value)
                {
                    displayWidth = value;
                    OnPropertyChanged(DisplayWidthKey);
                }
            }
        }
        /// <summary>
        /// Separate from the model's Height; assigning an equal value raises no notification.
        /// </summary>
        public float DisplayHeight
        {
            get { return displayHeight; }
            set
            {
                if (displayHeight != value)
                {
                    displayHeight = value;
                    OnPropertyChanged(DisplayHeightKey);
                }
            }
        }

        public string Name
        {
            get
            {
                return Vessel.Name;
            }
        }

        public int ItemCount
        {
            get
            {
                return Vessel.ItemCount;
            }
        }

        public VesselType ContainerType
        {
            get { return Vessel.ContainerType; }
        }

        public VesselViewModelBase(PlateViewModel plate)
        {
            Plate = plate;
        }
    }

    public class DefaultVesselViewModel : VesselViewModelBase
    {
        private DefaultVessel vessel;

        public override Vessel Vessel { get { return vessel; } }

        public DefaultVesselViewModel(DefaultVessel vessel, PlateViewModel plate)
            : base(plate)
        {
            this.vessel = vessel;
        }
    }
}
