/*
 * An operator named "Update" with one combined input and output pin of the model's runtime type at
 * position 0. Invoking it writes the stored model to that output.
 */
using System;
using System.Collections;

namespace DravoNia.Modeling
{
	[Serializable]
	public class UpdateOperator : OperatorBase
	{
        private IModel update;
		
		public UpdateOperator(IModel m)
			: base()
		{
			this.name = "Update";
			this.AddInputOutput("", m.GetType(), 0);
			this.update = m;
		}
        
        public void Invoke() { }

        public override void Invoke(IDictionary operands, IModelManager manager)
		{
			operands[outputs[0]] = update;
		}

	}
}
