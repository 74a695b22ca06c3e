// Enums and the pixel-row interface of the managed layer; values are the codes the engine takes.
namespace FENDEVO
{
    /// <summary>How results outside the pixel range are treated by arithmetic.</summary>
    public enum ArithmeticScheme
    {
        Clip = 0,
        XMinY_0 = 0,
        Wrap = 1,
        AbsoluteDifference = 2,
        Normalize = 3
    }

    /// <summary>Bits per pixel of an output image.</summary>
    public enum OutputImageDepth
    {
        Depth1 = 1,
        Depth8 = 8,
        Depth16 = 16,
        Depth32 = 32
    }

    /// <summary>Bits per pixel of an image.</summary>
    public enum ImageDepth
    {
        Depth1 = 1,
        Depth8 = 8,
        Depth16 = 16,
        Depth32 = 32
    }

    /// <summary>How pixel values are mapped when an image changes depth.</summary>
    public enum ImageMappingType
    {
        None = 0,
        Auto = 1,
        Normalize = 2,
        Culling = 3,
        LimitLeft = 4,
        Voting = 5
    }

    /// <summary>What labelling does with objects touching the image border.</summary>
    public enum BoundaryObjectsTreatmentType
    {
        RETAIN = 0,
        LeaveIntact = 0,
        IncludeBoundaryObjects = 0,
        PRIMARY = 1,
        REMOVE = 2
    }

    public enum LogarithmType
    {
        Natural = 0,
        Base10 = 1,
        Base2 = 2
    }

    /// <summary>Pixel connectivity; the value is the number of neighbours.</summary>
    public enum ConnectType
    {
        Connect4 = 4,
        Connected4 = 4,
        FOUR_CONNECT = 4,
        Connect8 = 8,
        Connected8 = 8,
        EIGHT_CONNECT = 8
    }

    public enum InterpolationType
    {
        Nearest = 0,
        Linear = 1,
        Cubic = 2
    }

    public enum RotationDirection
    {
        Clockwise = 0,
        CounterClockwise = 1
    }

    /// <summary>A statistic of an image's pixels.</summary>
    public enum ImageStatistic
    {
        Mean = 0,
        Median = 1,
        Minimum = 2,
        Maximum = 3
    }

    /// <summary>Frequency band kept by frequency isolation.</summary>
    public enum bandPassFrequency
    {
        Low = 0,
        Band = 1,
        High = 2
    }

    /// <summary>Which part of the histogram a bimodal threshold is sought in.</summary>
    public enum SVBimodality
    {
        SV_BIMODALITY_NONE = 0,
        SV_BIMODALITY_GENERAL = 1,
        SV_BIMODALITY_DARK = 2,
        SV_BIMODALITY_BRIGHT = 3
    }

    /// <summary>A source of pixel rows (an image held row by row).</summary>
    public interface IPixelRowSource
    {
        int Width { get; }
        int Height { get; }
        int Precision { get; }
        System.Drawing.Size Size { get; }
        long Cost { get; }
        byte[] GetRow(int index);
        byte[] GetData();
    }
}
