/*
 * Keeps a gallery viewer's current T and Z frame positions in step with a shared frame cursor
 * taken from a FieldViewer. Init must run first: it takes the viewer's cursor and frame count, and
 * registers the service with the cursor at low priority so Sync receives T updates. Cleanup
 * unregisters it. Setting either frame property writes through to the cursor only when the value
 * differs, and only T changes raise FramePositionChanged.
 */
using System;
using ValbeVio.MainGUI.Interfaces.GalleryViewer;
using ValbeVio.MainGUI.Views.Imaging;
using DravoNia.Imaging;
using DravoNia.Utility;

namespace ValbeVio.MainGUI.ServiceProvider.GalleryViewer
{
    /// <summary>
    /// 视频查看器 - 多帧切换查看服务
    /// 此服务需要手动清理
    /// </summary>
    public class GVFrameService : GVServiceBase, IGVFrameService, IFrameSynced
    {
        /// <summary>
        /// 关联的画面查看器
        /// </summary>
        private FieldViewer _fieldViewer;

        private int _currentTFrame;
        private int _currentZFrame;

        /// <summary>
        /// 构造
        /// </summary>
        public GVFrameService()
        {
        }

        /// <summary>
        /// 初始化服务
        /// </summary>
        /// <param name="fieldViewer">关联的画面查看器</param>
        public void Init(FieldViewer fieldViewer)
        {
            if (fieldViewer == null)
            {
                throw new ArgumentNullException("fieldViewer");
            }
            _fieldViewer = fieldViewer;

            // Assigning through the property also pulls the cursor's current T into CurrentTFrame,
            // which may raise FramePositionChanged before the service is registered.
            this.Guide = _fieldViewer.Guide;

            this.TotFrameCounts = _fieldViewer.TBar.FrameCount;

            if (this.Guide != null)
            {
                Guide.Add(this, SyncPriority.Low);
            }
        }

        /// <summary>
        /// 清理
        /// </summary>
        public override void Cleanup()
        {
            if (this.Guide != null)
            {
                Guide.Remove(this);
            }
            // Clearing Guide leaves CurrentTFrame as it was, because the setter reads T only from
            // a non-null cursor.
            this.Guide = null;

            _fieldViewer = null;
            base.Cleanup();
        }

        public IFrameCursor Guide
        {
            get { return _guide; }
            set
            {
                _guide = value;
                if (this.Guide != null)
                {
                    CurrentTFrame = Guide.T;
                }
            }
        }
        private IFrameCursor _guide;

        /// <summary>
        /// 跟客户端 T位置保持同步
        /// </summary>
        /// <param name="dims"></param>
        /// <param name="context"></param>
        public void Sync(FrameDims dims, SeekContext context)
        {
            // 更新当前T位置
            CurrentTFrame = Guide.T;
        }

        public int CurrentTFrame
        {
            get { return _currentTFrame; }
            set
            {
                // The equality check ends repeated assignments early, without another event or
                // cursor write, for example when Sync reports back the T this setter just wrote.
                if (_currentTFrame == value)
                    return;
                _currentTFrame = value;
                onFramePositionChanged();
                // Guide must be non-null here, so assigning a new T before Init or after Cleanup
                // fails.
                if (this.CurrentTFrame != Guide.T)
                    Guide.T = this.CurrentTFrame;
            }
        }

        public int CurrentZFrame
        {
            get { return _currentZFrame; }
            set
            {
                if (_currentZFrame == value)
                    return;
                _currentZFrame = value;
                // Unlike T, a Z change raises no event.
                if (this.CurrentZFrame != Guide.Z)
                    Guide.Z = this.CurrentZFrame;
            }
        }

        /// <summary>
        /// 视频帧数
        /// </summary>
        public int TotFrameCounts { get; private set; }

        /// <summary>
        /// 选中帧范围
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        public void SelectTBarRange(int start, int end)
        {
            // Needs Init to have set _fieldViewer; start and end pass to the time bar unchanged.
            _fieldViewer.TBar.SelectedRange = new Range(start, end);
        }

        /// <summary>
        /// 当播放时切换帧通知（位置改变）
        /// </summary>
        public event EventHandler FramePositionChanged;
        /// <summary>
        /// Raised only from the CurrentTFrame setter, after the new value is stored.
        /// </summary>
        private void onFramePositionChanged()
        {
            if (FramePositionChanged != null)
                FramePositionChanged(this, EventArgs.Empty);
        }
    }
}
