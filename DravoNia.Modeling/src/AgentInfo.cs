/*
 * Holds an agent's name, role and group, each "Unknown" by default, with value equality over those
 * three strings. The internal id starts at -1 and plays no part in Equals or GetHashCode.
 */
using System;


namespace DravoNia.Modeling
{
	[Serializable]
	public class AgentInfo
	{
		public string Name { get { return this.name; } set { this.name = value; } }

		public string Role { get { return this.role; } set { this.role = value; } }

		public string Group { get { return this.group; } set { this.group = value; } }


		internal int id = -1;

		private string name = "Unknown";

		private string role = "Unknown";

		private string group = "Unknown";


		public AgentInfo()
		{
		}


		public AgentInfo(string name, string role, string group)
		{
			this.name = name;
			this.role = role;
			this.group = group;
		}


		#region Object overrides


		public override bool Equals(object obj)
		{
			if (ReferenceEquals(obj, null))
				return false;

			if (ReferenceEquals(this, obj))
				return true;

			if (!(obj is AgentInfo))
				return false;

			AgentInfo a = (AgentInfo) obj;
			return a.name == this.name && a.role == this.role && a.group == this.group;
		}


		public override int GetHashCode()
		{
			// XOR of the three string hashes, so equal triples hash alike. Swapping values between
			// fields, such as name and role, gives the same hash. A field set to null makes this
			// call throw.
			return this.name.GetHashCode() ^ this.role.GetHashCode() ^ this.group.GetHashCode();
		}


		#endregion
	}
}
