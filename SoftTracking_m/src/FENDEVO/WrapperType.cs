/*
 * Abstract base for wrappers around a native pointer. Subclasses supply the Native get and set,
 * and Cost reports zero unless overridden.
 */
using System;
using System.ComponentModel;

namespace FENDEVO
{
    public abstract class WrapperType
    {
        [Browsable(false)]
        public abstract IntPtr Native
        {
            get;
            set;
        }

        public virtual long Cost
        {
            get
            {
                long cost = 0L;
                return cost;
            }
        }

        public WrapperType()
        {
        }
    }
}
