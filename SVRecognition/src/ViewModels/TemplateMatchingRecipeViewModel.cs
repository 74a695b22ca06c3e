/*
 * Exposes a template matching recipe's search limits (rotation range, scale range, result count
 * and minimum score), together with its rectangle and algorithm, to the UI, and writes every
 * change straight into the model. The paired minimum and maximum setters keep each range ordered
 * by dragging the other bound along. The numeric setters raise cache-dependent notifications only
 * when the value actually changes. SaveState stores a dictionary snapshot at construction, on
 * SwapRecipe and on demand, and RevertState uses it to put every one of these values back through
 * the same setters.
 */
using System.Collections.Generic;
using ValbeVio.SVRecognition.TemplateMatching;
using System.Drawing;

namespace ValbeVio.SVRecognition.ViewModels
{
    class TemplateMatchingRecipeViewModel : ValbeVio.Presentation.ViewModels.RecipeViewModelBase
    {
        private TemplateMatchingRecipe recipeModel;

        public override DravoNia.Recipe.IRecipe RecipeModel
        {
            get
            {
                return recipeModel;
            }
        }

        public int MinRotation
        {
            get
            {
                return recipeModel.MinRotation;
            }
            set
            {
                // When a new minimum passes the maximum, the maximum is raised to match. For
                // example, min 0 and max 10 with min set to 15 gives 15 and 15. The nested
                // MaxRotation setter does not recurse because the values are then equal, and its
                // notification fires before this one.
                if (MinRotation != value)
                {
                    recipeModel.MinRotation = value;
                    if (MinRotation > MaxRotation)
                    {
                        MaxRotation = MinRotation;
                    }

                    OnCacheDependentPropertyChanged("MinRotation");
                }
            }
        }

        public int MaxRotation
        {
            get
            {
                return recipeModel.MaxRotation;
            }
            set
            {
                if (recipeModel.MaxRotation != value)
                {
                    recipeModel.MaxRotation = value;
                    // Mirrors MinRotation: a maximum set below the minimum lowers the minimum to
                    // the same value.
                    if (MaxRotation < MinRotation)
                    {
                        MinRotation = MaxRotation;
                    }

                    OnCacheDependentPropertyChanged("MaxRotation");
                }
            }
        }

        public float MinScale
        {
            get
            {
                return recipeModel.MinScale;
            }
            set
            {
                if (MinScale != value)
                {
                    recipeModel.MinScale = value;
                    // Applies the same ordering rule as the rotation range to the float scale
                    // bounds.
                    if (MinScale > MaxScale)
                    {
                        MaxScale = MinScale;
                    }
                    OnCacheDependentPropertyChanged("MinScale");
                }
            }
        }

        public float MaxScale
        {
            get
            {
                return recipeModel.MaxScale;
            }
            set
            {
                if (recipeModel.MaxScale != value)
                {
                    recipeModel.MaxScale = value;
                    if (MaxScale < MinScale)
                    {
                        MinScale = MaxScale;
                    }
                    OnCacheDependentPropertyChanged("MaxScale");
                }
            }
        }

        public int MaxNumberOfResults
        {
            get
            {
                return recipeModel.MaxNumberOfResults; 
            }
            set
            {
                if (recipeModel.MaxNumberOfResults != value)
                {
                    recipeModel.MaxNumberOfResults = value;
                    OnCacheDependentPropertyChanged("MaxNumberOfResults");
                }
            }
        }

        public float MinScore
        {
            get
            {
                return recipeModel.MinScore;
            }
            set
            {
                if (recipeModel.MinScore != value)
                {
                    recipeModel.MinScore = value;
                    OnCacheDependentPropertyChanged("MinScore");
                }
            }
        }

        public TemplateMatchingRecipe.algorithms GetAlg()
        {
            return recipeModel.GetAlg();
        }

        /// <summary>
        /// Unlike the numeric properties, algorithm and rectangle changes go straight to the model
        /// and raise no notification.
        /// </summary>
        public void SetAlg(TemplateMatchingRecipe.algorithms alg)
        {
            recipeModel.SetAlg(alg);
        }

        /// <summary>
        /// Holds boxed values keyed by property name. RevertState unboxes them with exact casts, so
        /// each entry must keep the type SaveState wrote.
        /// </summary>
        private Dictionary<string, object> savedProperties = new Dictionary<string, object>();

        public TemplateMatchingRecipeViewModel(TemplateMatchingRecipe model)
        {
            recipeModel = model;
            SaveState();
        }
        /// <summary>
        /// Replacing the model also resets the snapshot, so a later RevertState restores the new
        /// recipe's values and not the old one's.
        /// </summary>
        public void SwapRecipe(TemplateMatchingRecipe newRecipe)
        {
            recipeModel = newRecipe;
            SaveState();
        }

        public Rectangle GetRectangle()
        {
            return recipeModel.GetRectangle();
        }
        public void SetRectangle(Rectangle rect)
        {
            recipeModel.SetRectangle(rect);
        }

        public override void SaveState()
        {
            savedProperties["MinRotation"] = MinRotation;
            savedProperties["MaxRotation"] = MaxRotation;
            savedProperties["MinScale"] = MinScale;
            savedProperties["MaxScale"] = MaxScale;
            savedProperties["MaxNumberOfResults"] = MaxNumberOfResults;
            savedProperties["MinScore"] = MinScore;
            savedProperties["Rectangle"] = GetRectangle();
            savedProperties["Algorithm"] = GetAlg();
        }

        public override void RevertState()
        {
            // Minimums are restored before maximums. If a saved minimum exceeds the current
            // maximum, the maximum is dragged up first and then overwritten. For example, current
            // -10..5 with saved 20..30 passes through 20..20 and ends at 20..30.
            MinRotation = (int)savedProperties["MinRotation"];
            MaxRotation = (int)savedProperties["MaxRotation"];
            MinScale = (float)savedProperties["MinScale"];
            MaxScale = (float)savedProperties["MaxScale"];
            MaxNumberOfResults = (int)savedProperties["MaxNumberOfResults"];
            MinScore = (float)savedProperties["MinScore"];
            SetRectangle((Rectangle)savedProperties["Rectangle"]);
            SetAlg((TemplateMatchingRecipe.algorithms)savedProperties["Algorithm"]);
        }

    }
}
