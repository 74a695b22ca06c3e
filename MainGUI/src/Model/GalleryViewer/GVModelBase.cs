/*
 * Wraps an IGVData source as a bindable gallery item: some properties pass reads and writes
 * through to the source object, while frame, size, margin, selection and image are held locally.
 * Setters raise PropertyChanged under their name, and those that change the picture also raise
 * RequestDraw, which carries no data. Assigning SrcObject unhooks the previous source's zoom and
 * event-frame events and hooks the new one's. Reading ImgSrc while it is null also raises
 * RequestDraw.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using ValbeVio.MainGUI.Enums.GalleryViewer;
using ValbeVio.MainGUI.Interfaces.GalleryViewer;
using ValbeVio.MainGUI.ViewModels.GalleryViewer;
using DravoNia.Imaging;
using DravoNia.Utility;

namespace ValbeVio.MainGUI.Model.GalleryViewer
{
    /// <summary>
    /// Basic view model used by PreViewList(PreViewControl), TheaterModeControl, ThumbnailGallery
    /// </summary>
    public class GVModelBase : ModelBase, IGVBasicModel
    {
        /// <summary>
        /// PropertyChanged listeners match on these strings, so each must equal the name of the
        /// property it announces.
        /// </summary>
        public const string FrameTypePropertyName = "FrameType";
        public const string ImgSrcPropertyName = "ImgSrc";
        public const string IsSelectedPropertyName = "IsSelected";
        public const string TFramePropertyName = "TFrame";
        public const string ZFramePropertyName = "ZFrame";
        public const string DisplaySizePropertyName = "DisplaySize";
        public const string TResPropertyName = "TRes";
        public const string TUnitPropertyName = "TUnit";
        public const string XYResPropertyName = "XYRes";
        public const string XYUnitPropertyName = "XYUnit";
        public const string TimePropertyName = "Time";
        public const string MarginPropertyName = "Margin";

        /// <summary>
        /// These fields are protected, so subclasses can change state without going through the
        /// setters' notifications.
        /// </summary>
        protected  bool _isViewVisibleToUser;
        /// <summary>
        /// Initial size 120 skips the setter, so the clamp to a minimum of 20 applies only to later
        /// assignments.
        /// </summary>
        protected double _displaySize = 120;
        protected BitmapSource _imgSrc;
        protected Size _originalImageRes;
        protected bool _isSelected;
        protected int _tFrame;
        protected int _zFrame;
        private double _margin;
        private IGVData _srcObject;

        public GVModelBase(IGVData srcData)
        {
            // Almost every property reads SrcObject, so a null source would fail on first use.
            if (srcData == null)
                throw new ArgumentNullException("srcData");

            SrcObject = srcData;
            // Starts true so that the first visibility change after construction requests a draw.
            ShouldUpdateWhenViewerVisiblityChanged = true;
        }

        /// <summary>
        /// 可見度
        /// </summary>
        public bool IsViewVisibleToUser
        {
            get { return _isViewVisibleToUser; }
            set
            {
                // Repeating the same value returns here, so it neither draws nor clears the
                // one-shot flag.
                if (_isViewVisibleToUser == value)
                    return;
                _isViewVisibleToUser = value;
                // One-shot redraw: with the flag true, becoming visible draws and clears it;
                // becoming hidden again draws nothing until a zoom change sets the flag again.
                if (ShouldUpdateWhenViewerVisiblityChanged)
                {
                    OnRequestDrawEvt();
                    ShouldUpdateWhenViewerVisiblityChanged = false;
                }
            }
        }

        /// <summary>
        /// 應更新
        /// </summary>
        public bool ShouldUpdateWhenViewerVisiblityChanged { get; set; }

        /// <summary>
        /// 邊界
        /// </summary>
        public double Margin
        {
            get { return _margin; }
            set
            {
                // Unlike IsSelected, this notifies even when the value is unchanged.
                _margin = value;
                NotifyPropertyChanged(MarginPropertyName);
            }
        }

        /// <summary>
        /// 原始資料
        /// </summary>
        public IGVData SrcObject
        {
            get { return _srcObject; }
            protected set
            {
                // Unhooking before replacing stops the old source from calling into this model;
                // both helpers ignore null, so the first assignment from the constructor works.
                deAttachGVDataEvents(_srcObject);
                _srcObject = value;
                attachGVDataEvents(_srcObject);
            }
        }

        /// <summary>
        /// 影像來源
        /// </summary>
        public virtual BitmapSource ImgSrc
        {
            get
            {
                // A missing image raises RequestDraw from inside the getter; the return value is
                // whatever _imgSrc holds afterwards, which is the new image only if a handler set
                // ImgSrc during that call.
                if (_imgSrc == null)
                    OnRequestDrawEvt();
                return _imgSrc;
            }
            set
            {
                // The static Equals also treats two nulls as equal, so clearing an already empty
                // image sends no notification.
                if (Equals(_imgSrc, value)) return;
                _imgSrc = value;
                NotifyPropertyChanged(ImgSrcPropertyName);
            }
        }

        /// <summary>
        /// 是否選取
        /// </summary>
        public virtual bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected == value) return;
                _isSelected = value;
                NotifyPropertyChanged(IsSelectedPropertyName);
            }
        }

        /// <summary>
        /// 放大率
        /// </summary>
        public virtual double ZoomLv
        {
            // There is no local copy or notification here; the source's ZoomLvChanged event brings
            // the change back as a redraw.
            get { return SrcObject.ZoomLv; }
            set { SrcObject.ZoomLv = value; }
        }

        // ========================================================
        #region 時間框架
        /// <summary>
        /// 框架類型
        /// </summary>
        public DisplayObjectTimeType FrameType
        {
            get
            {
                // Order sets precedence: an event frame outranks first, last and middle, and first
                // outranks last. With FirstFrame 0, LastFrame 0 and no event frames, TFrame 0
                // gives First_Frame.
                if (SrcObject.EventFrames != null &&
                    SrcObject.EventFrames.Contains(TFrame))
                    return DisplayObjectTimeType.Event_Frame;

                if (TFrame.Equals(SrcObject.FirstFrame))
                    return DisplayObjectTimeType.First_Frame;
                if (TFrame.Equals(SrcObject.LastFrame))
                    return DisplayObjectTimeType.Last_Frame;
                if (TFrame.Equals(ViewModels.GalleryViewer.Utility.GetMiddleFrame(SrcObject.FirstFrame, SrcObject.LastFrame)))
                    return DisplayObjectTimeType.Middle_Frame;

                // Any frame not matched above.
                return DisplayObjectTimeType.Current_Frame;
            }
        }

        /// <summary>
        /// 顯示尺寸
        /// </summary>
        public virtual double DisplaySize
        {
            get { return _displaySize; }
            set
            {
                // Setting 5 stores 20. Every assignment redraws and notifies, even when the stored
                // value is unchanged.
                value = Math.Max(20, value);
                _displaySize = value;
                OnRequestDrawEvt();
                NotifyPropertyChanged(DisplaySizePropertyName);
            }
        }

        /// <summary>
        /// 時間框架
        /// </summary>
        public virtual int TFrame
        {
            get { return _tFrame; }
            set
            {
                if (_tFrame == value) return;
                _tFrame = value;
                OnRequestDrawEvt();
                // Time is derived from TFrame, so listeners of Time must be told as well.
                NotifyPropertyChanged(TFramePropertyName);
                NotifyPropertyChanged(TimePropertyName);
            }
        }

        /// <summary>
        /// Z幀
        /// </summary>
        public virtual int ZFrame
        {
            get { return _zFrame; }
            set
            {
                if (_zFrame == value) return;
                _zFrame = value;
                OnRequestDrawEvt();
                NotifyPropertyChanged(ZFramePropertyName);
            }
        }
        #endregion

        /// <summary>
        /// XY分辨率
        /// </summary>
        public virtual double XYRes
        {
            get { return SrcObject.XYRes; }
            set
            {
                // This writes straight to the source and notifies every time, with no equality
                // check.
                SrcObject.XYRes = value;
                NotifyPropertyChanged(XYResPropertyName);
            }
        }

        /// <summary>
        /// T解析度
        /// </summary>
        public virtual double TRes
        {
            get { return SrcObject.TRes; }
            set
            {
                // Time is TFrame times TRes; with TFrame 10 and TRes 0.5, Time reads 5.
                SrcObject.TRes = value;
                NotifyPropertyChanged(TResPropertyName);
            }
        }

        /// <summary>
        /// 時間
        /// </summary>
        public double Time { get { return TFrame * TRes; } }

        /// <summary>
        /// 時間單位
        /// </summary>
        public virtual TimeUnit TUnit
        {
            get { return SrcObject.TUnit; }
            set
            {
                // An equal value returns before touching the source, so it raises no notification.
                if (SrcObject.TUnit == value) return;
                SrcObject.TUnit = value;
                NotifyPropertyChanged(TUnitPropertyName);
            }
        }

        /// <summary>
        /// 取樣ID
        /// </summary>
        public int SampleID { get { return SrcObject.SampleID; } }

        /// <summary>
        /// XY單位
        /// </summary>
        public virtual DistanceUnit XYUnit
        {
            get { return SrcObject.XYUnit; }
            set
            {
                if (SrcObject.XYUnit == value)
                    return;
                SrcObject.XYUnit = value;
                NotifyPropertyChanged(XYUnitPropertyName);
            }
        }

        /// <summary>
        /// 附加GVData事件
        /// </summary>
        /// <param name="gvData">GVData</param>
        private void attachGVDataEvents(IGVData gvData)
        {
            // A null source has no events to hook.
            if (gvData == null) return;

            gvData.ZoomLvChanged += HandleSrcObjectZoomLvChanged;
            gvData.EventFramesChanged += HandleSrcObjEventFramesChanged;
        }

        /// <summary>
        /// 處理SrcObjMeasurementChanged
        /// </summary>
        /// <param name="sender">寄件者</param>
        /// <param name="e">事件參數</param>
        public virtual void HandleSrcObjMeasurementChanged(object sender, EventArg<string> e)
        {
            // Senders that are not IGVData are ignored.
            var obj = sender as IGVData;
            if (obj == null) return;

            // Only the "Event Detected" message refreshes FrameType; any other value is ignored.
            if (e.Value.Equals("Event Detected"))
                NotifyPropertyChanged(FrameTypePropertyName);
        }

        /// <summary>
        /// 離開GVData事件
        /// </summary>
        /// <param name="gvData">GVData</param>
        private void deAttachGVDataEvents(IGVData gvData)
        {
            if (gvData == null) return;

            // This removes exactly the handlers that attachGVDataEvents adds.
            gvData.ZoomLvChanged -= HandleSrcObjectZoomLvChanged;
            gvData.EventFramesChanged -= HandleSrcObjEventFramesChanged;
        }

        // ========================================================
        #region Events
        /// <summary>
        /// RequestDraw事件
        /// </summary>
        public event EventHandler RequestDraw;

        /// <summary>
        /// 發出RequestDraw事件
        /// </summary>
        protected void OnRequestDrawEvt()
        {
            // With no subscriber, the request is dropped.
            if (RequestDraw != null)
                RequestDraw(this, EventArgs.Empty);
        }

        /// <summary>
        /// 處理SrcObjectZoomLvChanged
        /// </summary>
        /// <param name="sender">寄件者</param>
        /// <param name="args">事件參數</param>
        public void HandleSrcObjectZoomLvChanged(object sender, EventArgs args)
        {
            var obj = sender as IGVData;
            if (obj == null) return;

            // Sets the visibility flag again, so the next visibility change also redraws, and
            // draws now for the new zoom.
            ShouldUpdateWhenViewerVisiblityChanged = true;
            OnRequestDrawEvt();
        }

        /// <summary>
        /// 處理SrcObjEventFramesChanged
        /// </summary>
        /// <param name="sender">寄件者</param>
        /// <param name="args">事件參數</param>
        public void HandleSrcObjEventFramesChanged(object sender, EventArgs args)
        {
            // Event frames feed only FrameType, so a redraw is not requested.
            NotifyPropertyChanged(FrameTypePropertyName);
        }

        /// <summary>
        /// 更新XY、T解析度和單位
        /// </summary>
        public virtual void UpdateXYTResAndUnits()
        {
            // The pass-through properties have no change events of their own, so this announces
            // their values after the source changed them directly.
            NotifyPropertyChanged(TimePropertyName);
            NotifyPropertyChanged(TUnitPropertyName);
            NotifyPropertyChanged(XYResPropertyName);
            NotifyPropertyChanged(XYUnitPropertyName);
        }
        #endregion
    }
}
