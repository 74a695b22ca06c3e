namespace DravoNia.Imaging.Readers
{
	/// <summary>
	/// Load information holding a single path and its image reader.
	/// </summary>
	public class SimpleLoadInfo : ILoadInfo
	{
		public string Path { get; set; }

		public ImageReader Reader { get; set; }

		public SimpleLoadInfo(string path, ImageReader reader)
		{
			Path = path;
			Reader = reader;
		}

		public ImageReader GetReader()
		{
			return Reader;
		}

		/// <summary>
		/// One reader serves every position and channel, so p and c are ignored.
		/// </summary>
		public ImageReader GetReader(int p, int c)
		{
			return Reader;
		}
	}
}
