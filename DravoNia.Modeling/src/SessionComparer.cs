using System;
using System.Collections.Generic;

namespace DravoNia.Modeling {
  /// <summary>
  /// Compares sessions with respect to a collection of potential criteria
  /// </summary>
  public class SessionComparer : IComparer<SessionInfo> {
    /// <summary>
    /// Created lazily on first use without locking, so concurrent first calls can each build their
    /// own instance.
    /// </summary>
    static SessionComparer defaultComparer;
    
    IComparer<AgentInfo> agentComparer;
    /// <summary>
    /// The default ranks begin time first, then end time, then agent.
    /// </summary>
    SessionComparison[] order =
      new SessionComparison[] { SessionComparison.Begin,
                                SessionComparison.End,
                                SessionComparison.Agent };

    /// <summary>
    /// Criteria that determines ordering between sessions, in descending order
    /// of rank.
    /// </summary>
    public SessionComparison[] Order {
      get { return order; }
      // The array is stored by reference, so changes made by the caller to it later also change
      // this comparer's order.
      set { order = value; }
    }

    /// <summary>
    /// Comparer used for the agents, if and when the Agent element
    /// appears in the session comparison criteria. Defaults to 
    /// AgentComparer.Default.
    /// </summary>
    public IComparer<AgentInfo> AgentComparer {
      get {
        if (agentComparer == null)
          agentComparer = Modeling.AgentComparer.Default;
        return agentComparer;
      }
      set { agentComparer = value; }
    }

    /// <summary>
    /// Gets or sets the default comparer, used when no comparer is 
    /// specified explicitly.
    /// </summary>
    public static SessionComparer Default {
      get {
        if (defaultComparer==null)
          defaultComparer = new SessionComparer();
        return SessionComparer.defaultComparer;
      }
      set { SessionComparer.defaultComparer = value; }
    }

    /// <summary>
    /// Initializes a comparer that compares sessions based on the default
    /// criteria.
    /// </summary>
    public SessionComparer() { }

    /// <summary>
    /// Initializes a comparer that uses the provided comparer to 
    /// compare agents embedded within sessions.
    /// </summary>
    public SessionComparer(IComparer<AgentInfo> agentComparer) {
      this.agentComparer = agentComparer;
    }

    /// <summary>
    /// Initializes a comparer that compares sessions based on the specified
    /// criteria.
    /// </summary>
    public SessionComparer(params SessionComparison[] order) {
      Order = order;
    }

    /// <summary>
    /// Initializes a comparer that uses the provided comparer to 
    /// compare agents embedded within sessions based
    /// on the specified criteria.
    /// </summary>
    public SessionComparer(IComparer<AgentInfo> agentComparer,
      params SessionComparison[] order) {
      this.agentComparer = agentComparer;
      Order = order;
    }

    /// <summary>
    /// Compares two sessions for order with respect to the 
    /// criteria Order.
    /// </summary>
    public int Compare(SessionInfo x, SessionInfo y) {
      if (x == null)
        return y == null ? 0 : -1;
      else if (y == null)
        return 1;

      // A null Order skips straight to the ID comparison below.
      if (order != null)
        unchecked {
          int compare;
          for (int i = 0; i < order.Length; i++)
            switch (order[i]) {
              case SessionComparison.Begin:
                compare = x.Begin.CompareTo(y.Begin);
                if (compare != 0)
                  return compare;
                break;
              case SessionComparison.End:
                compare = x.End.CompareTo(y.End);
                if (compare != 0)
                  return compare;
                break;
              case SessionComparison.Agent:
                compare = this.AgentComparer.Compare(x.Agent, y.Agent);
                if (compare != 0)
                  return compare;
                break;
            }
        }

      // When every criterion ties, or Order is empty, the ID comparison gives the final result, so
      // distinct IDs never compare as equal.
      return x.ID.CompareTo(y.ID);
    }
  }
}
