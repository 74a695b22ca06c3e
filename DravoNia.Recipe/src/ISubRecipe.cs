using System.CodeDom.Compiler;

using DravoNia.Modeling;

namespace DravoNia.Recipe
{
    /// <summary>
    /// Defines the interface to interact with a subrecipe contained in a recipe.
    /// 
    /// This interface is implemented by a Model and thus enforces that it be serializable.
    /// 
    /// This interface is also used to lock the recipe. When locked you cannot change
    /// any property of the model.
    /// </summary>
    public interface ISubRecipe
    {
        IModel ParentRecipe { get; set;}
        /// <summary>
        /// Read-only here; implementers decide what makes a subrecipe active.
        /// </summary>
        bool IsActive { get;}
        bool Parameterized { get; set;}
        /// <summary>
        /// Returns ISubRecipe rather than object, so callers need no cast.
        /// </summary>
        ISubRecipe Clone();
    }

}
