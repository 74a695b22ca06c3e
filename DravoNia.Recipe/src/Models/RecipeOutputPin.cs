/*
 * Serializable description of one recipe output: name, internal key, pin type and evaluation time,
 * plus a DependencyChanged event raised by NotifyDepedendcies. It mirrors the input pin without an
 * external key, and can be built directly or from an input pin.
 */
using System;
using DravoNia.Recipe.Interface;

#pragma warning disable 1591
namespace DravoNia.Recipe.Models
{
    [Serializable]
    public class RecipeOutputPin : IRecipeOutputPin
    {
        private const int CURRENT_VERSION = 0;

        #region Serialized fields
        private string name;
        private Guid id;
        private Guid dependencyKey;
        private Evaluation evaluation;
        private RecipePinType pinType;
        private int serializedVersion;
        #endregion

        #region Properties
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public Guid InternalKey
        {
            get { return id; }
            set { id = value; }
        }

        public Evaluation Evaluation
        {
            get { return evaluation; }
            private set { evaluation = value; }
        }

        public RecipePinType PinType
        {
            get { return pinType; }
            set { pinType = value; }
        }
        #endregion

        /// <summary>
        /// Evaluation defaults to Evaluation.None and cannot be changed after construction.
        /// </summary>
        public RecipeOutputPin( Guid key, RecipePinType type, string name, Evaluation evaluationTime = Evaluation.None )
        {
            InternalKey = key;
            PinType = type;
            Name = name;
            Evaluation = evaluationTime;
        }
        /// <summary>
        /// Takes the key, type, name and evaluation of an input pin, giving an output with the same
        /// identity.
        /// </summary>
        public RecipeOutputPin(RecipeInputPin clone)
        {
            InternalKey = clone.InternalKey;
            PinType = clone.PinType;
            Name = clone.Name;
            Evaluation = clone.Evaluation;
        }
        public event EventHandler DependencyChanged;
        public void NotifyDepedendcies()
        {
            // Skipping the call when nothing subscribed avoids a NullReferenceException.
            if ( DependencyChanged != null )
                DependencyChanged( this, EventArgs.Empty );
        }

        public void Update( RecipeInputPin changed )
        {
        }

        public override string ToString()
        {
            // Same format as the input pin, e.g. "Mask: Key: <guid> Type: <type>".
            return string.Format("{0}: Key: {1} Type: {2}", Name, InternalKey, PinType);
        }
    }
}
#pragma warning restore 1591
