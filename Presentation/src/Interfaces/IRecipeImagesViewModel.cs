/*
 * Settable lists of teaching samples and fields for a recipe.
 */
using System.Collections.Generic;
using DravoNia.Imaging.Interfaces;

namespace ValbeVio.Presentation.Interfaces {
    public interface IRecipeImagesViewModel {
        List<ISoftFittingTeachingSample> Samples { get; set; }
        List<IField> Fields { get; set; }
    }
}
