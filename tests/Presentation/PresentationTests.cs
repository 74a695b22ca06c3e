/*
 * Covers presentation helpers: a state cache that keeps numbered copies, a factory that maps
 * recipe types to view models, a recipe tree node that removes children, and an image-set view
 * model with a placeholder entry. Each test builds its objects directly, without the main window.
 */
using System.Collections.Generic;
using System.Linq;
using DravoNia.Imaging;
using DravoNia.Recipe;
using ValbeVio.Presentation.Support;
using ValbeVio.Presentation.ViewModels;
using ValbeVio.Presentation.ViewModels.ProcedureViewModels;
using Xunit;

namespace ValbeVio.Tests.Presentation
{
    public class PresentationTests
    {
        /// <summary>
        /// A reference type whose V survives the cache's copy delegate, so copies and originals can
        /// be compared by value.
        /// </summary>
        private class Box { public int V; }

        [Fact]
        public void StateCacheWriteDropsAndDisposesLaterStates()
        {
            var disposed = new List<int>();
            // The first delegate copies a state and the second is called for each state dropped,
            // recording its V.
            var cache = new StateCache<Box>(b => new Box { V = b.V }, b => disposed.Add(b.V));
            for (int i = 0; i < 3; i++)
                cache.Write(new Box { V = i }, i);
            // Writing state 1 again replaces it and truncates state 2. The old boxes 1 and 2 are
            // dropped in that order, and LastState falls back to 1.
            cache.Write(new Box { V = 9 }, 1);

            Assert.Equal(1, cache.LastState);
            Assert.Equal(9, cache.Read(1).V);
            Assert.Null(cache.Read(2));
            Assert.Equal(new[] { 1, 2 }, disposed);
        }

        [Fact]
        public void FactoryBuildsCollectionViewModelsThroughRegisteredCreators()
        {
            var factory = new RecipeViewModelFactory();
            // Only RecipeList gets a creator; the SwitchableRecipe leaves fall back to the plain
            // view models.
            factory.RegisterType<RecipeList>((r, f) => new RecipeCollectionViewModel((IRecipeCollection)r, f));
            var inner = new RecipeList("Inner");
            var first = new SwitchableRecipe();
            var second = new SwitchableRecipe();
            inner.Add(first);
            var outer = new RecipeList("Outer");
            outer.Add(inner);
            outer.Add(second);

            var vm = Assert.IsType<RecipeCollectionViewModel>(factory.CreateViewModel(outer));
            Assert.Equal(2, vm.TopLevelRecipes.Count);
            // Flattening yields the leaf recipes depth first: first sits inside Inner, which is
            // added before second.
            Assert.Equal(new IRecipe[] { first, second }, vm.FlattenedRecipeViews.Select(v => v.RecipeModel));
            Assert.False(vm.IsModifiable); // unregistered recipes get plain, unmodifiable view models
        }

        [Fact]
        public void RemovingATreeChildRemovesItsRecipeFromTheCollection()
        {
            var outer = new RecipeList("Outer");
            outer.Add(new RecipeList("Inner"));
            var node = new RecipeTreeItemViewModel(outer);
            // Removing the child view model also takes its recipe out of the model's SubRecipes.
            node.RemoveChild(node.Children[0]);
            Assert.Empty(outer.SubRecipes);
        }

        [Fact]
        public void NoneEntryOfImageSetReadsAsNoSelection()
        {
            var vm = new SegmentationImageSetViewModel();
            // Selecting the placeholder at index 0 leaves SelectedField null, not set to the
            // placeholder entry.
            vm.SelectedField = vm.FieldsView[0];
            Assert.Equal("[None]", vm.FieldsView[0].Name);
            Assert.Null(vm.SelectedField);
        }
    }
}
