using System;
using System.Collections.Generic;
using System.Linq;
using DravoNia.Utility;

namespace DravoNia.Recipe
{
    /// <summary>
    /// Stores data across multiple recipes.
    /// </summary>
    public class RecipeVariableStore
    {
        /// <summary>
        /// Keyed by name plus a (t, z) pair, so the same name can hold a separate value for each
        /// time and z position.
        /// </summary>
        protected Dictionary<Tuple<string, Tuple<int, int>>, object> variableTable;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public RecipeVariableStore()
        {
            variableTable = new Dictionary<Tuple<string, Tuple<int, int>>, object>();
        }

        /// <summary>
        /// Copy constructor. Clones every cloneable value and shallow copies the others.
        /// </summary>
        /// <param name="copy">Store to copy.</param>
        public RecipeVariableStore(RecipeVariableStore copy)
        {
            // deep copy the variable table
            variableTable = new Dictionary<Tuple<string, Tuple<int, int>>, object>();
            foreach (KeyValuePair<Tuple<string, Tuple<int, int>>, object> entry in copy.variableTable)
            {
                // Values that are not ICloneable end up shared with the source store, so changing
                // one affects both stores.
                ICloneable c = entry.Value as ICloneable;
                if (c != null)
                {
                    variableTable.Add(entry.Key, c.Clone());
                }
                else
                {
                    variableTable.Add(entry.Key, entry.Value);
                    LogMessenger.Default.Debug("Shallow copying a variable");
                }

            }
        }

        /// <summary>
        /// Returns the value of a variable with the given name.
        /// </summary>
        /// <param name="variableName">Name of the variable to return.</param>
        /// <returns>Value of the variable. null if the variable does not exist.</returns>
        public object GetVariable(string variableName, int t = 0, int z = 0)
        {
            // Tuples compare by value, so a newly built key finds an entry stored with the same
            // name, t and z.
            Tuple<string, Tuple<int, int>> key = new Tuple<string, Tuple<int, int>>(variableName, new Tuple<int, int>(t, z));

            object variable = null;
            if (variableTable.ContainsKey(key))
            {
                variable = variableTable[key];
            }
            return variable;
        }

        /// <summary>
        /// Returns true if a variable with the given name exists.
        /// </summary>
        /// <param name="variableName">Name of the variable to look for.</param>
        /// <returns></returns>
        public bool HasVariable(string variableName, int t = 0, int z = 0)
        {
            // A variable assigned null counts as absent here, even though its key stays in the
            // table.
            return GetVariable(variableName, t, z) != null;
        }

        /// <summary>
        /// Assigns a value to a variable.
        /// </summary>
        /// <param name="variableName">Name of the variable to assign.</param>
        /// <param name="variable">Value of the variable.</param>
        public void AssignVariable(string variableName, object variable, int t = 0, int z = 0)
        {
            Tuple<string, Tuple<int, int>> key = new Tuple<string, Tuple<int, int>>(variableName, new Tuple<int, int>(t, z));

            // The indexer adds or overwrites, so assigning twice keeps only the latest value.
            variableTable[key] = variable;
        }

        /// <summary>
        /// Returns a list of all variable names.
        /// </summary>
        public List<string> GetVariableNames()
        {
            // A name stored at several (t, z) positions is listed once, and the list order is not
            // guaranteed.
            var nameSet = new HashSet<string>();
            foreach (var key in variableTable.Keys)
            {
                if (!nameSet.Contains(key.Item1))
                {
                    nameSet.Add(key.Item1);
                }
            }
            return nameSet.ToList();
        }

    }
}
