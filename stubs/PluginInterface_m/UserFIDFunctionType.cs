// Stands in for PluginInterface_m's UserFIDFunctionType: the kinds of user plug-in functions a FID file names.
// The user function creator and the operator name four kinds in two ways (Function_Image_Resize / Resize,
// Function_Image_Cropping_by_Size / Rotate (output width and height), Function_Image_Crop / ShrinkWithReference
// (reference image), Function_Enhance_Contrast / SetOutputPrecision (output depth)): those names share one value.
namespace PluginInterface_m
{
    public enum UserFIDFunctionType
    {
        Statistics,
        Function_Image_Binarization,
        Function_Determine_Area_Ratio,
        Function_Determine_Area_Ratio2,
        Function_Find_Contours,
        Function_Image_Inversion,
        Function_Enhance_Contrast,
        SetOutputPrecision = Function_Enhance_Contrast,
        Function_Image_Resize,
        Resize = Function_Image_Resize,
        Function_Image_Cropping_by_Size,
        Rotate = Function_Image_Cropping_by_Size,
        Function_Image_Crop,
        ShrinkWithReference = Function_Image_Crop,
        Function_Gaussian_Blur,
        Function_Multiple_Input_Output,
        ImageJ_Function,
    }
}
