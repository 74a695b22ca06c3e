// Stands in for the LZMA SDK's SevenZip namespace (CoderPropID, ICodeProgress) as DravoNia.Utility
// calls it. Only the members the program calls are here.
using System;

namespace SevenZip
{
	/// <summary>Names of the encoder settings passed to LzmaEncoder.SetCoderProperties.</summary>
	public enum CoderPropID
	{
		DictionarySize,
		PosStateBits,
		LitContextBits,
		LitPosBits,
		NumFastBytes,
		MatchFinder,
		Algorithm,
		EndMarker,
	}

	/// <summary>Receives progress while coding.</summary>
	public interface ICodeProgress
	{
		void SetProgress(long inSize, long outSize);
	}

	/// <summary>The compressed data is not valid.</summary>
	public class DataErrorException : ApplicationException
	{
		public DataErrorException() : base("Data Error") { }
		public DataErrorException(string message, Exception inner) : base(message, inner) { }
	}

	/// <summary>A coder setting that is not supported.</summary>
	public class InvalidParamException : ApplicationException
	{
		public InvalidParamException(string message) : base(message) { }
	}
}
