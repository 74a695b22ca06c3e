/*
 * Dispatches recipes to applicator delegates registered for their exact runtime type, and
 * separately records recipe runs in each field's action history. RecordRecipeApply expands a
 * recipe collection into its sub-recipes and uses the recursive addParameterizedOps to gather each
 * one's user-set values as JSON strings. It then serializes the applying recipe's name with that
 * map and stores the same text, with one shared timestamp, in a history record on every field.
 */
using System;
using System.Collections.Generic;

using DravoNia.Recipe;
using DravoNia.Modeling;
using DravoNia.Recipe.Models;
using DravoNia.Recipe.Interface;
using DravoNia.Imaging;
using DravoNia.Imaging.History;
using Newtonsoft.Json;

namespace ValbeVio.MainGUI.Utility
{
    public class RecipeApplicator : IRecipeApplicator
    {
        /// <summary>
        /// Keyed by exact runtime type, so a subclass of a registered recipe type finds no entry.
        /// </summary>
        private Dictionary<Type, ApplyRecipe> applicators;

        public RecipeApplicator()
        {
            this.applicators = new Dictionary<Type, ApplyRecipe>();
        }

        /// <summary>
        /// Registers a custom applicator which must have a signature ApplyRecipe.
        /// </summary>
        public void RegisterApplicator<RecipeType>(ApplyRecipe applicator)
            where RecipeType : IRecipe
        {
            Type recipeType = typeof(RecipeType);
            // Dictionary.Add throws ArgumentException if the same recipe type is registered twice.
            this.applicators.Add(recipeType, applicator);
        }

        public void Apply(IRecipe recipe, ApplyParameters args)
        {
            Type recipeType = recipe.GetType();
            // A recipe whose type has no registered applicator is ignored without error.
            if (this.applicators.ContainsKey(recipeType))
            {
                this.applicators[recipeType](recipe, args);
            }
        }

        private static void addParameterizedOps(IRecipe recipe, List<string> paramsStrings)
        {
            // When UserParametizedOp is null, nothing is added, even if the recipe itself is
            // parameterizable.
            if (recipe.UserParametizedOp == null)
            {
                return;
            }

            // A parameterizable recipe records only its own values and does not descend into its
            // ops. An empty value set adds nothing.
            if (recipe is IParameterizable)
            {
                Dictionary<string, string> pValues = (Dictionary<string, string>)(recipe as IParameterizable).UserParametizedValues();
                if (pValues.Count > 0)
                    paramsStrings.Add(JsonConvert.SerializeObject(pValues));
                return;
            }
            else if(recipe is SwitchableRecipe)
            {
                // For a switchable recipe, the chosen recipe's name is recorded under "Selected
                // recipe", and its ops are then visited too.
                Dictionary<string, string> pValues = new Dictionary<string,string>();
                pValues["Selected recipe"] = (recipe as SwitchableRecipe).SelectedRecipe.Name;
                paramsStrings.Add(JsonConvert.SerializeObject(pValues));
            }
            foreach (var op in recipe.UserParametizedOp)
            {
                IParameterizable prop = op as IParameterizable;
                if (prop == null)
                {
                    // Ops that are recipes but not parameterizable are searched recursively.
                    // Skipping op == recipe stops a recipe from descending into itself directly.
                    if (op is IRecipe && op != recipe)
                        addParameterizedOps((IRecipe)op, paramsStrings);
                }
                else
                {
                    Dictionary<string, string> pValues = (Dictionary<string, string>)prop.UserParametizedValues();
                    if (pValues.Count > 0)
                        paramsStrings.Add(JsonConvert.SerializeObject(pValues));
                }
            }
        }

        public static void RecordRecipeApply(Field[] fields, IRecipe applyingRecipe, ZTRange range)
        {
            // Taken once, so every field's record carries the same time.
            DateTime time = DateTime.Now;
            IRecipe[] Recipes = null;
            if (applyingRecipe is IRecipeCollection)
            {
                Recipes = (applyingRecipe as IRecipeCollection).SubRecipes;
            }
            else
            {
                Recipes = new IRecipe[] { applyingRecipe };
            }
            string serialized = string.Empty;

            Dictionary<string, List<string>> recipeInfos = new Dictionary<string, List<string>>();
            foreach (IRecipe op in Recipes)
            {
                List<string> paramsStrings = new List<string>();
                addParameterizedOps(op, paramsStrings);
                if (paramsStrings.Count > 0)
                    recipeInfos[op.Name] = paramsStrings;

            }
            var value = JsonConvert.SerializeObject(recipeInfos);
            var pair = new KeyValuePair<string, string>(applyingRecipe.Name, value);

            // Json.NET writes the pair as Key/Value. For example, recipe "A" with sub-recipe "B"
            // holding {"x":"1"} gives Key "A" and a Value that is itself a JSON string mapping "B"
            // to ["{\"x\":\"1\"}"], so the values are encoded more than once.
            serialized = JsonConvert.SerializeObject(pair);

            foreach (Field field in fields)
            {
                // One record per field, all sharing the same serialized text, time and range.
                field.AddActionHistory(new ActionHistoryRecord(HistorySource.Recipe, "Recipe Applied.", serialized, time, GlobalInfo.ProductVersionText, field.Name, range, -1, -1));
            }
        }

    }
}
