/*
 * Holds one complete, unchangeable set of thresholding settings and gives it value equality, so
 * two keys with the same settings match in hashed lookups. Keys come from the default constructor
 * (the Default instance), from the public constructor, from any IThreshold via From, or from a
 * plain lower/upper pair. The hash is computed once in each constructor from the same values that
 * equals compares. Equals rejects on a hash mismatch before comparing fields. The IThreshold
 * setters and the change event do nothing, so the stored values and the cached hash cannot drift
 * apart. GetThresholdParams turns a key back into a ThresholdParams.
 */
using System;
using System.Diagnostics;
using DravoNia.Utility;
using ValbeVio.MainGUI.Examination.Thresholding;
namespace ValbeVio.MainGUI.Views.Imaging
{
    [Immutable]
    public class ThrKey : IEquatable<ThrKey>, IThreshold
    {
        /// <summary>
        /// Built by the private constructor, so it keeps the field initializers: BimodalOffset
        /// type, adaptive kernel 101, homotopic kernel 1, upper and upper limit 255.0, and every
        /// other field zero or false.
        /// </summary>
        public static readonly ThrKey Default = new ThrKey();
        private readonly ThresholdMode thrMode;

        /// <summary>
        /// These initializers only matter for Default; the public constructor overwrites every
        /// field.
        /// </summary>
        private readonly ThresholdType thrType = ThresholdType.BimodalOffset;

        private readonly ThresholdScale thrScale;

        private readonly int thrAdaptiveKernelSize = 101;

        private readonly int thrHomotopicKernelSize = 1;

        private readonly int thrHomotopicMinimum;

        private readonly double thrLower;

        private readonly double thrUpper = 255.0;

        private readonly bool thrExcludeZero;

        private readonly bool thrInverted;

        private readonly double thrLowerLimit;

        private readonly double thrUpperLimit = 255.0;

        private readonly bool thrProtectLower;

        /// <summary>
        /// Computed once in each constructor and returned by GetHashCode. It must only ever
        /// be built from the same fields that equals compares.
        /// </summary>
        private int hash;

        public ThresholdMode ThresholdMode
        {
            [DebuggerStepThrough]
            get
            {
                return this.thrMode;
            }
            // The empty setters make IThreshold assignments silently do nothing, which keeps the
            // instance immutable and its precomputed hash valid.
            set
            {
            }
        }

        public ThresholdType ThresholdType
        {
            [DebuggerStepThrough]
            get
            {
                return this.thrType;
            }
            set
            {
            }
        }

        public ThresholdScale ThresholdScale
        {
            [DebuggerStepThrough]
            get
            {
                return this.thrScale;
            }
            set
            {
            }
        }

        public int AdaptiveKernelSize
        {
            [DebuggerStepThrough]
            get
            {
                return this.thrAdaptiveKernelSize;
            }
            set
            {
            }
        }

        public int HomotopicKernelSize
        {
            [DebuggerStepThrough]
            get
            {
                return this.thrHomotopicKernelSize;
            }
            set
            {
            }
        }

        public int HomotopicMinimum
        {
            [DebuggerStepThrough]
            get
            {
                return this.thrHomotopicMinimum;
            }
            set
            {
            }
        }

        public double LowerThreshold
        {
            [DebuggerStepThrough]
            get
            {
                return this.thrLower;
            }
            set
            {
            }
        }

        public double UpperThreshold
        {
            [DebuggerStepThrough]
            get
            {
                return this.thrUpper;
            }
            set
            {
            }
        }

        public bool ExcludeZero
        {
            [DebuggerStepThrough]
            get
            {
                return this.thrExcludeZero;
            }
            set
            {
            }
        }

        public bool HomotopicInverted
        {
            [DebuggerStepThrough]
            get
            {
                return this.thrInverted;
            }
            set
            {
            }
        }

        public double LowerThresholdLimit
        {
            [DebuggerStepThrough]
            get
            {
                return this.thrLowerLimit;
            }
            set
            {
            }
        }

        public double UpperThresholdLimit
        {
            [DebuggerStepThrough]
            get
            {
                return this.thrUpperLimit;
            }
            set
            {
            }
        }

        public bool ProtectLower
        {
            [DebuggerStepThrough]
            get
            {
                return this.thrProtectLower;
            }
            set
            {
            }
        }

        /// <summary>
        /// Not part of the key: it always reads -1, ignores sets, and is left out of both the hash
        /// and equals.
        /// </summary>
        public int IntensityRange
        {
            [DebuggerStepThrough]
            get
            {
                return -1;
            }
            set
            {
            }
        }

        /// <summary>
        /// Always reads true; whether thresholding is on is supplied separately to
        /// GetThresholdParams instead.
        /// </summary>
        public bool ThresholdOn
        {
            get
            {
                return true;
            }
            set
            {
            }
        }

        public bool AllowThreshold
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Add and remove do nothing, so handlers are never stored or raised; the values can never
        /// change anyway.
        /// </summary>
        public event EventHandler ThresholdParamsChanged
        {
            add
            {
            }
            remove
            {
            }
        }

        /// <summary>
        /// Without this call the hash would stay 0 and Default would fail the hash check against an
        /// equal key built by the public constructor.
        /// </summary>
        private ThrKey()
        {
            this.hash = ThrKey.Hash(this.thrMode, this.thrType, this.thrScale, this.thrAdaptiveKernelSize, this.thrHomotopicKernelSize, this.thrHomotopicMinimum, this.thrLower, this.thrUpper, this.thrExcludeZero, this.thrInverted, this.thrLowerLimit, this.thrUpperLimit, this.thrProtectLower);
        }

        /// <summary>
        /// Values are stored as given with no range checks; the hash is computed last from the same
        /// arguments.
        /// </summary>
        public ThrKey(ThresholdMode thrMode, ThresholdType thrType, ThresholdScale thrScale, int thrAdaptiveKernelSize, int thrHomotopicKernelSize, int thrHomotopicMinimum, double thrLower, double thrUpper, bool thrExcludeZero, bool thrInverted, double thrLowerLimit, double thrUpperLimit, bool thrProtectLower)
        {
            this.thrMode = thrMode;
            this.thrType = thrType;
            this.thrScale = thrScale;
            this.thrAdaptiveKernelSize = thrAdaptiveKernelSize;
            this.thrHomotopicKernelSize = thrHomotopicKernelSize;
            this.thrHomotopicMinimum = thrHomotopicMinimum;
            this.thrLower = thrLower;
            this.thrUpper = thrUpper;
            this.thrExcludeZero = thrExcludeZero;
            this.thrInverted = thrInverted;
            this.thrLowerLimit = thrLowerLimit;
            this.thrUpperLimit = thrUpperLimit;
            this.thrProtectLower = thrProtectLower;
            this.hash = ThrKey.Hash(thrMode, thrType, thrScale, thrAdaptiveKernelSize, thrHomotopicKernelSize, thrHomotopicMinimum, thrLower, thrUpper, thrExcludeZero, thrInverted, thrLowerLimit, thrUpperLimit, thrProtectLower);
        }

        /// <summary>
        /// Builds a direct, absolute range threshold and copies it through From(IThreshold), so
        /// every setting not passed here is whatever that ThresholdParams reports.
        /// </summary>
        public static ThrKey From(double lower, double upper)
        {
            return ThrKey.From(new ThresholdParams(ThresholdMode.Direct, ThresholdType.Range, ThresholdScale.Absolute, lower, upper, true));
        }

        /// <summary>
        /// Copies every setting that takes part in the key, but not IntensityRange or ThresholdOn;
        /// a null argument throws NullReferenceException on the first property read.
        /// </summary>
        public static ThrKey From(IThreshold thr)
        {
            return new ThrKey(thr.ThresholdMode, thr.ThresholdType, thr.ThresholdScale, thr.AdaptiveKernelSize, thr.HomotopicKernelSize, thr.HomotopicMinimum, thr.LowerThreshold, thr.UpperThreshold, thr.ExcludeZero, thr.HomotopicInverted, thr.LowerThresholdLimit, thr.UpperThresholdLimit, thr.ProtectLower);
        }

        /// <summary>
        /// Round-trips the stored settings into a new ThresholdParams; the on flag passes straight
        /// through because the key does not store it.
        /// </summary>
        public ThresholdParams GetThresholdParams(bool on)
        {
            return new ThresholdParams(this.thrMode, this.thrType, this.thrScale, this.thrLower, this.thrUpper, on)
            {
                AdaptiveKernelSize = this.thrAdaptiveKernelSize,
                HomotopicKernelSize = this.thrHomotopicKernelSize,
                HomotopicMinimum = this.thrHomotopicMinimum,
                ExcludeZero = this.thrExcludeZero,
                HomotopicInverted = this.thrInverted,
                LowerThresholdLimit = this.thrLowerLimit,
                UpperThresholdLimit = this.thrUpperLimit,
                ProtectLower = this.thrProtectLower
            };
        }

        /// <summary>
        /// A null other gives false. Equal hashes are only a prerequisite, since different settings
        /// can collide, so the field comparison still decides.
        /// </summary>
        public bool Equals(ThrKey other)
        {
            return !object.ReferenceEquals(other, null) && (object.ReferenceEquals(this, other) || (this.hash == other.hash && this.equals(other)));
        }

        public override bool Equals(object obj)
        {
            if (object.ReferenceEquals(obj, null))
            {
                return false;
            }
            if (object.ReferenceEquals(this, obj))
            {
                return true;
            }
            // The is-check also fails for null, but null was already handled above; only ThrKey
            // instances proceed to the hash and field comparison.
            if (!(obj is ThrKey))
            {
                return false;
            }
            var thrKey = (ThrKey)obj;
            return this.hash == thrKey.hash && this.equals(thrKey);
        }

        /// <summary>
        /// The two limits are compared only when ProtectLower is set on both, which the earlier
        /// ProtectLower check guarantees. For example, two keys that differ only in lower limit (0
        /// vs 10) with ProtectLower false are equal, and Hash skips the limits in that case to
        /// match.
        /// </summary>
        private bool equals(ThrKey other)
        {
            return this.thrLower == other.thrLower && this.thrUpper == other.thrUpper && this.thrMode == other.thrMode && this.thrType == other.thrType && this.thrScale == other.thrScale && this.thrAdaptiveKernelSize == other.thrAdaptiveKernelSize && this.thrHomotopicKernelSize == other.thrHomotopicKernelSize && this.thrHomotopicMinimum == other.thrHomotopicMinimum && this.thrExcludeZero == other.thrExcludeZero && this.thrInverted == other.thrInverted && this.thrProtectLower == other.thrProtectLower && (!this.thrProtectLower || (this.thrLowerLimit == other.thrLowerLimit && this.thrUpperLimit == other.thrUpperLimit));
        }

        public override int GetHashCode()
        {
            return this.hash;
        }

        /// <summary>
        /// Folds every equality-relevant value into one int. Any field added to equals must also be
        /// mixed in here, and under the same conditions.
        /// </summary>
        private static int Hash(ThresholdMode thrMode, ThresholdType thrType, ThresholdScale thrScale, int thrAdaptiveKernelSize, int thrHomotopicKernelSize, int thrHomotopicMinimum, double thrLower, double thrUpper, bool thrExcludeZero, bool thrInverted, double thrLowerLimit, double thrUpperLimit, bool thrProtectLower)
        {
            // Enums and flags are packed into the low bits: mode from bit 0, type from bit 2,
            // scale from bit 5, then the three flags at bits 8, 9 and 10.
            int code = (int)thrMode;
            code |= (int)thrType << 2;
            code |= (int)thrScale << 5;
            code |= (thrExcludeZero ? 1 : 0) << 8;
            code |= (thrInverted ? 1 : 0) << 9;
            code |= (thrProtectLower ? 1 : 0) << 10;
            // Each int is shifted by a different amount before the XOR, so equal values in
            // different fields do not cancel. For example, an adaptive kernel of 101 (0x65)
            // contributes 0x00650000, and a homotopic kernel of 1 contributes 0x01000000.
            code ^= (thrHomotopicMinimum << 11 | thrHomotopicMinimum >> 21);
            code ^= (thrAdaptiveKernelSize << 16 | thrAdaptiveKernelSize >> 16);
            code ^= (thrHomotopicKernelSize << 24 | thrHomotopicKernelSize >> 8);
            // A double is reduced to 32 bits by XORing the two halves of its IEEE 754 bit pattern.
            // For example, 255.0 is 0x406FE00000000000; its low half is 0, so it folds to
            // 0x406FE000 before the shift.
            long bits = BitConverter.DoubleToInt64Bits(thrLower);
            int folded = (int)bits ^ (int)(bits >> 32);
            code ^= (folded << 5 | folded >> 27);
            bits = BitConverter.DoubleToInt64Bits(thrUpper);
            folded = ((int)bits ^ (int)(bits >> 32));
            code ^= (folded << 21 | folded >> 11);
            // The limits are mixed in only under ProtectLower, mirroring equals; otherwise keys
            // that equals treats as equal could hash differently.
            if (thrProtectLower)
            {
                bits = BitConverter.DoubleToInt64Bits(thrLowerLimit);
                folded = ((int)bits ^ (int)(bits >> 32));
                code ^= (folded << 13 | folded >> 19);
                bits = BitConverter.DoubleToInt64Bits(thrUpperLimit);
                folded = ((int)bits ^ (int)(bits >> 32));
                code ^= (folded << 29 | folded >> 3);
            }
            return code;
        }

        /// <summary>
        /// Both null compares equal, and a null left with a non-null right compares unequal;
        /// otherwise the comparison defers to Equals, which handles a null right.
        /// </summary>
        public static bool operator ==(ThrKey left, ThrKey right)
        {
            if (object.ReferenceEquals(left, null))
            {
                return object.ReferenceEquals(right, null);
            }
            return left.Equals(right);
        }

        /// <summary>
        /// The exact negation of ==, with the same null handling.
        /// </summary>
        public static bool operator !=(ThrKey left, ThrKey right)
        {
            if (object.ReferenceEquals(left, null))
            {
                return !object.ReferenceEquals(right, null);
            }
            return !left.Equals(right);
        }
    }
}
