/*
 * Abstract base for recipes: it keeps a transient variable store shared by reference between
 * copies, declares the members each concrete recipe must supply, and writes the header lines of a
 * tab-delimited export. Clone makes a fresh instance of the runtime type and carries over only the
 * variable store; any other state comes from the default constructor.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;

using DravoNia.Imaging;
using DravoNia.Modeling;
using DravoNia.Recipe.Interface;
using DravoNia.Recipe.Models;
using DravoNia.Utility.Values;


namespace DravoNia.Recipe
{
    [Serializable]
    public abstract class RecipeBase : ModelBase, IExportableRecipe
    {

        /// <summary>
        /// Placed between each exported value and its trailing semicolon comment.
        /// </summary>
        public static string DELIMITER = "\t";
        public static string COMMENT_CHAR = ";";

        [NonSerialized]
        protected RecipeVariableStore variableStore;

        public RecipeBase()
        {
        }

        public RecipeBase( RecipeBase other ) : base( other )
        {
            // Shares the other recipe's store rather than copying it.
            variableStore = other.variableStore;
        }

        public abstract bool CreatesObjects { get; }

        public abstract IList UserParametizedOp { get; set; }
        public abstract bool IsParameterized { get; }

        public abstract bool FloatUpParams { get; set; }

        public RecipeVariableStore TransientVariableStore
        {
            get { return variableStore; }
            set { variableStore = value; }
        }

        public abstract string CustomAnnotation { get; set; }

        public abstract string ApplicationName { get; set; }

        public virtual ParameterVisibility Visibility { get { return ParameterVisibility.All; }
                                                        set { throw new NotImplementedException(); } }

        public virtual void CopyFrom( RecipeBase revertRecipe )
        {
        }

        #region IRecipe Members
        bool IRecipe.Saved { get { return base.Saved; } }

        /// <summary>
        /// Both pin lists are empty for a base recipe; a new read-only wrapper is made on each
        /// read.
        /// </summary>
        public virtual IEnumerable<IRecipeInputPin> Input { get { return new ReadOnlyCollection<RecipeInputPin>( new List<RecipeInputPin>() ); } }
        public virtual IEnumerable<IRecipeOutputPin> Output { get { return new ReadOnlyCollection<RecipeOutputPin>( new List<RecipeOutputPin>() ); } }
        #endregion

        #region ICloneable Members

        object ICloneable.Clone()
        {
            return Clone();
        }

        public virtual RecipeBase Clone()
        {
            // The runtime type needs a public parameterless constructor, or Activator throws
            // MissingMethodException.
            RecipeBase clone = Activator.CreateInstance( this.GetType() ) as RecipeBase;
            clone.variableStore = variableStore;
            return clone;
        }

        #endregion

        public virtual string ToExportString()
        {
            StringBuilder toReturn = new StringBuilder();

            toReturn.Append(Name);
            toReturn.AppendLine(DELIMITER + COMMENT_CHAR + "Procedure Name");

            // Inherited ModelAttribute instances count too; its Name is used only when exactly one
            // is found.
            object[] objs = this.GetType().GetCustomAttributes(typeof(ModelAttribute), true);

            string modelName = (objs.Length == 1) ? ((ModelAttribute)objs[0]).Name : null;

            // Falls back to the class name, so a recipe named Blur of class BlurRecipe without an
            // attribute exports "Blur\t;Procedure Name" and "BlurRecipe\t;Procedure Type" lines.
            if (string.IsNullOrEmpty(modelName))
                modelName = this.GetType().Name;

            toReturn.Append(modelName);
            toReturn.AppendLine(DELIMITER + COMMENT_CHAR + "Procedure Type");

            return toReturn.ToString();
        }
    }
}
