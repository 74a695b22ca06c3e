namespace ValbeVio.SVEnhancement.ViewModels
{
    using System.Collections.ObjectModel;

    /// <summary>
    /// One menu subset: the factories that share a BaseName within an operation group.
    /// </summary>
    public class OperationSubsetViewModel : DravoNia.Utility.ViewModelBase
    {
        /// <summary>
        /// Backing collection for <see cref="Creators"/>.
        /// </summary>
        private ObservableCollection<OperationFactoryViewModel> creators;

        /// <summary>
        /// Backing readonly collection for  <see cref="Creators"/>.
        /// </summary>
        private ReadOnlyObservableCollection<OperationFactoryViewModel> readonlyCreators;

        /// <summary>
        /// Gets the name of this subset.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Read-only view over the factories; changes go through AddCreator and RemoveCreator.
        /// </summary>
        public ReadOnlyObservableCollection<OperationFactoryViewModel> Creators
        {
            get { return this.readonlyCreators; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OperationSubsetViewModel"/> class.
        /// </summary>
        /// <param name="setName">The set name.</param>
        public OperationSubsetViewModel(string setName)
        {
            this.creators = new ObservableCollection<OperationFactoryViewModel>();
            this.readonlyCreators = new ReadOnlyObservableCollection<OperationFactoryViewModel>(this.creators);

            Name = setName;
        }

        /// <summary>
        /// Adds the creator.
        /// </summary>
        /// <param name="add">The add.</param>
        public void AddCreator(OperationFactoryViewModel add)
        {
            this.creators.Add(add);
        }

        /// <summary>
        /// Removes the creator.
        /// </summary>
        /// <param name="remove">The remove.</param>
        public void RemoveCreator(OperationFactoryViewModel remove)
        {
            this.creators.Remove(remove);
        }
    }
}
