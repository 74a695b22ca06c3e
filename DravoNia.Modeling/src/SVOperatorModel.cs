/*
 * Defines Result, a serializable holder of four independently settable values: an Action, a
 * ResultType effect, an OperatorPin and an arbitrary object value. No property validates its
 * input.
 */
using System;

namespace DravoNia.Modeling {
    #region Operator Result Support

    [Serializable]
    public class Result
    {
        private Action action;
        public Action Action
        {
            get { return action; }
            set { action = value; }
        }

        private ResultType effect;
        public ResultType Effect
        {
            get { return effect; }
            set { effect = value; }
        }

        private OperatorPin pin;
        public OperatorPin Pin
        {
            get { return pin; }
            set { pin = value; }
        }

        private object val;
        public object Value
        {
            get { return val; }
            set { val = value; }
        }
    }
    #endregion
}
