#region Using Directives

using System.Collections.Generic;
using DravoNia.Utility;
using DravoNia.Modeling;
using System.Collections.ObjectModel;

#endregion Using Directives

namespace ValbeVio.SVEnhancement.ViewModels
{
    /// <summary>
    ///     The model view of the control view OperationSelectorView.
    /// </summary>
    public class OperationSelectorViewModel : ViewModelBase
    {
        /// <summary>
        ///     The collection of categories.
        /// </summary>
        private ObservableCollection<OperationCategoryViewModel> categories;

        /// <summary>
        ///     The readonly collection of categories.
        /// </summary>
        private ReadOnlyObservableCollection<OperationCategoryViewModel> readonlyCategories;

        /// <summary>
        ///     Initializes the categories thats need for operation selector.
        /// </summary>
        /// <param name="ops"> The list of operators data. </param>
        public OperationSelectorViewModel(IEnumerable<IOperator> ops)
        {
            Dictionary<string, OperationGroupViewModel> groups = new Dictionary<string, OperationGroupViewModel>();
            List<OperationFactoryViewModel> creatorFactories = new List<OperationFactoryViewModel>();

            // Only non-ignored operators become factories. Support-only operators are also skipped
            // unless support is licensed.
            foreach (IOperator op in ops)
            {
                if (op.Ignore)
                    continue;

                // The licence flag is read once per operator, so a change made during the loop
                // affects only the operators that come after it.
                bool isSupportLicensed = ValbeVio.MainGUI.Settings.IsSupportLicensed;

                if (!isSupportLicensed)
                {
                    if (op.SupportOnly)
                        continue;
                }

                OperationFactoryViewModel factory = new OperationFactoryViewModel(op);
                creatorFactories.Add(factory);

                // Groups are created lazily on first use, so an empty group never appears.
                // Factories that share a group name are added to one group in the order they
                // arrive.
                if (!groups.ContainsKey(factory.Group))
                {
                    groups.Add(factory.Group, new OperationGroupViewModel(factory.Group));
                }

                groups[factory.Group].AddCreator(factory);
            }

            categories = new ObservableCollection<OperationCategoryViewModel>();
            // The read-only wrapper tracks the same collection, so later additions to categories
            // show through Categories.
            readonlyCategories = new ReadOnlyObservableCollection<OperationCategoryViewModel>(categories);

            // Every group is placed in one "misc" category. SelectedCategory relies on that
            // category being at index 0.
            categories.Add(new OperationCategoryViewModel(groups.Values, "misc"));
        }

        /// <summary>
        ///     Gets the collection of readonly categories.
        /// </summary>
        public ReadOnlyObservableCollection<OperationCategoryViewModel> Categories
        {
            get 
            {
                return readonlyCategories;
            }
        }

        /// <summary>
        ///     Gets the selected category from categories.
        /// </summary>
        public OperationCategoryViewModel SelectedCategory
        {
            get
            {
                return categories[0];
            }
        }

        /// <summary>
        /// This method is used to create a operation factories.
        /// </summary>
        /// <returns> The collection of Operation Factory View Model. </returns>
        public List<OperationFactoryViewModel> Flatten()
        {
            // The result follows the order group, then subset, then creator. With no operators it
            // returns an empty list.
            List<OperationFactoryViewModel> flat = new List<OperationFactoryViewModel>();

            foreach (OperationGroupViewModel group in SelectedCategory.Groups)
            {
                foreach (OperationSubsetViewModel sub in group.Subsets)
                {
                    foreach (OperationFactoryViewModel factory in sub.Creators)
                        flat.Add(factory);
                }
            }

            return flat;
        }
    }
}
