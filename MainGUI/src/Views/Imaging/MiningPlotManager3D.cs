/*
 * Two event-argument types for index changes in plots. One holds a previous and a new single
 * index. The other holds sets of indices that became selected or deselected. Neither type changes
 * its data after construction.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using GalaSoft.MvvmLight.Messaging;
using GongSolutions.Wpf.DragDrop;
using HelixToolkit.Wpf;
using Microsoft.Win32;
using ValbeVio.MainGUI.Models.Imaging.Measurement;
using ValbeVio.MainGUI.Plots;
using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI.Views.Imaging.Measurement;
using ValbeVio.MainGUI.Models.Messages;
using ValbeVio.MainGUI.Models.Messages.Imaging.Plots.ThreeDim;
using SVISCommon;
using DravoNia.Imaging;
using DravoNia.Utility;
using Range = DravoNia.Utility.Range;
using WFCont = System.Windows.Forms.Control;
using WinPoint = System.Drawing.Point;
using Point3D = System.Windows.Media.Media3D.Point3D;
using Vector = System.Windows.Vector;

namespace ValbeVio.MainGUI.Views.Imaging
{
	public class IndexChangedEventArgs : EventArgs
	{
		public int Previous;
		public int Index;
		/// <summary>
		/// True when the new index equals the previous one, meaning nothing actually changed.
		/// </summary>
		public bool IsEmpty { get { return Index == Previous; } }
		public IndexChangedEventArgs(int old, int index)
		{
			Previous = old;
			Index = index;
		}
	}
	public class IndexSelectionEventArgs : EventArgs
	{
		public HashSet<int> Selected;
		public HashSet<int> Deselected;
		public bool IsEmpty { get { return Selected.Count == 0 && Deselected.Count == 0; } }
		public bool HasDeselected { get { return Deselected.Count != 0; } }
		public bool HasSelected { get { return Selected.Count != 0; } }

		/// <summary>
		/// Passes nulls so both sets are created empty.
		/// </summary>
		public IndexSelectionEventArgs() : this(null, null) { }

		public IndexSelectionEventArgs(HashSet<int> selected, HashSet<int> deselected)
		{
			// Null sets are replaced with empty ones, so the Count-based properties below never
			// see null.
			Selected = selected ?? new HashSet<int>();
			Deselected = deselected ?? new HashSet<int>();
		}
	}
}
