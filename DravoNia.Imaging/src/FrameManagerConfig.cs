using System;

using DravoNia.Utility;

namespace DravoNia.Imaging {
    /// <summary>
    /// Settings for the frame manager's buffer, copying and saving. Sizes are stored in bytes, and
    /// the MB properties convert with whole-MB rounding down.
    /// </summary>
    public class FrameManagerConfig {
        internal bool bufferedRead = true;
        internal bool bufferedWrite = true;
        internal long bufLimitBytes;
        internal long bufTargetBytes;
        internal long bufResetTargetToFrameBytes;
        internal long saveLimit;

        public FrameManager Manager { get; internal set; }

        public bool BufferEnabled { get { return bufferedRead || bufferedWrite; } set { bufferedRead = bufferedWrite = value; } }
        /// <summary>
        /// The maximum volume of the buffer in MB
        /// </summary>
        public int BufferMaxSize { get { return (int)(bufLimitBytes / MathUtil.C_mb); } set { bufLimitBytes = value * MathUtil.C_mb; } }
        /// <summary>
        /// The target volume of the buffer in MB
        /// </summary>
        public int BufferTargetSize { get { return (int)(bufTargetBytes / MathUtil.C_mb); } set { bufTargetBytes = value * MathUtil.C_mb; } }
        /// <summary>
        /// After a read, the buffer volume is reset to target size if it was larger than this value in MB.
        /// </summary>
        public int BufferResetTargetToFrameLimit { get { return (int)(bufResetTargetToFrameBytes / MathUtil.C_mb); } set { bufResetTargetToFrameBytes = value * MathUtil.C_mb; } }
        /// <summary>
        /// Deviation factor up to which object will be kept in buffer on a subsequent read of a larger area.
        /// Buffer may grow beyond target size to match maximum factor.
        /// </summary>
        public float BufferStickyFactor { get; set; }
        /// <summary>
        /// Time during which loaded objects can be kept in buffer while exceeding maximum size
        /// (corresponds to volume of objects multiplied by the stickyFactor)
        /// </summary>
        public int BufferStickyTime { get; set; }
        /// <summary>
        /// If below this volume, the buffered data after a read will always be copied from recently read objects
        /// </summary>
        public long CopyAreaHint { get; set; }
        /// <summary>
        /// If below this volume, the buffered data after a read will always be copied from recently read objects
        /// </summary>
        public long CopyVolumeHint { get; set; }

        /// <summary>
        /// This is the maximum size of data which was read since the frame manager is created.
        /// The oldest saved frames are thrown away.
        /// </summary>
        public long SaveLimit {
            // Lowering the limit trims saved data in the owning manager at once. Raising it only
            // stores the value.
            get { return saveLimit; }
            set {
                long tmp = saveLimit;
                saveLimit = value;
                if (value < tmp && Manager != null && !Manager.IsDisposed) {
                    long removed;
                    Manager.TrimBytes(value, out removed);
                }
            }
        }

        /// <summary>
        /// The folder to contain the intermediate data files during saving.
        /// Automatically created without warning - may thus be altered even after the save task has been saved.
        /// </summary>
        public string SessionFolder { get; set; }

        /// <summary>
        /// Negative defaults, or -1 for the sticky factor, leave those settings unchanged. Limit
        /// and target are always overwritten.
        /// </summary>
        public void SetBuffer(bool enabledRead, bool enabledWrite, long limitBytes, long targetBytes, long targetGrowLimitBytes = -1, float stickyFactor = -1, int stickyTime = -1) {
            bufferedRead = enabledRead;
            bufferedWrite = enabledWrite;
            bufLimitBytes = limitBytes;
            bufTargetBytes = targetBytes;
            if (targetGrowLimitBytes >= 0) bufResetTargetToFrameBytes = targetGrowLimitBytes;
            if (stickyFactor != -1) BufferStickyFactor = stickyFactor;
            if (stickyTime >= 0) BufferStickyTime = stickyTime;
        }

        /// <summary>
        /// The maximum volume of the buffer in bytes
        /// </summary>
        public long GetBufferMaxSizeBytes() { return bufLimitBytes; }

        /// <summary>
        /// If buffer contents is smaller, point will always be kept due to stickyness
        /// </summary>
        public long GetBufferStickySizeBytes() {
            // MaxValue means stickiness is off: there is no limit, no sticky time, or the factor
            // is not numeric.
            if (bufLimitBytes <= 0 || BufferStickyTime <= 0 || !MathUtil.IsNumeric(BufferStickyFactor)) return long.MaxValue;
            else return (long)Math.Ceiling(bufLimitBytes * BufferStickyFactor);
        }

        /// <summary>
        /// Returns true if the image region is small enough to be copied or if read/write operations do not take too long.
        /// </summary>
        /// <param name="isResult">If the region will not be read from storage (i.e. is already in memory)</param>
        /// <param name="isFast">If the read/write operation should take at most the time of accessing the storage</param>
        public bool DecideToCopy(Size4D dims, bool isFast, bool isResult) {
            // Slow reads allow a volume a hundred times larger than fast ones.
            long volume = isFast ? CopyVolumeHint : CopyVolumeHint * 100;
            // Regions already in memory pass against the full volume. The area check applies only
            // to fast operations.
            if (isResult) return dims.Volume < volume && (!isFast || dims.Area <= CopyAreaHint);
            // Regions read from storage must stay under half the volume. The area check applies
            // only to fast operations.
            return dims.Volume < volume / 2 && (!isFast || dims.Area <= CopyAreaHint / 2);
        }

        /// <summary>
        /// Retrieves a deep copy of the configuration object of this frame manager.
        /// If this config is different from the frame manager configuration, applying this config will alter the parent frame manager.
        /// </summary>
        public FrameManagerConfig Clone() {
            // Manager is shared, not copied, so the clone still refers to the same frame manager.
            return new FrameManagerConfig() {
                Manager = Manager,
                bufferedRead = bufferedRead,
                bufferedWrite = bufferedWrite,
                bufLimitBytes = bufLimitBytes,
                bufTargetBytes = bufTargetBytes,
                bufResetTargetToFrameBytes = bufResetTargetToFrameBytes,
                BufferStickyFactor = BufferStickyFactor,
                BufferStickyTime = BufferStickyTime,
                CopyAreaHint = CopyAreaHint,
                CopyVolumeHint = CopyVolumeHint,
                saveLimit = saveLimit,
                SessionFolder = SessionFolder
            };
        }

        public override string ToString() {
            // If any size is set but below 1 MB, raw byte counts are shown so that it does not
            // print as 0MB.
            if (MathUtil.Between(bufLimitBytes, 1, MathUtil.C_mb) || MathUtil.Between(bufTargetBytes, 1, MathUtil.C_mb) || MathUtil.Between(bufResetTargetToFrameBytes, 1, MathUtil.C_mb) || MathUtil.Between(SaveLimit, 1, MathUtil.C_mb)) {
                return String.Format("Buffering={0}, BufferMaxSize={1:N0}, BufferTargetSize={2:N0}, BufferResetTargetToFrameLimit={3:N0}, CopyHeuristic=({4},{5}), SaveLimit={6:N0}",
                    !BufferEnabled ? "None" : bufferedRead ? bufferedWrite ? "RW" : "R" : "W", bufLimitBytes, bufTargetBytes, bufResetTargetToFrameBytes, CopyAreaHint, CopyVolumeHint, SaveLimit);
            } else {
                return String.Format("Buffering={0}, BufferMaxSize={1}MB, BufferTargetSize={2}MB, BufferResetTargetToFrameLimit={3}MB, CopyHeuristic=({4},{5})MiB, SaveLimit={6}MB",
                    !BufferEnabled ? "None" : bufferedRead ? bufferedWrite ? "RW" : "R" : "W", BufferMaxSize, BufferTargetSize, BufferResetTargetToFrameLimit, CopyAreaHint / (MathUtil.C_mib), CopyVolumeHint / (MathUtil.C_mib), SaveLimit / MathUtil.C_mb);
            }
        }
    }
}
