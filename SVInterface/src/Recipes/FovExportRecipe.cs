/*
 * Represents the FOV export procedure as a serializable recipe model built on FovIORecipe. Its
 * only addition is a Clone override that copies the channel table into a new instance.
 */
using System;

using DravoNia.Modeling;
using DravoNia.Recipe;
using DravoNia.Utility;

namespace ValbeVio.SVInterface.Recipes
{
    /// <summary>
    /// Fov Export Recipe
    /// </summary>
    [Serializable]
    [DravoNia.Modeling.Model( Name = "Fov Export Procedure" )]
    public class FovExportRecipe : FovIORecipe
    {
        #region interface IRecipe

        #region interface ICloneable
        override public object Clone()
        {
            FovExportRecipe newRCP = new FovExportRecipe();
            // The copy gets only the table from cloneChannelsTable. Any other state starts at
            // constructor defaults.
            newRCP.ChannelsTable = cloneChannelsTable();
            return newRCP;
        }
        #endregion interface ICloneable
        #endregion interface IRecipe
    } // end class FovExportRecipe
}
