/*
 * A view-model node for a channel or a mask in a selectable tree. Whether a node is a mask depends
 * only on Mask being zero or more; otherwise it counts as a channel. IsSelected and Children raise
 * change notifications only when the value actually differs.
 */
using DravoNia.Utility;
using System.Collections.ObjectModel;

namespace ValbeVio.SVEnhancement.ViewModels.ParameterViewModels
{
    public class ChannelMaskPairViewModel : ViewModelBase
    {
        public const string IsSelectedKey = "IsSelected";

        private bool isSelected;

        public int Channel
        {
            get;
            private set;
        }

        public int Mask
        {
            get;
            private set;
        }

        public string Name
        {
            get;
            private set;
        }

        public bool IsChannel
        {
            get { return !this.IsMask; }
        }

        /// <summary>
        /// For example, Mask -1 gives IsMask false and IsChannel true, while Mask 0 already counts
        /// as a mask.
        /// </summary>
        public bool IsMask
        {
            get { return this.Mask >= 0; }
        }

        public bool IsSelected
        {
            get { return this.isSelected; }
            set
            {
                if (this.isSelected != value)
                {
                    this.isSelected = value;
                    this.OnPropertyChanged( IsSelectedKey );
                }
            }
        }

        private ObservableCollection<ChannelMaskPairViewModel> children = new ObservableCollection<ChannelMaskPairViewModel>();
        /// <summary>
        /// Replacing the collection raises "Children" so bindings reattach; adding or removing
        /// items in it is reported by the ObservableCollection itself.
        /// </summary>
        public ObservableCollection<ChannelMaskPairViewModel> Children
        {
            get { return this.children; }
            set
            {
                if( this.children != value )
                {
                    this.children = value;
                    this.OnPropertyChanged( "Children" );
                }
            }
        }

        public ChannelMaskPairViewModel( int channel, int mask, string name )
        {
            this.Channel = channel;
            this.Mask = mask;
            this.Name = name;
        }
    }
}
