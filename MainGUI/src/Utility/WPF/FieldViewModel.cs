/*
 * Adapts an imaging Field into a bindable view model. It keeps an observable list of
 * ChannelDataItem wrappers, where position 0 holds an item built from the whole field and each
 * later position wraps one field channel. It also keeps two annotation collection view models
 * whose changes are mirrored into the field, and commands that send channel and mask edits to the
 * field or to file load and save helpers. refreshChannels rebuilds the channel items on the main
 * form's UI thread whenever the field raises a "Channels" property change or RefreshProperties is
 * called. Added and removed channels and masks are reported through ImagesAddedOrRemoved, and
 * selection stays exclusive by listening to each item's IsSelected.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using GalaSoft.MvvmLight.Command;
using ValbeVio.MainGUI.Interfaces;
using ValbeVio.MainGUI.Model.GalleryViewer;
using ValbeVio.MainGUI.Modules;
using ValbeVio.MainGUI.ViewModels;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.Presentation.Interfaces;
using ValbeVio.Presentation.Support;
using ValbeVio.Presentation.ViewModels;
using DravoNia.Imaging;
using DravoNia.Imaging.Interfaces;
using DravoNia.Modeling;
using DravoNia.Utility;
using System.Windows.Media.Imaging;
using System.Drawing.Imaging;
using ValbeVio.Presentation.Extensions;
using System.Drawing;
using DravoNia.Mining;
using Action = System.Action;
using Image = DravoNia.Imaging.Image;

namespace ValbeVio.MainGUI.Utility.WPF
{
	/// <summary>
	/// Wraps a DravoNia.Imaging.Field and exposes channel and mask view models, annotations
	/// and commands for the UI, refreshing the channel items whenever the wrapped Field
	/// has its channels changed.
	/// </summary>
	public class FieldViewModel : ViewModelBase, IFieldViewModel
	{
		/// <summary>
		/// Property names passed to OnPropertyChanged; IsSelectedKey is also matched against the
		/// names raised by channel items in channel_PropertyChanged.
		/// </summary>
		public const string PixelResolutionKey = "PixelResolution";
		public const string DisplayUnitKey = "DisplayUnit";
		public const string DisplayScaleKey = "DisplayScale";
		public const string IsSelectedKey = "IsSelected";
		public const string SelectedChannelIndexKey = "SelectedChannelIndex";
		public const string SelectedChannelKey = "SelectedChannel";
		/// <summary>
		/// Upper bound passed to the icon renderer for the size of the thumbnail.
		/// </summary>
		private const int LARGEST_ICON_DIM = 64;

		#region Properties

		/// <summary>
		/// Reads show "-No name-" when the field's name is null, empty or whitespace. The setter
		/// compares against the raw stored name, so only a real change raises FieldName.
		/// </summary>
		public string FieldName
		{
			get
			{
                return !string.IsNullOrWhiteSpace(this.field.Name)
                    ? this.field.Name
                    : "-No name-";
			}
			set
			{
				if(this.field.Name != value)
				{
					this.field.Name = value;

					OnPropertyChanged("FieldName");
				}
			}
		}

		public Field Field { get { return this.field; } }

		private Field field;

		private Bitmap renderedIcon;

		private BitmapSource source;

		/// <summary>
		/// Rendered lazily from channel 0 on the first read and cached in source, so later reads
		/// return the same BitmapSource without rendering again. A field with no channels gets a
		/// 1x1 24-bit bitmap so the conversion still has an image to work on.
		/// </summary>
		public BitmapSource Icon
		{
			get
			{
				if (this.source == null)
				{
					if (this.field.Channels.Count > 0)
					{
						this.renderedIcon = Views.Imaging.ImageVis.RenderImageIcon(this.field.Channels[0] as Image, LARGEST_ICON_DIM, 0, 0);
					}
					else
					{
						this.renderedIcon = new Bitmap(1, 1, PixelFormat.Format24bppRgb);
					}

					this.source = WPFUtil.CreateBitmapSource(this.renderedIcon);
				}

				return this.source;
			}
		}


		/// <summary>
		/// Main application form control, used through InvokeRequired and Invoke to move channel
		/// list changes onto its UI thread.
		/// </summary>
		private Control synchronizer;

		/// <summary>
		/// Position 0 always holds the item created from the whole field, and positions 1 and up
		/// wrap field channels. Only this class changes the list; consumers see it through the
		/// read-only wrapper.
		/// </summary>
		private ObservableCollection<ChannelDataItem> channels;
		private ReadOnlyObservableCollection<ChannelDataItem> readonlyChannels;
		/// <summary>
		/// Represents the channels of the field (where for 0 is the rgb channel)
		/// </summary>
		public ReadOnlyObservableCollection<ChannelDataItem> Channels
		{
			get
			{
				return this.readonlyChannels;
			}
		}

		private AnnotationsCollectionViewModel annotations;
		private AnnotationsCollectionViewModel measurementAnnotations;

        /// <summary>
        /// Reads and writes the field's BaseRes directly. A changed value is also pushed to both
        /// annotation view models so that their measurements use the same resolution.
        /// </summary>
        public FourRes PixelResolution
        {
            get
            {
                return this.field.BaseRes;
            }
            set
            {
                if(this.field.BaseRes != value)
                {
                    this.field.BaseRes = value;
                    this.annotations.PixelResolution = value;
                    this.measurementAnnotations.PixelResolution = value;
					OnPropertyChanged(PixelResolutionKey);
				}
            }
        }

		private DistanceDisplayUnit displayUnit;
		/// <summary>
		/// Stored on this view model, not on the field; a change is handed to the general
		/// annotations view model.
		/// </summary>
		public DistanceDisplayUnit DisplayUnit
		{
			get
			{
				return this.displayUnit;
			}
			set
			{
				if (this.displayUnit != value)
				{
					this.displayUnit = value;
					this.annotations.DisplayUnit = value;
					OnPropertyChanged(DisplayUnitKey);
				}
			}
		}

		/// <summary>
		/// Starts at 1 and is handed to both annotation view models at construction; later changes
		/// only raise DisplayScale.
		/// </summary>
		private double displayScale = 1;

		public double DisplayScale
		{
			get
			{
				return this.displayScale;
			}
			set
			{
				if (this.displayScale != value)
				{
					this.displayScale = value;
					OnPropertyChanged(DisplayScaleKey);
				}
			}
		}

		private int locale;
		/// <summary>
		/// On change, the value is forwarded through the Annotations property to the annotations
		/// view model.
		/// </summary>
		public int Locale 
		{
			get
			{
				return this.locale;
			}
			set
			{
				if (this.locale != value)
				{
					this.locale = value;
					this.Annotations.Locale = this.locale;
					this.OnPropertyChanged("Locale");
				}
			}
		}

		private bool isSelected;
		public bool IsSelected
		{
			get { return this.isSelected; }
			set
			{
				if (this.isSelected != value)
				{
					this.isSelected = value;
					OnPropertyChanged(IsSelectedKey);
				}
			}
		}

		/// <summary>
		/// The setter has no equality check, so every assignment raises the change.
		/// </summary>
		public AnnotationsCollectionViewModel MeasurementAnnotations 
		{
			get { return this.measurementAnnotations; }
			set 
			{ 
				this.measurementAnnotations = value;
				OnPropertyChanged("MeasurementAnnotations");
			}
		}

		public AnnotationsCollectionViewModel Annotations
		{
			get { return this.annotations; }
			set 
			{
				if (this.annotations != value)
				{
					this.annotations = value; 
					OnPropertyChanged("Annotations"); 
				}
			}
		}

		/// <summary>
		/// True whenever the field's channel count differs from the item count minus the leading
		/// RGB item. For example, 3 field channels and 4 items gives false, while 4 field channels
		/// and 4 items gives true.
		/// </summary>
		public bool AreChannelsOutOfDate
		{
			get { return !(this.Field.Channels.Count == this.Channels.Count - 1); }
		}

		#endregion Properties

		/// <summary>
		/// Grows the field until channel channelIndex and mask maskIndex both exist, calling
		/// AddChannel or AddMask and looking the image up again after each call. Returns true if
		/// anything was added and false when both already existed. Negative indices throw
		/// ArgumentException before the field is touched, and the mask loop starts only once the
		/// channel lookup has succeeded.
		/// </summary>
		public bool EnsureMaskExists(int channelIndex, int maskIndex)
		{
			if (channelIndex < 0)
			{
				throw new ArgumentException("Channel index cannot be negative");
			}
			if (maskIndex < 0)
			{
				throw new ArgumentException("Mask index cannot be negative");
			}

			bool wereImagesCreated = false;

			Image channel = ImagingUtility.GetChannel(this.Field, channelIndex);
			while (channel == null)
			{
				ImagingUtility.AddChannel(this.field);
				channel = ImagingUtility.GetChannel(this.Field, channelIndex);
				wereImagesCreated = true;
			}

			var mask = ImagingUtility.GetMask(this.field, channelIndex, maskIndex);
			while (mask == null)
			{
				ImagingUtility.AddMask(this.field, channelIndex);
				mask = ImagingUtility.GetMask(this.field, channelIndex, maskIndex);
				wereImagesCreated = true;
			}

			return wereImagesCreated;
		}

		#region Channels

		/// <summary>
		/// Event that fires whenever masks or channels within the field are changed.
		/// </summary>
		public event EventHandler<ChannelMasksChangedEventArgs> ImagesAddedOrRemoved;

		public RelayCommand<ChannelDataItem> DeleteChannelCommand
		{
			get;
			private set;
		}

		public RelayCommand<ChannelDataItem> InsertChannelCommand
		{
			get;
			private set;
		}
		public RelayCommand AddChannelCommand
		{
			get;
			private set;
		}

		/// <summary>
		/// Signature: (ChannelDataItem toLoadOver).
		/// </summary>
		public RelayCommand<ChannelDataItem> LoadChannelCommand
		{
			get;
			private set;
		}
		/// <summary>
		/// Signature: (ChannelDataItem toSave).
		/// </summary>
		public RelayCommand<ChannelDataItem> SaveChannelCommand
		{
			get;
			private set;
		}
		
		public RelayCommand<object> LoadMaskCommand
		{
			get;
			private set;
		}
		public RelayCommand<string> LoadNewMaskCommand
		{
			get;
			private set;
		}
		public RelayCommand<MaskDataItem> SaveMaskCommand
		{
			get;
			private set;
		}
		public RelayCommand<MaskDataItem> DeleteMaskCommand
		{
			get;
			private set;
		}
		public RelayCommand<MaskDataItem> InsertMaskCommand
		{
			get;
			private set;
		}
		public RelayCommand<MaskDataItem> IsolateMaskCommand
		{
			get;
			private set;
		}
		public RelayCommand<MaskDataItem> MoveMaskToTopCommand
		{
			get;
			private set;
		}
		public RelayCommand AddMaskCommand
		{
			get;
			private set;
		}

		/// <summary>
		/// The getter reports the selected item's Index, or 0 when nothing is selected. The setter
		/// selects by setting IsSelected on the item with that index, and SelectedChannel then
		/// follows through channel_PropertyChanged; an index with no matching item is ignored.
		/// </summary>
		public int SelectedChannelIndex
		{
			get
			{
				if (this.SelectedChannel != null)
				{
					return this.SelectedChannel.Index;
				}
				return 0;
			}
			set
			{
				if (this.SelectedChannelIndex != value)
				{
					ChannelDataItem channel = GetChannel(value);
					if (channel != null)
					{
						channel.IsSelected = true;
					}
				}
			}
		}
		/// <summary>
		/// Gives the index of the first showing mask in the selected channel. With no mask showing
		/// it falls back to 0 if the channel has masks, and to -1 when there are no masks or no
		/// selected channel.
		/// </summary>
		public int SelectedMaskIndex
		{
			get
			{
				if (this.SelectedChannel == null)
				{
					return -1;
				}
				var firstShown = this.SelectedChannel.Masks.FirstOrDefault(mask => mask.IsShowing);
				if (firstShown == null)
				{
					if (this.SelectedChannel.Masks.Count > 0)
					{
						return 0;
					}
					else
					{
						return -1;
					}

				}
				return firstShown.Index;
			}
		}

		private ChannelDataItem selectedChannel;
		/// <summary>
		/// Set from _OnIsSelectedChanged when an item becomes selected. It raises both names
		/// because SelectedChannelIndex is derived from this item.
		/// </summary>
		public ChannelDataItem SelectedChannel
		{
			get
			{
				return this.selectedChannel;
			}
			set
			{
				if (this.selectedChannel != value)
				{
					this.selectedChannel = value;
					OnPropertyChanged(SelectedChannelIndexKey, SelectedChannelKey);
				}
			}
		}


		#endregion Channels

		/// <summary>
		/// The order of steps matters. The synchronizer must be set before initChannels, which uses
		/// it to marshal. The annotation view models are built afterwards from the current
		/// PixelResolution, DisplayUnit and DisplayScale, and the commands come last, so the
		/// command properties stay null during construction.
		/// </summary>
		public FieldViewModel(Field model)
		{
			this.field = model;
			this.synchronizer = MainForm.Instance.AppForm;

			// Assigned through the type, so every ChannelDataItem shares this one control.
			ChannelDataItem.Synchronizer = this.synchronizer;

			// ImagesAddedOrRemoved cannot have subscribers yet, so the add notifications raised
			// while the first items are created reach no one.
			this.initChannels(this.field);

			this.annotations = new AnnotationsCollectionViewModel(this.field.Annotations,
										    				ApplicationStateModel.ActionController)
														    {	 PixelResolution=this.PixelResolution
                                                            ,DisplayUnit=this.DisplayUnit
                                                            ,DisplayScale=this.DisplayScale
															}; 
			
			// Additions to and removals from the annotations view model are mirrored into the
			// field by Annotations_CollectionChanged.
			this.annotations.Annotations.CollectionChanged += this.Annotations_CollectionChanged;

			this.measurementAnnotations = new AnnotationsCollectionViewModel(this.field.MeasurementAnnotations, ApplicationStateModel.ActionController)
															{PixelResolution=this.PixelResolution
															,DisplayUnit=this.DisplayUnit
															,DisplayScale=this.DisplayScale
                                                            ,Identifier="Measurement Man Don't fuck with it."};
			// Changes in the measurement view model are mirrored into the field by
			// HandleMeasurementCollectionChanged.
			this.measurementAnnotations.Annotations.CollectionChanged += this.HandleMeasurementCollectionChanged;

			// A "Channels" property change on the field triggers refreshChannels.
			this.field.PropertyChanged += this.field_PropertyChanged;

			this.initCommands();
		}

		private void initCommands()
		{
			// Items with a negative Index are treated as the RGB item, so the channel-level
			// commands are disabled for it and for null.
			Predicate<ChannelDataItem> isNotRGB = (channel) => channel != null
																&& channel.Index >= 0;

			// Deletion needs more than 2 items, meaning at least two real channels besides the RGB
			// item. With [RGB, A] the command is disabled, so the last channel cannot be deleted.
			this.DeleteChannelCommand = new RelayCommand<ChannelDataItem>((channel) => this.DeleteChannel(channel),
																		  (channel) => isNotRGB(channel)
																					   && this.channels.Count > 2
																					   && channel.Index >= 0);
			this.InsertChannelCommand = new RelayCommand<ChannelDataItem>((insertBefore) => this.InsertChannel(insertBefore),
																		   isNotRGB.Invoke);
			this.LoadChannelCommand = new RelayCommand<ChannelDataItem>((loadOver) => this.LoadChannel(loadOver), isNotRGB.Invoke);
			this.SaveChannelCommand = new RelayCommand<ChannelDataItem>((toSave) => this.SaveChannel(toSave), isNotRGB.Invoke);
			this.AddChannelCommand = new RelayCommand(() => this.AddChannel());

			// The mask commands have no can-execute predicate, so they are always enabled.
			this.DeleteMaskCommand = new RelayCommand<MaskDataItem>((mask) => this.DeleteMask(mask));
			this.InsertMaskCommand = new RelayCommand<MaskDataItem>((insertBefore) => this.InsertMask(insertBefore));
			// Takes object because LoadMask accepts either a MaskDataItem or a pair of mask and
			// path.
			this.LoadMaskCommand = new RelayCommand<object>((pair) => this.LoadMask(pair));
			this.LoadNewMaskCommand = new RelayCommand<string>((filePath) => this.LoadNewMask(filePath));
			this.SaveMaskCommand = new RelayCommand<MaskDataItem>((toSave) => this.SaveMask(toSave));
			this.IsolateMaskCommand = new RelayCommand<MaskDataItem>((mask) => this.IsolateMask(mask));
			this.MoveMaskToTopCommand = new RelayCommand<MaskDataItem>((mask) => this.MoveMaskToTop(mask));
			this.AddMaskCommand = new RelayCommand(() => this.AddMask());

		}

		/// <summary>
		/// Re-enters itself on the UI thread when called from another thread. It builds a fresh
		/// list and attaches channels_CollectionChanged before adding the RGB item, so that item is
		/// subscribed too. It then fills in the channel items through refreshChannels.
		/// </summary>
		private void initChannels(Field field)
		{
			if (this.synchronizer.InvokeRequired)
			{
				this.synchronizer.Invoke(new Action<Field>(initChannels), new object[] { field });
			}
			else
			{
				this.channels = new ObservableCollection<ChannelDataItem>();
				this.readonlyChannels = new ReadOnlyObservableCollection<ChannelDataItem>(this.channels);

				this.channels.CollectionChanged += this.channels_CollectionChanged;

				ChannelDataItem rgbItem = new ChannelDataItem(field);
				this.channels.Add(rgbItem);

				this.refreshChannels();
			}
		}

		/// <summary>
		/// Turns list changes into ImagesAddedOrRemoved notifications and manages the subscriptions
		/// on each item. Added items are hooked for property and mask changes, and their existing
		/// masks are reported as new. Removed items are unhooked, and all their masks are reported
		/// as removed with indices 0 to Count - 1.
		/// </summary>
		private void channels_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			if (e.NewItems != null)
			{
				var newChannels = e.NewItems.Cast<ChannelDataItem>();
				this.notifyImagesChanged(new ChannelMasksChangedEventArgs(null, null,
																		  newChannels,
																		  null, null,
																		  null));

				foreach (ChannelDataItem added in e.NewItems)
				{
					added.PropertyChanged += this.channel_PropertyChanged;

					((System.Collections.Specialized.INotifyCollectionChanged)added.Masks).CollectionChanged += this.ChannelMasks_collectionChanged;

					if (added.Masks.Count > 0)
					{
						var newMasks = added.Masks;
						this.notifyImagesChanged(new ChannelMasksChangedEventArgs(null, null,
																				  null,
																				  null, null,
																				  newMasks));
					}
				}
			}
			if (e.OldItems != null)
			{
				var removedChannels = e.OldItems.Cast<ChannelDataItem>();
				// OldStartingIndex is a list position, and subtracting 1 skips the RGB item at
				// position 0 to give model channel indices. For example, removing the item at
				// position 3 reports channel 2.
				var channelIndices = Enumerable.Range(e.OldStartingIndex - 1, e.OldItems.Count)
											   .ToArray();
				this.notifyImagesChanged(new ChannelMasksChangedEventArgs(removedChannels,
																		  channelIndices,
																		  null,
																		  null, null,
																		  null));

				foreach (ChannelDataItem removed in e.OldItems)
				{
					removed.PropertyChanged -= this.channel_PropertyChanged;

					((System.Collections.Specialized.INotifyCollectionChanged)removed.Masks).CollectionChanged -= this.ChannelMasks_collectionChanged;

					if (removed.Masks.Count > 0)
					{
						var removedMasks = removed.Masks;
						var maskIndexes = Enumerable.Range(0, removed.Masks.Count)
													.ToArray();
						this.notifyImagesChanged(new ChannelMasksChangedEventArgs(null, null,
																				  null,
																		          removedMasks,
																				  maskIndexes,
																				  null));
					}
				}
			}
		}
		/// <summary>
		/// Copying the handler to a local before the null check means a handler that unsubscribes
		/// between the check and the call cannot cause a null invocation.
		/// </summary>
		private void notifyImagesChanged(ChannelMasksChangedEventArgs e)
		{
			var subscribers = this.ImagesAddedOrRemoved;
			if (subscribers != null)
			{
				subscribers(this, e);
			}
		}
		/// <summary>
		/// Mask lists have no leading extra item, so removed positions are reported unchanged as
		/// mask indices. For example, removing two masks starting at position 1 reports indices 1
		/// and 2.
		/// </summary>
		private void ChannelMasks_collectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			if (e.NewItems != null)
			{
				var newMasks = e.NewItems.Cast<MaskDataItem>();
				this.notifyImagesChanged(new ChannelMasksChangedEventArgs(null, null,
																		  null,
																		  null, null,
																		  newMasks));
			}
			if (e.OldItems != null)
			{
				var removedMasks = e.OldItems.Cast<MaskDataItem>();
				var maskIndexes = Enumerable.Range(e.OldStartingIndex, e.OldItems.Count)
											.ToArray();
				this.notifyImagesChanged(new ChannelMasksChangedEventArgs(null, null,
																		  null,
																		  removedMasks,
																		  maskIndexes,
																		  null));
			}
		}

		/// <summary>
		/// Keeps the field's annotation list in step with the view model collection by adding or
		/// removing the underlying Annotation of each changed item.
		/// </summary>
		private void Annotations_CollectionChanged (object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			if (e.NewItems != null)
			{
				foreach (IAnnotationViewModel vm in e.NewItems)
				{
					this.field.AddAnnotation( vm.Annotation );
				}
			}
			if (e.OldItems != null)
			{
				foreach (IAnnotationViewModel vm in e.OldItems)
				{
					this.field.RemoveAnnotation( vm.Annotation );
				}
			}
		}



		/// <summary>
		/// Only annotations that implement IMeasurementAnnotationRegion are passed to the field;
		/// OfType skips every other item in the change.
		/// </summary>
		private void HandleMeasurementCollectionChanged (object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			if (e.NewItems != null)
			{
				foreach (IMeasurementAnnotationRegion region in e.NewItems.Cast<IAnnotationViewModel>()
																		.Select(vm => vm.Annotation)
																		.OfType<IMeasurementAnnotationRegion>())
				{
					this.field.AddMeasurementAnnotation( region );
				}
			}
			if (e.OldItems != null)
			{
				foreach (IMeasurementAnnotationRegion region in e.OldItems.Cast<IAnnotationViewModel>()
																		  .Select(vm => vm.Annotation)
																		  .OfType<IMeasurementAnnotationRegion>())
				{
					this.field.RemoveAnnotation( region );
				}
			}
		}

		public void RemoveMeasurementAnnotation ( GVMeasurementModel model )
		{
		}

		/// <summary>
		/// Makes sure at least one mask is visible. It scans items in list order and stops at the
		/// first showing mask. If none is showing, it shows the first mask it met; if no item has
		/// masks, it does nothing.
		/// </summary>
		public void TurnOnFirstMaskOverlay()
		{
			MaskDataItem firstMask = null;
			bool foundVisableMask = false;
			foreach (ChannelDataItem channel in this.Channels)
			{
				foreach (MaskDataItem mask in channel.Masks)
				{
					if (firstMask == null)
					{
						firstMask = mask;
					}
					if (mask.IsShowing)
					{
						foundVisableMask = true;
						break;
					}
				}
				if (foundVisableMask)
				{
					break;
				}
			}
			if (!foundVisableMask && firstMask != null)
			{
				firstMask.IsShowing = true;
			}
		}

		#region IViewModel<Field> Members

		/// <summary>
		/// Refreshes the base properties first, then reconciles the channel items with the field.
		/// </summary>
		public override void RefreshProperties()
		{
			base.RefreshProperties();
			this.refreshChannels();
		}

		/// <summary>
		/// Reconciles the channel items with field.Channels on the UI thread. Items whose image is
		/// no longer in the field are removed, and the rest are mapped by image so that each field
		/// channel without an item gets a new one. Afterwards it may put all items into the RGB
		/// composite, and it selects the first channel item if nothing is selected.
		/// </summary>
		private void refreshChannels()
		{
			if (this.synchronizer.InvokeRequired)
			{
				this.synchronizer.Invoke(new Action(this.refreshChannels));
				return;
			}
			#region Remove deleted channels
			var toRemove = new List<ChannelDataItem>();
			var channelMap = new Dictionary<Image, ChannelDataItem>();
			foreach (ChannelDataItem channelM in this.channels)
			{
				// The RGB item wraps the whole field rather than a channel image, so it is kept
				// and never removed here.
				if (!channelM.IsRGB)
				{
					if (!this.field.Channels.Contains(channelM.ChannelImage))
					{
						toRemove.Add(channelM);
					} else
					{
						channelMap.Add(channelM.ChannelImage, channelM);
					}
				}
			}

			foreach (ChannelDataItem channelM in toRemove)
			{
				// Clearing the backing field directly, not through the property, empties the
				// selection without a notification, so the selection step below picks channels[1].
				if (channelM.IsSelected)
				{
					this.selectedChannel = null;
				}
				this.channels.Remove(channelM);
			}
			#endregion Remove deleted channels

			#region Add new Channels
			{
				int addToRGBCount = 0;
				// Starts at 1 to step past the RGB item at position 0 and rises after each
				// insertion. For example, with items [RGB, A, C] and field [A, B, C], B sits at i
				// = 1 and is inserted at position 2, giving [RGB, A, B, C].
				int numChannelsSkipped = 1;
				{
					for (int i = 0; i < this.field.Channels.Count; i++)
					{
						Image channel = this.field.Channels[i] as Image;
						if (!channelMap.ContainsKey(channel))
						{
							// Don't wrap into ChannelDataItem if we already have.
							ChannelDataItem channelVM = new ChannelDataItem(channel);

							if (i + numChannelsSkipped < this.channels.Count)
							{
								this.channels.Insert(i + numChannelsSkipped++, channelVM);
							}
							else
							{
								// When the computed position is past the end of the list, the item
								// is appended instead.
								this.channels.Add(channelVM);
							}
						}
						// Counted for every field channel, whether its item is new or already
						// existed.
						if (channel.IncludeInRGB)
						{
							addToRGBCount++;
						}
					}

					// When no channel is in the RGB composite and there are at least two channel
					// items, IncludeInRGB is set on every item, the RGB item included.
					// AutomaticBatchChangeMode is raised only around this loop and cleared after
					// it.
					if (addToRGBCount == 0 && this.channels.Count > 2)
					{
						ChannelMaskDisplayController.AutomaticBatchChangeMode = true;
						foreach (var c in this.channels)
						{
							c.IncludeInRGB = true;
						}
						ChannelMaskDisplayController.AutomaticBatchChangeMode = false;
					}

					// Selecting through IsSelected goes through channel_PropertyChanged, so
					// SelectedChannel is updated and the other items are deselected.
					if (this.channels.Count > 1
						&& this.SelectedChannel == null)
					{
						this.channels[1].IsSelected = true;
					}
					// Raised every time, since removals or insertions may have shifted the index.
					this.OnPropertyChanged(SelectedChannelIndexKey);
				}
			}
			#endregion Add new Image Pages
		}

		/// <summary>
		/// Public delegate field, raised by OnPixelsChanged after a channel or mask has been loaded
		/// from a file successfully.
		/// </summary>
		public EventHandler ImagePixelsChanged;

		private void OnPixelsChanged()
		{
			var subscribers = this.ImagePixelsChanged;
			if (subscribers != null)
			{
				subscribers(this, EventArgs.Empty);
			}
			
		}

		#endregion IViewModel<Field> Members

		#region ChannelVM Methods

		/// <summary>
		/// IsSelected changes enforce single selection. IncludeInRGB, Name and ChannelColor are
		/// raised again under the same name on this view model, and all other names are ignored.
		/// </summary>
		private void channel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case IsSelectedKey:
                    this._OnIsSelectedChanged(sender);
					break;
				case "IncludeInRGB":
					case "Name":
					case "ChannelColor":
					this.OnPropertyChanged(e.PropertyName);
					break;
			}
		}

        /// <summary>
        /// Acts only when the sender has become selected: it deselects every other item and records
        /// the sender as SelectedChannel. Those deselections come back here with IsSelected false
        /// and do nothing, so deselecting an item on its own leaves SelectedChannel unchanged.
        /// </summary>
        private void _OnIsSelectedChanged(object sender)
        {
            var channelVM = sender as ChannelDataItem;
            if (channelVM.IsSelected)
            {
                foreach (var c in this.channels)
                {
                    if (c != channelVM)
                    {
                        c.IsSelected = false;
                    }
                }
                this.SelectedChannel = channelVM;

            }
        }
		#endregion ChannelVM Methods

		#region Channel Commands
		/// <summary>
		/// Signature: ()
		/// </summary>
		public void AddChannel()
		{
			// The channel is created and filled before it is added, so the field receives it
			// already initialised. The item list changes only when refreshChannels runs.
			var channel = field.CreateDefaultChannel();
			channel.FillBlock(0, 0);
			this.Field.AddChannel( channel );
		}

		/// <summary>
		/// Signature: (ChannelDataItem insertBeforeThis)
		/// </summary>
		public void InsertChannel ( ChannelDataItem insertBeforeThis )
		{
			var channel = field.CreateDefaultChannel();
			channel.FillBlock(0, 0);
			// Inserted at the target item's model Index, so the new channel takes that position.
			this.field.InsertChannel( channel, insertBeforeThis.Index, "" );
		}

		/// <summary>
		/// Signature: (ChannelDataItem toDelete).
		/// </summary>
		public void DeleteChannel(ChannelDataItem toDelete)
		{
			// Removal goes by the item's model Index; the item itself leaves the list only when
			// refreshChannels runs.
			if (this.channels.Count > 0)
			{
				this.field.RemoveChannel(toDelete.Index);
			}
		}

		/// <summary>
		/// Signature: (ChannelDataItem toLoadOver)
		/// </summary>
		public void LoadChannel(ChannelDataItem toLoadOver)
		{
			int xOffset = 0;
			int yOffset = 0;
			// Channel loads pass -1 where the mask loads pass a mask index, and both use zero
			// offsets.
			int image_to_import_into_channel = toLoadOver.Index;
			int channelMaskIndex = -1;

			// A cancelled dialog returns here, leaving the field untouched and raising nothing.
			if (!CommonFileDialog.OpenFile("Image", ImageFormatUtil.KnownExtensions, false))
			{
				return;
			}

			string importFilePath = CommonFileDialog.OpenFileName;

			bool success = CoreModule.LoadChannelMaskFromFile(importFilePath, this.Field, image_to_import_into_channel, channelMaskIndex, xOffset, yOffset, false);
			if (!success)
			{
				return;
			}

            // Pixel listeners are told only after the loader has reported success.
            this.OnPixelsChanged();
		}
		/// <summary>
		/// Signature: (ChannelDataItem toSave)
		/// </summary>
		public void SaveChannel(ChannelDataItem toLoadOver)
		{
			int xOffset = 0;
			int yOffset = 0;
			int sourceChannel = toLoadOver.Index;
			int channelMaskIndex = -1;

			Image channel = ImagingUtility.GetChannel(this.field, sourceChannel);

			// Only the bmp extension is offered, and the suggested name is the channel image's
			// name.
			if (!CommonFileDialog.SaveFile("Save channel bitmap", "Image", new string[] { "bmp" }, channel.Name, null))
			{
				return;
			}

			string exportFilePath = CommonFileDialog.SaveFileName;

			CoreModule.SaveChannelMaskToFile(exportFilePath, this.Field, sourceChannel, channelMaskIndex, xOffset, yOffset);
		}

		#endregion Channel Commands

		#region Mask/Channel Commands

		/// <summary>
		/// Matches on the model Index rather than the list position, so GetChannel(0) returns the
		/// first field channel, not the RGB item at position 0.
		/// </summary>
		public ChannelDataItem GetChannel(int modelChannelIndex)
		{
			return this.Channels.FirstOrDefault(chan => chan.Index == modelChannelIndex);
		}

		public MaskDataItem GetMask(int modelChannelIndex, int modelMaskIndex)
		{
			var channel = this.GetChannel(modelChannelIndex);

			if (channel != null)
			{
				return channel.Masks.FirstOrDefault(mask => mask.Index == modelMaskIndex);
			}
			return null;
		}
		#endregion Mask/Channel Commands

		#region Mask Commands

		/// <summary>
		/// Signature: ()
		/// </summary>
		public void AddMask()
		{
			// Adds a default mask to the selected channel. It then takes the channel's last mask
			// entry to be the new one and makes it visible.
			this.field.AddMask(this.field.CreateDefaultMask(this.SelectedChannelIndex), this.SelectedChannelIndex);
			var channel = this.GetChannel(this.SelectedChannelIndex);
			var mask = this.GetMask(this.SelectedChannelIndex, channel.Masks.Count - 1);
			mask.IsShowing = true;
		}

		/// <summary>
		/// Signature: (MaskDataItem insertBefore) 
		/// </summary>
		public void InsertMask(MaskDataItem insertBefore)
		{
			// The owning channel is found by checking which item's mask list contains the mask.
			var channel = this.channels.FirstOrDefault(chan => chan.Masks.Contains(insertBefore));
			if (channel != null)
			{
				this.field.InsertMask(this.field.CreateDefaultMask(channel.Index), channel.Index, insertBefore.Index);
			}
			// Index - 1 addresses the new mask when insertBefore's Index has moved up by one after
			// the insert. For example, inserting before mask 2 puts the new mask at 2 and moves
			// insertBefore to 3.
			var mask = this.GetMask(channel.Index, insertBefore.Index - 1);
			mask.IsShowing = true;
		}

		/// <summary>
		/// Signature: (MaskDataItem delete) 
		/// </summary>
		public void DeleteMask(MaskDataItem delete)
		{
			var channel = this.channels.FirstOrDefault(chan => chan.Masks.Contains(delete));
			if (channel != null)
			{
				// SaveIndex runs before the model removal, while the mask is still part of its
				// channel.
				delete.SaveIndex();
				this.field.RemoveMask(channel.Index, delete.Index);
			}
		}

		/// <summary>
		/// Signature: (MaskDataItem mask) or (KeyValuePair&lt;MaskDataItem, string&gt; maskAndPath).
		/// </summary>
		public void LoadMask(object loadData)
		{
			MaskDataItem mask;
			string path;
			// A pair argument supplies the path directly, and a bare MaskDataItem makes the method
			// ask for a file. Any other argument is ignored.
			if (loadData is KeyValuePair<MaskDataItem, string>)
			{
				var maskPath = (KeyValuePair<MaskDataItem, string>)loadData;
				mask = maskPath.Key;
				path = maskPath.Value;
			}
			else if (loadData is MaskDataItem)
			{
				mask = loadData as MaskDataItem;
				path = null;
			}
			else
			{
				return;
			}

			int xOffset = 0;
			int yOffset = 0;
			// Targets the mask's parent channel and the mask's own index.
			int image_to_import_into_channel = mask.Parent.Index;
			int channelMaskIndex = mask.Index;

			if (path == null)
			{
				if (!CommonFileDialog.OpenFile("Image", ImageFormatUtil.KnownExtensions, false)) {
				return;
			}

				path = CommonFileDialog.OpenFileName;
			}

			bool success = CoreModule.LoadChannelMaskFromFile(path, this.Field, image_to_import_into_channel, channelMaskIndex, xOffset, yOffset, false);
			if (!success)
			{
				return;
			}

            this.OnPixelsChanged();
		}

		/// <summary>
		/// Signature: (string filePath).
		/// </summary>
		public void LoadNewMask(string filePath)
		{
			int x = 0;
			int y = 0;
			int channel = this.SelectedChannel.Index;
			// Using the current mask count as the index targets one past the last mask; a channel
			// with 3 masks loads into index 3.
			int mask = this.SelectedChannel.Masks.Count;

			// A null path opens the file dialog, and cancelling it ends the call without changes.
			if (filePath == null)
			{
				if (!CommonFileDialog.OpenFile("Image", ImageFormatUtil.KnownExtensions, false)) {
				return;
			}

				filePath = CommonFileDialog.OpenFileName;
			}

			bool success = CoreModule.LoadChannelMaskFromFile(filePath, this.Field, channel, mask, x, y, true);
			if (!success)
			{
				return;
			}

            this.OnPixelsChanged();
		}

		/// <summary>
		/// Signature: (MaskDataItem toSave)
		/// </summary>
		public void SaveMask(MaskDataItem toSave)
		{
			// The owning channel is found by checking which item's mask list contains the mask.
			var channel = this.channels.FirstOrDefault(chan => chan.Masks.Contains(toSave));

			int xOffset = 0;
			int yOffset = 0;
			int sourceChannel = channel.Index;
			int channelMaskIndex = toSave.Index;

			if (!CommonFileDialog.SaveFile("Save mask bitmap", "Image", new string[] { "bmp" }, toSave.Name, null))
			{
				return;
			}

			string exportFilePath = CommonFileDialog.SaveFileName;

			CoreModule.SaveChannelMaskToFile(exportFilePath, this.Field, sourceChannel, channelMaskIndex, xOffset, yOffset);

		}

		/// <summary>
		/// Signature: (MaskDataItem currentMask)
		/// </summary>
		public void IsolateMask(MaskDataItem currentMask)
		{
			// Flattens the masks of all items, the RGB item included.
			var allMasks = this.Channels.SelectMany(channel => channel.Masks);

			foreach (var mask in allMasks)
			{
				if (mask != currentMask)
				{
					mask.IsShowing = false;
				}
			}

			// The toggle comes after the other masks are hidden. A mask that was showing leaves
			// every mask hidden, and a hidden one becomes the only visible mask.
			currentMask.IsShowing = !currentMask.IsShowing;
		}

		/// <summary>
		/// Signature: (MaskDataItem topMask)
		/// </summary>
		public void MoveMaskToTop(MaskDataItem topMask)
		{
			// The mask is shown first. The gallery's top mask is then set as a (channel, mask)
			// index pair, but only when the main form and an active recognition frame both exist.
			topMask.IsShowing = true;

			if (MainForm.Instance != null
				&& MainForm.Instance.ActiveRecognitionFrame != null)
			{
				var activeGallery = MainForm.Instance.ActiveRecognitionFrame;
				activeGallery.Gallery.TopMask = new ChannelMaskPair(topMask.Parent.Index, topMask.Index);
			}
		}

		#region Field Event Handlers

		/// <summary>
		/// Only the "Channels" property is acted on; every other property change on the field is
		/// ignored.
		/// </summary>
		private void field_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case "Channels":
					this.refreshChannels();
					break;
				default:
					break;
			}
		}

		#endregion Field Event Handlers

		#endregion Mask Commands


	}
}
