/*
 * Keeps an undo-style stack of FieldList snapshots, where the list index is the state number and
 * the last entry is the current state. Every list that enters the cache is first copied with the
 * injected cloner, and the getters hand out either the stored instance or a fresh clone. Caching
 * at a state number first truncates that state and every later one, passing each dropped list to
 * the image disposer.
 */
using ValbeVio.Presentation.Interfaces;
using DravoNia.Imaging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValbeVio.TelmeRen.DataModels {
    public class WizardFieldCache : IFieldListCache {
        private List<FieldList> states;
        private FieldListCloneMethod fieldCloner;
        private Action<FieldList> imageDisposer;
        public bool IsEmpty { get { return states.Count <= 0; } }
        /// <summary>
        /// Equals Count - 1, so it is -1 when the cache is empty; with three cached lists it is 2.
        /// </summary>
        public int CurrentState { get { return states.Count - 1; } }
        public FieldList CurrentFieldList {
            get {
                if (IsEmpty) { return null; }
                return states[CurrentState];
            }
        }
        public FieldList CurrentFieldListClone {
            get {
                if (IsEmpty) { return null; }
                // Cloning over ZTMRange.Infinite gives the caller a full copy it can change
                // without altering the stored state.
                return fieldCloner(states[CurrentState], ZTMRange.Infinite);
            }
        }

        /// <summary>
        /// Seeds state 0 with a clone of initialState.
        /// </summary>
        public WizardFieldCache(FieldList initialState, FieldListCloneMethod fieldCloner, Action<FieldList> imageDisposer)
            : this(fieldCloner, imageDisposer) {
            CacheFieldList(initialState, 0);
        }
        public WizardFieldCache(FieldListCloneMethod fieldCloner, Action<FieldList> imageDisposer) {
            this.fieldCloner = fieldCloner;
            this.imageDisposer = imageDisposer;
            states = new List<FieldList>();
        }

        /// <summary>
        /// Any index past the last state gives null rather than an exception.
        /// </summary>
        public FieldList GetFieldList(int stateNumber) {
            if (stateNumber > CurrentState) return null;
            return states[stateNumber];
        }

        public FieldList GetFieldListClone(int stateNumber) {
            return fieldCloner(GetFieldList(stateNumber), ZTMRange.Infinite);
        }

        /// <summary>
        /// The range is built from the one z, t and m frame given, each passed twice, followed by
        /// three 1s.
        /// </summary>
        public FieldList GetFieldListClone(int stateNumber, int zFrame, int tFrame, int mFrame) {
            ZTMRange range = new ZTMRange(zFrame,
                                            tFrame,
                                            mFrame,
                                            zFrame,
                                            tFrame,
                                            mFrame,
                                            1,
                                            1,
                                            1);
            FieldList currentState = GetFieldList(stateNumber);
            List<Field> f = new List<Field>();
            for (int i = 0; i < currentState.Fields.Count; i++) {
                f.Add(currentState.Fields[i].CloneFrames(range));
            }
            // The clones were added in source order, so index i pairs each clone with its source
            // field when copying LoadPath.
            for (int i = 0; i < currentState.Fields.Count; i++) {
                f[i].LoadPath = currentState.Fields[i].LoadPath;
            }
            FieldList result = new FieldList(f); 
            return result;
        }

        /// <summary>
        /// With states 0 to 4, caching at 2 disposes and removes 2 to 4, then appends the clone as
        /// the new state 2; if stateNumber exceeds Count, nothing is removed and the clone is
        /// appended at index Count.
        /// </summary>
        public void CacheFieldList(FieldList cacheList, int stateNumber) {
            // remove any states after the current state if this becomes a new state
            ClearCache(stateNumber);
            states.Add(fieldCloner(cacheList, ZTMRange.Infinite));
        }

        /// <summary>
        /// Starting from 0 empties the cache and disposes every stored list.
        /// </summary>
        public void ClearCache() { ClearCache(0); }
        public void ClearCache(int stateNumber) {
            // If current state is after the passed in state, all those frames are unused. Remove them.
            if (CurrentState >= stateNumber) {
                // The guard makes this count at least 1; lists are disposed before they are
                // removed from the stack.
                foreach (FieldList list in states.GetRange(stateNumber, states.Count - stateNumber)) {
                    CleanUpClone(list);
                }
                states.RemoveRange(stateNumber, states.Count - stateNumber);
            }
        }

        public void CleanUpClone(FieldList list) {
            imageDisposer(list);
        }

    }
}
