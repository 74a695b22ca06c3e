using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DravoNia.Utility;
using System.Drawing;

namespace ValbeVio.MainGUI.Controls {
  /// <summary>
  /// List view whose selected items can be dragged and dropped within the same list to reorder
  /// them; ItemDragged is raised only when the order actually changes.
  /// </summary>
  public class DragDropableListView : ListView {
    #region Fields
    #region Public
    /// <summary>
    /// Whether drag-drop of RegionList ListView items is enabled
    /// </summary>
    public bool DragDropEnabled = true;
    #endregion

    #region Protected
    /// <summary>
    /// The rectangle representing the region of the mouse cursor
    /// when the left mouse button is pressed
    /// </summary>
    protected Rectangle dragBoxFromMouseDown;
    /// <summary>
    /// The index of the item that was clicked on
    /// </summary>
    protected int clickedIndex = -1;
    /// <summary>
    /// The location where drag operation was started (if started)
    /// </summary>
    protected Point startDragLocation = Point.Empty;
    #endregion
    #endregion

    #region Constructor
    /// <summary>
    /// Default constructor
    /// </summary>
    public DragDropableListView() {
      // Without AllowDrop the control never receives OnDragOver or OnDragDrop, so reordering would
      // not work.
      AllowDrop = true;
    }
    #endregion

    #region Event handling
    /// <summary>
    /// Event that is raised after the items are dragged and dropped.
    /// </summary>
    public event EventHandler ItemDragged;
    /// <summary>
    /// On item drag action, prepare drag-drop
    /// </summary>
    /// <param name="e"></param>
    protected override void OnItemDrag ( ItemDragEventArgs e ) {
      if ( !DragDropEnabled ) {
        base.OnItemDrag( e );
        return;
      }
      // The payload format name "SelectedItems" must match the one read back in OnDragOver, or
      // every drop is refused.
      DataObject data = new DataObject( "SelectedItems", this.SelectedItems );
      DoDragDrop( data, DragDropEffects.Copy );
    }
    /// <summary>
    /// On drop, actually rearrange the whole list
    /// </summary>
    /// <param name="drgevent"></param>
    protected override void OnDragDrop ( DragEventArgs drgevent ) {
      // The base call runs first so DragDrop subscribers still see the event when reordering is
      // disabled.
      base.OnDragDrop( drgevent );
      if ( !DragDropEnabled ) {
        return;
      }
      // Snapshot the selection before Items is cleared, since clearing the list also empties
      // SelectedItems.
      List<object> items = new List<object>();
      foreach ( object item in SelectedItems ) {
        items.Add( item );
      }
      if ( items.Count == 0 ) {
        return;
      }
      Point cp = this.PointToClient( new Point( drgevent.X, drgevent.Y ) );
      ListViewItem dragToItem = GetItemAt( cp.X, cp.Y );
      // Dropping below the last item or on empty space appends the moved items at the end.
      int dropIndex = dragToItem != null ? dragToItem.Index : -1;
      if ( dropIndex < 0 )
        dropIndex = Items.Count;
      List<object> oldOrder = new List<object>();
      for ( int i = 0 ; i < Items.Count ; i++ ) {
        oldOrder.Add( Items[i] );
      }
      List<object> newOrder = new List<object>();
      // Items before the drop target keep their place unless they are being moved. Example:
      // A,B,C,D with B moved onto D gives A, C, then B, then D.
      for ( int i = 0 ; i < dropIndex ; i++ ) {
        if ( !items.Contains( Items[i] ) ) {
          newOrder.Add( Items[i] );
        }
      }
      foreach ( object item in items ) {
        newOrder.Add( item );
      }
      for ( int i = dropIndex ; i < Items.Count ; i++ ) {
        // Items from the drop index onward follow the moved block, skipping moved items and any
        // already placed.
        if ( !items.Contains( Items[i] ) && !newOrder.Contains( Items[i] ) ) {
          newOrder.Add( Items[i] );
        }
      }
      // A drop that leaves the order unchanged returns here, so no rebuild happens and ItemDragged
      // is not raised.
      bool same = ArrayUtil.ContentsAreSame( oldOrder.ToArray(), newOrder.ToArray() );
      if ( same == true ) {
        return;
      }
      Items.Clear();
      foreach ( object item in newOrder ) {
        Items.Add( item as ListViewItem );
      }
      Refresh();
      if ( ItemDragged != null ) {
        ItemDragged( this, EventArgs.Empty );
      }
    }
    /// <summary>
    /// When something is being dragged over the list view.
    /// </summary>
    /// <param name="e"></param>
    protected override void OnDragOver ( DragEventArgs e ) {
      base.OnDragOver( e );
      if ( !DragDropEnabled ) {
        return;
      }
      // Only data carrying the "SelectedItems" format gets the Copy effect; any other drag shows
      // the no-drop cursor.
      ListView.SelectedListViewItemCollection data = (ListView.SelectedListViewItemCollection)e.Data.GetData( "SelectedItems" );
      if ( data != null ) {
        e.Effect = DragDropEffects.Copy;
      } else {
        e.Effect = DragDropEffects.None;
      }
    }
    private void handleMouseDrag(Point screenPoint) {
      // Point.Empty doubles as "no drag started", so a real start at screen origin would be
      // ignored.
      if (startDragLocation == Point.Empty) {
        return;
      }
      int deltaX = Math.Abs(screenPoint.X - startDragLocation.X);
      int deltaY = Math.Abs(screenPoint.Y - startDragLocation.Y);
      // has the user moved far enough from where they have
      // clicked to drag, or are they just playing around with the mouse?
      if (deltaX < SystemInformation.DragSize.Width &&
          deltaY < SystemInformation.DragSize.Height) {
        return; // user may be playing around with the mouse, do not drag
      }
      // create a data object and add the seleccted items for dragging.
      DataObject doDrag = new DataObject("SelectedItems", this.SelectedItems);
      DoDragDrop(doDrag, DragDropEffects.All);
    }
    #endregion
  }
}
