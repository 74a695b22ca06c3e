using System;
using System.Collections;
using System.Collections.Generic;
using DravoNia.Utility;

namespace DravoNia.Modeling
{
    /// <summary>
    /// Compares two objects of the IModel interface on the basis of their Name,
    /// Type, Source, or Time.  IModel.ID is used as a tiebreaker.  The
    /// comparison processes the serial elements of attributes lexicographically,
    /// until it either detects a difference or has no more elements in one of
    /// the attributes, in which case the shorter attribute is regarded as the
    /// lesser. If two attributes have no differences and no missing elements,
    /// the specified GUIDs determine the outcome.
    /// </summary>
    public class ModelComparer : IComparer<IModel>
    {
        private IComparer<string> nameComparer;
        /// <summary>
        /// Object used to compare IModel.Name.
        /// </summary>
        public IComparer<string> NameComparer
        {
            get
            {
                if (nameComparer == null)
                {
                    nameComparer = new NaturalStringComparer(true);
                }
                return nameComparer;
            }
            set { nameComparer = value; }
        }

        private IComparer<IOperator> sourceComparer;
        /// <summary>
        /// Object used to compare the operators of IModel.Source.
        /// </summary>
        public IComparer<IOperator> SourceComparer
        {
            get
            {
                if (sourceComparer == null)
                {
                    sourceComparer = OperatorComparer.Default;
                }
                return sourceComparer;
            }
            set { sourceComparer = value; }
        }

        /// <summary>
        /// The default is created lazily without locking, so concurrent first reads may each build
        /// an instance. Assigning null makes the next read create a fresh one.
        /// </summary>
        private static ModelComparer defaultComparer;
        /// <summary>
        /// Global default ModelComparer instance.
        /// </summary>
        public static ModelComparer Default
        {
            get
            {
                if (defaultComparer == null)
                {
                    defaultComparer = new ModelComparer();
                }
                return defaultComparer;
            }
            set { defaultComparer = value; }
        }

        /// <summary>
        /// By default models sort by Name, then by Time, then by ID.
        /// </summary>
        private ModelComparison[] order = new ModelComparison[] { ModelComparison.Name, ModelComparison.Time };
        /// <summary>
        /// Specifies which properties of IModel (and in what order) the comparison
        /// will use: Name, Type, Source, or Time.
        /// </summary>
        public ModelComparison[] Order
        {
            get { return order; }
            set { order = value; }
        }

        /// <summary>
        /// Sets Order to its default value.
        /// </summary>
        public ModelComparer()
        { }

        /// <summary>
        /// Sets a custom nameComparer, but leaves Order to its default value.
        /// </summary>
        /// <param name="nameComparer">Custom IComparer object</param>
        public ModelComparer(IComparer<string> nameComparer)
        {
            this.nameComparer = nameComparer;
        }

        /// <summary>
        /// Set a custom order.
        /// </summary>
        /// <param name="order">Custom ordering of comparison properties</param>
        public ModelComparer(params ModelComparison[] order)
        {
            this.order = order;
        }

        /// <summary>
        /// Set both nameComparer and Order to custom values.
        /// </summary>
        /// <param name="nameComparer">Custom IComparer object</param>
        /// <param name="order">Custom ordering of comparison properties</param>
        public ModelComparer(IComparer<string> nameComparer, params ModelComparison[] order)
        {
            this.nameComparer = nameComparer;
            this.order = order;
        }

        /// <summary>
        /// Determines which IModel object precedes the other in a sort.
        /// </summary>
        /// <returns>less than zero if x precedes y, greater than zero if y precedes x, zero if objects are equivalent.</returns>
        public int Compare(IModel x, IModel y)
        {
            // Nulls sort first: two nulls are equal, and a null precedes any non-null model.
            if (x == null)
            {
                if (y == null) return 0;
                else return -1;
            }
            if (y == null) return 1;

            // A null Order skips every criterion, so models are then ranked by ID alone.
            if (order != null)
            {
                // Criteria are tried in array order, and the first nonzero result decides. Later
                // criteria only break ties left by earlier ones.
                foreach (ModelComparison c in order)
                {
                    int b;
                    switch (c)
                    {
                        #region Name
                        case ModelComparison.Name:
                            b = NameComparer.Compare(x.Name, y.Name);
                            if (b != 0) return b;
                            break;
                        #endregion
                        #region Type
                        case ModelComparison.Type:
                            // The runtime class names are compared with the name comparer, so a
                            // natural comparer puts "Mask2" before "Mask10".
                            b = NameComparer.Compare(x.GetType().Name, y.GetType().Name);
                            if (b != 0) return b;
                            break;
                        #endregion
                        #region Source
                        case ModelComparison.Source:
                            // A model without a Source is passed on as a null operator, and
                            // SourceComparer must accept that.
                            b = SourceComparer.Compare(
                                x.Source == null ? null : x.Source.Op,
                                y.Source == null ? null : y.Source.Op);
                            if (b != 0) return b;
                            break;
                        #endregion
                        #region Time
                        case ModelComparison.Time:
                            // A model without a Source sorts before one with a Source. Two models
                            // without a Source fall through to the next criterion.
                            if (x.Source == null)
                            {
                                if (y.Source != null)
                                    return -1;
                            }
                            else
                            {
                                if (y.Source == null)
                                    return 1;
                                // Finish time is compared before Start time, so a step that
                                // finished earlier comes first even if it started later.
                                if (x.Source.Finish != y.Source.Finish)
                                    return x.Source.Finish.CompareTo(y.Source.Finish);
                                if (x.Source.Start != y.Source.Start)
                                    return x.Source.Start.CompareTo(y.Source.Start);
                            }
                            break;
                        #endregion
                    }
                }
            }
            // The ID breaks every remaining tie, so two distinct models compare as equal only when
            // their IDs are equal.
            return x.ID.CompareTo(y.ID);
        }
    }

    /// <summary>
    /// Compares two objects of the IOperator interface on the basis of their 
    /// Group, Name, and IOperator.InputList.
    ///
    /// The comparison processes the serial elements of attributes
    /// lexicographically, until it either detects a difference or has no more
    /// elements in one of the attributes, in which case the shorter attribute is
    /// regarded as the lesser.
    /// </summary>
    public class OperatorComparer : IComparer<IOperator>
    {
        private static OperatorComparer defaultComparer;
        /// <summary>
        /// Global default OperatorComparer instance.
        /// </summary>
        public static OperatorComparer Default
        {
            get
            {
                if (defaultComparer == null)
                {
                    defaultComparer = new OperatorComparer();
                }
                return defaultComparer;
            }
            set
            {
                // Null is rejected here, so Default never returns null once it has been set.
                if (value == null) throw new ArgumentNullException("value");
                defaultComparer = value;
            }
        }

        /// <summary>
        /// The default order is Group, Name, then Inputs. The Order setter rejects a null or empty
        /// array.
        /// </summary>
        private OpComparison[] order = new OpComparison[] { OpComparison.Group, OpComparison.Name, OpComparison.Inputs };
        /// <summary>
        /// Specifies an ordering of the properties of IOperator: Group, Name,
        /// Origin, or Inputs.  The default order is Group, Name, Inputs.
        /// </summary>
        public OpComparison[] Order
        {
            get { return order; }
            set
            {
                if (value == null || value.Length < 1)
                {
                    throw new ArgumentException("Empty ordering.");
                }
                order = value;
            }
        }

        private IComparer<string> nameComparer;
        /// <summary>
        /// Object used to compare IOperator.Name.
        /// </summary>
        public IComparer<string> NameComparer
        {
            get
            {
                if (nameComparer == null)
                {
                    nameComparer = new NaturalStringComparer (true);
                }
                return nameComparer;
            }
            set { nameComparer = value; }
        }

        private IComparer<IEnumerable> inputsComparer;
        /// <summary>
        /// Object used to compare IOperator.InputList.
        /// </summary>
        public IComparer<IEnumerable> InputsComparer
        {
            get
            {
                if (inputsComparer == null)
                {
                    inputsComparer = new SequenceComparer (new NaturalStringComparer (true));
                }
                return inputsComparer;
            }
            set { inputsComparer = value; }
        }

        private IComparer<SessionInfo> originComparer;
        /// <summary>
        /// Object used to compare IOperator.Origin.
        /// </summary>
        public IComparer<SessionInfo> OriginComparer
        {
            get
            {
                if (originComparer == null)
                {
                    originComparer = SessionComparer.Default;
                }
                return originComparer;
            }
            set { originComparer = value; }
        }

        /// <summary>
        /// Sets Order to its default value.
        /// </summary>
        public OperatorComparer()
        {}

        /// <summary>
        /// Sets a custom ordering of comparison criteria.
        /// </summary>
        /// <param name="order">Custom ordering.</param>
        public OperatorComparer(params OpComparison[] order)
        {
            // This goes through the Order setter, so an empty params list throws
            // ArgumentException.
            Order = order;
        }

        public int Compare(IOperator x, IOperator y)
        {
            if (x == null)
            {
                if (y == null) return 0;
                else return -1;
            }
            if (y == null) return 1;

            // Criteria are tried in Order, and the first nonzero result decides. The != test is
            // reference-aware string inequality, so equal strings fall through to the next property.
            foreach (OpComparison c in order)
            {
                int b = 0;
                switch (c)
                {
                    case OpComparison.Group:
                        if (x.Group != y.Group) b = NameComparer.Compare(x.Group, y.Group);
                        break;
                    case OpComparison.Name:
                        if (x.Name != y.Name) b = NameComparer.Compare(x.Name, y.Name);
                        break;
                    case OpComparison.Origin:
                        b = OriginComparer.Compare(x.Origin, y.Origin);
                        break;
                    case OpComparison.Inputs:
                        // Inputs are compared element by element with a natural string comparer, and
                        // a shorter sequence counts as the lesser.
                        b = InputsComparer.Compare(x.Inputs, y.Inputs);
                        break;
                }
                if (b != 0) return b;
            }
            return 0;
        }
    }
}
