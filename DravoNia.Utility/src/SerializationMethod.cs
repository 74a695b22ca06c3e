namespace DravoNia.Utility
{
	/// <summary>
	/// How TypeUtil and FileUtil serialize an object. Any picks one from the type; BinaryFormatter
	/// and Native name Binary.
	/// </summary>
	public enum SerializationMethod
	{
		Any = 0,
		Binary = 1,
		BinaryFormatter = Binary,
		Native = Binary,
		SOAP = 2,
		XML = 3,
	}
}
