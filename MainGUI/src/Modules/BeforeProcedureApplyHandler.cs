using System;
using DravoNia.Recipe;
using DravoNia.Imaging;

namespace ValbeVio.MainGUI.Modules
{
    /// <summary>
    /// Delegate for pre processing of fields.
    /// </summary>
    /// <param name="recipe">The recipe to act on.</param>
    /// <param name="fields">The target fields.</param>
    public delegate void BeforeProcedureApplyHandler(IRecipe recipe, Field[] fields);
}
