using System;

namespace DravoNia.Imaging
{
    // Small enumerations of the imaging model, written from their uses. The unit enums are in the
    // order of FourRes's conversion tables, which index by the enum value.

    /// <summary>Length units; Default means uncalibrated pixels.</summary>
    public enum DistanceUnit
    {
        Default = 0, None = Default, Pixel = Default, Undefined = Default, Unknown = Default, Uncalibrated = Default, none = Default,
        Nanometers = 1, Nanometer = Nanometers, NanoMeter = Nanometers, Micrometers = 2, Micrometer = Micrometers, Micron = Micrometers, μm = Micrometers,
        Millimeters = 3, Millimeter = Millimeters, MilliMeter = Millimeters, Centimeters = 4, Centimeter = Centimeters,
        Meters = 5, Meter = Meters, M = Meters, Kilometers = 6, AstronomicalUnits = 7, LightYears = 8, Parsecs = 9,
        Inches = 10, Inch = Inches,
        // Not distances: no conversion factors (FourRes.Convert refuses them).
        Mil = 11, Scan = 12, Tile = 13, Time = 14
    }

    /// <summary>Time units; Default means uncalibrated frames.</summary>
    public enum TimeUnit
    {
        Default = 0, None = Default, none = Default, Undefined = Default, Frames = Default, Framecount = Default, Tick = Default, Pixel = Default,
        Microseconds = 1, Milliseconds = 2, Millisecond = Milliseconds, Seconds = 3, Second = Seconds, Minutes = 4, Hours = 5
    }

    /// <summary>Angle units.</summary>
    public enum RotationUnit { Default = 0, Radians = 1, Degrees = 2 }

    /// <summary>The four axes of the imaging space.</summary>
    public enum Axis { X = 0, Y = 1, Z = 2, T = 3, Right = X, Down = Y, Up = Z, Time = T }

    /// <summary>Dimensions of image data; a set of them combines as flags.</summary>
    [Flags]
    public enum Dimension { None = 0, X = 1, Y = 2, Z = 4, T = 8, C = 16, Unspecified = 32 }

    /// <summary>The Z or the T axis of a frame stack.</summary>
    public enum FrameDimsZT { Z = 0, T = 1 }

    /// <summary>What kind of object a Feature is: an object unless set otherwise; the trackers' points are trajectories.</summary>
    public enum FeatureType
    {
        None = 0, Object = None, Trajectory, TrajectoryHead, Contact, ContactTrajectory, Cell, Point, Path, Ellipse,
        Annotation, Observation, Primitive, ConfocalFeature, ConfocalObject, Neuron, LineageTree, Module,
        Track = Trajectory, Marker = Trajectory, MANUAL = Trajectory
    }

    /// <summary>Structures of a neuron traced in a confocal stack.</summary>
    public enum ConfocalType
    {
        None = 0, Neuron, Soma, Dendrite, DENDRITE = Dendrite, Spine, Head, Bouton, Synapse, Line, Dots, FormerOutFocus,
        // acquisition kinds
        Normal, Nipkow, LineScanningLSM780, OneFrame
    }

    /// <summary>How a contact between tracks was found.</summary>
    public enum ContactType { Undefined = 0, SingleChannel, Channel, Self, ByBlob, Auto }

    /// <summary>How tracks are coloured.</summary>
    public enum TrackColoringMode
    {
        TrackNumber = 0, Constant, ByRandom, Label, Lineage, State, StateUnmatched, TrackState, Velocity, ByLocalMeanSpeed,
        ByFullTrackMeanSpeed, Direction, ByDirection, Directionality, MeanAbsHue, ZDepth, Surv
    }

    public enum TrackingAnchorDisplayMode { ShowAll = 0, All = ShowAll, Show, Active, CurrentOnly, FrameOnly, StartDisplay, Tick, Hide, None }

    public enum ContactDisplayMode { Off = 0, ShowAll, DrawLineToTracedContacts }

    public enum ContactDisplayShape { ShowBorder = 0, Lines }

    public enum VolumeDisplayType { Mask = 0, MaskConnectedComponent, Surfaces }

    /// <summary>What a label manager labels.</summary>
    public enum LabelingType { Unknown = 0, None, Object, Track, TrackPoint, Trajectory, Ungated }

    /// <summary>Where a track edit came from.</summary>
    public enum TrackEditSource { Unknown = 0, User, Tool, Recipe }

    /// <summary>Kind of pixel data an image holds.</summary>
    public enum ImageType { Scalar = 0, Binary, Real, Float = Real, TrueColor, FieldChannel, FovDerived, Result }

    /// <summary>Where an offset counts from.</summary>
    public enum OffsetType { Current = 0, First, Last, Fixed, Block, FromFirst, FromFirstIncluding, FromLast, FromLastIncluding }

    /// <summary>Keys shared by the 2-D and the volume views.</summary>
    public enum SharedHotkeys { Undo = 0, Redo, Delete }

    public delegate void VolumeHotkeyHandler(SharedHotkeys key);
}

namespace DravoNia.Imaging.History
{
    /// <summary>What produced an action history record.</summary>
    public enum HistorySource { Unknown = 0, Recipe, RecipeExecution, CheckRecipe, MASK_EDIT, Track, PACKAGE }
}

namespace DravoNia.Imaging.Objects
{
    /// <summary>How an image came to be.</summary>
    public enum CreationType { Standard = 0, User, OnDemand }
}

namespace DravoNia.Imaging
{
    public delegate void VolumeRenderModelChangeHandler(VolumeDisplayModel model);

    public delegate void MaskDisplayModelChangedHandler(MaskDisplayModel model);
}
