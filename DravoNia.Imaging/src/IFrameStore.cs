using System.Collections.Generic;

namespace DravoNia.Imaging
{
    /// <summary>
    /// A store of equally sized frames addressed by number (memory, a scratch file, or an image
    /// reader). Row -1 in Write means the whole frame; null data deletes the frame.
    /// </summary>
    public interface IFrameStore : System.IDisposable
    {
        string Name { get; }
        int RowLen { get; }
        long FrameLen { get; }
        int FrameCount { get; }
        long[] Frames { get; }
        bool Compressed { get; }
        long Bytes { get; }
        bool CanWrite { get; }
        bool CanExtend { get; }
        bool Contains(long frame);
        long GetBytes(long frame);
        byte[] ReadFrame(long frame);
        IEnumerable<byte[]> ReadRows(long frame, int start, int end);
        void Write(long frame, int row, byte[] data);
        long Defrag(bool truncate);
        void Destroy();
    }

    /// <summary>Produces the content of a frame binding from another frame or store (crop, import).</summary>
    internal interface IFrameBindingFilter
    {
        StoreInfo DependencyStore { get; set; }
        FrameBinding DependencyFrame { get; set; }
        bool IsFast { get; }
        void Connect(FrameBinding sink);
        void Disconnect(FrameBinding sink);
        byte[] ReadFrame();
        IEnumerable<byte[]> ReadRows(int start, int end);
    }

    /// <summary>Marks a saved version of a frame set, to restore it later.</summary>
    public interface ISaveToken
    {
        long Saved { get; }
        long Activated { get; }
    }
}
