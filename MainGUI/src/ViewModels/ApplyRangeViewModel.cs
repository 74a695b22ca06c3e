/*
 * Wraps a Z/T range view model with an apply-to-all flag. It derives ShowT and ShowZ from whether
 * the range's maximum T and Z exceed 1. Because both flags are computed from Range, replacing
 * Range raises change notifications for all three names at once.
 */
using ValbeVio.MainGUI.Interfaces;
using DravoNia.Utility;

namespace ValbeVio.MainGUI.ViewModels
{
    using DravoNia.Modeling.Documentation;

    [Spec(Features.SPEC_F_Open_Image)]
    [Spec(Features.SPEC_F_Focus_Stacking_Reconstruction)]
    [Spec(Features.SPEC_F_2D_3D_VolumeRendering)]
    [Spec(Features.SPEC_F_MicroArray)]
    public class ApplyRangeViewModel : ViewModelBase
    {
        public const string ApplyToAllKey = "ApplyToAll";
        bool applyToAll;
        public bool ApplyToAll
        {
            get
            {
                return this.applyToAll;
            }
            set
            {
                if (this.applyToAll != value)
                {
                    this.applyToAll = value;
                    this.OnPropertyChanged(ApplyToAllKey);
                }
            }
        }

        public const string RangeKey = "Range";
        public const string ShowTKey = "ShowT";
        public const string ShowZKey = "ShowZ";
        ZTRangeViewModel range;
        public ZTRangeViewModel Range
        {
            get
            {
                return this.range;
            }
            set
            {
                if (this.range != value)
                {
                    this.range = value;
                    // ShowT and ShowZ have no backing fields, so they must be notified here
                    // whenever the range object they read from is replaced.
                    this.OnPropertyChanged(RangeKey, ShowTKey, ShowZKey);
                }
            }
        }

        public bool ShowT
        {
            get
            {
                // A MaximumT of 1 gives false and 2 gives true. Range is read without a null
                // check, so it must be set before either flag is read.
                return this.Range.MaximumT > 1;
            }
        }

        public bool ShowZ
        {
            get
            {
                return this.range.MaximumZ > 1;
            }
        }



        public ApplyRangeViewModel(ZTRangeViewModel range)
        {
            // Assigning through the property raises the Range, ShowT and ShowZ notifications
            // during construction.
            this.Range = range;
        }
    }
}
