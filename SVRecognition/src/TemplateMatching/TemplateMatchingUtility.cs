/*
 * Defines enums and sequential-layout structs for passing template matching data through interop.
 * Grayscale images and search model data travel as raw pointers with their size or length. Search
 * parameters bound rotation, scale, result count and minimum score. Each search result is a
 * pointer to a run of match objects plus their count, and each match holds a position, rotation,
 * scale and score.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace ValbeVio.SVRecognition.TemplateMatching
{
    public enum _NPSVerbosityLevel
    {
        NO_VERBOSITY,
        ERROR_VERBOSITY,
        INFO_VERBOSITY,
        DEBUG_VERBOSITY
    };

    public enum _NPSErrorCode
    {
        /// <summary>
        /// NO_ERROR is pinned to zero and INTERNAL_ERROR to one, and the later codes count up from
        /// there, so NUM_ERROR_CODES equals six.
        /// </summary>
        NO_ERROR = 0,
        INTERNAL_ERROR = 1,
        NULL_POINTER_ARGUMENT_ERROR,
        VALUE_OUT_OF_RANGE_ERROR,
        IMAGE_SIZE_NOT_SUPPORTED,
        IMAGE_NOT_SUITABLE,
        NUM_ERROR_CODES
    };

    [StructLayout(LayoutKind.Sequential)]
    public struct _NPSGrayscaleImage
    {
        public Int32 width;
        public Int32 height;
        public IntPtr pData;
    };

    [StructLayout(LayoutKind.Sequential)]
    public struct NPSSearchModelData
    {
        public Int32 dataLength;
        public IntPtr pData;
    };

    [StructLayout(LayoutKind.Sequential)]
    public struct NPSSearchParameters
    {
        public int minRotation;
        public int maxRotation;

        public float minScale;
        public float maxScale;

        public int maxNumResults;
        public float minScore;
    };

    [StructLayout(LayoutKind.Sequential)]
    public struct NPSMatchObject
    {
        public int x0;
        public int y0;
        public float rotation;
        public float scale;
        public float score;
    };

    [StructLayout(LayoutKind.Sequential)]
    public struct NPSSearchResult
    {
        public IntPtr pMatchObjects;
        public int numMatchObjects;
    };

    [StructLayout(LayoutKind.Sequential)]
    public struct NPSTrainParameters
    {
        /// <summary>
        /// With default marshaling, a bool field inside a struct becomes a four-byte Win32 BOOL, so
        /// the native field must have that size.
        /// </summary>
        public bool useExcludeRegion;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct NPSRoi
    {
        public int x0, y0;
        public int x1, y1;
    }


}
