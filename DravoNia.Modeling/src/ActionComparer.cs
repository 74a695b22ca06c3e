/*
 * Orders Action objects by a configurable list of keys (finish time, start time, operator,
 * session), falling back to the action ID when every listed key ties. The operator and session
 * comparers are filled in lazily with their library defaults on first use, so the constructors may
 * leave them null. One shared instance is reachable through Default, which is created on first
 * read and can be replaced.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace DravoNia.Modeling
{
    public class ActionComparer : IComparer<Action>
    {
        /// <summary>
        /// Default key sequence: Finish is compared first, then Start, then Operator. Session is
        /// only consulted if a caller includes it.
        /// </summary>
        private ActionComparison[] order = new ActionComparison[] { ActionComparison.Finish, ActionComparison.Start, ActionComparison.Operator };
        private IComparer<IOperator> opComparer = null;
        private IComparer<SessionInfo> sessionComparer = null;

        /// <summary>
        /// The setter rejects null or empty arrays, so any ordering set through it has at least one
        /// key.
        /// </summary>
        public ActionComparison[] Order { get { return order; } set
        {
            if (value == null || value.Length < 1)
                throw new ArgumentException("Empty ordering.");
            order = value;
        }}
        /// <summary>
        /// A null comparer, whether never set or assigned null, is replaced by
        /// OperatorComparer.Default on the next read.
        /// </summary>
        public IComparer<IOperator> OpComparer
        {
            get
            {
                if (opComparer == null)
                    opComparer = OperatorComparer.Default;
                return opComparer;
            }
            set { opComparer = value; }
        }
        public IComparer<SessionInfo> SessionComparer
        {
            get
            {
                if (sessionComparer == null)
                    sessionComparer = Modeling.SessionComparer.Default;
                return sessionComparer;
            }
            set { sessionComparer = value; }
        }

        private static ActionComparer defaultComparer = null;
        /// <summary>
        /// Lazily created on first read; setting it to null makes the next read build a fresh
        /// default instance.
        /// </summary>
        public static ActionComparer Default
        {
            get
            {
                if (defaultComparer == null)
                    defaultComparer = new ActionComparer();
                return defaultComparer;
            }
            set { defaultComparer = value; }
        }

        public ActionComparer() { }
        public ActionComparer(IComparer<IOperator> opComparer, IComparer<SessionInfo> sessionComparer)
        {
            this.opComparer = opComparer;
            this.sessionComparer = sessionComparer;
        }
        /// <summary>
        /// The array is stored as given, without the check the Order setter applies.
        /// </summary>
        public ActionComparer(params ActionComparison[] order) { this.order = order; }
        public ActionComparer(IComparer<IOperator> opComparer, IComparer<SessionInfo> sessionComparer, params ActionComparison[] order)
        {
            this.opComparer = opComparer;
            this.sessionComparer = sessionComparer;
            this.order = order;
        }

        /// <summary>
        /// Null actions sort before non-null ones, and two nulls are equal. Otherwise keys are
        /// tried in Order and the first non-zero result wins. Example with the default order: two
        /// actions with equal Finish but Start 5 and 9 give a negative result at the Start key, and
        /// Operator is never looked at.
        /// </summary>
        public int Compare(Action x, Action y)
        {
            if (x == null)
                return y == null ? 0 : -1;
            if (y == null)
                return +1;

            // Key values not handled by the switch leave compare unset and fall through to the
            // next key.
            for (int order = 0; order < this.order.Length; order++)
            {
                int compare;
                switch (this.order[order])
                {
                    case ActionComparison.Start:
                        compare = x.Start.CompareTo(y.Start);
                        if (compare != 0)
                            return compare;
                        break;
                    case ActionComparison.Finish:
                        compare = x.Finish.CompareTo(y.Finish);
                        if (compare != 0)
                            return compare;
                        break;
                    case ActionComparison.Operator:
                        // A null Op sorts before any non-null Op; two null Ops are equal here.
                        compare = x.Op == null ? (y.Op == null ? 0 : -1) : (y.Op == null ? +1 : this.OpComparer.Compare(x.Op, y.Op));
                        if (compare != 0)
                            return compare;
                        break;
                    case ActionComparison.Session:
                        // Same null rule as Operator: a null Session sorts first, two nulls are equal.
                        compare = x.Session == null ? (y.Session == null ? 0 : -1) : (y.Session == null ? +1 : this.SessionComparer.Compare(x.Session, y.Session));
                        if (compare != 0)
                            return compare;
                        break;
                }
            }
            // The ID decides only when all listed keys tie, so distinct actions with equal keys
            // still get a fixed order.
            return x.ID.CompareTo(y.ID);
        }
    }
}
