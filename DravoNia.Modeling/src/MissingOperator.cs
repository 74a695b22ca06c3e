/*
 * An operator whose Invoke always throws NotSupportedException, whatever operands or manager it is
 * given.
 */
using System;
using System.Collections;
using DravoNia.Modeling;


namespace DravoNia.Modeling
{
	[Serializable]
	public class MissingOperator : OperatorBase
	{
		public override void Invoke(IDictionary operands, IModelManager manager)
		{
			throw new NotSupportedException( "Implementation not available." );
		}
	}
}
