/*
 * An indexed history of states, usable for undo/redo. States are numbered from 0 in the order they
 * are written. Every read and every write goes through the supplied clone function, so callers
 * never hold the stored instances. Writing at a position first disposes that state and every later
 * one, which cuts off any forward history.
 */
using System;
using System.Collections.Generic;

namespace ValbeVio.Presentation.Support
{
    public class StateCache<Type> where Type : class
    {
        public bool IsEmpty
        {
            get { return states.Count <= 0; }
        }
        public int LastState
        {
            // The index of the newest state, or -1 when the cache is empty.
            get { return states.Count - 1; }
        }

        public Type LastEntry
        {
            get { return IsEmpty ? null : cloner(states[LastState]); }
        }

        public StateCache(Func<Type, Type> cloneMethod, Action<Type> cleanMethod)
        {
            states = new List<Type>();
            cloner = cloneMethod;
            disposer = cleanMethod;
        }

        public Type Read(int stateNumber)
        {
            // A number past the newest state returns null. With states 0 to 2 stored, Read(3)
            // gives null.
            if (stateNumber > LastState)
            {
                return null;
            }
            return cloner(states[stateNumber]);
        }

        public void Write(Type state, int stateNumber)
        {
            // With five states stored, Write(x, 2) disposes states 2 to 4 and stores a copy of x
            // as state 2. Write(x, 9) removes nothing and appends the copy as state 5.
            Clear(stateNumber);
            states.Add(cloner(state));
        }

        public void Clear()
        {
            Clear(0);
        }

        public void Clear(int stateNumber)
        {
            // Does nothing when the number is past the last state. Otherwise each removed state is
            // passed to the disposer before the list shrinks.
            if (LastState >= stateNumber)
            {
                foreach (var type in states.GetRange(stateNumber, states.Count - stateNumber))
                {
                    disposer(type);
                }
                states.RemoveRange(stateNumber, states.Count-stateNumber);
            }
        }

        private List<Type> states;
        private Func<Type, Type> cloner;
        private Action<Type> disposer;
    }
}
