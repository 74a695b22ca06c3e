/*
 * A view model for editing an enhancement recipe. Its operation list is kept in step with the
 * recipe by a CollectionChanged handler, so adding or removing a view model adds or removes its
 * Operation in the recipe. The current operation receives the editor's shared VariableList, and
 * the previous one loses it. A BackgroundWorker filters the selector's flattened factory list
 * against SearchTerms and streams matches into SearchItems. Preview applies the recipe and shows
 * temporary field copies in a modal window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValbeVio.MainGUI.ViewModels;
using ValbeVio.SVEnhancement.Recipes;
using System.Windows;
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight.Command;
using System.ComponentModel;
using DravoNia.Imaging;
using DravoNia.Utility;
using DravoNia.Utility.Job;
using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Modules;
using System.Collections.Specialized;

namespace ValbeVio.SVEnhancement.ViewModels
{
    public class EnhancementRecipeEditorViewModel : ViewModelBase
    {
        #region constants
        /// <summary>
        /// These keys are the names passed to OnPropertyChanged, so they must match the public
        /// property names.
        /// </summary>
        public const string CurrentOperationKey = "CurrentOperation";
        public const string SearchTermsKey = "SearchTerms";
        public const string VariableListKey = "VariableList";
        #endregion

        #region fields
        private EnhancementRecipe recipe;
        private ObservableCollection<EnhancementOpViewModel> operations;
        private ReadOnlyObservableCollection<EnhancementOpViewModel> readonlyOperations;

        private FieldViewerViewModel viewSource;

        private EnhancementOpViewModel currentOperation;

        private bool isSearching = true;
        private string searchTerms;
        private ObservableCollection<OperationFactoryViewModel> searchItems;
        private ReadOnlyObservableCollection<OperationFactoryViewModel> readonlySearchItems;
        private BackgroundWorker searchWorker;

        /// <summary>
        /// A snapshot taken from the viewer's field list at construction. Preview copies come from
        /// this list, not from the live one.
        /// </summary>
        private List<Field> originalField;

        private OperationSelectorViewModel selector;
        private VariableListViewModel variableList = new VariableListViewModel();
        #endregion

        #region properties
        public static readonly PropertyPath CurrentOperationPath = new PropertyPath( "CurrentOperation" );
        public ReadOnlyObservableCollection<EnhancementOpViewModel> Operations
        {
            get { return this.readonlyOperations; }
        }
        public OperationSelectorViewModel Selector
        {
            get { return this.selector; }
            private set { this.selector = value;}
        }
        public FieldViewerViewModel ViewSource
        {
            get { return this.viewSource; }
            private set { this.viewSource = value; }
        }
        public EnhancementOpViewModel CurrentOperation
        {
            get { return this.currentOperation; }
            set
            {
                if( this.currentOperation != value )
                {
                    // Choosing an operation not yet in the list adds it, and CollectionChanged
                    // then adds its Operation to the recipe.
                    if( value != null && !this.operations.Contains( value ) )
                        this.operations.Add( value );

                    var prev = this.currentOperation;
                    this.currentOperation = value;

                    if( this.currentOperation != null )
                        this.currentOperation.VariableList = this.VariableList;

                    this.OnPropertyChanged( CurrentOperationKey );

                    // 이전 operation의 VariableList를 비워서 이전 operation view가
                    // VariableList에 대해 아무 동작도 하지 못하도록 조작한다.
                    if( prev != null )
                        prev.VariableList = new VariableListViewModel();
                }
            }
        }
        public string SearchTerms
        {
            get { return this.searchTerms; }
            set
            {
                if( this.searchTerms != value )
                {
                    this.searchTerms = value;
                    this.OnPropertyChanged( SearchTermsKey );

                    // A running search is cancelled rather than restarted here. RunWorkerCompleted
                    // sees Cancelled and calls startSearch, which reads the newest SearchTerms, so
                    // quick typing ends with one search for the last value.
                    if( this.searchWorker.IsBusy )
                        this.searchWorker.CancelAsync();
                    else
                        this.startSearch();
                }
            }
        }
        public ReadOnlyObservableCollection<OperationFactoryViewModel> SearchItems
        {
            get { return this.readonlySearchItems; }
        }
        public VariableListViewModel VariableList
        {
            get { return this.variableList; }
            private set
            {
                if( this.variableList != value )
                {
                    this.variableList = value;
                    this.OnPropertyChanged( VariableListKey );
                }
            }
        }
        public RelayCommand PreviewCommand
        {
            get;
            private set;
        }
        #endregion

        #region constructor
        public EnhancementRecipeEditorViewModel( EnhancementRecipe recipe, OperationSelectorViewModel selector, FieldViewerViewModel viewSource )
        {
            this.recipe = recipe;

            this.operations = new ObservableCollection<EnhancementOpViewModel>();
            this.readonlyOperations = new ReadOnlyObservableCollection<EnhancementOpViewModel>( this.operations );

            this.operations.CollectionChanged += new NotifyCollectionChangedEventHandler( operations_CollectionChanged );

            this.searchItems = new ObservableCollection<OperationFactoryViewModel>();
            this.readonlySearchItems = new ReadOnlyObservableCollection<OperationFactoryViewModel>( this.searchItems );
            
            this.Selector = selector;
            this.ViewSource = viewSource;

            // Must run after ViewSource is assigned, since it reads ViewSource.FieldSource.
            this.originalField = this.ViewSource.FieldSource.List.Fields.Select( f => f.Crop( ZTRange.Infinite, false ) ).ToList();

            this.searchWorker = new BackgroundWorker();
            this.searchWorker.WorkerSupportsCancellation = true;
            this.searchWorker.WorkerReportsProgress = true;
            this.searchWorker.DoWork += new DoWorkEventHandler( searchWorker_DoWork );
            this.searchWorker.ProgressChanged += new ProgressChangedEventHandler( searchWorker_ProgressChanged );
            this.searchWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler( searchWorker_RunWorkerCompleted );

            // The shared variable list starts with one empty-string entry.
            this.variableList.Add( string.Empty );

            this.PreviewCommand = new RelayCommand( this.preview );
        }
        #endregion

        #region methods
        private void preview()
        {
            // Each preview works on fresh copies, so repeated previews start from the same
            // snapshot.
            var copiedField = this.originalField.Select( f => f.Crop( ZTRange.Infinite, true ) ).ToList();

            var jobController = new ProgressJobController();
            GlobalOperations.CreateAndLinkProgressDialog(jobController,copiedField.Count,1, "Applying  Enhancement");
            // Applies the recipe through SVModule.ApplyByOwner with a DummyJobController and a
            // fresh CancelEventArgs; the progress dialog is linked to jobController instead.
            SVModule.ApplyByOwner( recipe, false, new DummyJobController(), new CancelEventArgs() );

            ViewSource.FieldSource.NotifyListChanged();
            System.Windows.Forms.Form f = new MainGUI.Views.Imaging.RecognitionFrame { FList = new FieldList( copiedField ) };
            // ShowDialog blocks until the window closes, so the copies are removed from their
            // Owner only after the user has finished viewing them.
            f.ShowDialog();

            foreach( Field field in copiedField )
                field.Owner.Remove( field );
        }
        public void AddOperation( EnhancementOpViewModel add )
        {
            if( !this.operations.Contains( add ) )
            {
                // operations_CollectionChanged adds the operation to the recipe.
                this.operations.Add( add );
            }
        }

        public void RemoveOperation( EnhancementOpViewModel remove )
        {
            if( this.operations.Contains( remove ) )
            {
                this.operations.Remove( remove );
                this.recipe.RemoveOp( remove.Operation );
            }
        }

        /// <summary>
        /// Handles every change to operations, including additions from AddOperation and
        /// CurrentOperation, and keeps the recipe's op list matching the view-model list.
        /// </summary>
        private void operations_CollectionChanged( object sender, NotifyCollectionChangedEventArgs e )
        {
            if( e.NewItems != null )
            {
                foreach( EnhancementOpViewModel item in e.NewItems )
                    this.recipe.AddOp( item.Operation );
            }

            if( e.OldItems != null )
            {
                foreach( EnhancementOpViewModel item in e.OldItems )
                    this.recipe.RemoveOp( item.Operation );
            }
                
        }

        /// <summary>
        /// Clears old results before starting, so SearchItems only ever holds matches for the
        /// current run. The flattened selector list is passed as the worker argument.
        /// </summary>
        private void startSearch()
        {
            // the startSearch() redundancy must be there
            // for it serves as an entry which is irrelevant to the sender param of the handler

            this.isSearching = true;
            this.searchItems.Clear();
            this.searchWorker.RunWorkerAsync( this.Selector.Flatten() );
        }

        private void searchWorker_RunWorkerCompleted( object sender, RunWorkerCompletedEventArgs e )
        {
            if( e.Cancelled )
                this.startSearch();
        }

        /// <summary>
        /// This fires on the thread that started the worker, so searchItems is only changed there,
        /// not from DoWork.
        /// </summary>
        private void searchWorker_ProgressChanged( object sender, ProgressChangedEventArgs e )
        {
            this.searchItems.Add( e.UserState as OperationFactoryViewModel );
        }

        private void searchWorker_DoWork( object sender, DoWorkEventArgs e )
        {
            // Runs on the worker thread and reads SearchTerms directly, which is how a restarted
            // search picks up the latest text. An empty term reports nothing and leaves
            // SearchItems empty.
            string term = this.SearchTerms.ToLower();

            if( !string.IsNullOrEmpty( term ) )
            {
                var l = e.Argument as List<OperationFactoryViewModel>;

                foreach( var item in l )
                {
                    if( this.isSearch( item, term ) )
                        this.searchWorker.ReportProgress( 0, item );

                    // Cancellation is checked after each item, so at most one further match is
                    // reported after CancelAsync.
                    if( this.searchWorker.CancellationPending )
                        break;
                }
            }

            // Marking the result as cancelled is what makes RunWorkerCompleted restart the search.
            e.Cancel = this.searchWorker.CancellationPending;
            this.isSearching = false;
        }
        
        /// <summary>
        /// A case-insensitive substring test on four properties: the term "blu" matches a Name of
        /// "Blur", and any one matching property is enough.
        /// </summary>
        private bool isSearch( OperationFactoryViewModel factory, string term )
        {
            return factory.BaseName.ToLower().Contains( term )
                || factory.Name.ToLower().Contains( term )
                || factory.Group.ToLower().Contains( term )
                || factory.Category.ToLower().Contains( term );
        }
        #endregion
    }
}
