/*
 * Runs a list of child actions as one action: on the first Do it initializes every child's state
 * once, then runs the children in list order and stops at the first one whose status is Failed.
 * Undo walks the children from last to first and keeps going past failures. The sequence's own
 * InitState does nothing, so children are only initialized when the sequence is first run.
 */
using DravoNia.Utility;
using System.Collections.Generic;

namespace DravoNia.Utility.Job
{
    public class SVActionSequence : SVAction
    {
        private readonly IList<SVAction> sequence;
        /// <summary>
        /// Set on the first Do and never cleared, so child InitState runs at most once for the life
        /// of this sequence.
        /// </summary>
        private bool beenInit = false;
        private readonly string name;
        public override string Name { get { return name; } }

        public SVActionSequence(string name, IList<SVAction> sequence)
        {
            this.name = name;
            this.sequence = sequence;
        }

        protected override bool OnInitState()
        {
            return true;
        }

        protected override bool OnDo()
        {
            if (!beenInit)
            {
                beenInit = true;
                // Children are initialized lazily here rather than in OnInitState, which only
                // reports success.
                foreach (var action in this.sequence)
                {
                    action.InitState();
                }
            }
            foreach (var action in this.sequence)
            {
                action.Do();
                // Later children are skipped once one fails, so a sequence of three whose second
                // fails leaves the third not run.
                if (action.Status == SVActionStatus.Failed)
                {
                    return false;
                }
            }
            return true;
        }

        protected override bool OnUndo()
        {
            bool allUndone = true;
            // Reverse order undoes the last-run action first; a failed child marks the result
            // false but the remaining children are still undone.
            for (int i = sequence.Count - 1; i >= 0; i--)
            {
                sequence[i].Undo();
                if (sequence[i].Status == SVActionStatus.Failed)
                {
                    allUndone = false;
                }
            }
            return allUndone;
        }
    }
}
