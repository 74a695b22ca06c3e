/*
 * Exercises recipe containers directly. RecipeList and SuperRecipe take snapshots with
 * TakeSnapshot and roll back with RestoreSnapshot. SwitchableRecipe picks a new selected list
 * after the selected one is removed. RecipeVariableStore looks values up by name, with optional
 * extra arguments that the test name reads as time and Z.
 */
using System.Linq;
using Xunit;
using DravoNia.Recipe;

namespace ValbeVio.Tests.Recipe
{
    public class RecipeTests
    {
        [Fact]
        public void RecipeListRevertsToItsSnapshotOnce()
        {
            var list = new RecipeList("Outer");
            list.Add(new RecipeList("A"));
            Assert.True(list.TakeSnapshot(null));
            list.Add(new RecipeList("B"));

            Assert.True(list.RestoreSnapshot());
            // B was added after the snapshot and is dropped, while A was added before it and
            // stays.
            Assert.Equal(new[] { "A" }, list.SubRecipes.Select(r => r.Name));
            // The first restore uses up the snapshot, so a second restore finds none and returns
            // false.
            Assert.False(list.RestoreSnapshot());
        }

        [Fact]
        public void SuperRecipeNameRevertsToItsSnapshot()
        {
            var recipe = new SuperRecipe(new RecipeList("A"));
            Assert.True(recipe.TakeSnapshot(null));
            recipe.Name = "B";

            Assert.True(recipe.RestoreSnapshot());
            Assert.Equal("A", recipe.Name);
        }

        [Fact]
        public void RemovingTheSelectedFirstAlternativeSelectsTheNextOne()
        {
            var recipe = new SwitchableRecipe();
            // A new SwitchableRecipe already holds a selected list, and the test treats that list
            // as the first alternative.
            var first = recipe.SelectedRecipe;
            var second = new RecipeList("B");
            recipe.AddList(second);

            recipe.RemoveList(first);
            Assert.Same(second, recipe.SelectedRecipe);
        }

        [Fact]
        public void VariableStoreResolvesByNameAndTimeAndZ()
        {
            var store = new RecipeVariableStore();
            store.AssignVariable("count", 3);
            // This stores the value 7 under the same name, with extra arguments 1 and 0. The plain
            // lookup still gives 3, while a lookup with 1 gives 7.
            store.AssignVariable("count", 7, 1, 0);

            Assert.Equal(3, store.GetVariable("count"));
            Assert.Equal(7, store.GetVariable("count", 1));
            // A lookup with 2 has no value of its own and returns false, even though a plain count
            // exists.
            Assert.False(store.HasVariable("count", 2));
            Assert.Null(store.GetVariable("missing"));
            // The name is listed only once, although count was assigned twice.
            Assert.Equal(new[] { "count" }, store.GetVariableNames());
        }
    }
}
