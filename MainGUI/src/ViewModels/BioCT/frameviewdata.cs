/*
 * Defines two view models for a channel's frames. FrameCollectionViewModel holds a channel's name,
 * completion type, MaxT and display color with change notification, plus its list of per-frame
 * entries. FrameDataViewModel records one frame's data presence, focus type, taught flag and
 * offset. Frames are appended only through AddFrame, and bindings see them through a read-only
 * wrapper that still relays collection-change events. FrameDataViewModel values are fixed at
 * construction.
 */
using DravoNia.Utility;

namespace ValbeVio.MainGUI.ViewModels.BioCT
{
    public class FrameCollectionViewModel : ViewModelBase
    {
        public const string FramesKey = "Frames";
        public const string TypeKey = "Type";
        public const string NameKey = "Name";
        public const string MaxTKey = "MaxT";
        public const string ColorKey = "Color";

        #region fields

        private string name;
        /// <summary>
        /// Backing list; AddFrame is the only member that writes to it.
        /// </summary>
        System.Collections.ObjectModel.ObservableCollection<FrameDataViewModel> frames;
        ChannelCompletionType type;
        int maxT;
        System.Windows.Media.Color color;

        #endregion

        #region properties

        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                if (this.name != value)
                {
                    this.name = value;
                    this.OnPropertyChanged(NameKey);
                }
            }
        }

        public ChannelCompletionType Type
        {
            get
            {
                return this.type;
            }
            set
            {
                if (this.type != value)
                {
                    this.type = value;
                    this.OnPropertyChanged(TypeKey);
                }
            }
        }

        /// <summary>
        /// MaxT is stored apart from Frames.Count and can exceed it, as
        /// SampleChannelsViewModel.Extend does.
        /// </summary>
        public int MaxT
        {
            get
            {
                return maxT;
            }
            set
            {
                if (this.maxT != value)
                {
                    this.maxT = value;
                    this.OnPropertyChanged(MaxTKey);
                }
            }
        }

        public System.Windows.Media.Color Color
        {
            get
            {
                return this.color;
            }
            set
            {
                // Color is a value type, so != compares the channel values rather than references.
                if (this.color != value)
                {
                    this.color = value;
                    this.OnPropertyChanged(ColorKey);
                }
            }
        }

        /// <summary>
        /// Identifies the channel in the model; set once by the constructor.
        /// </summary>
        public System.Guid ChannelID { get; private set; }

        public System.Collections.ObjectModel.ReadOnlyObservableCollection<FrameDataViewModel> Frames { get; private set; }

        #endregion

        #region constructors

        public FrameCollectionViewModel(System.Guid channelID)
        {
            this.ChannelID = channelID;
            this.frames = new System.Collections.ObjectModel.ObservableCollection<FrameDataViewModel>();
            // The wrapper reflects later additions to the backing list, so it is created only
            // once, here.
            this.Frames = new System.Collections.ObjectModel.ReadOnlyObservableCollection<FrameDataViewModel>(this.frames);
        }

        #endregion

        #region methods

        public void AddFrame(FrameDataViewModel frame)
        {
            this.frames.Add(frame);
        }

        #endregion
    }

    public class FrameDataViewModel : ViewModelBase
    {
        public const string HasDataKey = "HasData";

        public bool HasData { get; private set; }
        public string FocusType { get; private set; }
        public bool IsTaught { get; private set; }
        public double Offset { get; private set; }

        public FrameDataViewModel(bool hasData, string focus, bool isTaught, double offset)
        {
            this.HasData = hasData;
            this.FocusType = focus;
            this.IsTaught = isTaught;
            this.Offset = offset;
        }
    }
}
