using System.IO;
using Xunit;
using DravoNia.Recipe;
using DravoNia.Utility;

namespace ValbeVio.Tests.Recipe
{
    public class RecipeTests
    {
        [Fact]
        public void RecipeListSavedAsRecipeFileLoadsHeaderThenPayload()
        {
            var list = new RecipeList("Outer");
            list.ApplicationName = "Counting";
            list.Add(new RecipeList("Inner"));
            var recipe = new SuperRecipe(list);
            recipe.memoText = "memo";
            recipe.recipeGeneratedType = RecipeGeneratedType.UserCreated;
            string path = Path.GetTempFileName();
            try
            {
                recipe.Save(path, CompressionType.None);

                SuperRecipe loaded = SuperRecipe.Load(path, true);
                // header only so far
                Assert.False(loaded.Loaded);
                Assert.Equal("Outer", loaded.Name);
                Assert.Equal("Counting", loaded.ApplicationName);
                Assert.Equal("memo", loaded.memoText);
                Assert.Equal(RecipeGeneratedType.UserCreated, loaded.recipeGeneratedType);

                // the payload is read on first use
                IRecipe[] subs = loaded.SubRecipes;
                Assert.True(loaded.Loaded);
                Assert.Single(subs);
                Assert.Equal("Inner", subs[0].Name);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void VariableStoreResolvesByNameAndTimeAndZ()
        {
            var store = new RecipeVariableStore();
            store.AssignVariable("count", 3);
            store.AssignVariable("count", 7, 1, 0);

            Assert.Equal(3, store.GetVariable("count"));
            Assert.Equal(7, store.GetVariable("count", 1));
            Assert.False(store.HasVariable("count", 2));
            Assert.Null(store.GetVariable("missing"));
            Assert.Equal(new[] { "count" }, store.GetVariableNames());
        }
    }
}
