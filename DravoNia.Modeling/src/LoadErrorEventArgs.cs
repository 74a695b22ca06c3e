/*
 * Carries an exception raised while loading, together with a Continue flag that handlers set. The
 * flag starts false and is held in the ignore field.
 */
using System;

namespace DravoNia.Modeling
{
    public class LoadErrorEventArgs : EventArgs
    {
        private Exception data;
        private bool ignore;

        public Exception Data { get { return data; } }
        public bool Continue
        {
            get { return ignore; }
            set { ignore = value; }
        }

        public LoadErrorEventArgs() { }
        public LoadErrorEventArgs(Exception data) { this.data = data; }
    }
}
