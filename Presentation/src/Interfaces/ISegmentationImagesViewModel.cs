/*
 * Settable lists of learn-data samples and fields for segmentation.
 */
using System.Collections.Generic;
using DravoNia.Imaging.Interfaces;

namespace ValbeVio.Presentation.Interfaces {
    public interface ISegmentationImagesViewModel {
        List<ISoftMatchingLearnDataSample> Samples { get; set; }
        List<IField> Fields { get; set; }
    }
}
