using System;
using System.Drawing;

namespace DravoNia.Measurement.FeatureCalculation
{
    /// <summary>
    /// Blob运算符
    /// </summary>
    public enum OfcMeasure
    {
        None = 0,

        /// <summary>
        /// Bounding box of the region: X0, Y0, Width and Height.
        /// </summary>
        X0 = 1,//Bounding box

        Y0,

        Width,

        Height,//Bounding box

        CentroidX,//Shape1

        CentroidY,//Shape1

        Perimeter,//Shape1

        Area,//Shape1

        AreaRatio, //Sharp1

        /// <summary>
        /// The value is the bounding box area divided by the region area; a region filling 1/7 of
        /// its box gives 7.
        /// </summary>
        Components,//Shape1 -7 ,if area is 1/7 of the boundingbox's area return 7

        Compactness,//Shape1

        I2Ratio,//Shape1

        I2Ratio1,//Shape1

        XDir,

        YDir,

        XDir1,

        YDir1,

        DirCorr,

        MajorAxis,//Shape1

        MinorAxis,//Shape1

        AxisAngle,//Shape1

        /// <summary>
        /// Entries after this point are statistics over the values of a region.
        /// </summary>
        LengthWidthRatio,//Shape1

        /// <summary>
        /// 算术计算求和
        /// </summary>
        Total,//Region

        /// <summary>
        /// 算术计算求中位数
        /// </summary>
        Median,//Region

        /// <summary>
        /// 算术计算求平均值
        /// </summary>
        Mean,//Region

        /// <summary>
        /// 将数组排序后去除最高值和最低值后求和
        /// </summary>
        TrimTotal, //Region, only for line based elements

        /// <summary>
        /// 将数组排序后去除最高值和最低值后求平均值
        /// </summary>
        TrimMean,//Region,only for line based elements

        /// <summary>
        /// 算术计算求最大值
        /// </summary>
        Max,

        /// <summary>
        /// 算术计算求最小值
        /// </summary>
        Min,

        /// <summary>
        /// 算术计算求低位值
        /// </summary>
        Low, //Region, 40%

        /// <summary>
        /// 算术计算求高位值
        /// </summary>
        High, //Region, 60%

        /// <summary>
        /// 算数计算求标准偏差
        /// </summary>
        StdDev,//Region

        /// <summary>
        /// 算数计算求变异系数
        /// </summary>
        CV,// Region

        /// <summary>
        /// 算术计算求统计控制值
        /// </summary>
        SP,// Region

        /// <summary>
        /// 算术计算求预计控制范围
        /// </summary>
        SC,// Region

        /// <summary>
        /// 算术计算求XBAR最大值
        /// </summary>
        BxMax,// Array

        /// <summary>
        /// 算术计算求XBAR标准偏差
        /// </summary>
        BxStdDev, // Array

        /// <summary>
        /// 算术计算求YBAR最大值
        /// </summary>
        ByMax, // Array

        /// <summary>
        /// 算术计算求YBAR标准偏差
        /// </summary>
        ByStdDev, // Array

        /// <summary>
        /// Measures the measurement module (SVMeasurement) names that the feature manager does not calculate.
        /// </summary>
        Undef,
        GOR,
        Length,
        CellArea,
        HalfHeightArea,
        SectionArea,
        ExpandBy50,
        SecOrient,
        SectionLength,
        SectionSpacing,
        CellSpacing,
        OFC_ROW_RANGE,
        OFC_COL_RANGE,
        OFC_DCELL_MEAN,
        OFC_DT_MAX,
        OFC_SD_SKEWNESS,

        /// <summary>
        /// Other names SVMeasurement uses: the "no such feature" markers it compares GetFeatureType with are None;
        /// the OFC_ names of its wizard lists are the measures above.
        /// </summary>
        FT_NONE = None,
        NA = None,
        NotSupported = None,
        OFC_UNSUPPORTED = None,
        Blank = None,
        OFC_CAREA = Area,
        OFC_PERIMETER = Perimeter,
        OFC_MAJOR_AXIS = MajorAxis,
        OFC_MINOR_AXIS = MinorAxis,
        OFC_HEIGHT = Height,
        OFC_WIDTH = Width,
        OFC_WP_ORIENTATION = AxisAngle,
    }
}
