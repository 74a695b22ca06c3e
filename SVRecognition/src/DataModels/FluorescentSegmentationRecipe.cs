/*
 * Defines a serializable segmentation recipe that flags itself as fluorescent when built fresh,
 * and clones itself through its own copy constructor.
 */
using System;
using DravoNia.Imaging;
using DravoNia.Modeling;
using DravoNia.Modeling.Documentation;
using DravoNia.Recipe;
using ValbeVio.MainGUI.Utility;

namespace ValbeVio.SVRecognition.DataModels
{
    [Serializable]
    [Model(
        Name = "Fluorescent Segmentation Procedure"
        )]
    [Spec(550)]
    public class FluorescentSegmentationRecipe : SegmentationRecipe
    {
        public FluorescentSegmentationRecipe()
            : base()
        {
            // Only the default constructor sets this flag; the copy constructor leaves it to the
            // base copy.
            isFluorescent = true;
        }

        public FluorescentSegmentationRecipe(FluorescentSegmentationRecipe recipeToClone)
            : base(recipeToClone)
        {
        }

        public override DravoNia.Recipe.RecipeBase Clone()
        {
            // Building the derived type keeps clones fluorescent recipes rather than plain
            // segmentation recipes.
            return new FluorescentSegmentationRecipe(this);
        }
    }
}
