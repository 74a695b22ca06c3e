/*
 * Holds the settings for projecting or cropping one channel: the chosen operation and intensity
 * mode, a T frame range with its interval, and two separate Z ranges (a frame range and a
 * projection range), each with its own interval. Frame counts and the can-project and can-crop
 * flags are not stored but read live from the channel image's ZLen and TLen each time. Every
 * setter stores its value and raises its key only when the value changes. The constructor seeds
 * every upper bound from those counts, so a new instance spans the whole image.
 */
using System;
using ValbeVio.Presentation.ViewModels;
using DravoNia.Imaging;
using DravoNia.Modeling;
using DravoNia.Modeling.Documentation;
using DravoNia.Utility;

namespace ValbeVio.MainGUI.ViewModels
{
    [Spec(397)]
    [Spec(394)]
    public class ChannelProjectionViewModel : ViewModelBase
    {
        /// <summary>
        /// Both T bounds start at 0; the constructor later moves only the upper one to TFrameCount,
        /// so the lower bound stays at the first frame.
        /// </summary>
        private double lowerTFrameRange;
        private double upperTFrameRange;
        /// <summary>
        /// Defaults give a mean intensity projection until the user picks something else.
        /// </summary>
        private IntensityProjectionOperations selectedIntensityOperation = IntensityProjectionOperations.Mean;
        private ProjectionOperations selectedOperation = ProjectionOperations.Intensity_Projection;
        /// <summary>
        /// Set once in the constructor and never replaced; every count and flag below reads its
        /// ChannelImage, so it must not be null.
        /// </summary>
        private ChannelDataItem channelData;
        private double selectedTInterval = 1.0;

        /// <summary>
        /// Gets the source channel dispaly item.
        /// </summary>
        public ChannelDataItem ChannelData
        {
            get { return channelData; }
        }
        public IntensityProjectionOperations SelectedIntensityOperation
        { 
            get { return selectedIntensityOperation; }
            set
            {
                if (selectedIntensityOperation != value)
                {
                    selectedIntensityOperation = value;
                    // Only this key is raised, since no derived property depends on the intensity
                    // mode.
                    this.OnPropertyChanged(SelectedIntensityOperationKey);
                }
            }
        }

        public const string ChannelNameKey = "ChannelNameKey";
        public const string SelectedIntensityOperationKey = "SelectedIntensityOperation";
        public const string IsIntensityDropDownAvailableKey = "IsIntensityDropDownAvailable";
        public const string SelectedOperationKey = "SelectedOperation";
        public const string LowerTFrameRangeKey = "LowerTFrameRange";
        public const string UpperTFrameRangeKey = "UpperTFrameRange";
        public const string SelectedTIntervalKey = "SelectedTInterval";
        public const string LowerZFrameRangeKey = "LowerZFrameRange";
        public const string UpperZFrameRangeKey = "UpperZFrameRange";
        public const string SelectedZIntervalKey = "SelectedZInterval";
        public const string LowerZFrameProjectionRangeKey = "LowerZFrameProjectionRange";
        public const string UpperZFrameProjectionRangeKey = "UpperZFrameProjectionRange";
        public const string SelectedZProjectionIntervalKey = "SelectedZProjectionInterval";
        public const string ZFrameCountKey = "ZFrameCount";
        public const string TFrameCountKey = "TFrameCount";
        public const string IsAbleToProjectKey = "IsAbleToProject";
        public const string IsAbleToCropKey = "IsAbleToCrop";

        public ProjectionOperations SelectedOperation
        {
            get{ return selectedOperation; }
            set
            {
                if (selectedOperation != value)
                {
                    selectedOperation = value;
                    // IsIntensityDropDownAvailable is computed from SelectedOperation, so its key
                    // is raised together with this one to make bound views re-read it.
                    this.OnPropertyChanged(SelectedOperationKey, IsIntensityDropDownAvailableKey);
                }
            }
        }
        public string ChannelName
        {
            get{ return channelData.DisplayName;}
            private set { if (ChannelName != value)
                          {
                              channelData.Name = value;
                              this.OnPropertyChanged(ChannelNameKey);
                          }
                        }
        }              
        /// <summary>
        /// The three interval fields start at 1.0, a step of one frame.
        /// </summary>
        public double SelectedTInterval
        {
            get { return selectedTInterval; }
            set
            {
                if (selectedTInterval != value)
                {
                    selectedTInterval = value;
                    this.OnPropertyChanged(SelectedTIntervalKey);
                }
            }
        }
        /// <summary>
        /// Setters compare doubles exactly, so any change, however small, raises the notification.
        /// </summary>
        public double LowerTFrameRange
        {
            get{ return lowerTFrameRange;}
            set{  if (LowerTFrameRange != value)
                  {
                      lowerTFrameRange = value;
                      this.OnPropertyChanged(LowerTFrameRangeKey);
                  }
                }
        }
        public double UpperTFrameRange
        {
            get{ return upperTFrameRange;}
            set{  if (UpperTFrameRange != value)
                  {
                      upperTFrameRange = value;
                      this.OnPropertyChanged(UpperTFrameRangeKey);
                  }
                } 
        }
        
        private double selectedZInterval = 1.0;
        public double SelectedZInterval
        {
            get { return selectedZInterval; }
            set
            {
                if (selectedZInterval != value)
                {
                    selectedZInterval = value;
                    this.OnPropertyChanged(SelectedZIntervalKey);
                }
            }
        }
        /// <summary>
        /// This Z range and the projection Z range below are independent fields; changing one never
        /// moves the other.
        /// </summary>
        private double lowerZFrameRange;
        public double LowerZFrameRange
        {
            get{ return lowerZFrameRange;}
            set{  if (LowerZFrameRange != value)
                  {
                      lowerZFrameRange = value;
                      this.OnPropertyChanged(LowerZFrameRangeKey);
                  }
                }
        }
        private double upperZFrameRange;
        public double UpperZFrameRange
        {
            get{ return upperZFrameRange;}
            set{  if (UpperZFrameRange != value)
                  {
                      upperZFrameRange = value;
                      this.OnPropertyChanged(UpperZFrameRangeKey);
                  }
                }
        }
        private double selectedZProjectionInterval = 1.0;
        public double SelectedZProjectionInterval
        {
            get { return selectedZProjectionInterval; }
            set
            {
                if (selectedZProjectionInterval != value)
                {
                    selectedZProjectionInterval = value;
                    this.OnPropertyChanged(SelectedZProjectionIntervalKey);
                }
            }
        }
        private double lowerZFrameProjectionRange;
        public double LowerZFrameProjectionRange
        {
            get{ return lowerZFrameProjectionRange;}
            set{  if (LowerZFrameProjectionRange != value)
                  {
                      lowerZFrameProjectionRange = value;
                      this.OnPropertyChanged(LowerZFrameProjectionRangeKey);
                  }
                }
        }
        private double upperZFrameProjectionRange;
        public double UpperZFrameProjectionRange
        {
            get{ return upperZFrameProjectionRange;}
            set{  if (UpperZFrameProjectionRange != value)
                  {
                      upperZFrameProjectionRange = value;
                      this.OnPropertyChanged(UpperZFrameProjectionRangeKey);
                  }
                }
        }
        /// <summary>
        /// The result is ZLen minus one, but never below 1: ZLen 10 gives 9, while ZLen 1 or 2 both
        /// give 1.
        /// </summary>
        public double ZFrameCount
        {
            get{ return Math.Max(channelData.ChannelImage.ZLen - 1, 1); }
        }

        /// <summary>
        /// Same rule on TLen: TLen 5 gives 4, and TLen 1 is clamped to 1 instead of 0.
        /// </summary>
        public double TFrameCount
        { get { return Math.Max(channelData.ChannelImage.TLen - 1, 1); } }

        /// <summary>
        /// Since ZFrameCount is 1 for both one and two planes, this flag is what tells them apart;
        /// projecting needs at least two Z planes.
        /// </summary>
        public bool IsAbleToProject { get { return channelData.ChannelImage.ZLen > 1; } }
        
        
        /// <summary>
        /// Cropping is offered only when there are at least two time points.
        /// </summary>
        public bool IsAbleToCrop { get { return channelData.ChannelImage.TLen > 1; } }

        public bool IsIntensityDropDownAvailable
        {
            get
            {
                // Any operation value other than the two listed falls through to the final false.
                switch (SelectedOperation)
                {
                    case ProjectionOperations.Intensity_Projection:
                        return true;
                    case ProjectionOperations.Remove_Channel:
                        return false;
                }
                return false;
            }
        }

        /// <summary>
        /// The channel item must be supplied; nothing here checks it for null, and the count
        /// getters used below dereference it.
        /// </summary>
        public ChannelProjectionViewModel(ChannelDataItem channelDataItem)
        {
            channelData = channelDataItem;
            this.OnPropertyChanged(ZFrameCountKey, IsAbleToProjectKey, TFrameCountKey, IsAbleToCropKey);

            // Upper bounds go through the public setters so each raises its own key; with ZLen 10
            // both Z upper bounds become 9 and the lower bounds stay 0.
            this.UpperZFrameRange = this.ZFrameCount;
            this.UpperZFrameProjectionRange = this.ZFrameCount;
            this.UpperTFrameRange = this.TFrameCount;
        }
    }
}
