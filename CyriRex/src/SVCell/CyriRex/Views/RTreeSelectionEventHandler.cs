/*
 * Declares the delegate signature for handlers taking a sender and RTreeSelectionEventArgs.
 */
using System.Windows;
using System.Windows.Forms;
using Vectors = System.Windows.Vector;

using DravoNia.Modeling;

namespace SVCell.CyriRex.Views
{
    public delegate void RTreeSelectionEventHandler(object sender, RTreeSelectionEventArgs e);
}
