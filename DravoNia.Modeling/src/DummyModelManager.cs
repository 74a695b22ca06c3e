/*
 * Satisfies IModelManager with no behaviour: each query returns null, false or zero, each command
 * does nothing, and the three events are never raised. Name, IsReady and DefaultResourceManager
 * are plain auto-properties that keep whatever is assigned. Callers using this manager must cope
 * with null from lookups such as GetOperator or GetObjects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DravoNia.Modeling;

namespace DravoNia.Modeling {

	public class DummyModelManager : IModelManager 
	{
		public event EventHandler<ObjectsEventArgs> ObjectsRegistered;
		public event EventHandler<ObjectsEventArgs> ObjectsUpdated;
		public event EventHandler<ObjectsEventArgs> ObjectsRemoved;

		public string Name { get; set; }
		public bool IsReady{ get; set; }

		public IResourceManager DefaultResourceManager { get; set; }

		public IResourceManager GetResourceManager( Type managedType ) 
		{
			return null;
		}

		public TypeInfo Register( Type type ) 
		{
			return null;
		}

		public void Register( IOperator op ) 
		{
		}

		public void Register( IOperator[] ops ) 
		{
		}

		public IOperator GetOperator( Guid id ) 
		{
			return null;
		}

		public IOperator[] GetOperators( Guid[] ids ) 
		{
			return null;
		}

		public IList GetTypes() 
		{
			return null;
		}

		public Array GetObjects( Type type ) 
		{
			return null;
		}

		public IEnumerable<T> GetObjects<T>() where T : IModel 
		{
			return null;
		}

		public IModel GetObject( Type type, Guid id ) 
		{
			return null;
		}

		public IModel GetFeatureObject( Type type, Guid id ) 
		{
			return null;
		}
			
		public bool Contains( IModel obj ) 
		{
			return false;
		}

		/// <summary>
		/// Reports zero objects removed for any input, including null or an empty sequence.
		/// </summary>
		public long Remove( IModel obj ) 
		{
			return 0;
		}

		public long Remove( IEnumerable<IModel> objs ) 
		{
			return 0;
		}
			
		public void Import( IModel obj ) 
		{
		}

		public void ImportAll( IModel[] models ) 
		{
		}

		public void Update( IModel obj ) 
		{
		}

		public void Invoke( IOperator op, IDictionary operands ) 
		{
		}

		/// <summary>
		/// Returns null; passing that null on to EndAction has no effect, since EndAction ignores
		/// its arguments.
		/// </summary>
		public Action BeginAction( IOperator op, IDictionary operands ) 
		{
			return null;
		}

		public void EndAction( Action action, IDictionary operands ) 
		{
		}

		public void Dispose() 
		{
		}
	}
}
