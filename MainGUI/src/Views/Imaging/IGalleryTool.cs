/*
 * Contract for a disposable tool that is linked to a FieldGallery and toggled active. It is told
 * about reorders through an index map and asked to draw itself per locale.
 */
using System;
using System.Drawing;


namespace ValbeVio.MainGUI.Views.Imaging
{
    public interface IGalleryTool : IDisposable
    {
        string Name { get; }
        bool Active { get; set; }
        bool EnableMiniMapInput { get; }

        void Link(FieldGallery fg);
        void Init();
        void Clear();
        void UpdateForReorder(int[] map);
        bool CheckVisible(int locale);
        bool Draw(int locale, Graphics g, RectangleF clip, int z, int t, float scale);
    }
}
