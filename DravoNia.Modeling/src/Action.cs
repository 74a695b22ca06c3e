using System;
using System.Collections;
using System.Xml.Serialization;

namespace DravoNia.Modeling
{
    /// <summary>
    /// A recorded run of one operator, holding the results it produced keyed by pin.
    /// </summary>
    [Serializable]
    public class Action
    {
        public Action(IOperator op)
        {
            this.op = op;
            // Start is stamped in UTC at construction; Finish stays at DateTime.MinValue until a
            // caller sets it.
            this.start = DateTime.UtcNow;
        }

        public Action(int id, IOperator op)
        {
            this.id = id;
            this.op = op;
            this.start = DateTime.UtcNow;
        }

        /// <summary>
        /// Gets or sets the id for this action
        /// </summary>
        public int ID
        {
            get { return id; }
            set { id = value; }
        }

        [XmlIgnore()]
        public IOperator Op
        {
            get { return op; }
            set { op = value; }
        }

        public SessionInfo Session
        {
            get { return session; }
            set { session = value; }
        }

        public IDictionary Results
        {
            get { return results; }
            set { results = value; }
        }

        public DateTime Start
        {
            get { return start; }
            set { start = value; }
        }

        public DateTime Finish
        {
            get { return finish; }
            set { finish = value; }
        }

        #region Methods

        public Result AddResult(object val, OperatorPin pin, ResultType effect)
        {
            Result addition = new Result();
            addition.Action = this;
            addition.Value = val;
            addition.Pin = pin;
            addition.Effect = effect;
            // Results are keyed by pin, so a second result for the same pin replaces the first.
            this.results[pin] = addition;
            return addition;
        }

        /// <summary>
        /// Determine whether the input model appears in this action's dependencies
        /// </summary>
        /// <param name="m">The model that may or may not have participated</param>
        /// <returns>True if affected by <c>m</c>, false otherwise</returns>
        public bool HasDependency(IModel m)
        {
            // Only results whose value is the model's Guid count; a result holding anything else
            // is never a match.
            foreach (Result r in results.Values)
                if (r.Value is Guid && (Guid) r.Value == m.ID && r.Effect == ResultType.Dependency)
                    return true;
            return false;
        }

        /// <summary>
        /// Determine whether the input model updated in this action
        /// </summary>
        /// <param name="m">The model that may or may not have updated</param>
        /// <returns>True if updated by <c>m</c>, false otherwise</returns>
        public bool HasUpdated(IModel m)
        {
            foreach (Result r in results.Values)
                if (r.Value is Guid && (Guid) r.Value == m.ID && r.Effect == ResultType.Update)
                    return true;
            return false;
        }

        /// <summary>
        /// Determine whether the input model is imported in this action
        /// </summary>
        /// <param name="m">The model that may or may not have been imported</param>
        /// <returns>True if imported by <c>m</c>, false otherwise</returns>
        public bool HasImported(IModel m)
        {
            foreach (Result r in results.Values)
                if (r.Value is Guid && (Guid) r.Value == m.ID && r.Effect == ResultType.Import)
                    return true;
            return false;
        }

        /// <summary>
        /// Returns the results that resulted in a dependency
        /// </summary>
        /// <returns>An array of results</returns>
        public Result[] GetDependencies()
        {
            ArrayList dependencies = new ArrayList(this.results.Count);
            foreach (Result r in this.results.Values)
                if (r.Effect == ResultType.Dependency)
                    dependencies.Add(r);
            return (Result[]) dependencies.ToArray(typeof (Result));
        }

        /// <summary>
        /// Returns the results that resulted in an update
        /// </summary>
        /// <returns>An array of results</returns>
        public Result[] GetUpdates()
        {
            ArrayList updates = new ArrayList(this.results.Count);
            foreach (Result r in this.results.Values)
                if (r.Effect == ResultType.Update)
                    updates.Add(r);
            return (Result[]) updates.ToArray(typeof (Result));
        }

        /// <summary>
        /// Returns the results that resulted in an import
        /// </summary>
        /// <returns>An array of results</returns>
        public Result[] GetImports()
        {
            ArrayList imports = new ArrayList(this.results.Count);
            foreach (Result r in this.results.Values)
                if (r.Effect == ResultType.Import)
                    imports.Add(r);
            return (Result[]) imports.ToArray(typeof (Result));
        }
        
        /// <summary>
        /// Returns the results stored for output pins
        /// </summary>
        /// <returns>An array of results</returns>
        public Result[] GetOutputs()
        {
            ArrayList outputs = new ArrayList(this.results.Count);
            // Keys must be OperatorPin instances, since the loop casts every key to that type.
            foreach (OperatorPin p in this.results.Keys)
                if (p.IsOutput)
                    outputs.Add(this.results[p]);
            return (Result[]) outputs.ToArray(typeof (Result));
        }

        #endregion

        #region Overrides

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(obj, null)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (!(obj is Action)) return false;
            Action a = (Action) obj;

            // Equality also compares operator, start and finish, while the hash uses only id;
            // equal actions still share a hash since they share an id.
            return a.id == this.id && Equals(a.op, this.op) && a.start == this.start && a.finish == this.finish;
        }

        public override int GetHashCode()
        {
            return id.GetHashCode();
        }

        public override string ToString()
        {
            if (op != null) {
                // DateTime.MinValue marks an unfinished action, which prints its operator name in
                // parentheses.
                if (finish != DateTime.MinValue)
                    return string.Format("{0} {1}", op.Name, finish);
                else
                    return string.Format("({0})", op.Name);
            } else
                return "()";
        }

        #endregion

        #region Members

        /// <summary>
        /// -1 marks an action created without an id.
        /// </summary>
        private int id = -1;
        private IOperator op;
        private SessionInfo session;
        private DateTime start = DateTime.MinValue;
        private DateTime finish = DateTime.MinValue;
        private IDictionary results = new Hashtable();

        #endregion
    }
}
