/*
 * Identifies a session by integer ID, with an agent and begin and end times. Equality and hashing
 * use only the ID. The public constructors stamp Begin with the current UTC time and set End to
 * DateTime.MinValue.
 */
using System;
using DravoNia.Modeling;

namespace DravoNia.Modeling
{
    [Serializable]
    public sealed class SessionInfo
    {
        private int id = -1;
        private AgentInfo agent;
        private DateTime begin;
        private DateTime end;

        public int ID { get { return id; } set { id = value; } }
        public AgentInfo Agent { get { return agent; } set { agent = value; } }
        public DateTime Begin { get { return begin; } set { begin = value; } }
        public DateTime End { get { return end; } set { end = value; } }

        /// <summary>
        /// Returns a new instance on every read, with ID -1, Begin at MaxValue and End at MinValue.
        /// It equals any other session whose ID is -1.
        /// </summary>
        public static SessionInfo Uknown
        {
            get { return new SessionInfo(-1, new AgentInfo(), DateTime.MaxValue, DateTime.MinValue); }
        }
        static public IModelManager DefaultManager;

        private SessionInfo(int id, AgentInfo agent, DateTime begin, DateTime end)
        {
            this.id = id;
            this.agent = agent;
            this.begin = begin;
            this.end = end;
        }

        /// <summary>
        /// The parameterless form uses ID -1 and a new AgentInfo.
        /// </summary>
        public SessionInfo() : this(-1, new AgentInfo()) { }
        public SessionInfo(int id, AgentInfo agent)
        {
            this.id = id;
            this.agent = agent;
            this.begin = DateTime.UtcNow;
            this.end = DateTime.MinValue;
        }

        /// <summary>
        /// Any two sessions with the same ID are equal, whatever their agent or times.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (Object.ReferenceEquals(obj, null))
                return false;
            if (Object.ReferenceEquals(this, obj))
                return true;
            return obj is SessionInfo && id == ((SessionInfo)obj).id;
        }
        /// <summary>
        /// The ID itself serves as the hash, which keeps it consistent with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return id;
        }
    }
}
