/*
 * Sorts AgentInfo objects by a configurable sequence of text keys (Name, Group, Role by default),
 * each compared with a replaceable string comparer. Compare walks that sequence and returns the
 * first nonzero result, falling back to id when every key ties. Default lazily creates one shared
 * instance.
 */
using System;
using System.Collections.Generic;

using DravoNia.Utility;


namespace DravoNia.Modeling
{
	public class AgentComparer: IComparer<AgentInfo>
	{
		AgentComparison[] order = new AgentComparison[] { AgentComparison.Name, AgentComparison.Group, AgentComparison.Role };
		IComparer<string> textComparer;
		static AgentComparer defaultComparer;

		public AgentComparison[] Order { get { return order; } set { order = value; } }
		/// <summary>
		/// If no comparer has been given, a NaturalStringComparer is created on first use and
		/// reused after that.
		/// </summary>
		public IComparer<string> TextComparer { get { if ( textComparer == null ) { textComparer = new NaturalStringComparer(true); } return textComparer; } set { textComparer = value; } }

		public static AgentComparer Default { get { if ( defaultComparer == null ) { defaultComparer = new AgentComparer(); } return defaultComparer; } set { defaultComparer = value; } }

		public AgentComparer() { }
		public AgentComparer(IComparer<string> textComparer) { this.textComparer = textComparer; }
		public AgentComparer(params AgentComparison[] order) { Order = order; }
		public AgentComparer(IComparer<string> textComparer, params AgentComparison[] order) { this.textComparer = textComparer; Order = order; }

		public int Compare(AgentInfo x, AgentInfo y)
		{
			// Null agents sort before any non-null agent, and two nulls compare as equal.
			if ( x == null ) { return y == null ? 0 : -1; }
			if ( y == null ) { return 1; }

			// A null order skips all keys, so only id decides; values the switch doesn't handle
			// are skipped.
			if ( order != null )
			{
				int i;
				for ( int c = 0; c < order.Length; c++ )
				{
					switch ( order[c] )
					{
						case AgentComparison.Name:
							if ( ( i = TextComparer.Compare(x.Name, y.Name) ) != 0 ) { return i; }
							break;

						case AgentComparison.Group:
							if ( ( i = TextComparer.Compare(x.Group, y.Group) ) != 0 ) { return i; }
							break;

						case AgentComparison.Role:
							if ( ( i = TextComparer.Compare(x.Role, y.Role) ) != 0 ) { return i; }
							break;
					}
				}
			}

			// Example: agents with equal Name, Group and Role are ordered by id.
			return x.id.CompareTo(y.id);
		}
	}
}
