/*
 * Wraps an already built model as an operator with a single output of that model's own runtime
 * type. Invoking it writes the stored model into the operands dictionary under that output, or
 * throws NotSupportedException when no model is held.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace DravoNia.Modeling
{
	[Serializable]
	public class ImportOperator : OperatorBase
	{
		private IModel import;
        public ImportOperator (IModel m)
		{
			name = "Import";
            AddOutput("", m.GetType(), 0);
			import = m;
		}

        public void Invoke (IModelManager manager)
        {
            Invoke(new Hashtable(), manager);
        }

        public override void Invoke (IDictionary operands, IModelManager manager)
		{
            if (import == null)
            {
                throw new NotSupportedException("Import result not available.");
            }
            operands[outputs[0]] = import;
		}
	}
}
