using System.Runtime.Serialization;

namespace DravoNia.Utility
{
	/// <summary>
	/// An object that deserialization fills in place instead of creating a new one
	/// (ReplacementSurrogate, TypeUtil.Deserialize).
	/// </summary>
	public interface IReplaceable
	{
		void GetObjectData(SerializationInfo info, StreamingContext context);
		void SetObjectData(SerializationInfo info, StreamingContext context);
	}
}
