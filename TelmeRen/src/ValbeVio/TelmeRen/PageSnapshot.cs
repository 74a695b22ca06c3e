/*
 * Keeps one wizard history entry: the subwizard type, its page and a list of extra objects, all
 * set once in the constructor and read through getter-only properties; PageHistory stores these
 * entries and finds them by SubwizardType.
 */
using SVCell.TelmeRen;
using System;
using System.Collections.Generic;

using Syncfusion.Windows.Forms.Tools;

namespace ValbeVio.TelmeRen
{
    /// <summary>
    /// Record snapshot of each subwizard, which includes type and page
    /// </summary>
    public class PageSnapshot
    {
        private SubwizardType subwizardType;
        private WizardControlPage page;
        private List<Object> snapshotInfo;

        public SubwizardType SubwizardType
        {
            get { return subwizardType; }            
        }

        public WizardControlPage Page
        {
            get { return page; }            
        }

        public List<Object> SnapshotInfo
        {
            get { return snapshotInfo; }
        }

        public PageSnapshot(SubwizardType type, WizardControlPage page, List<Object> info)
        {
            this.subwizardType = type;
            this.page = page;
            this.snapshotInfo = info;
        }

        /// <summary>
        /// Page and the info list are compared by reference, since List does not override Equals,
        /// so two snapshots holding separate lists with equal items return false.
        /// </summary>
        public bool compareTo(PageSnapshot other)
        {
            if (subwizardType == other.SubwizardType && page == other.Page && snapshotInfo.Equals(other.SnapshotInfo))
            {
                return true;
            }
            return false;
        }
    }
}
