using System;


namespace DravoNia.Modeling
{
	/// <summary>
	/// Base for classes whose public methods become operators; the manager reference is not
	/// serialized.
	/// </summary>
	[Serializable]
	[OperatorBinding]
	public abstract class OperatorBound : ContextBoundObject
	{
		[NonSerialized]
		private IModelManager modelManager = null;

		/// <summary>
		/// Gets/sets the ModelManager reference within which this OperatorBinding is executing.
		/// </summary>
		public IModelManager ModelManager	
		{ 
			get { return modelManager; }
			set 
			{ 
				// Overwriting is only logged, never refused; assigning null clears without a
				// message.
				if (modelManager != null)
					Console.WriteLine(this.GetType().Name + ": Overwriting assigned manager");
				modelManager = value;
			}
		}
	}
}
