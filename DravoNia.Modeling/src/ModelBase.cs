using System;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Diagnostics;
using System.Reflection;
using System.Linq;

namespace DravoNia.Modeling {
  /// <summary>
  /// A description of an attribute change.
  /// </summary>
  public class AttributeChange {
    public string Name;
    public object Removed;
    public object Added;

    public AttributeChange(string name, object removed, object added) {
      Name = name;
      Removed = removed;
      Added = added;
    }
  }

  /// <summary>
  /// A basis for all modeled object, with support for tagging.
  /// ModelBase is a named object. A preferred way to implement
  /// descendants of ModelBase in XML-serializable way is to
  /// declare readable and writable properties public and mark
  /// them with [ModelProperty(Readable=true, Writable=true)] and
  /// [XmlAttribute] or [XmlElement] attributes. In this way
  /// properties remain visible and editable in MC and can
  /// be serialized into XML.
  /// </summary>
  [Serializable]
  public abstract class ModelBase : IModel, INotifyPropertyChanged {
    /// <summary>
    /// Property name to be used in property change notifications when the
    /// Name attribute changes.
    /// </summary>
    public const string NameKey = "Name";

    /// <summary>
    /// Controls whether or not the ModelBase.ToString() prepends the
    /// model type name to the model name.
    /// </summary>
    /// <remarks>
    /// Defaults to true.
    /// </remarks>
    public static bool AddTypePrefixToName = true;

    /// <summary>
    /// Model manager owning this model, non-serializable.
    /// </summary>
    [NonSerialized]
    protected IModelManager owner;
    /// <summary>
    /// Source of the model if the model is created by an action.
    /// </summary>
    [OptionalField()]
    protected Action source;

    /// <summary>
    /// Not serialized; after deserialization it is set from the deserialized ID.
    /// </summary>
    [NonSerialized]
    Guid originalID = Guid.Empty;
    /// <summary>
    /// Model identifier.
    /// </summary>
    protected Guid id = Guid.Empty;
    /// <summary>
    /// Object name.
    /// </summary>
    protected string name = "";
    /// <summary>
    /// Serialized data of serializable tags.
    /// </summary>
    protected Hashtable serializedData;
    /// <summary>
    /// Hash of non-serializable transient data.
    /// </summary>
    [NonSerialized]
    protected Hashtable nonserializedData;
    /// <summary>
    /// Hash of tags.
    /// </summary>
    [NonSerialized]
    protected Hashtable tags;
    /// <summary>
    /// Hash of transient tags.
    /// </summary>
    [NonSerialized]
    protected Hashtable transientTags;

    /// <summary>
    /// Changes of the latest update.
    /// </summary>
    [NonSerialized]
    protected IList deltas;

    [field: NonSerialized]
    public event EventHandler ObjectUpdated;

    /// <summary>
    /// Occurs when a property value changes. 
    /// </summary>
    [field: NonSerialized]
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Owning IModelManager, or null.
    /// </summary>
    [XmlIgnore()]
    public IModelManager Owner {
      [DebuggerStepThrough()]
      get { return owner; }
      [DebuggerStepThrough()]
      set {
        owner = value;
      }
    }

    /// <summary>
    /// Source Action creatin this object, or null.
    /// </summary>
    [XmlIgnore()]
    public Action Source {
      [DebuggerStepThrough()]
      get { return source; }
      [DebuggerStepThrough()]
      set { source = value; }
    }
    /// <summary>
    /// Model Identifier.
    /// </summary>
    public Guid ID {
      [DebuggerStepThrough()]
      get { return id; }
      [DebuggerStepThrough()]
      set { id = value; }
    }
    /// <summary>
    /// Name of this model. Cannot be null.
    /// </summary>
    [ModelProperty()]
    public virtual string Name {
      [DebuggerStepThrough()]
      get { return this.name; }
      [DebuggerStepThrough()]
      set {
        // Ordinal string comparison; assigning an equal name raises no PropertyChanged.
        if (value != name) {
          name = value;
          OnPropertyChanged(NameKey);
        }
      }
    }

    /// <summary>
    /// Hash of tags.
    /// </summary>
    [ModelProperty()]
    [XmlIgnore()]
    public virtual IDictionary Tags {
      [DebuggerStepThrough()]
      get {
        if (tags == null)
          tags = new Hashtable();
        return tags;
      }
    }

    /// <summary>
    /// Hash of transient tags.
    /// </summary>
    [ModelProperty()]
    [XmlIgnore()]
    public virtual IDictionary TransientTags {
      [DebuggerStepThrough()]
      get {
        if (transientTags == null)
          transientTags = new Hashtable();
        return transientTags;
      }
    }    

    /// <summary>
    /// Identifier of the original item, when this model is created as a copy.
    /// </summary>
    /// <remarks>
    /// Setting this value has no effect on the ID of the modeled object.
    /// </remarks>
    [ModelProperty()]
    public virtual Guid OriginalID {
      get {
        // A missing original ID is replaced by a new random GUID on first read, so repeated reads
        // return the same value.
        if (originalID == Guid.Empty)
          originalID = Guid.NewGuid();
        return originalID;
      }
      set {
        originalID = value;
      }
    }

    /// <summary>
    /// Version of MC the object was created in.
    /// </summary>
    [OptionalField()]
    protected Version verCreated = null;
    /// <summary>
    /// Version of MC which last modified the object.
    /// </summary>
    [OptionalField()]
    protected Version verModified = null;
    /// <summary>
    /// Identification of the license securing this object.
    /// </summary>
    [OptionalField()]
    protected string licenseID;
    /// <summary>
    /// Version of MC which created the object.
    /// </summary>
    [ModelProperty()]
    public virtual Version VersionCreated {
      get {
        if (verCreated == null) {
          // A missing product version property yields Version 0.0; a malformed one makes the
          // Version constructor throw.
          string prodVer = Utility.Runtime.GetGlobalProp("Product Version");
          verCreated =
            prodVer != null? new Version(prodVer) : new Version();
        }
        return verCreated;
      }
      [DebuggerStepThrough()]
      set {
        if (value != verCreated) {
          object removed = verCreated;
          verCreated = value;
          OnAttributeChanged("VersionCreated", removed, value);
        }
      }
    }
    /// <summary>
    /// Version of MC which last modified the object.
    /// </summary>
    [ModelProperty()]
    public virtual Version VersionLastModified {
      [DebuggerStepThrough()]
      get {
        if (verModified == null) {
          string prodVer = Utility.Runtime.GetGlobalProp("Product Version");
          verModified =
            prodVer != null? new Version(prodVer) : new Version();
        }
        return verModified;
      }
      [DebuggerStepThrough()]
      set {
        if (value != verModified) {
          object removed = verModified;
          verModified = value;
          OnAttributeChanged("VersionLastModified", removed, value);
        }
      }
    }
    /// <summary>
    /// Indicates whether the object is modified in memory compared to
    /// its representation in a model manager.
    /// </summary>
    [ModelProperty()]
    public bool Modified {
      [DebuggerStepThrough()]
      get { return modified; }
      [DebuggerStepThrough()]
      set {
        if (value == modified)
          return;
        modified = value;
        // Modified and Saved are kept as opposite values; setting one flips the other.
        saved = !value;
      }
    }
    /// <summary>
    /// Indicates whether the object is saved to a model manager.
    /// </summary>
    [ModelProperty()]
    public bool Saved {
      [DebuggerStepThrough()]
      get { return saved; }
      [DebuggerStepThrough()]
      set {
        if (value == saved)
          return;
        saved = value;
        // This mirrors the Modified setter, so both flags can be false only before either setter
        // has run.
        modified = !value;
      }
    }
    /// <summary>
    /// Indicates whether the object is read-only.
    /// </summary>
    [ModelProperty()]
    public bool ReadOnly {
      [DebuggerStepThrough()]
      get { return readOnly; }
      [DebuggerStepThrough()]
      set { readOnly = value; }
    }    
    /// <summary>
    /// Identification of a license used to cryptographically secure data in this object
    /// against tampering. The cryptographic algorithm is specific to the type. This property
    /// should be overriden by those objects requiring cryptographic security.
    /// </summary>
    [ModelProperty()]
    public virtual string LicenseID {
      [DebuggerStepThrough()]
      get { return this.licenseID; }
      [DebuggerStepThrough()]
      set {
        licenseID = value;
      }
    }
    /// <summary>
    /// Indicates whether the object is read-only.
    /// </summary>
    [OptionalField()]
    protected bool readOnly = false;
    /// <summary>
    /// Indicates whether this object has been modified relative to the
    /// model manager.
    /// </summary>
    [NonSerialized()]
    protected bool modified;
    /// <summary>
    /// Indicates whether the object is saved.
    /// </summary>
    [NonSerialized()]
    protected bool saved;

    /* Transient models */

    /// <summary>
    /// Models that are created during this model execution and that are
    /// deleted when model execution ends, or the overall run terminates.
    /// </summary>
    [XmlIgnore()]
    [ModelRelation(OneToMany = typeof(ModelBase))]
    public IList TransientModels {
      get {
        // The trailing tilde is part of the tag key; the list lives in the ordinary Tags table.
        if (!Tags.Contains("TransientModels~"))
          Tags["TransientModels~"] = new List<ModelBase>();
        return Tags["TransientModels~"] as IList;
      }
    }

    /// <summary>
    /// Initializes a new empty transient model.
    /// </summary>
    public ModelBase() { }

    /// <summary>
    /// Copy constructor: creates a model with the specified parameters.
    /// </summary>
    protected ModelBase(ModelBase other) {
      // The ID, tags and version stamps are not copied, so a copy starts with an empty ID and
      // fresh tag tables.
      owner = other.owner;
      source = other.source;
      name = other.name;
    }

    /// <summary>
    /// Before-serialization callback. For internal use only.
    /// </summary>
    [OnSerializing()]
    private void OnSerializingModelBase(StreamingContext context) {
      string prodVer = Utility.Runtime.GetGlobalProp("Product Version");
      // The entry assembly can be null when hosted by unmanaged code, so the executing assembly
      // serves as the fallback.
      verModified =
        prodVer!=null? new Version(prodVer) :
          (System.Reflection.Assembly.GetEntryAssembly() ??
          System.Reflection.Assembly.GetExecutingAssembly()).GetName().Version;

      // The source is held aside in the non-serialized table so it is not written out, and it is
      // put back after serialization.
      if (source != null) {
        if (nonserializedData == null)
          nonserializedData = new Hashtable();

        nonserializedData["source"] = source;
      }
      // Cleared so the source is not written out; it is restored from the non-serialized table.
      this.source = null;
      OnSerializingTags(context);
    }

    /// <summary>
    /// After-serialization callback. For internal use only.
    /// </summary>
    [OnSerialized()]
    private void OnSerializedModelBase(StreamingContext context) {
      if (nonserializedData != null) {
        // If the source was never stashed, the lookup returns null and source stays null.
        source = (Action)this.nonserializedData["source"];

        nonserializedData.Remove("source");
        if (nonserializedData.Count == 0)
          nonserializedData = null;
      }
      // The tag snapshot is only needed while the object is being written, so it is dropped
      // afterwards.
      serializedData = null;
    }

    /// <summary>
    /// After-deserialization callback. For internal use only.
    /// </summary>
    [OnDeserialized()]
    private void OnDeserializedModelBase(StreamingContext context) {
      source = null;
      // A deserialized object is treated as a copy: its stored ID becomes OriginalID and its own
      // ID is cleared.
      originalID = this.ID;
      this.ID = Guid.Empty;
      OnDeserializedTags(context);
      serializedData = null;
    }


    /// <summary>
    /// Called before the object is serialized, to perform pre-serialization
    /// customizations. For internal use only. Descendants will normally
    /// override the behavior described above.
    /// </summary>
    protected virtual void OnSerializingTags(StreamingContext context) {
      if (serializedData == null)
        serializedData = new Hashtable();

      foreach (DictionaryEntry entry in Tags) {
        // Entries whose key or value type is not serializable are dropped silently, and so are
        // null values.
        if (!entry.Key.GetType().IsSerializable) 
          continue;
        if (entry.Value == null || !entry.Value.GetType().IsSerializable)
          continue;

        IModel model = entry.Value as IModel;
        // Model values are stored by ID only, so after deserialization that tag holds a Guid and
        // not the model.
        if (model != null)
          serializedData[entry.Key] = model.ID;
        else
          serializedData[entry.Key] = entry.Value;
      }
    }

    /// <summary>
    /// Called after the object is deserialized, to perform post-serialization
    /// cleanup and any required fixups.
    /// </summary>
    protected virtual void OnDeserializedTags(StreamingContext context) {
      // The restored table becomes the live tags, which can leave Tags null until the getter
      // recreates it lazily.
      tags = serializedData;
      serializedData = null;
    }

    /// <summary>
    /// Called when an attribute of a model changes. Defaults to a no-op.
    /// </summary>
    protected virtual void OnAttributeChanged(string name, object removed, object added) {
    }

    /// <summary>
    /// Called when a property of a model changes. Raises PropertyChanged.
    /// </summary>
    protected virtual void OnPropertyChanged(string propertyName) {
      // Copied to a local so a handler removed on another thread between the null check and the
      // call cannot cause a null reference.
      PropertyChangedEventHandler handler = PropertyChanged;
      if (handler != null)
        handler(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Called when one or more properties of a model changes. Raises
    /// PropertyChanged for each of them.
    /// </summary>
    protected virtual void OnPropertyChanged(params string[] propertyNames) {
      PropertyChangedEventHandler handler = PropertyChanged;
      if (handler != null) {
        foreach (string propertyName in propertyNames) {
          handler(this, new PropertyChangedEventArgs(propertyName));
        }        
      }
    }

    /// <summary>
    /// Updates an object from its representation as a subject of a Run result.
    /// Descendless should override this default behavior as appropriate.
    /// </summary>
    /// <param name="result">Object in the Run result.</param>
    public virtual void Update(Result result) {
      // The deltas are cleared before the event, so handlers always receive a null change set.
      deltas = null;
      if (ObjectUpdated != null)
        ObjectUpdated(this, new ObjectUpdatedEventArgs(this.deltas));
    }

    /// <summary>
    /// Adds a transient model data to this model.
    /// </summary>
    public void AddTransientData(ModelBase data) {
      // Contains uses Equals, so a model that is already listed is not added twice.
      if (!TransientModels.Contains(data))
        TransientModels.Add(data);
    }

    /// <summary>
    /// Provides string description of the object. Defaults to a string contaning
    /// the type name of the model and its name or ID.
    /// </summary>
    public override string ToString() {
      string modelType;
      object[] modelAttrs = GetType().GetCustomAttributes(typeof(ModelAttribute), true);
      // The attribute name is used only when exactly one ModelAttribute is found, including
      // inherited ones.
      if (modelAttrs.Length == 1)
        modelType = ((ModelAttribute)modelAttrs[0]).Name;
      else
        modelType = this.GetType().Name;
      if (string.IsNullOrEmpty(modelType))
        modelType = GetType().Name;

      // The name takes priority over the ID, and the bare type name is used only when both are
      // empty.
      if (!string.IsNullOrEmpty(name))
        return AddTypePrefixToName? modelType + ": " + name : name;

      if (id != Guid.Empty)
        return AddTypePrefixToName ? modelType + ": " + id.ToString() : id.ToString();

      return modelType;
    }

    /// <summary>
    /// Replaces the current tag table with a new set of tags.
    /// Only needed for serialization in remoting.
    /// </summary>
    public void ReplaceTags(Hashtable newTags) {
      tags = newTags;
    }
  }

  /// <summary>
  /// Base object notification EventArgs.
  /// </summary>
  public class ObjectUpdatedEventArgs : EventArgs {

    private IList deltas;

    /// <summary>
    /// A set of delta in this update.
    /// </summary>
    public IList ChangeSet {
      [DebuggerStepThrough()]
      get { return deltas; }
    }

    /// <summary>
    /// An empty property change list.
    /// </summary>
    public IList PropertyChanges {
      [DebuggerStepThrough()]
      get { return null; }
    }

    /// <summary>
    /// An empty relation change list.
    /// </summary>
    public IList RelationChanges {
      [DebuggerStepThrough()]
      get { return null; }
    }

    /// <summary>
    /// Constructs this object with the specified set of deltas.
    /// </summary>
    [DebuggerStepThrough()]
    public ObjectUpdatedEventArgs(IList deltas) {
      this.deltas = deltas;
    }
  }
}
