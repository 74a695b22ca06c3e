using System;
using System.Windows;
using System.Windows.Media;
using DravoNia.Utility;
using Color = System.Windows.Media.Color;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using DravoNia.Modeling;
using DravoNia.Imaging;
using System.Collections;
using DravoNia.Utility.Values;
using DravoNia.Recipe.Interface;

namespace DravoNia.Recipe
{
    public enum OperandFunction
    {
        None,
        Unkown,
        Abs,
        LogE,
        Log2,
        Log10,
        Min,
        Max,
        Mean,
        Sum,
        DifferenceA,
        DifferenceB,
        AbsDifference,
        Contrast,
        Product,
        RatioA,
        RatioB,

        // Functions the measurement module (005) names that have no member above.
        Identity,
        Sqr,
        Exp,
        Pow,
        Gt,
        Ge,
        Lt,
        Le,
        And,
        Or,
        Nand,

        // Other names 005 uses for the functions above.
        Null = None,
        Pass = Identity,
        OnePass = Identity,
        Add = Sum,
        Multiply = Product,
        Divide = RatioA,
        RevDivide = RatioB,
        ReverseDivide = RatioB,
        InverseDivide = RatioB,
        Subtract = DifferenceA,
        RevSubtract = DifferenceB,
        ReverseSubtract = DifferenceB,
        AbsSubtract = AbsDifference,
        SelectMax = Max,
        SelectMin = Min,
        AverageOfTwo = Mean,
        Ln = LogE,
        Log = LogE,
    }

    public enum RecipeApplyStatus
    {
        Ok,
        Error,
        NotApplied,
        Cancelled,

        // The name 005, 010 and 020 use for Ok.
        Success = Ok
    }

    //---------------------------------------------------

    public interface IParameterizable
    {
        IDictionary UserParametizedValues();
    }

    /// <summary>
    /// Provide and (optionally) runtime enable for ITemplateRecipes that prevent the
    /// underlying recipe from updating when it runs.  
    /// </summary>
    public interface ITemplateRecipe : IRecipe, IModel, ICloneable
    {
        /// <summary>
        /// Is the template really learning? Used to mask the templateRecipe from
        /// learning events, not suppressed by default so dynamically created templates work
        /// </summary>
        bool TemplateEnabled { get; set; }
        /// <summary>
        /// Will the recipe pathway track/disallow the user from EtoE learning the template?
        /// </summary>
        bool TemplateCanBeDisabledByUser { get; set; }
        /// <summary>
        /// Will recipe pathway let user duplicate this recipe, usually set by init()
        /// </summary>
        bool TemplateCanBeDuplicatedByUser { get; set; }
        /// <summary>
        /// Will this template ever support parameter floating on a high level (visible) basis.  
        /// 
        /// Public as classes may be instantiated from dll and need to communicate to main Dravonia.exe program
        /// </summary>
        bool TemplateCanSelectParamFloating { get; }
    }

    //----------------------------------

    /// <summary>
    /// <p>Objects that are part of the ObjectModel data structure require
    /// the implementation of this interface. Basically all the classes in
    /// the model package need this interface.</p>
    /// <p>Operands should implement IRecipeStore instead.</p>
    /// </summary>
    public interface IRecipe : IModel, ICloneable
    {
        /// <summary>
        /// Returns true if executing the recipe results in the creation of new objects.
        /// </summary>
        bool CreatesObjects { get; }

        IList UserParametizedOp { get; set; }
        bool IsParameterized { get; }
        /// <summary>
        /// Control whether Params are visible or hidden
        /// </summary>
        ParameterVisibility Visibility { get; set; }

        /// <summary>
        /// Control whether Params are visible or hidden
        /// </summary>
        bool FloatUpParams { get; set; }

        /// <summary>
        /// Show a CustomAnnotation.  This can be overridden for templateRecipes
        /// </summary>
        string CustomAnnotation { get; set; }

        string ApplicationName { get; set; }

        /// <summary>
        /// Returns true if the recipe has been saved to disk and does not directed
        /// dumplicate the data on disk.
        /// </summary>
        bool Saved { get; }

        bool Modified { get; set; }

        IEnumerable<IRecipeInputPin> Input { get; }

        IEnumerable<IRecipeOutputPin> Output { get; }
    }


    //////////////////////////////////////////////////////

    /// <summary>
    /// Models a list of zero or more recipies.
    /// </summary>
    public interface IRecipeCollection : IRecipe, IRevertible
    {
        /// <summary>
        /// Get or set whether or not to apply incrementally this RecipeSet.
        /// If applied incrementally then recipe will be applied to each
        /// object in turn.  If not incrementally each object will be
        /// sent as an argument to each recipe contained.
        /// </summary>
        bool ApplyIncrementally { get; set; }

        /// <summary>
        /// Get or set whether or not to dont require fields to be found for
        /// this recipe's execution.  If dont require is true and no fields
        /// are found then the recipe will still execute with no fields.
        /// </summary>
        bool DontRequireFields { get; set; }

        /// <summary>
        /// Returns all recipes contained in this node.
        /// </summary>
        IRecipe[] SubRecipes { get; }

        /// <summary>
        /// Adds a new recipe to the collection.
        /// </summary>
        /// <param name="recipe">Recipe to add.</param>
        void Add(IRecipe recipe);

        /// <summary>
        /// Removes a recipe from the collection.
        /// </summary>
        /// <param name="recipe">Recipe to remove.</param>
        void Remove(IRecipe recipe);

        /// <summary>
        /// Replaces a recipe in the collection with another. 
        /// </summary>
        /// <param name="removed">Recipe to replace.</param>
        /// <param name="replacement">Recipe to replace with.</param>
        void Replace(IRecipe removed, IRecipe replacement);

        /// <summary>
        /// Removes all recipes from the collection.
        /// </summary>
        void Clear();

        /// <summary>
        /// Returns true if the collection contains the given recipe.
        /// </summary>
        /// <param name="recipe">Recipe to query for.</param>
        /// <returns>True if the collection contains the recipe. False otherwise.</returns>
        bool Contains(IRecipe recipe);

        /// <summary>
        /// Returns an array containing the recipe and all its children.
        /// </summary>
        /// <returns>Array of recipes.</returns> 
        IRecipe[] Flatten();
    }

    /// <summary>
    /// Controls whether recipes were generated from a runtime system/learned by the user.
    /// </summary>
    public enum RecipeGeneratedType
    {
        // factory - old default
        Factory,
        // user updated/copied from an existing recipe, default for now as there are 
        // existing recipes in the workflow system that need to be overwritten
        UserUpdated,
        // user created
        UserCreated,
        None,
        Cad,
        Region,
        FactoryRecipe,
        UpdateRecipe,
        Rencent,
        Super,
        MANUAL,
        FROM_WIZARD
    }

    public interface IUpdatableRecipe : IRecipe, IModel, ICloneable
    {
        /// <summary>
        /// Property to determine if the recipe needs "learning", before it can run.
        /// </summary>
        bool IsUpdateable { get; set; }

        /// <summary>
        /// Property to determine if the recipe was created from the Snapshot Wizard learning process. It
        /// is now used to determine if a project should bring up the snapshot wizard at project creation or 
        /// switchable SWD/SID update time.  Eg. used by client programs, like recipe driven inspection projects.
        /// 
        /// If a user changes a recipe (with factory parameters fixed) into a learnable recipe (ie. by setting it
        /// to be converted to a template recipe, and setting learnable to true), the recipe still does not get 
        /// the "wizard" treatment as it was not created initially with the wizard.  The wizard should set this 
        /// flag for recipe objects.
        /// </summary>
        bool WizardCreatedRecipe { get; set; }

        /// <summary>
        /// Property to hold the learning field set, this allows a recipe to keep track of the field it need to 
        /// learn on.  But may be cleared by client program at some times to reduce projectData serialized size.
        /// Note: these fields may contain significant amount of data (pixel data).
        /// </summary>
        FieldList LearningSet { get; set; }

        /// <summary>
        /// Property to hold the serialized Uri for the field set to learn.  This is an alternative to LearningSet,
        /// so that pixel data isnt saved, it should be used to hold the uri to locate the field crafted at 
        /// wizard construction time.
        /// </summary>
        string SerializedUri { get; set; }

        /// <summary>
        /// Set the learning process to not create default ops
        /// </summary>
        bool UpdateFromScratch { get; set; }

        void ClearDataIfRequired();
    }

}
