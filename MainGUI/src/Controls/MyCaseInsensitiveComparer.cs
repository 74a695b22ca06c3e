/*
 * Compares two objects without regard to letter case by passing each call to a new
 * CaseInsensitiveComparer.
 */
using System;
using System.Collections.Generic;
using System.Collections;
namespace ValbeVio.MainGUI.Controls
{
    class MyCaseInsensitiveComparer : System.Collections.IComparer
    {
        int IComparer.Compare(Object x, Object y)
        {
            return (new CaseInsensitiveComparer().Compare(x, y));
        }
    }
}
