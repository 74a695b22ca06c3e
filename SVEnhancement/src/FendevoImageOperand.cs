using System;
using System.Collections;
using ValbeVio.SVEnhancement.ViewModels.ParameterViewModels;
using DravoNia.Imaging;

namespace ValbeVio.SVEnhancement
{
    /// <summary>
    /// Hashtable keyed by OperandType. A missing key reads as -1 for the indices and false for
    /// IsOffset, so the keys can be absent from serialized data.
    /// </summary>
    [Serializable]
    public class FendevoImageOperand : Hashtable
    {

        public FendevoImageOperand() : base() { }
        /// <summary>
        /// Used for Serialization
        /// </summary>
        protected FendevoImageOperand
            (System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

        public enum OperandType
        {
            ChannelIndex,
            MaskIndex,
            IsOffset,
            ZOffset,
            TOffset,
        }



        public int ChannelIndex
        {
            get
            {
                return (int)(this[OperandType.ChannelIndex] ?? -1);
            }
            set
            {
                this[OperandType.ChannelIndex] = value;
            }
        }

        public int MaskIndex
        {
            get { return (int)(this[OperandType.MaskIndex] ?? -1); }
            set
            {
                this[OperandType.MaskIndex] = value;
            }
        }

        /// <summary>
        /// Any operand without a mask index counts as a channel operation.
        /// </summary>
        public bool IsChannelOperation
        {
            get
            {
                return MaskIndex == -1;
            }
        }

        public bool IsOffset
        {
            get { return (bool)(this[OperandType.IsOffset] ?? false); }
            set { this[OperandType.IsOffset] = value; }
        }

        public OffsetInfo TOffset
        {
            get
            {
                // The getter writes an Empty offset into the table when the entry is missing or
                // has the wrong type, so reading it changes the contents.
                if (this[OperandType.TOffset] == null || !(this[OperandType.TOffset] is OffsetInfo))
                {
                    this[OperandType.TOffset] = OffsetInfo.Empty;
                }

                return (OffsetInfo)(this[OperandType.TOffset] ?? OffsetInfo.Empty);
            }
            set
            {
                if(value == null)
                {
                    value = OffsetInfo.Empty;
                }
                this[OperandType.TOffset] = value;
            }
        }

        public int MapZ(int z, int firstZ, int lastZ)
        {
            return MapZ(z, firstZ, lastZ, 1);
        }
        /// <summary>
        /// Maps the a Z value under the Z offset model to the correct 
        /// Z location relative to the image's actual Z size
        /// </summary>
        /// <param name="z">The Z value to offsetted</param>
        /// <param name="firstZ">The first Z</param>
        /// <param name="lastZ">The last Z</param>
        /// <param name="scale">Not used; the Z value is returned unchanged</param>
        /// <returns>The offsetted value</returns>
        public int MapZ(int z, int firstZ, int lastZ, int scale)
        {
            return z;
        }

        public int MapT(int t, int firstT, int lastT)
        {
            return MapT(t, firstT, lastT,1);
        }

        /// <summary>
        /// Maps the a T value under the T offset model to the correct
        /// T location relative to the image's actual T size
        /// </summary>
        /// <param name="t">The T value to offsetted</param>
        /// <param name="firstT">The first T</param>
        /// <param name="lastT">The last T</param>
        /// <param name="scale">The scale</param>
        /// <returns>The offsetted value</returns>
        public int MapT(int t, int firstT, int lastT, int scale)
        {
            // The offset applies only when IsOffset is set; otherwise t passes through unchanged.
            if (IsOffset == false || TOffset == null)
            {
                return t;
            }
            return (int)TOffset.Map(firstT, lastT, t, scale);

        }

        public int MapVariableT(int t, int firstT, int lastT, int scale, int tOffsetVariable)
        {
            if(IsOffset == false || TOffset == null)
            {
                return t;
            }

            // The clone is offset with the variable value, so the stored TOffset is left
            // unchanged.
            OffsetInfo tempOffset = TOffset.Clone() as OffsetInfo;
            tempOffset.Value = tOffsetVariable;
            return (int)tempOffset.Map(firstT, lastT, t, scale);
        }

        /// <summary>
        /// Compares channel, mask, offset flag and the TOffset value and type. Reading
        /// otherOp.TOffset can add an entry to otherOp. A null otherOp throws.
        /// </summary>
        public bool Equals(FendevoImageOperand otherOp)
        {
            var channelInd = otherOp.ChannelIndex;
            if (ChannelIndex.Equals(channelInd))
            {
                if (MaskIndex.Equals(otherOp.MaskIndex))
                {
                    if (IsOffset.Equals(otherOp.IsOffset) && TOffset.Value.Equals(otherOp.TOffset.Value))
                    {
                        return TOffset.Type.Equals(otherOp.TOffset.Type);
                    }

                }
            }
            return false;
        }

        public string ToExportString()
        {
            // Fields are tab-separated, e.g. "2\t-1\tNoOffset" for channel 2 with no mask and no
            // offset.
            return ChannelIndex.ToString() + '\t' + MaskIndex.ToString() + '\t' + ((IsOffset)&& TOffset != null ? TOffset.ToExportString(): "NoOffset");
        }

        public override object Clone()
        {
            return new FendevoImageOperand()
            {
                ChannelIndex = this.ChannelIndex,
                MaskIndex = this.MaskIndex,
                IsOffset = IsOffset,
                TOffset = this.TOffset.Clone() as OffsetInfo
            };
        }
    }
}
