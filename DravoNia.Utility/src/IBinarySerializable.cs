using System.IO;

namespace DravoNia.Utility
{
	/// <summary>
	/// Writes itself to and reads itself from a binary stream (BinarySerializationUtil).
	/// </summary>
	public interface IBinarySerializable
	{
		void Serialize(BinaryWriter writer);
		/// <summary>False when the data read is not valid.</summary>
		bool Deserialize(BinaryReader reader);
	}
}
