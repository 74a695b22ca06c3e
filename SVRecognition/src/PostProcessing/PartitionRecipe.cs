/*
 * Declares an obsolete, serializable model that adds no members of its own to the recognition
 * recipe it inherits from.
 */
using System;

using ValbeVio.SVRecognition.Recipes;

using DravoNia.Imaging;
using DravoNia.Modeling;
using DravoNia.Recipe;

namespace ValbeVio.SVRecognition.PostProcessing
{
    [Serializable]
    [Model(Name = "Partition Procedure")]
    [Obsolete("Replaced by NewPartitionRecipe")]
    public class PartitionRecipe : RecognitionRecipe
    {
    }
}
