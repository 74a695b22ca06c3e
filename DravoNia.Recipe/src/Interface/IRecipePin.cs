using System;

namespace DravoNia.Recipe.Interface
{
    /// <summary>
    /// Connection point between steps; InternalKey is its identity within the recipe.
    /// </summary>
    public interface IRecipePin
    {
        /// <summary>
        /// The connection key that uniquely identifies an input pin with its connected output pin.
        /// This is the unique identity in the recipe 
        /// </summary>
        Guid InternalKey { get; }

        /// <summary>
        /// After any external key change -- the pin would raise this event
        /// </summary>
        event EventHandler DependencyChanged;

        /// <summary>
        /// Defined when the pin could be evaluated
        /// </summary>
        Evaluation Evaluation { get; }

        /// <summary>
        /// For recognizing the recipe input pin in the GUI
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Call this after the effective input pin changed,
        /// Raise the DependencyChanged Event. The Depedency is refer to mean the logical dependency in the recipe.
        /// </summary>        

        void NotifyDepedendcies();
        /// <summary>
        /// For internal protocol communication
        /// </summary>
        RecipePinType PinType { get; }
    }
}
