/*
 * Holds one entry of an action history: its source, the operation and details, when it happened, a
 * version string, the name of what it was applied to, the Z and T bounds, a channel and a mask
 * number. The two constructors fill the same fields, one from separate arguments and one from a
 * HistoryRecordInfo bundle. The parameterless constructor and the public get/set properties let
 * XmlSerializer, whose attributes the file uses, create and fill a record.
 */
using System;
using System.Xml.Serialization;
using DravoNia.Utility;

namespace DravoNia.Imaging.History
{
    public class ActionHistoryRecord
    {
        int sourceInt = 0;
        string versionModified = "";
        string opeation = "";
        string appliedToName = "";
        /// <summary>
        /// A record made with the parameterless constructor keeps DateTime.MaxValue until Time is
        /// set.
        /// </summary>
        DateTime time = DateTime.MaxValue;
        int startT = 0, endT = 0, startZ = 0, endZ = 0;
        string details = "";
        int chan = 0, mask = 0;

        public ActionHistoryRecord()
        {

        }

        public ActionHistoryRecord(
            HistorySource inputSource,
            string inputOperation,
            string inputDetails,
            DateTime inputTime,
            string vers,
            string appliedToNameInput,
            ZTRange inputRange,
            int inputChannel,
            int inputMask)
        {
            this.Source = inputSource;
            this.opeation = inputOperation;
            this.appliedToName = appliedToNameInput;
            this.time = inputTime;
            this.details = inputDetails;
            this.versionModified = vers;

            // The ZTRange is flattened into four ints, keeping only the Min and Max of each axis.
            this.startT = inputRange.T.Min;
            this.endT = inputRange.T.Max;
            this.startZ = inputRange.Z.Min;
            this.endZ = inputRange.Z.Max;
            this.chan = inputChannel;
            this.mask = inputMask;

        }

        public ActionHistoryRecord(HistorySource inputSource, string inputOperation, string inputDetails, DateTime inputTime, string vers, HistoryRecordInfo info)
        {
            this.Source = inputSource;
            this.opeation = inputOperation;
            this.appliedToName = info.nameAppliedTo;
            this.time = inputTime;
            this.details = inputDetails;
            this.versionModified = vers;

            this.startT = info.zt.T.Min;
            this.endT = info.zt.T.Max;
            this.startZ = info.zt.Z.Min;
            this.endZ = info.zt.Z.Max;
            this.chan = info.channel;
            this.mask = info.mask;
        }

        /// <summary>
        /// XmlIgnore keeps this enum view out of the XML, so the source is written once, as the
        /// number in SourceInt; both properties share the same int.
        /// </summary>
        [XmlIgnore]
        public HistorySource Source
        {
            get
            {
                return (HistorySource)this.sourceInt;
            }
            set
            {
                this.sourceInt = (int)value;
            }
        }

        public int SourceInt
        {
            get
            {
                return this.sourceInt;
            }
            set
            {
                this.sourceInt = value;
            }
        }

        public string VersionModified
        {
            get
            {
                return this.versionModified;
            }
            set
            {
                this.versionModified = value;
            }
        }

        public string Operation
        {
            get { return this.opeation; }
            set { this.opeation = value; }
        }

        public string AppliedToName
        {
            get
            {
                return this.appliedToName;
            }
            set
            {
                this.appliedToName = value;
            }
        }

        public DateTime Time
        {
            get { return time; }
            set { this.time = value; }
        }

        /// <summary>
        /// Set-only: a range can be written here but is read back only through StartT, EndT, StartZ
        /// and EndZ, which are also what XmlSerializer sees, since it skips properties without a
        /// getter.
        /// </summary>
        public ZTRange Range
        {
            set
            {
                this.startT = value.T.Min;
                this.endT = value.T.Max;
                this.startZ = value.Z.Min;
                this.endZ = value.Z.Max;
            }
        }

        public int StartZ
        {
            get { return startZ; }
            set { startZ = value; }
        }

        public int EndZ
        {
            get { return endZ; }
            set { endZ = value; }
        }

        public int EndT
        {
            get { return endT; }
            set { endT = value; }
        }

        public int StartT
        {
            get { return startT; }
            set { startT = value; }
        }

        public string Details
        {
            get { return details; }
            set { details = value; }
        }

        public int Chan
        {
            get { return chan; }
            set { chan = value; }
        }

        public int Mask
        {
            get { return mask; }
            set { mask = value; }
        }
    }

    /// <summary>
    /// Carries the target name, Z/T range, channel and mask for the second ActionHistoryRecord
    /// constructor, which copies each field out of it.
    /// </summary>
    public struct HistoryRecordInfo
    {
        public string nameAppliedTo;
        public ZTRange zt;
        public int channel;
        public int mask;
        public HistoryRecordInfo(string inputMaskName, ZTRange inputZTRange, int inputChan, int inputMask)
        {
            this.nameAppliedTo = inputMaskName;
            this.zt = inputZTRange;
            this.channel = inputChan;
            this.mask = inputMask;
        }
    }
}
