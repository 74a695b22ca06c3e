using System;
using System.Collections;
using System.Collections.Generic;
using System.Transactions;
using DravoNia.Utility;

namespace DravoNia.Modeling
{
	public class TransientModelManager : MTDisposableBase, IModelManager
	{
		// Declarations    	
		protected IResourceManager rm;
		protected Action rootAction;
		protected string name="";
		
		// Durably stored objects organized by type
		protected Hashtable/*<Key=Type,Value=Hashtable<Key=guid,Value=IModel>>*/ objects=new Hashtable();
		// Descriptors organized by type
		protected Hashtable/*<Key=Type,Value=TypeInfo>*/ types=new Hashtable();
		// Operators indexed by GUID
		protected Hashtable/*<Key=Guid,Value=IOperator>*/ operators=new Hashtable();
		protected int next_id=1;
		
		// Source Object Locations
		private List<IModel> saved = new List<IModel>();
		// For the duration of an IModelManager.BeginObjectsRegistered call -- all objects that would have been
		//	published in an ObjectsRegistered event are added to this list, which becomes the list of objects 
		//	published in the event fired by the matching IModelManager.EndObjectsRegistered call. There is one 
		//	List per "layer" of calls to BeginObjectsRegistered.
		protected List<List<IModel>> regStack = new List<List<IModel>>();
		// For the duration of an IModelManager.BeginObjectsRegistered call -- layers of regStack above the
		//	current counter are saved here together with that counter. The matching EndObjectsRegistered
		//	call restores them.
		protected List<Tuple<int, List<List<IModel>>>> regStackSaves = new List<Tuple<int, List<List<IModel>>>>();
		protected int regStackCounter;
		public DuplicatePolicy ImportingDuplicateIdPolicy;
		public ModelDuplicatePolicyQuery QueryImportingDuplicatePolicy;

		private Hashtable/*<Key=guid:Value=IModel>*/ featureHashTableCached = null;
		private Type featureTypeCached = null;

		// Should new Operators be detected and automatically registered?
		public bool RecordNewOperators;

		// Event Declarations
		public event EventHandler<ObjectsEventArgs> ObjectsRegistered;
		public event EventHandler<ObjectsEventArgs> ObjectsUpdated;
		public event EventHandler<ObjectsEventArgs> ObjectsRemoved;
		public event EventHandler<ObjectsEventArgs> ObjectsImported;
		public event EventHandler<ObjectsEventArgs> AfterObjectsRemoved;		

		/// <summary>
		/// Suppressing events for performance as necessary
		/// </summary>
		public bool SuppressEvents = false;

		public ArrayList SuppressedRegisterNewObjectTypes = new ArrayList();

		/// <summary>
		/// Resource Manager capacity is distinguished by <c>IModel</c> subclass.
		/// The Model manager is the component that knows which resource managers are 
		/// handling which models.  By adding this property we extend that functionality
		/// to be perform actions implemented in the resource manager interface.
		/// </summary>
		/// <param name="managedType"></param>
		public virtual IResourceManager GetResourceManager(Type managedType)
		{
			// We can't assume this transient model manager would have a mapping of 
			// different resource managers per type of IModel
			return DefaultResourceManager;
		}

		private static LogMessenger Msg = new LogMessenger("TransientModelManager");

		/// <summary>
		/// Name of the Transient Model
		/// </summary>
		public string Name
		{
			get
			{
				return name; 
			}

			set
			{
				name = value; 
			}
		}

		/// <summary>
		/// Default Resource Manager for this transient model mananger
		/// All resources stored into or retreived from the physical store
		/// 
		/// </summary>
		public virtual IResourceManager DefaultResourceManager
		{
			get
			{
				return rm;
			}
		}
		public virtual bool IsReady
		{
			get
			{
				return rm != null; 
			}
		}

        /// <summary>
        /// Reference to a format instance that is actively progressing
        /// </summary>
        protected IJobController ActiveJobController { get; set; }

		protected TransientModelManager()
		{
            ActiveJobController = new DummyJobController() ;
		}

		public TransientModelManager(IResourceManager rm)
		{
            ActiveJobController = new DummyJobController();
			this.rm = rm;
			// The resource manager is cleared when it is handed in, so every manager starts with
			// an empty store.
			if (rm != null) rm.Clear();
		}

		protected override void Cleanup()
		{
			if(rm != null) 
			{
				try
				{
					// rm is set to null only after Dispose succeeds. If Dispose throws, the error
					// is logged and rm stays set.
					rm.Dispose();
					rm = null;
				}
				catch (Exception e)
				{
					Msg.Debug(e);
				}
			}
		}


		#region Type Methods

		public static readonly Guid BadId = new Guid("ffffffff-ffff-ffff-ffff-ffffffffffff");

		#region Types
		/// <summary>
		/// Registers a type descriptor if one isn't yet registered.
		/// </summary>
		public virtual TypeInfo Register(Type type)
		{
			if(types.Contains(type))
				return (TypeInfo) types[type];
			else
			{
				var ti = new TypeInfo(type);
				types[type]=ti;
				// Every registered type gets an object table at the same time, so save and remove
				// can rely on objects[type] being present.
				objects[type]=new Hashtable();
				return ti;
			}
		}

		/// <summary>
		/// Get all <c>IModel</c> concrete subclasses in this instance
		/// </summary>
		/// <returns></returns>
		public virtual IList GetTypes()
		{
			Type[] itypes=new Type[objects.Count];
			objects.Keys.CopyTo(itypes,0);
			return itypes;
		}


		/// <summary>
		/// Number of Objects Registed for the provided concrete <c>Imodel</c> subtype.
		/// </summary>
		/// <param name="type"> The concrete <c>IModel</c> subtype to lookup</param>
		public int GetObjectCount(Type type) 
		{ 
			var i = objects[type] as ICollection;
			return i == null ? 0 : i.Count;
		}
		#endregion
		#endregion


		#region Register
		public void Register(IOperator op)
		{
			register(op);
		}
		public void Register(IOperator[] ops)
		{
			for(int i=0;i<ops.Length;++i)
				register(ops[i]);
		}
		protected virtual void register(IOperator op)
		{
			// Operators without a usable ID are ignored. Registering an operator with an ID that
			// already exists replaces the earlier one.
			if(op==null || op.ID == Guid.Empty || op.ID == BadId)
				return;
			this.operators[op.ID]=op;
		}
		public virtual IOperator GetOperator(Guid id)
		{
			return operators[id] as IOperator;
		}
		public virtual IOperator[] GetOperators(Guid[] ids)
		{
			var ops = new IOperator[ids.Length];
			for(int i=0; i<ids.Length; ++i)
				ops[i]=operators[ids[i]] as IOperator;
			return ops;
		}
		#endregion


		#region Lookup Instances
		public virtual IModel GetFeatureObject(Type type, Guid id)
		{
			IModel model = null;

			// The table is cached for the last type asked for and is kept until Remove clears
			// it or a call with a different type replaces it.
			if (featureHashTableCached == null || featureTypeCached != type)
			{
				featureHashTableCached = objects[type] as Hashtable;
				featureTypeCached = type;
			}

			try
			{
				model = featureHashTableCached[id] as IModel;
			}
			catch
			{
			}
			return model;
		}

		public virtual IModel GetObject(Type type, Guid id)
		{
			var inits = new List<Type>();
            inits.Add(type);
            foreach (var k in objects.Keys)
            {
                var t = (Type)k;
                if (t.IsSubclassOf(type))
                {
                    inits.Add(t);
                }
            }

            foreach (var t in inits)
            {
                var ht = objects[t] as Hashtable;
                if (ht != null && ht.ContainsKey(id))
                {
                    return ht[id] as IModel;
                }
            }
            return null;
		}

		public virtual Array GetObjects(Type type, Guid[] id)
		{
			var ht = objects[type] as Hashtable;
			if(ht==null)
				throw new ObjectModelException("Unknown type "+type.FullName);
			Array arr = Array.CreateInstance(type,id.Length);
			for(int i=0; i<id.Length; ++i)
				arr.SetValue(ht[id[i]],i);
			return arr;
		}

		public virtual IEnumerable<T> GetObjects<T>() where T : IModel
		{
			var ht = objects[typeof(T)] as Hashtable;
			if(ht == null)
				throw new ObjectModelException("Unknown type "+typeof(T).FullName);
			var ret = new List<T>(ht.Values.Count);
			foreach (T elem in ht.Values)
				ret.Add(elem);
			return ret;
		}

		public virtual Array GetObjects(Type type)
		{
			Hashtable ht = objects[type] as Hashtable;
			if(ht==null)
				throw new ObjectModelException("Unknown type "+type.FullName);
			Array arr = Array.CreateInstance(type,ht.Count);
			ht.Values.CopyTo(arr,0);
			return arr;
		}

		public virtual IEnumerable<IModel> GetObjectsIter()
		{
			foreach(Hashtable ht in objects.Values)
			{
				foreach(IModel m in ht.Values)
				{
					yield return m;
				}
			}
		}
		#endregion


		#region Contains
		public virtual bool Contains(IModel m)
		{
			if (m == null)
				throw new ArgumentNullException("m");

			Type type=m.GetType();

			// BadId models are never reported as contained, even if one is stored under that key.
			return m.ID != BadId && objects.Contains(type) &&
				((Hashtable)objects[type]).Contains(m.ID);
		}
		#endregion


		#region Remove

		public virtual long Remove(IModel m)
		{
			return Remove(new IModel[] {m});
		}

		public virtual long Remove(IEnumerable<IModel> mlist)
		{
			featureHashTableCached = null;

			var removeList = new List<IModel>();
			var updated = new HashSet<IModel>();			
			var seenSet = new HashSet<object>();

			long removedBlockCount = 0;
			long removedByteCount = 0;

			foreach(IModel m in mlist)
			{
				if(m == null)
					continue;

				TypeInfo ti = remove(m, ref removedBlockCount, ref removedByteCount);

				// A model that was already reached through an earlier cascade is listed only once.
				// remove() still runs for it again.
				if (!seenSet.Contains(m))
				{
					removeList.Add(m);
					seenSet.Add(m);
				}
			
				// Remove any relations for models in the first level
				removeRelations(m, ti, ref removeList, ref updated, ref seenSet, ref removedBlockCount, ref removedByteCount);
			}

			// ObjectsRemoved fires before AfterObjectsRemoved. Related objects whose links were
			// cut are then reported once through ObjectsUpdated.
			var removalEvent = new ObjectsEventArgs(removeList.ToArray());
			OnObjectsRemoved(removalEvent);
			OnAfterObjectsRemoved(removalEvent);
			IModel[] ups = new IModel[updated.Count];
			updated.CopyTo(ups);
			OnObjectsUpdated(new ObjectsEventArgs(ups));
			return removedByteCount; 
		}

		/// <summary>
		/// The removal routine for the transient model manager is a cascading first
		/// level remove.  For each model specified, find the type of the model and call
		/// the internal remove routine.
		/// </summary>
		/// <param name="m">Model to remove from transient manager.</param>
		/// <param name="sizeRemoved">Accumulated size of deleted resources.</param>
		/// <returns></returns>
		protected virtual TypeInfo remove(IModel m, ref long blocksRemoved, ref long sizeRemoved)
		{
			Type type=m.GetType();
			TypeInfo ti = types[type] as TypeInfo;
			if(ti==null)
				throw new ObjectModelException("Unknown type "+type.FullName);
			Hashtable ht = objects[type] as Hashtable;
			ht.Remove(m.ID);

			IDelayLoaded delayLoadTarget = m as IDelayLoaded;
			if (delayLoadTarget != null)
			{
				delayLoadTarget.StopLoading();
			}

			// Remove from the transient register queue
			if(this.regStackCounter > 0)
			{
				for(int i=0; i<regStack.Count; ++i)
					regStack[i].Remove(m);
				for(int i=0; i<regStackSaves.Count; ++i)
					for(int j=0; j<regStackSaves[i].Item2.Count; ++j)
						regStackSaves[i].Item2[j].Remove(m);
			}

			// Support deleting resources
			if(rm!=null)
			{
				removeResources(m, ti, ref blocksRemoved, ref sizeRemoved);
			}

			return ti;
		}

		/// <summary>
		/// Delete any resources shipped with the model.
		/// </summary>
		/// <param name="m"></param>
		/// <param name="ti"></param>
		/// <param name="sizeRemoved"></param>
		protected virtual void removeResources(IModel m, TypeInfo ti, ref long blocksRemoved, ref long sizeRemoved)
		{
			// All resource deletions of one model share one ambient transaction, with a 24 hour
			// timeout for large stores. A failure in one resource is logged and the rest are still
			// deleted.
			using (var tx = new TransactionScope(TransactionScopeOption.Required, TimeSpan.FromHours(24)))
			{
				foreach (string propName in ti.Properties.Keys)
				{
					if (ti.Members[propName].PropertyType.Equals(typeof(Resource)))
					{						
						Resource r = ti.Members[propName].GetValue(m, null) as Resource;
						if (r != null && r.IsValid)
						{
							try
							{
								if (r.BlockCount > 0)
								{
									if (blocksRemoved >= 0)
										blocksRemoved += r.BlockCount;
									// Once any resource with blocks is deleted, the byte total is
									// set to -1 and stays there, so Remove returns -1 when the
									// size is unknown. Block counts are only summed while the
									// total is not negative.
									sizeRemoved = -1;
								}
								r.Delete();
							}
							catch (Exception e)
							{
								Msg.NoteWithData("Unexpected error deleting stored data - ignoring.", e);
							}
						}
					}
				}
				tx.Complete();
			}
		}

		/// <summary>
		/// Cascade the removal of a specified model instance.
		/// 
		/// All other models removed in this cascading style are added to
		/// the removed list.
		/// </summary>
		/// <param name="m"></param>
		/// <param name="ti"></param>
		/// <param name="removed"></param>
		/// <param name="updated"></param>
		protected virtual void removeRelations(IModel m, TypeInfo ti, ref List<IModel> removed, ref HashSet<IModel> updated, ref HashSet<object> seen, ref long blocksRemoved, ref long sizeRemoved)
		{
			if (ti == null)
				ti = (TypeInfo) types[m.GetType()];

			foreach (var p in ti.Relations)
			{
				object val = ti.Members[p.Key].GetValue( m, null );
				var model = val as IModel;
				// OneToOne and OneToMany values are owned children and are removed recursively.
				// Other kinds only have the back reference to m cut from the related object.
				if (p.Value.Kind == Relation.OneToOne || p.Value.Kind == Relation.OneToMany)
				{
					// Child instances removed as well.
					seen.Add(val);
					if (model != null)
					{
						var ti2 = remove(model, ref blocksRemoved, ref sizeRemoved);
						removed.Add(model);
						removeRelations(model, ti2, ref removed, ref updated, ref seen, ref blocksRemoved, ref sizeRemoved);
					}
					else if (val is IEnumerable)
					{
						foreach (IModel iter in ((IEnumerable) val))
						{
							if (iter != null)
							{
								var ti2 = remove(iter, ref blocksRemoved, ref sizeRemoved);
								removed.Add(iter);
								seen.Add(iter);
								removeRelations(iter, ti2, ref removed, ref updated, ref seen, ref blocksRemoved, ref sizeRemoved);
							}
						}
					}
				}
				// The other half of ManyToMany cascading delete
				else if (model != null && !seen.Contains(model))
				{
					removeRelation(model, m, ref updated, ref seen);
				}
				else if (val is IEnumerable)
				{
					foreach (IModel iter in ((IEnumerable) val))
					{
						if (!seen.Contains(iter))
							removeRelation(iter, m, ref updated, ref seen);
					}
				}
			}
		}

		#endregion
		
		/// <summary>
		/// Inverse operation for ManyToMany relationship removal
		/// Only handling non strongly typed collections
		/// </summary>
		/// <param name="related">Related model to our exiting instance</param>
		/// <param name="removed">Instance that is about to be deleted</param>
		/// <param name="updated"></param>
		/// <param name="seen"></param>
		protected void removeRelation(IModel related, IModel removed, ref HashSet<IModel> updated, ref HashSet<object> seen)
		{
			Type type = related.GetType();
			TypeInfo ti = types[type] as TypeInfo;
			if (ti == null)
				return;

			foreach (KeyValuePair<string, ModelRelationAttribute> de in ti.Relations)
			{
				if (de.Value.Kind == Relation.OneToMany || de.Value.Kind == Relation.ManyToMany)
				{
					// One to Many and many to many are inverse operations
					// for related instances
					object p = ti.Members[de.Key].GetValue(related, null);
					if (p == removed)
					{
						ti.Members[de.Key].SetValue(related, null, null);
						if (!updated.Contains(related))
							updated.Add(related);
					}
					else if (p is ICollection)
					{
						// The collection is skipped if it belongs to a cascade that is already
						// being removed.
						if (seen.Contains(p))
							continue;
						try
						{
							// Removal goes through a public Remove method found by reflection,
							// because the collection's element type is not known here. Collections
							// without such a method are left alone.
							System.Reflection.MethodInfo remMethod = p.GetType().GetMethod("Remove");
							if (remMethod != null)
								remMethod.Invoke(p, new object[] { removed });
							else
								continue;
						}
						catch (Exception e)
						{
							Msg.Debug(e);
							continue;
						}
						if (!updated.Contains(related))
							updated.Add(related);
					}
				}
			}
		}

		public virtual void Import(IModel m, bool sendEvent)
		{
			ImportInternal(m, sendEvent);

		}

		public virtual void Import(IModel m)
		{
			ImportInternal(m, true);
		}

		private void ImportInternal(IModel m, bool sendEvent)
		{
			// Members of a collection are imported before the collection itself, each one only if
			// it is not already stored.
			if (m is IModelCollection)
			{
				foreach (var model in ((IModelCollection)m).Collection)
				{
					if (model is IModel)
						ImportInternal(model as IModel, sendEvent);
				}
			}

			if (!Contains(m))
			{
				Invoke(new ImportOperator(m));
				if (sendEvent && ObjectsImported != null)
				{
					ObjectsImported(this, new ObjectsEventArgs(new IModel[] { m }));
				}
			}
		}

		public void ImportAll(IModel[] models)
		{
			foreach (var model in models)
			{
				// Per-model events are suppressed here and a single ObjectsImported is raised for
				// the whole array.
				ImportInternal(model, false);
			}
			if (ObjectsImported != null)
			{
				ObjectsImported(this, new ObjectsEventArgs(models));
			}
		}

		public virtual void Update(IModel m)
		{
			Invoke(new UpdateOperator(m), m);
			OnObjectsUpdated(new ObjectsEventArgs(new IModel[]{m}));
		}


		#region Invoke
		public object Invoke(IOperator op)
		{
			Hashtable operands=new Hashtable();
			Invoke(op, operands);
			// The result comes from the first output pin. An operator with no outputs throws here.
			OperatorPin p = (OperatorPin) op.Outputs[0];
			return operands[p];
		}

		public object Invoke(IOperator op, object input)
		{
			Hashtable operands=new Hashtable();
			if (input != null)
				operands[op.Inputs[0]] = input;
			Invoke(op, operands);
			OperatorPin p = (OperatorPin) op.Outputs[0];
			return operands[p];
		}

		public object Invoke(IOperator op, params object[] args)
		{
			Hashtable operands = new Hashtable();
			foreach (OperatorPin pin in op.Inputs)
			{
				// Inputs map to args by Position. Outputs with Position -1 become the return
				// value, and the others are written back into args.
				if (pin.Position >= 0 && pin.Position < args.Length)
					operands[pin] = args[pin.Position];
				else
					Msg.Note("Skipping unexpected input '{0}' at position {1}.", pin.Name, pin.Position);
			}
			Invoke(op, operands);
			object returnVal = null;
			foreach (OperatorPin pin in op.Outputs)
			{
				if (pin.Position == -1)
					returnVal = operands[pin];
				else if (pin.Position < args.Length)
					args[pin.Position] = operands[pin];
				else
					Msg.Note("Ignoring unexpected output '{0}' at position {1}.", pin.Name, pin.Position);
			}
			return returnVal;
		}

		public void Invoke(IOperator op, IDictionary operands)
		{
			var a=BeginAction(op, operands);
			try 
			{
				op.Invoke(operands, this);
				EndAction(a, operands);
			}
			finally
			{
				// If the operator throws, the root action is cleared anyway, so the next Invoke
				// starts a new root.
				if(rootAction == a)
					rootAction = null;
			}
		}


		/// <summary>
		/// Identify whether to register new Operators for objects instantiated during
		/// operation execution. 
		/// 
		/// Begin an instance of an IOperator execution.
		/// </summary>
		/// <param name="op">Operator instance to be Begin()'ed.</param>
		/// <param name="operands">Operands to be used in the Invoke.</param>
		/// <returns></returns>
		public virtual Action BeginAction(IOperator op, IDictionary operands)
		{
			if (RecordNewOperators && !operators.Contains(op.ID))
				register(op);
			// Action IDs increase per manager, starting at 1.
			var a = new Action(next_id++, op);
			if(rootAction == null)
				rootAction = a;
			return a;
		}

		/// <summary>
		/// Common functionality required when ending an IOperator excution.
		/// </summary>
		/// <param name="a">The Action instance to be End()'ed.</param>
		/// <param name="operands"></param>
		public virtual void EndAction(Action a, IDictionary operands)
		{
			if (a.Finish == DateTime.MinValue)
				a.Finish = DateTime.UtcNow;

			// Add the results to the action
			if (operands != null)
			{
				// The saved list is shared by every action, so each EndAction starts it empty.
				// save() fills it while the results are added.
				saved.Clear();

				foreach (OperatorPin p in a.Op.Outputs)
				{
					object val = (operands.Contains(p) ? operands[p] : operands[p.Name]);
					if (val == null)
						continue;
					if (val is IEnumerable)
					{
						foreach (object iter in ((IEnumerable) val))
						{
							if (iter != null)
								AddResult(iter, p, a);
						}
					}
					else
						AddResult(val, p, a);
				}
			}
			
			// Clear the root action - in case the signaler.
			if(rootAction == a) 
				rootAction = null;			

			// Handle new instantiated classes.
			if (saved.Count == 0 || ObjectsRegistered == null)
				return;

			var allsaved = new List<IModel>(saved);
			var collections = new List<IModelCollection>();
			foreach (var m in saved)
				if (m is IModelCollection)
					collections.Add((IModelCollection)m);

			var modlist = allsaved;
			if (collections.Count > 0)
			{
				modlist = new List<IModel>();
				foreach (var m in saved)
				{
					bool keep = true;
					foreach (var mc in collections)
					{
						if (mc.Collection.Contains(m))
						{
							keep = false;
							break;
						}
					}
					if (keep)
						modlist.Add(m);
				}
			}
			saved.Clear();

			// Save it for the fire of events.
			if (regStackCounter > 0)
			{
				regStack[regStackCounter - 1].AddRange(modlist);
			}
			else
			{
				// If a listener throws, every object saved by this action is removed again,
				// including collection members that were filtered out of modlist, and then the
				// exception is rethrown.
				try
				{
					OnObjectsRegistered(new ObjectsEventArgs(modlist.ToArray()));
				}
				catch (Exception e)
				{
					Msg.Debug(e);
					Remove(allsaved);
					throw;
				}
			}
		}

		private void AddResult(object val, OperatorPin outp, Action a)
		{
			Result r = null;
			TypeInfo ti = null;
			IModel m = val as IModel;
			if (m != null)
			{
				if (m.ID == BadId)
					return;

				// Does the specified instance (already) exist in our
				// transient model catalog.
				if (Contains(m))
				{
					// If this is an import operator (aka: not output of an operator)
					// and the import ID exists - check the duplicate id policy to determine
					// what action to perform.
					var existing = (IModel) ((Hashtable) objects[m.GetType()])[m.ID];
					// The duplicate policy applies only to a different instance with the same ID
					// arriving on an output pin. Re-saving the same instance, or passing it
					// through an input pin, is recorded as an Update.
					if (!outp.IsInput && !object.ReferenceEquals(existing, m))
					{
						var policy = ImportingDuplicateIdPolicy;
						bool resolved = false;
						// Query only picks another policy, so the loop runs again with it. A query
						// callback that keeps returning Query keeps the loop running.
						while(!resolved)
						{
							switch(policy)
							{
							case DuplicatePolicy.Change:
								Msg.Debug("Import has existing ID.  Changing ID ({0}).", m.ID);
								m.ID = Guid.NewGuid();
								r = a.AddResult(m.ID, outp, ResultType.Import);
								resolved = true;
								break;
							case DuplicatePolicy.Replace:
								Msg.Debug("Import has existing ID.  Replacing model ({0}).", m.ID);
								Remove(existing);
								r = a.AddResult(m.ID, outp, ResultType.Import);
								resolved = true;
								break;
							case DuplicatePolicy.Skip:
								// Skip marks the incoming model with BadId. save and saveRelations
								// then ignore it, and a parent collection that holds it drops it.
								m.ID = BadId;
								return;
							case DuplicatePolicy.Query:
								if (QueryImportingDuplicatePolicy != null)
								{
									policy = QueryImportingDuplicatePolicy(existing, m);
								}
								else
								{
									using (UserInputBox dialog = new UserInputBox())
									{
										dialog.AddEnumPicker("Duplicate ID Policy", typeof(DuplicatePolicy), null);
										// A cancelled dialog falls back to Skip.
										if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
											policy = DuplicatePolicy.Skip;
										else
											policy =	(DuplicatePolicy)Enum.Parse(typeof(DuplicatePolicy), dialog.GetInputs()[0]);                                        
									}
								}
								// Just because the policy changed, doesn't halt loop;
								break;
							default:
								throw new ObjectModelException("Import has existing ID.");
							}
						}
					}
					else
						r = a.AddResult(m.ID, outp, ResultType.Update);
				}
				// The root action's inputs and our target new instances
				// must also be added to the root instance's operands.
				if(a==rootAction)
				{
					if(!Contains(m))
					{
						r = a.AddResult(m.ID, outp, ResultType.Import);
						ti = save(m);
					}
					saveRelations(m, ti);
					m.Update(r);					
				}
			}
			else
			{
				if (!outp.IsInput)
					a.AddResult(val, outp, ResultType.Import);
				else
					a.AddResult(val, outp, ResultType.Update);
			}
		}

		/// <summary>
		/// Execute an operator on an instance of an operand.
		/// 
		/// Upon completion, check the operands for any strongly typed
		/// IModel relations and cascade the save process.
		/// </summary>
		/// <param name="m">The object instance to be operated upon.</param>
		/// <returns>TypeInfo class associated with <c>IModel</c></returns>
		protected virtual TypeInfo save(IModel m)
		{
			if (m.ID == BadId)
				return null;
			
			// Determine the TypeInfo for the specified operand
			Type type=m.GetType();
			Hashtable ht = objects[type] as Hashtable;
			TypeInfo ti;
			if(ht==null)
			{
				ti = Register(type);
				ht = objects[type] as Hashtable;
			}
			else 
				ti = types[type] as TypeInfo;
			// If not currently managed by this instance -- add it.
			if(!Contains(m))
			{
				// An ID may not have been specified for this operand
				if(m.ID == Guid.Empty)
					m.ID = Guid.NewGuid();

				// Add the operand to the transient store.
				ht[m.ID] = m;

				// Make sure we know about any instance of IModel
				// which were only saved (and possibly created) in 
				// this operation.
				saved.Add(m); // For now we add handling in caller.
			}
			// Ensure any newly created instances are indentified as 
			// belonging to this IModelManger.
			m.Owner = this;
			return ti;	// Caller will need TypeInfo has already been looked up.
		}

		protected virtual void saveRelations(IModel m, TypeInfo ti)
		{
			if(ti==null)
				ti = types[m.GetType()] as TypeInfo;
			if(ti==null || m.ID == BadId)
				return;

			// When we mark removed IModel instances as invalid through deletion of
			// contained Resource instances the iterator will enumerate the 
			// removed references.  When set to invalid we don't want those
			// instances to try to load their contained resource instances.

			IDelayLoaded delayLoadTarget = m as IDelayLoaded;
			bool origState = true;
			if (delayLoadTarget != null)
			{
				origState = delayLoadTarget.AutoLoad;
				delayLoadTarget.AutoLoad = false;
			}
		
			try
			{
				// Handle contained relations which occur at level one only
				foreach(KeyValuePair<string,ModelRelationAttribute> p in ti.Relations)
				{
					// Only owned relations are saved along with m. ManyToMany and ManyToOne
					// targets must be stored by their own action.
					if(p.Value.Kind == Relation.ManyToMany || p.Value.Kind == Relation.ManyToOne)
						continue;
                    object val = ti.Members[p.Key].GetValue(m, null);
		            IModel valModel = val as IModel;
					var valEnum = val as IEnumerable;
					List<IModel> saveToRemove = null;

					if (valModel != null)
					{
						if (valModel.ID == BadId)
						{
							ti.Members[p.Key].SetValue(m, null, null);
						}
						else if (!Contains(valModel))
						{
							saveRelations(valModel, save(valModel));
						}
					}
					else if (valEnum != null)
					{
						saveToRemove = null;
						foreach (IModel iter in ((IEnumerable) val))
						{
							if (iter.ID == BadId)
							{
								if (saveToRemove == null)
									saveToRemove = new List<IModel>();
								saveToRemove.Add(iter);
							}
							else if (!Contains(iter))
							{
								saveRelations(iter, save(iter));
							}
						}
						// Children marked BadId, for example ones skipped as duplicates, are
						// collected during the loop and removed afterwards, because the collection
						// cannot change while it is being enumerated. Failures are ignored.
						if (saveToRemove != null)
						{
							try
							{
								var remMethod = val.GetType().GetMethod("Remove", System.Reflection.BindingFlags.Public|System.Reflection.BindingFlags.Instance|System.Reflection.BindingFlags.FlattenHierarchy);
								if (remMethod != null && remMethod.GetParameters().Length == 1)
								{
									foreach (IModel m2 in saveToRemove)
									{
										remMethod.Invoke(val, new object[] { m2 });
									}
								}
							}
							catch { }
						}
					}
				}
			}
			finally
			{
				// Restore the state for the auto load flag
				if (delayLoadTarget != null)
				{
					delayLoadTarget.AutoLoad = origState;
				}
			}
		}
		#endregion


		#region Events
		protected virtual void OnObjectsRegistered(ObjectsEventArgs e) 
		{
			if (SuppressEvents)
				return;
			EventUtil.Fire(ObjectsRegistered,this,e);
		}
		protected virtual void OnObjectsRemoved(ObjectsEventArgs e)
		{
			if (SuppressEvents)
				return;
			EventUtil.Fire(ObjectsRemoved,this,e);
		}

		protected virtual void OnAfterObjectsRemoved(ObjectsEventArgs e)
		{
			if (SuppressEvents)
				return;
			EventUtil.Fire(AfterObjectsRemoved, this, e);
		}

		protected virtual void OnObjectsUpdated(ObjectsEventArgs e) 
		{
			if (SuppressEvents)
				return;
			EventUtil.Fire(ObjectsUpdated,this,e); 
		}


		public void BeginObjectsRegistered()
		{
			// Layers at or above the counter come from inner Begin calls that were ended with
			// notify=false or are still open. They are moved into regStackSaves so the new layer
			// starts at index regStackCounter, and the matching End restores them.
			if(regStackCounter < regStack.Count)
			{
				// Take care with previous layers that haven't yet had end called
				// When one of the outer layers ends, resurrect the state as well.
				var removesaves = regStack.GetRange(regStackCounter, regStack.Count-regStackCounter);
				regStackSaves.Add(new Tuple<int, List<List<IModel>>>(regStackCounter, removesaves));
				regStack.RemoveRange(regStackCounter, removesaves.Count);
			}

			regStack.Add(new List<IModel>());
			++regStackCounter;
		}

		/// <summary>
		/// Each BeginObjectsRegistered call begins a new list, whose objects are published by
		/// any corresponding call to EndObjectsRegistered.
		/// Each call will create a new layer of registered objects - as long as calls
		///	are made as a BeginObjectsRegistered() ... EndObjectsRegistered() sequence.
		///	
		/// After a BeginObjectsRegistered() the manager begins remembering the objects
		///	added, and a temporary objects list is created.
		///	
		///	After the matching outermost call to End ... the temporary lists are merged
		///	and the objects are published.
		/// </summary>
		public bool EndObjectsRegistered()
		{
			return EndObjectsRegistered(true);
		}
		public bool EndObjectsRegistered(bool notify)
		{
			if (regStackCounter > 0)
			{
				--regStackCounter;

				// if a batch is ending early (e.g. lastExitpoint)
				var si = regStackSaves.Count - 1;
				// Only the save whose recorded counter equals the counter after decrement belongs
				// to this End; its layers go back above the current layer so an outer End can
				// still publish them.
				if (si > -1 && regStackSaves[si].Item1 == regStackCounter)
				{
					regStack.InsertRange(regStackCounter + 1, regStackSaves[si].Item2);
					regStackSaves.RemoveAt(si);
				}
			}

			// Only the outermost End publishes. It merges every layer, including restored ones,
			// into one ObjectsRegistered event. With notify=false the queued objects are dropped
			// without an event.
			if(regStackCounter == 0)
			{
				if (notify)
				{
					var mergedStacks = new List<IModel>();
					for (int i = 0; i < regStack.Count; i++)
					{
						mergedStacks.AddRange(regStack[i]);
					}
					regStack.Clear();
					OnObjectsRegistered(new ObjectsEventArgs(mergedStacks.ToArray()));
					return true;
				}

				regStack.Clear();
			}
			else if (!notify)
			{
				// A nested End with notify=false discards its own layer and any above it, so those
				// objects are never published.
				regStack.RemoveRange(regStackCounter, regStack.Count - regStackCounter);
			}

			return false;
		}

		#endregion
	}
}
