/*
 * Orders sample fields so that full-scan fields come before all other types. Any other pair
 * compares equal, so apart from that one split the sorting control sets the order.
 */
using System.Collections.Generic;
using ValbeVio.MainGUI.ViewModels.BioCT;
using System.Collections;

namespace ValbeVio.MainGUI.Views.BioCT
{
    public class SampleFieldSorter : IComparer
    {
        public SampleFieldSorter()
        {
        }

        public int Compare(object x, object y)
        {
            SampleFieldViewModel a = x as SampleFieldViewModel;
            SampleFieldViewModel b = y as SampleFieldViewModel;

            if (a.FieldType == b.FieldType)
                return 0;
            if (a.FieldType == SampleFieldType.FullScan && b.FieldType != SampleFieldType.FullScan)
                return -1;
            if (a.FieldType != SampleFieldType.FullScan && b.FieldType == SampleFieldType.FullScan)
                return 1;

            return 0;
        }
    }
}
