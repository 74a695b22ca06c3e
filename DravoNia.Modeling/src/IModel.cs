using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Security.Cryptography;

namespace DravoNia.Modeling
{
    #region Enumerations

    /// <summary>
    /// Flags, so a pin can be both input and output by combining the values.
    /// </summary>
    [Flags]
    public enum OperatorPinTypes
    {
        Undeclared = 0,
        Input = 0x01,
        Output = 0x02,
    }

    public enum OperatorPinDegree
    {
        One,
        ZeroOrMore,
        OneOrMore,
        ZeroOrOne,
        Tuple,
    }

    /// <summary>
    /// How an incoming model whose ID clashes with a stored one is handled; Query hands the choice
    /// to a ModelDuplicatePolicyQuery.
    /// </summary>
    public enum DuplicatePolicy
    {
        Change,
        Substitute,
        Replace,
        Skip,
        Throw,
        Query,
    }

    public enum ResultType
    {
        /// <summary>
        /// For each of these, Action.HasDependency, HasUpdated and HasImported match the Guid
        /// against a model's ID.
        /// </summary>
        Dependency,    // results value is Guid
        Update,        // results value is Guid
        Import,        // results value is Guid
    }

    public enum AliasRestriction
    {
        NoRestriction,
        TAliasOnly,
        ZAliasOnly,
        NoAliasing,
        Allow,
        Exclude,
        Immutable,
        Unsupported,
        None = NoRestriction,
    }

    #endregion

    #region IModel

    /// <summary>
    /// Holds models and operators, runs operators and records each run as an Action.
    /// </summary>
    public interface IModelManager : IDisposable
    {
        event EventHandler<ObjectsEventArgs> ObjectsRegistered;
        event EventHandler<ObjectsEventArgs> ObjectsUpdated;
        event EventHandler<ObjectsEventArgs> ObjectsRemoved;

        // general
        string Name { get; set; }
        /// <summary>
        /// Callers should check this before using the manager.
        /// </summary>
        bool IsReady { get; }

        IResourceManager DefaultResourceManager { get; }

        IResourceManager GetResourceManager(Type managedType);
        
        /// <summary>
        /// Returns the registration details for the type.
        /// </summary>
        TypeInfo Register(Type type);

        void Register(IOperator op);
        void Register(IOperator[] ops);
        IOperator GetOperator(Guid id);
        IOperator[] GetOperators(Guid[] ids);
        IList GetTypes();
        Array GetObjects(Type type);
        IEnumerable<T> GetObjects<T>() where T : IModel;
        IModel GetObject(Type type, Guid id);
        /// <summary>
        /// Looked up by type and ID, like GetObject.
        /// </summary>
        IModel GetFeatureObject(Type type, Guid id);
        bool Contains(IModel obj);
        /// <summary>
        /// Removes the input objects from the model manager.
        /// </summary>
        /// <param name="obj">An object</param>
        /// <returns>The number of references of the input object stored in the model manager prior to removal.</returns>
        long Remove(IModel obj);

        long Remove(IEnumerable<IModel> objs);

        /// <summary>
        /// Imports an object into this manager
        /// </summary>
        /// <param name="obj">The object to import</param>
        void Import(IModel obj);

        void ImportAll(IModel[] models);

        void Update(IModel obj);

        void Invoke(IOperator op, IDictionary operands);

        /// <summary>
        /// Begins the generation of a new action
        /// </summary>
        Action BeginAction(IOperator op, IDictionary operands);
        
        /// <summary>
        /// Finish the generation of a new action and adds it to the history if operands indicate a change
        /// </summary>
        void EndAction(Action action, IDictionary operands);
    }

    public interface IModel
    {
        #region Properties

        IModelManager Owner { get; set; }

        event EventHandler ObjectUpdated;

        Action Source { get; set; }

        /// <summary>
        /// Gets or sets the IModelManager-unique identifier for this object.
        /// </summary>
        Guid ID { get; set; }

        /// <summary>
        /// Read only, unlike ID, so it can keep an identity the object had before its ID changed.
        /// </summary>
        Guid OriginalID { get; }

        /// <summary>
        /// Gets or sets the display name of this object.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Gets or sets the licensing identifier of this object.
        /// </summary>
        string LicenseID { get; set; }

        /// <summary>
        /// Gets or sets the compilation version on which this object is based.
        /// </summary>
        Version VersionCreated { get; set; }

        /// <summary>
        /// Gets the latest compilation version for which this object may have been modified.
        /// </summary>
        Version VersionLastModified { get; set; }

        bool Modified { get; set; }

        /// <summary>
        /// Free-form per-object data.
        /// </summary>
        IDictionary Tags { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Update the model with the interpolated results.
        /// </summary>
        /// <param name="result">The results of an interpolation.</param>
        void Update(Result result);

        #endregion
    }

    public interface IModelCollection : IModel
    {
        #region Properties

        IList Collection { get; }

        #endregion
    }

    /// <summary>
    /// Gives a model a version as text alongside its Version values.
    /// </summary>
    public interface IVersionedModel
    {
        #region Properties

        string VersionString { get; set; }

        #endregion
    }

    #endregion
}
