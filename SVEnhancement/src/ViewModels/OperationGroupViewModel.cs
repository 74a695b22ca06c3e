/*
 * Sorts operation factories into named subsets by their BaseName for display. The subset list is
 * private and is exposed only through a read-only wrapper, so views bound to it see additions but
 * outside code cannot change it. AddCreator is the only way entries are added.
 */
using System.Collections.ObjectModel;
using System.Linq;
using ValbeVio.SVEnhancement.ViewModels;
namespace ValbeVio.SVEnhancement.ViewModels
{
    public class OperationGroupViewModel : DravoNia.Utility.ViewModelBase
    {
        /// <summary>
        /// Key for <see cref="Name"/>.
        /// </summary>
        public const string NameKey = "Name";

        /// <summary>
        /// Values for <see cref="Subsets"/>.
        /// </summary>
        private ObservableCollection<OperationSubsetViewModel> subsets;
        private ReadOnlyObservableCollection<OperationSubsetViewModel> readonlySubsets;

        /// <summary>
        /// Values for <see cref="Name"/>.
        /// </summary>
        private string name;

        /// <summary>
        /// Gets the group's sub sets.
        /// </summary>
        public ReadOnlyObservableCollection<OperationSubsetViewModel> Subsets
        {
            get { return this.readonlySubsets; }
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        public string Name
        {
            get { return this.name; }
        }

        public OperationGroupViewModel(string name)
        {
            this.name = name;
            this.subsets = new ObservableCollection<OperationSubsetViewModel>();
            // The read-only wrapper follows the backing collection, so additions raise change
            // notifications for views bound to Subsets.
            this.readonlySubsets = new ReadOnlyObservableCollection<OperationSubsetViewModel>(this.subsets);
        }

        public void AddCreator(OperationFactoryViewModel creator)
        {
            // Names are compared exactly and case-sensitively: creators with BaseName "Blur" share
            // one subset, while "blur" starts a second one; the first creator with a new name
            // creates its subset.
            var subset = this.subsets.FirstOrDefault(set => set.Name == creator.BaseName);
            if (null == subset)
            {
                subset = new OperationSubsetViewModel(creator.BaseName);
                this.subsets.Add(subset);
            }
            subset.AddCreator(creator);
        }
    }
}
