using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Drawing;
using System;
using DravoNia.Imaging;

namespace ValbeVio.SVRecognition.TemplateMatching
{
  public class NativeConstants
  {
    public const string _NPSH_ = "";
    public const string NPSMIN_MODEL_IMAGE_DIMENSION = "";
    public const string NPSMAX_MODEL_IMAGE_DIMENSION = "";
    public const string NPSMIN_SEARCH_IMAGE_DIMENSION = "";
    public const string NPSMAX_ = "SEARCH_IMAGE_DIMENSION";
    public const string NPSVERSION_STRING = "";
  }
  public class NativeMethods
  {
    /* NPSReset
     *
     * Resets the NativeMethods library after a fatal error.  Fatal errors
     * include internal error recovery, memory access violations, and allocation
     * of invalid memory.
     */
    [DllImport("nps.dll")]
    public static extern _NPSErrorCode NPSReset();
    /* NPSInitialize
     * Initializes the NativeMethods library.
     */
    [DllImport("nps.dll")]
    public static extern _NPSErrorCode NPSInitialize();

    /* NPSTrain
     * Extracts training data from a region of an image into a search model.
     *
     * Parameter                    Direction Description
     * 1.) modelImage               [in]      image to be used for training                                 
     * 2.) modelRegion              [in]      region from which to extract training data                                 
     * 3.) modelExclusionRegion     [in]      region from which not to extract training data                                 
     * 4.) trainParameters          [in]      training parameters                                 
     * 5.) modelData                [out]     resultant model data                                 
     */
    [DllImport("nps.dll")]
    public static extern _NPSErrorCode NPSTrain(ref _NPSGrayscaleImage modelImage, ref NPSRoi modelRegion, ref NPSRoi modelExclusionRegion,
            ref NPSTrainParameters trainParameters, ref NPSSearchModelData modelData);

    /* NPSSearch
     *
     * Find possible matches in the search region of an image given a 
     * search model, search parameters, and image.
     *
     * Parameter    Direction Description
     * 1.) searchImage[in]   the grayscale image in which to search for matches
     * 2.) searchRegion[in]  the portion of the search image in which distinguishing features
     *                       must BEGIN within; however it will search outside of this boundary
     *                       to complete a match.
     * 3.) modelData[in]     the training data used to search for matches
     * 4.) searchParams[in]  additional search parameters
     * 5.) result[out]       array of possible matches
     */
    [DllImport("nps.dll")]
    public static extern _NPSErrorCode NPSSearch(ref _NPSGrayscaleImage searchImage, ref NPSRoi searchRegion, ref NPSSearchModelData modelData,
      ref NPSSearchParameters searchParams, ref NPSSearchResult result);
    /// <summary>
    /// Same signature and buffers as NPSSearch; only the native entry point differs.
    /// </summary>
    [DllImport("nps.dll")]
    public static extern _NPSErrorCode NPSSearchOptimal(ref _NPSGrayscaleImage searchImage, ref NPSRoi searchRegion, ref NPSSearchModelData modelData,
      ref NPSSearchParameters searchParams, ref NPSSearchResult result);
    [DllImport("nps.dll")]
    public static extern _NPSErrorCode NPSSearchNoRotation(ref _NPSGrayscaleImage searchImage, ref NPSRoi searchRegion, ref NPSSearchModelData modelData,
      ref NPSSearchParameters searchParams, ref NPSSearchResult result);
    [DllImport("nps.dll")]
    public static extern _NPSErrorCode NPSSearchNoScale(ref _NPSGrayscaleImage searchImage, ref NPSRoi searchRegion, ref NPSSearchModelData modelData,
      ref NPSSearchParameters searchParams, ref NPSSearchResult result);
    /// <summary>
    /// Exposed under a different managed name; EntryPoint keeps it bound to the native
    /// NPSSearchNoRotationOrScale export.
    /// </summary>
    [DllImport("nps.dll", EntryPoint = "NPSSearchNoRotationOrScale")]
    public static extern _NPSErrorCode NPSSearchExactMatch(ref _NPSGrayscaleImage searchImage, ref NPSRoi searchRegion, ref NPSSearchModelData modelData,
      ref NPSSearchParameters searchParams, ref NPSSearchResult result);

    [DllImport("nps.dll")]
    public static extern _NPSErrorCode NPSSetVerbosityLevel(_NPSVerbosityLevel verbosityLevel);
    
  }

  internal class NPSWrapperUtil
  {
    //returns the copy in the out param
    public static void Copy_NPSMatchObject(NPSMatchObject input, out NPSMatchObject copy)
    {
      // Starting from default clears any field not copied below, so the copy holds only rotation,
      // score, scale and position.
      copy = default(NPSMatchObject);
      copy.rotation = input.rotation;
      copy.score = input.score;
      copy.scale = input.scale;
      copy.x0 = input.x0;
      copy.y0 = input.y0;
    }
    
    /// <summary>
    /// Reads numMatchObjects structs laid out back to back in native memory starting at
    /// pMatchObjects; with a count of zero or less the list comes back empty.
    /// </summary>
    public static List<NPSMatchObject> ExtractMatchObjects(NPSSearchResult result)
    {
      var cur = result.pMatchObjects;
      var ret = new List<NPSMatchObject>();
      // Stride is the marshalled size, not the managed size, so the pointer steps exactly one
      // native struct at a time.
      var increment = Marshal.SizeOf(typeof(NPSMatchObject));
      for (int i = 0; i < result.numMatchObjects; i++)
      {
        ret.Add((NPSMatchObject)Marshal.PtrToStructure(cur, typeof(NPSMatchObject)));
        // Pointer arithmetic goes through Int64 so addresses above the 32-bit range stay correct
        // in a 64-bit process.
        cur = new IntPtr(cur.ToInt64() + increment);
      }
      return ret;
    }

    public static void DrawMatches(Bitmap drawingSpace, IEnumerable<NPSMatchObject> matches, Size templateSize)
    {
    }
  }
}
