/*
 * Wraps native pixel-classifier parameters. A parameter block is created at construction, and the
 * colour flag is written straight to it.
 */
using System;

namespace DRAREMEX.PixelClassifierWrapper
{
    unsafe public partial class Parameters
    {
        public Parameters()
        {
            wrappedData = DRAREMEX.PixelClassifierToolCLI.Utility.New_Parameters();
        }

        /// <summary>
        /// The property can only be written. Setting it needs a native block and goes directly to
        /// the native parameters.
        /// </summary>
        public bool IsColor
        {
            set
            {
                if (wrappedData == null)
                    throw new InvalidOperationException("Native structure is null");

                DRAREMEX.PixelClassifierToolCLI.Utility.IsColor_set(wrappedData, value);
            }
        }
    }
}
