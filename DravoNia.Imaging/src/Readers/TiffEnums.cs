/*
 * Gives names to the numbers used when reading TIFF directories. TiffTag maps each 16-bit tag
 * number to a name. The smaller enums list the values that single tags may hold, and each carries
 * a TiffTagInfo attribute naming the TiffTag it goes with. TiffDraremexTag is a second code space,
 * tied to the DraremexIfd tag, whose numbers overlap ordinary tag numbers. No code runs here, and
 * a raw number cast into any of these types still casts without error when no member matches; it
 * just has no name.
 */
using System;

namespace DravoNia.Imaging.Readers
{
    /// <summary>
    /// Backed by ushort to match the 16-bit tag field of a TIFF directory entry, so every member
    /// must lie in 0..65535; the highest here is 51081. Several names share one value (see the
    /// uppercase aliases), so ToString or Enum.GetName on such a value may return either name, and
    /// code that compares names rather than values must allow for that.
    /// </summary>
    public enum TiffTag : ushort
    {
        /// <summary>
        /// Zero is the default of the enum, so a TiffTag field that was never assigned reads as
        /// NoTag.
        /// </summary>
        NoTag = 0,
        SubFileType = 254,
        ObsoleteSubFileType = 255,
        ImageWidth = 256,
        ImageLength = 257,
        BitsPerSample = 258,
        Compression = 259,
        PhotometricInterpretation = 262,
        Threshholding = 263,
        CellWidth = 264,
        CellLength = 265,
        FillOrder = 266,
        DocumentName = 269,
        ImageDescription = 270,
        Make = 271,
        Model = 272,
        StripOffsets = 273,
        Orientation = 274,
        SamplesPerPixel = 277,
        RowsPerStrip = 278,
        StripByteCounts = 279,
        MinSampleValue = 280,
        MaxSampleValue = 281,
        XResolution = 282,
        YResolution = 283,
        PlanarConfiguration = 284,
        Pagename = 285,
        XPosition = 286,
        YPosition = 287,
        FreeOffsets = 288,
        FreeByteCounts = 289,
        GrayResponseUnit = 290,
        GrayResponseCurve = 291,
        T4Options = 292,
        T6Options = 293,
        ResolutionUnit = 296,
        PageNumber = 297,
        ColorResponseUnit = 300,
        TransferFunction = 301,
        Software = 305,
        DateTime = 306,
        Artist = 315,
        HostComputer = 316,
        Predictor = 317,
        WhitePoint = 318,
        PrimaryChromaticities = 319,
        ColorMap = 320,
        HalftoneHints = 321,
        TileWidth = 322,
        TileLength = 323,
        TileOffsets = 324,
        TileByteCounts = 325,
        BadFaxlines = 326,
        CleanFaxData = 327,
        ConsecutiveBadFaxLines = 328,
        SubIfd = 330,
        Inkset = 332,
        InkNames = 333,
        NumberOfInks = 334,
        DotRange = 336,
        TargetPrinter = 337,
        ExtraSamples = 338,
        SampleFormat = 339,
        SMinSampleValue = 340,
        SMaxSampleValue = 341,
        TransferRange = 342,
        ClipPath = 343,
        XClipPathUnits = 344,
        YClipPathUnits = 345,
        Indexed = 346,
        JpegTables = 347,
        OpiProxy = 351,
        GlobalParameters = 400,
        ProfileType = 401,
        FaxProfile = 402,
        CodingMethods = 403,
        VersionYear = 404,
        ModeNumber = 405,
        Decode = 433,
        DefaultImageColor = 434,
        JpegProc = 512,
        JpegIfOffset = 513,
        JpegIfByteCount = 514,
        JpegRestartInterval = 515,
        Jpeg516 = 516,
        JpegLosslessPredictors = 517,
        JpegPointTransform = 518,
        JpegQTables = 519,
        JpegDcTables = 520,
        JpegAcTables = 521,
        YcbcrCoefficients = 529,
        YcbcrSubsampling = 530,
        YcbcrPositioning = 531,
        ReferenceBlackWhite = 532,
        StripRowCounts = 559,
        XmpPacket = 700,
        ImageId = 32781,
        RefPts = 32953,
        RegionTackPoint = 32954,
        RegionWarpCorners = 32955,
        RegionAffine = 32956,
        Matteing = 32995,
        DataType = 32996,
        ImageDepth = 32997,
        TileDepth = 32998,
        Sgi32999 = 32999,
        PixarImageFullWidth = 33300,
        PixarImageFullLength = 33301,
        PixarTextureFormat = 33302,
        PixarWrapModes = 33303,
        PixarFovCotan = 33304,
        PixarMatrixWorldToScreen = 33305,
        PixarMatrixWorldToCamera = 33306,
        Pixar33307 = 33307,
        Pixar33308 = 33308,
        Pixar33309 = 33309,
        WriterSerialNumber = 33405,
        Copyright = 33432,
        UIC1 = 33628,
        UIC2 = 33629,
        UIC3 = 33630,
        UIC4 = 33631,
        RichTiffIptc = 33723,
        It8Site = 34016,
        It8ColorSequence = 34017,
        It8Header = 34018,
        It8RasterPadding = 34019,
        It8BitsPerRunlength = 34020,
        It8BitsPerExtendedRunlength = 34021,
        It8ColorTable = 34022,
        It8ImageColorIndicator = 34023,
        It8BgColorIndicator = 34024,
        It8ImageColorValue = 34025,
        It8BgColorValue = 34026,
        It8PixelIntensityRange = 34027,
        It8TransparencyIndicator = 34028,
        It8ColorCharacterization = 34029,
        It8CHcUsage = 34030,
        It8TrapIndicator = 34031,
        It8CmykEquivalent = 34032,
        IPLab = 34122,
        FrameCount = 34232,
        Ti34233 = 34233,
        Ti34234 = 34234,
        Ti34235 = 34235,
        Ti34236 = 34236,
        Photoshop = 34377,
        CzLsmInfo = 34412,
        Exif = 34665,
        IccProfile = 34675,
        ImageLayer = 34732,
        JbigOptions = 34750,
        Gps = 34853,
        FaxRecvParams = 34908,
        FaxSubaddress = 34909,
        FaxRecvTime = 34910,
        Sgi34911 = 34911,
        Sgi34912 = 34912,
        Sgi34913 = 34913,
        Sgi34914 = 34914,
        FedexEdr = 34929,
        SampleToNits = 37439,
        Sgi37440 = 37440,
        Sgi37441 = 37441,
        Sgi37442 = 37442,
        Sgi37443 = 37443,
        /// <summary>
        /// Tags 38978..38987 carry the annotation, object and measurement data for DravoNia images;
        /// 38984 has no member, so reading it yields an unnamed TiffTag value.
        /// </summary>
        DravoNiaId = 38978,
        DravoNiaTags = 38979,
        DravoNiaLayerTags = 38980,
        DravoNiaObjectSet = 38981,
        DravoNiaDataSet = 38982,
        DravoNiaCategorySet = 38983,
        DravoNiaVolumeObjectSet = 38985,
        DravoNiaAnnotationSet = 38986,
        DravoNiaMeasurementAnnotationSet = 38987,
        // Names the TIFF codec (028) writes these tags under.
        SOFTWARE = Software, IMAGEDESCRIPTION = ImageDescription, DOCUMENTNAME = DocumentName,
        FOVID = DravoNiaId, TAGS = DravoNiaTags, TIFFTAGS = DravoNiaLayerTags, OBJECTS = DravoNiaObjectSet,
        MEASUREMENTS = DravoNiaDataSet, SUBSETS = DravoNiaCategorySet, VOLUMEOBJECTS = DravoNiaVolumeObjectSet,
        ANNOTATIONS = DravoNiaAnnotationSet, MEASUREANNOTATIONS = DravoNiaMeasurementAnnotationSet,
        /// <summary>
        /// DraremexIfd is declared further down, and C# lets an enum member refer to a later
        /// member, so this alias still equals 51079; a read of tag 51079 cannot tell
        /// LIMITSAMPLEVALUE from DraremexIfd.
        /// </summary>
        LIMITSAMPLEVALUE = DraremexIfd,
        /// <summary>
        /// Source order has no effect on values; the ascending list picks up again here after the
        /// alias block.
        /// </summary>
        InteroperabilityIfd = 40965,
        NIHImageHeader = 43314,
        DngVersion = 50706,
        DngBackwardVersion = 50707,
        DngUniqueCameraModel = 50708,
        DngLocalizedCameraModel = 50709,
        DngCfaPlaneColor = 50710,
        DngCfaLayout = 50711,
        DngLinearizationTable = 50712,
        DngBlackLevelRepeatDim = 50713,
        DngBlackLevel = 50714,
        DngBlackLevelDeltaH = 50715,
        DngBlackLevelDeltaV = 50716,
        DngWhiteLevel = 50717,
        DngDefaultScale = 50718,
        DngDefaultCropOrigin = 50719,
        DngDefaultCropSize = 50720,
        DngColorMatrix1 = 50721,
        DngColorMatrix2 = 50722,
        DngCameraCalibration1 = 50723,
        DngCameraCalibration2 = 50724,
        DngReductionMatrix1 = 50725,
        DngReductionMatrix2 = 50726,
        DngAnalogBalance = 50727,
        DngShotNeutral = 50728,
        DngShotWhiteXY = 50729,
        DngBaselineExposure = 50730,
        DngBaselineNoise = 50731,
        DngBaselineSharpness = 50732,
        DngBayerGreenSplit = 50733,
        DngLinearResponseLimit = 50734,
        DngCameraSerialNumber = 50735,
        DngLensInfo = 50736,
        DngChromaBlurRadius = 50737,
        DngAntiAliasStrength = 50738,
        DngShadowScale = 50739,
        DngPrivateData = 50740,
        DngMakerNoteSafety = 50741,
        DngCalibrationIlluminant1 = 50778,
        DngCalibrationIlluminant2 = 50779,
        DngBestQualityScale = 50780,
        DngRawDataUniqueId = 50781,
        DngOriginalRawFileName = 50827,
        DngOriginalRawFileData = 50828,
        DngActiveArea = 50829,
        DngMaskedAreas = 50830,
        DngShotIccProfile = 50831,
        DngShotpreProfileMatrix = 50832,
        DngCurrentIccProfile = 50833,
        DngCurrentPreProfileMatrix = 50834,
        IJMetadataByteCounts = 50838,
        IJMetadata = 50839,
        /// <summary>
        /// Points to a separate directory whose entries use TiffDraremexTag codes, not TiffTag codes.
        /// </summary>
        DraremexIfd = 51079,
        /// <summary>
        /// Its values are listed by TiffLong8Compat below, whose TiffTagInfo attribute names this
        /// tag.
        /// </summary>
        Long8Compat = 51080,
        /// <summary>Version of the writer that made the file (3 classic TIFF, 4 BigTIFF).</summary>
        WriterVersion = 51081,
    }

    /// <summary>
    /// Flags with Normal as zero, so bits combine: 3 is Reduced | Page and 6 is Page | Mask. Test
    /// for Normal by equality with zero, since HasFlag(Normal) is true for every value.
    /// </summary>
    [TiffTagInfo(TiffTag.SubFileType)]
    [Flags]
    public enum TiffSubFileType
    {
        Normal = 0,
        Reduced = 1,
        Page = 2,
        Mask = 4,
    }

    /// <summary>
    /// Only 1 and 2 are named; any other stored number casts to an unnamed value rather than
    /// failing.
    /// </summary>
    [TiffTagInfo(TiffTag.FillOrder)]
    public enum TiffFillOrder
    {
        Msb2Lsb = 1,
        Lsb2Msb = 2,
    } 

    /// <summary>
    /// Only bit 1 is named; bit 0 has no member, so a stored 1 casts to an unnamed TiffT6Options.
    /// </summary>
    [TiffTagInfo(TiffTag.T6Options)]
    [Flags]
    public enum TiffT6Options
    {
        Uncompressed = (1 << 1),
    }

    /// <summary>
    /// Bits combine, e.g. 5 is FlatEncoding | FillBits and 7 sets all three; bits above 2 have no
    /// name.
    /// </summary>
    [TiffTagInfo(TiffTag.T4Options)]
    [Flags]
    public enum TiffT4Options
    {
        FlatEncoding = (1 << 0),
        Uncompressed = (1 << 1),
        FillBits = (1 << 2),
    }

    [TiffTagInfo(TiffTag.Inkset)]
    public enum TiffInkset
    {
        Cmyk = 1,
        MultiInk = 2,
    }

    /// <summary>
    /// Unspecified is zero, so the default of this enum is Unspecified.
    /// </summary>
    [TiffTagInfo(TiffTag.ExtraSamples)]
    public enum TiffExtraSamples
    {
        Unspecified = 0,
        AssociatedAlpha = 1,
        UnassociatedAlpha = 2,
    }

    [TiffTagInfo(TiffTag.SampleFormat)]
    public enum TiffSampleFormat
    {
        Uint = 1,
        Int = 2,
        Float = 3,
        Void = 4,
        ComplexInt = 5,
        ComplexFloat = 6,
    }

    [TiffTagInfo(TiffTag.JpegProc)]
    public enum TiffJpegProc
    {
        Baseline = 1,
        Lossless = 14,
    } 

    [TiffTagInfo(TiffTag.YcbcrPositioning)]
    public enum TiffYcbcrPositioning
    {
        Centered = 1,
        Cosited = 2,
    }

    [TiffTagInfo(TiffTag.Long8Compat)]
    public enum TiffLong8Compat
    {
        ClassicOnly = 1,
        ClassicPadded = 2,
        ClassicSxS = 3,
        Long8SxS = 4,
        Long8Only = 5,
    }

    [TiffTagInfo(TiffTag.ImageLayer)]
    public enum TiffImageLayerType
    {
        Background = 1,
        Mask = 2,
        Foreground = 3,
    }

    /// <summary>
    /// Same names as TiffSubFileType but a different numbering and no Flags: Reduced is 2 here and
    /// 1 there. A value must be cast to the enum whose attribute names the tag it came from.
    /// </summary>
    [TiffTagInfo(TiffTag.ObsoleteSubFileType)]
    public enum TiffObsoleteSubFileType
    {
        Normal = 1,
        Reduced = 2,
        Page = 3,
    }

    [TiffTagInfo(TiffTag.Orientation)]
    public enum TiffOrientation
    {
        TopLeft = 1,
        TopRight = 2,
        BottomRight = 3,
        BottomLeft = 4,
        LeftTop = 5,
        RightTop = 6,
        RightBottom = 7,
        LeftBottom = 8,
    }

    [TiffTagInfo(TiffTag.PlanarConfiguration)]
    public enum TiffPlanarConfiguration
    {
        /// <summary>
        /// Chunky keeps all samples of a pixel together; Planar keeps each sample in its own plane.
        /// </summary>
        Chunky = 1,
        Planar = 2,
    }

    [TiffTagInfo(TiffTag.PhotometricInterpretation)]
    public enum TiffPhotometricInterpretation
    {
        /// <summary>
        /// The numbering has gaps: 7 and everything from 10 to 32802 have no member.
        /// </summary>
        MinIsWhite = 0,
        MinIsBlack = 1,
        Rgb = 2,
        Palette = 3,
        Mask = 4,
        Separated = 5,
        Ycbcr = 6,
        CieLab = 8,
        IccLab = 9,
        CfaArray = 32803,
        LogL = 32844,
        LogLuv = 32845,
    }

    [TiffTagInfo(TiffTag.Threshholding)]
    public enum TiffThreshhold
    {
        Bilevel = 1,
        Halftone = 2,
        ErrorDiffuse = 3,
    }

    [TiffTagInfo(TiffTag.ResolutionUnit)]
    public enum TiffResolutionUnit
    {
        /// <summary>
        /// Numbering starts at 1, so a stored 0 casts to an unnamed value, which is not the same as
        /// None.
        /// </summary>
        None = 1,
        Inch = 2,
        Centimeter = 3,
    }

    [TiffTagInfo(TiffTag.GrayResponseUnit)]
    public enum TiffGrayResponseUnit
    {
        /// <summary>
        /// The names give the fraction of a unit that one step of the gray response curve stands
        /// for, from tenths at 1 to hundred-thousandths at 5.
        /// </summary>
        Per10 = 1,
        Per100 = 2,
        Per1000 = 3,
        Per10000 = 4,
        Per100000 = 5,
    }

    [TiffTagInfo(TiffTag.Predictor)]
    public enum TiffPredictor
    {
        /// <summary>
        /// None is 1, not 0; a stored zero has no member.
        /// </summary>
        None = 1,
        HorizontalDifferencing = 2,
        FloatingPoint = 3,
    }

    /// <summary>
    /// Backed by ushort like TiffTag, but its codes reuse TiffTag numbers: 256 is CQResult here and
    /// ImageWidth in TiffTag. The same raw number must be cast to whichever enum matches the
    /// directory it was read from.
    /// </summary>
    [TiffTagInfo(TiffTag.DraremexIfd)]
    public enum TiffDraremexTag : ushort
    {
        /// <summary>
        /// Zero as NoTag mirrors TiffTag, so the default of either enum is its NoTag.
        /// </summary>
        NoTag = 0,
        CQResult = 256,
        Timestamps = 257,
        Masks = 258,
        Measurements = 259,
        ChannelStats = 260,
    }
}
