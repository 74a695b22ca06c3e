/*
 * Offers recipes as name-and-recipe pairs, keeps the procedure and last selected Guids, and starts
 * an update.
 */
using System;
using System.Collections.Generic;
using DravoNia.Recipe;

namespace ValbeVio.Presentation.Interfaces {
    public interface IMeasurementUpdateViewModel {
        string SelectRecipeLabel { get; }
        Guid ProcedureGuid { get; set; }
        Guid LastSelectedGuid { get; set; }
        List<Tuple<string, IRecipe>> Recipes { get; }
        void UpdateNow();
    }
}
