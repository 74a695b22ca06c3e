using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DravoNia.Utility;

namespace ValbeVio.SVEnhancement.ViewModels
{
    /// <summary>
    /// A ViewModel that contains a collection of variable names
    /// </summary>
    public class VariableListViewModel:ViewModelBase
    {
        /// <summary>
        /// Key for the variables
        /// </summary>
        public const string VariablesKey = "Variables";
        /// <summary>
        /// contains variables as an observable collection
        /// </summary>
        ObservableCollection<string> variables;
        /// <summary>
        /// contains readonlyVariables observable collection
        /// </summary>
        ReadOnlyObservableCollection<string> readonlyVariables;
        /// <summary>
        /// read-only property for the ObservableCollections
        /// </summary>
        public ReadOnlyObservableCollection<string> Variables
        {
            get
            {
                return readonlyVariables;
            }
        }
        /// <summary>
        /// Constructor for the VariableListViewmodel
        /// </summary>
        public VariableListViewModel()
        {
            variables = new ObservableCollection<string>();
            readonlyVariables = new ReadOnlyObservableCollection<string>(variables);
        }
        /// <summary>
        /// Takes in a string as variable name
        /// </summary>
        /// <param name="variableName"></param>
        public void Add(string variableName)
        {
            // Duplicates are ignored, so each name appears at most once.
            if (!Contains(variableName))
                variables.Add(variableName);
        }
        /// <summary>
        /// adds new variable names by iterating
        /// </summary>
        /// <param name="addedNames"></param>
        public void Add(params string[] addedNames)
        {
            foreach (var n in addedNames)
                Add(n);
        }
        /// <summary>
        /// removes remove from variables
        /// </summary>
        /// <param name="remove"></param>
        public void Remove(string remove)
        {
            // Removing a name that is absent does nothing.
            variables.Remove(remove);
        }
        /// <summary>
        /// removes variables from variables
        /// </summary>
        /// <param name="removed"></param>
        public void Remove(params string[] removed)
        {
            foreach (var n in removed)
                variables.Remove(n);
        }
        /// <summary>
        /// clears the observable collection made up of variables
        /// </summary>
        public void Clear()
        {
            variables.Clear();
        }
        /// <summary>
        /// checks if the variableName exists in variables
        /// </summary>
        /// <param name="variableName"></param>
        /// <returns></returns>
        public bool Contains(string variableName)
        {
            return variables.Contains(variableName);
        }
        /// <summary>
        /// returns a string array
        /// </summary>
        /// <returns></returns>
        public string[] ToArray()
        {
            // Returns a copy; changing the array does not change the list.
            return variables.ToArray();
        }
    }
}
