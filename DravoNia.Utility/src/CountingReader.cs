/*
 * Wraps a StreamReader over a file stream and counts each ReadLine call, including the final one
 * that returns null.
 */
using System.IO;

namespace DravoNia.Utility {

	public class CountingReader : StreamReader {
    public int LinesRead;
		public CountingReader(FileStream f) : base(f) {}
    public override string ReadLine() {
      string ret = base.ReadLine();
      LinesRead++;
      return ret;
    }
	}

}
