using System;
using System.Collections.Generic;
using System.Windows;
using DravoNia.Imaging;
using DravoNia.Utility;
using ValbeVio.MainGUI.Model.BioCT;
using DravoNia.Modeling;

namespace ValbeVio.MainGUI.ViewModels.BioCT
{
	/// <summary>
	/// Describes one scanned field by position and size in microns, pixel size, channels, type and
	/// magnification.
	/// </summary>
	public class SampleFieldViewModel : ViewModelBase
	{
		public const string NameKey = "Name";
		public const string FieldTypeKey = "FieldType";
		public const string ParentKey = "Parent";
		public const string PositionXKey = "PositionX";
		public const string PositionYKey = "PositionY";
		public const string ChannelsKey = "Channels";
		public const string IsDisplayedKey = "IsDisplayed";
		public const string WidthKey = "Width";
		public const string HeightKey = "Height";
		public const string IsSelectedKey = "IsSelected";
		public const string MagnificationKey = "Magnification";
		public const string PositionKey = "Position";
		public const string GroupKey = "Group";

		private Field model;

		/// <summary>
		/// Name of this field.
		/// </summary>
		public string Name
		{
			get { return this.model.Name; }
		}
		/// <summary>
		/// The field model that serves as the foundation of this entity.
		/// </summary>
		public Field Model
		{
			get { return this.model; }
		}
		/// <summary>
		/// Description of the type of this image.
		/// </summary>
		public string Description
		{
			get
			{
				// Point and tiled fields show their position index; every full-scan variant reads
				// "Full scan".
				switch (this.fieldType)
				{
					case SampleFieldType.Point:
						return string.Format("- Position {0}", this.Position);
					case SampleFieldType.Tiled:
						return string.Format("- Position {0}", this.Position);
					case SampleFieldType.FullScan:
					case SampleFieldType.FullScan_Quick:
					case SampleFieldType.FullScan_Fine:
						return "Full scan";
					default:
						return string.Empty;
				}
			}
		}

		private int positionIndex = -1;

		private string group;
		/// <summary>
		/// Group this entity belongs to.
		/// </summary>
		public string Group
		{
			get { return this.group; }
			private set
			{
				if (this.group != value)
				{
					this.group = value;
					this.OnPropertyChanged(GroupKey);
				}
			}
		}

		private SampleFieldType fieldType;
		/// <summary>
		/// FieldType for this field.
		/// </summary>
		public SampleFieldType FieldType
		{
			get { return this.fieldType; }
			set
			{
				if (this.fieldType != value)
				{
					this.fieldType = value;
					this.OnPropertyChanged(FieldTypeKey);
				}
			}
		}

		private Vessel vessel;
		/// <summary>
		/// Container this field is from.
		/// </summary>
		public VesselType VesselType
		{
			get { return this.vessel.ContainerType; }
		}

		/// <summary>
		/// Is this a full scan?.
		/// </summary>
		public bool IsFullScan { get { return this.fieldType == SampleFieldType.FullScan || this.fieldType == SampleFieldType.FullScan_Quick || this.fieldType == SampleFieldType.FullScan_Fine; } }

		private int positionX;
		/// <summary>
		/// X position of this sample in microns.
		/// </summary>
		public int PositionX
		{
			get { return this.positionX; }
			private set
			{
				if (this.positionX != value)
				{
					this.positionX = value;
					this.OnPropertyChanged(PositionXKey);
				}
			}
		}

		private int positionY;
		/// <summary>
		/// Y position of this sample in microns.
		/// </summary>
		public int PositionY
		{
			get { return this.positionY; }
			private set
			{
				if (this.positionY != value)
				{
					this.positionY = value;
					this.OnPropertyChanged(PositionYKey);
				}
			}
		}

		private int width;
		/// <summary>
		/// Width in pixels of one of the channel of this sample.
		/// </summary>
		public int Width
		{
			get { return this.width; }
			private set
			{
				if (this.width != value)
				{
					this.width = value;
					this.OnPropertyChanged(WidthKey);
				}
			}
		}

		/// <summary>
		/// Width in microns of one of the channel of this sample.
		/// </summary>
		public double MicronsWidth { get; private set; }

		/// <summary>
		/// Height in microns of one of the channel of this sample.
		/// </summary>
		public double MicronsHeight { get; private set; }

		private int height;
		/// <summary>
		/// Height in pixels of one of the channel of this sample.
		/// </summary>
		public int Height
		{
			get { return this.height; }
			private set
			{
				if (this.height != value)
				{
					this.height = value;
					this.OnPropertyChanged(HeightKey);
				}
			}
		}

		/// <summary>
		/// Bounding box for this field usind physical measurements.
		/// </summary>
		public Rect BoundingBox
		{
			// Y is negated so larger stage Y appears higher; a field at (100, 200) 50 by 40
			// microns gives Rect(75, -220, 50, 40).
			get { return new Rect(this.PositionX - this.MicronsWidth / 2, - this.PositionY - this.MicronsHeight / 2, this.MicronsWidth, this.MicronsHeight); }
		}

		/// <summary>
		/// Area of this sample in square microns.
		/// </summary>
		public double Area
		{
			get
			{
				Rect x = this.BoundingBox;
				return x.Width * this.BoundingBox.Height;
			}
		}

		private SampleChannelsViewModel channels;
		/// <summary>
		/// Channels included in this sample, represented as a collection of view models for the individual channels.
		/// </summary>
		public SampleChannelsViewModel Channels
		{
			get { return this.channels; }
			set
			{
				if (this.channels != value)
				{
					this.channels = value;
					this.OnPropertyChanged(ChannelsKey);
				}
			}
		}

		private bool isDiplayed;
		/// <summary>
		/// Is this sample displayed in the scene?.
		/// </summary>
		public bool IsDisplayed
		{
			get { return this.isDiplayed; }
			set
			{
				if (this.isDiplayed != value)
				{
					isDiplayed = value;
					this.OnPropertyChanged(IsDisplayedKey);
				}
			}
		}

		/// <summary>
		/// Magnification of the field.
		/// </summary>
		public int Magnification { get { return (int)this.model.Tags["magnification"]; } }
		/// <summary>
		/// Throws if the model has no "magnification" tag or its value is not a boxed int.
		/// </summary>
		private bool isSelected;
		/// <summary>
		/// Value indicating whether this sample is selected.
		/// </summary>
		public bool IsSelected
		{
			get { return this.isSelected; }
			set
			{
				if (this.isSelected != value)
				{
					isSelected = value;
					this.OnPropertyChanged(IsSelectedKey);
				}
			}
		}

		/// <summary>
		/// Index of the position of this field.
		/// </summary>
		public int Position
		{
			get { return this.positionIndex; }
			set
			{
				if (this.positionIndex != value)
				{
					this.positionIndex = value;
					this.OnPropertyChanged(PositionKey);
				}
			}
		}

		/// <summary>
		/// Construct a new entity, given a field model.
		/// </summary>
		public SampleFieldViewModel(Field fieldModel, Vessel vesselModel)
		{
			this.model = fieldModel;
			this.vessel = vesselModel;

			Point pt = this.getFieldPosition(fieldModel);
			this.PositionX = (int)pt.X;
			this.PositionY = (int)pt.Y;
			this.Width = fieldModel.BaseGrid.Width;
			this.Height = fieldModel.BaseGrid.Height;
			FourRes res = fieldModel.BaseRes;
			// Both sizes use the X resolution, so pixels are taken as square.
			this.MicronsWidth = FourRes.Convert(this.Width, res.XYUnit, res.XRes, DistanceUnit.Micrometer, 1);
			this.MicronsHeight = FourRes.Convert(this.Height, res.XYUnit, res.XRes, DistanceUnit.Micrometer, 1);
			this.FieldType = BioCTUtil.FindFieldType(fieldModel);
			this.channels = new SampleChannelsViewModel(this);
			// Magnification must be readable here, or construction fails; FullScan variants all
			// group as FullScan.
			this.Group = string.Format("{0} ( {1}x )", this.FieldType.ToHumanString(), this.Magnification);
		}

		/// <summary>
		/// Get a collection of channel label names.
		/// </summary>
		/// <returns>A collection of channel label names.</returns>
		public IEnumerable<string> GetChannelNames()
		{
			List<string> labels = new List<string>(model.Channels.Count);
			foreach (Image c in model.Channels)
			{
				labels.Add(c.Name);
			}
			return labels;
		}

		/// <summary>
		/// Position comes from the first channel only, so a field needs at least one channel.
		/// </summary>
		public Point getFieldPosition(Field sample)
		{
			Image pos = sample.Channels[0] as Image;
			float Xmicrons = (float)FourRes.Convert(pos.X, pos.Units.XYUnit, pos.Units.XRes, DistanceUnit.Micrometer, 1);
			float Ymicrons = (float)FourRes.Convert(pos.Y, pos.Units.XYUnit, pos.Units.XRes, DistanceUnit.Micrometer, 1);
			return new Point(Xmicrons, Ymicrons);
		}
	}

	public static class SampleFieldTypeExtensions
	{
		/// <summary>
		/// Convert a fieldType to a representation that is more readable to human users.
		/// </summary>
		/// <param name="type">The field type we want to convert.</param>
		/// <returns>The converted value of the type that is shown to human users.</returns>
		public static string ToHumanString(this SampleFieldType type)
		{
			switch (type)
			{
				case SampleFieldType.Point:
				case SampleFieldType.Tiled:
				case SampleFieldType.FullScan:
					return type.ToString();
				case SampleFieldType.FullScan_Quick:
				case SampleFieldType.FullScan_Fine:
					return SampleFieldType.FullScan.ToString();
				default:
					return type.ToString();
			}
		}
	}
}
