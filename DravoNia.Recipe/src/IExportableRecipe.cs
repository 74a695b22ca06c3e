using System;

using DravoNia.Modeling;

namespace DravoNia.Recipe
{
    /// <summary>
    /// Provide a stable interface to get the control bits working for exporting recipes.
    /// Default recipe will return an array that just contains itself - recipeset and recipelist
    /// will reimplement this to return a flattened array of recipes.
    /// 
    /// As this is an interface rather an a base class is does not add any additional inheritance 
    /// to the IRecipe class - allowing the external code approach.
    /// </summary>
    public interface IExportableRecipe : IRecipe, IModel, ICloneable
    {
        /// <summary>
        /// Returns this recipe as a string for export; the interface fixes no format, so each
        /// implementer defines its own.
        /// </summary>
        string ToExportString();
    }

}
