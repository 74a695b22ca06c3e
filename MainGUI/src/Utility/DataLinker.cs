/*
 * Keeps one shared registry that links event broadcasters to listeners through a common link
 * object, and wires each broadcaster's events to the handlers of every listener registered under
 * the same key. Two hashtables map each link object to an ArrayList of broadcasters and an
 * ArrayList of listeners. Adding either side records it and then subscribes it against every
 * counterpart already under that key, so the order of registration does not matter. Removal takes
 * the entry out of that key's list and drops lists that become empty. It unsubscribes a pair only
 * when IsLinkedUnderAnyKey no longer finds the two together under another key. GV events are wired
 * only when both sides implement the GV interfaces.
 */
using System;
using System.Collections;
using ValbeVio.MainGUI.CellPhenoUI.SVCellObjectExplorer;
using DravoNia.Utility;

namespace ValbeVio.MainGUI.Utility
{
    public sealed class DataLinker
    {
        /// <summary>
        /// Lazy&lt;T&gt; with its default mode builds the single instance once, on the first read
        /// of Instance, even if several threads race to read it.
        /// </summary>
        private static readonly Lazy<DataLinker> lazy =
            new Lazy<DataLinker>(() => new DataLinker());

        public static DataLinker Instance { [System.Diagnostics.DebuggerStepThrough] get { return lazy.Value; } }

        private DataLinker()
        {
        }

        /// <summary>
        /// The Hashtable indexer yields null for an unknown key, so the first value for a key
        /// creates its list. A value already in the list, judged by Equals, is not added twice. The
        /// returned list is not used by the callers shown here.
        /// </summary>
        private object AddToLists(Hashtable lists, object listkey, object val)
        {
            ArrayList list = lists[listkey] as ArrayList;
            if (list == null)
            {
                list = new ArrayList();
                lists[listkey] = list;
            }

            if (!list.Contains(val))
                list.Add(val);

            return list;
        }

        public void AddBroadcaster(IDataLinkBroadcaster broadcaster, object linkObject)
        {
            AddToLists(broadcasters, linkObject, broadcaster);

            // No listener list exists until some listener has been added under this key, so a
            // broadcaster added first just waits in its list.
            if (listeners[linkObject] != null)
            {
                foreach (IDataLinkListener listener in listeners[linkObject] as ArrayList)
                {
                    // Removing each handler before adding it keeps exactly one subscription per
                    // pair. For example, if B and L are both under K1 and K2, linking them under
                    // K2 removes the handler added for K1 and adds it back, so L still gets one
                    // call per event.
                    broadcaster.DataSelectionChanged -= listener.DataSelectionChangedHandler;
                    broadcaster.DataUpdated -= listener.DataUpdatedHandler;
                    broadcaster.DataRemoved -= listener.DataRemovedHandler;

                    broadcaster.DataSelectionChanged += listener.DataSelectionChangedHandler;
                    broadcaster.DataUpdated += listener.DataUpdatedHandler;
                    broadcaster.DataRemoved += listener.DataRemovedHandler;

                    // The GV events are wired only when the broadcaster and the listener both
                    // implement the GV interfaces; otherwise only the three base events are
                    // linked.
                    if (broadcaster is IGVDataLinkBroadcaster && listener is IGVDataLinkListener)
                    {
                        IGVDataLinkBroadcaster igvBroadcaster = (IGVDataLinkBroadcaster)broadcaster;
                        IGVDataLinkListener igvListener = (IGVDataLinkListener)listener;

                        igvBroadcaster.GVSelectionChanged -= igvListener.GVSelectionChangedHandler;
                        igvBroadcaster.GVDataRemoved -= igvListener.GVDataRemovedHandler;
                        igvBroadcaster.GVExmainedChanged -= igvListener.GVExmainedChangedHandler;
                        igvBroadcaster.GVDataSorted -= igvListener.GVDataSortedHandler;

                        igvBroadcaster.GVSelectionChanged += igvListener.GVSelectionChangedHandler;
                        igvBroadcaster.GVDataRemoved += igvListener.GVDataRemovedHandler;
                        igvBroadcaster.GVExmainedChanged += igvListener.GVExmainedChangedHandler;
                        igvBroadcaster.GVDataSorted += igvListener.GVDataSortedHandler;
                    }
                }
            }
        }

        public void AddListener(IDataLinkListener listener, object linkObject)
        {
            AddToLists(listeners, linkObject, listener);

            // This mirrors AddBroadcaster: the new listener is subscribed to every broadcaster
            // already under the key, with the same remove-then-add step to avoid duplicate
            // handlers.
            if (broadcasters[linkObject] != null)
            {
                foreach (IDataLinkBroadcaster broadcaster in broadcasters[linkObject] as ArrayList)
                {
                    broadcaster.DataSelectionChanged -= listener.DataSelectionChangedHandler;
                    broadcaster.DataUpdated -= listener.DataUpdatedHandler;
                    broadcaster.DataRemoved -= listener.DataRemovedHandler;

                    broadcaster.DataSelectionChanged += listener.DataSelectionChangedHandler;
                    broadcaster.DataUpdated += listener.DataUpdatedHandler;
                    broadcaster.DataRemoved += listener.DataRemovedHandler;

                    if (broadcaster is IGVDataLinkBroadcaster && listener is IGVDataLinkListener)
                    {
                        IGVDataLinkBroadcaster igvBroadcaster = (IGVDataLinkBroadcaster)broadcaster;
                        IGVDataLinkListener igvListener = (IGVDataLinkListener)listener;

                        igvBroadcaster.GVSelectionChanged -= igvListener.GVSelectionChangedHandler;
                        igvBroadcaster.GVDataRemoved -= igvListener.GVDataRemovedHandler;
                        igvBroadcaster.GVExmainedChanged -= igvListener.GVExmainedChangedHandler;
                        igvBroadcaster.GVDataSorted -= igvListener.GVDataSortedHandler;

                        igvBroadcaster.GVSelectionChanged += igvListener.GVSelectionChangedHandler;
                        igvBroadcaster.GVDataRemoved += igvListener.GVDataRemovedHandler;
                        igvBroadcaster.GVExmainedChanged += igvListener.GVExmainedChangedHandler;
                        igvBroadcaster.GVDataSorted += igvListener.GVDataSortedHandler;
                    }
                }
            }
        }

        /// <summary>
        /// Both casts throw InvalidCastException unless the object implements both interfaces. The
        /// listener side is added first, so AddBroadcaster then finds the object in the listener
        /// list and subscribes it to its own events.
        /// </summary>
        public void AddListenerBroadcaster(object listenerBroadcaster, object linkObject)
        {
            AddListener((IDataLinkListener)listenerBroadcaster, linkObject);
            AddBroadcaster((IDataLinkBroadcaster)listenerBroadcaster, linkObject);
        }

        public void RemoveBroadcaster(IDataLinkBroadcaster broadcaster, object linkObject)
        {
            ArrayList broadcasterList = broadcasters[linkObject] as ArrayList;

            // Nothing is registered under this key, so there is nothing to detach.
            if (broadcasterList == null)
                return;

            int index = broadcasterList.IndexOf(broadcaster);

            if (index != -1)
            {
                broadcasterList.RemoveAt(index);
                // An emptied list is deleted so the key no longer appears in broadcasters. This
                // also shrinks the set of keys that the single-argument RemoveBroadcaster walks.
                if (broadcasterList.Count == 0)
                    broadcasters.Remove(linkObject);

                // remove broadcaster connection from the listener
                ArrayList listenerList = listeners[linkObject] as ArrayList;

                // With no listeners under this key, no subscriptions came from it.
                if (listenerList == null)
                    return;

                foreach (IDataLinkListener listener in listenerList)
                {
                    // The broadcaster has already left this key's list, so only other keys can
                    // match here. If B and L are still paired under K2 while being unlinked from
                    // K1, their one shared subscription must stay, or L would stop hearing B
                    // through K2.
                    if (IsLinkedUnderAnyKey(broadcaster, listener))
                        continue;

                    broadcaster.DataSelectionChanged -= listener.DataSelectionChangedHandler;
                    broadcaster.DataUpdated -= listener.DataUpdatedHandler;
                    broadcaster.DataRemoved -= listener.DataRemovedHandler;

                    if (broadcaster is IGVDataLinkBroadcaster && listener is IGVDataLinkListener)
                    {
                        IGVDataLinkBroadcaster igvBroadcaster = (IGVDataLinkBroadcaster)broadcaster;
                        IGVDataLinkListener igvListener = (IGVDataLinkListener)listener;

                        igvBroadcaster.GVSelectionChanged -= igvListener.GVSelectionChangedHandler;
                        igvBroadcaster.GVDataRemoved -= igvListener.GVDataRemovedHandler;
                        igvBroadcaster.GVExmainedChanged -= igvListener.GVExmainedChangedHandler;
                        igvBroadcaster.GVDataSorted -= igvListener.GVDataSortedHandler;
                    }
                }
            }
        }

        public void RemoveListener(IDataLinkListener listener, object linkObject)
        {
            ArrayList listenerList = listeners[linkObject] as ArrayList;

            if (listenerList == null)
                return;

            int index = listenerList.IndexOf(listener);

            if (index != -1)
            {
                // The mirror of RemoveBroadcaster: the listener leaves the list first, so the
                // IsLinkedUnderAnyKey check below only sees its other keys.
                listenerList.RemoveAt(index);
                if (listenerList.Count == 0)
                    listeners.Remove(linkObject);

                // remove listener connection from the broadcaster
                ArrayList broadcasterList = broadcasters[linkObject] as ArrayList;

                if (broadcasterList == null)
                    return;

                foreach (IDataLinkBroadcaster broadcaster in broadcasterList)
                {
                    if (IsLinkedUnderAnyKey(broadcaster, listener))
                        continue;

                    broadcaster.DataSelectionChanged -= listener.DataSelectionChangedHandler;
                    broadcaster.DataUpdated -= listener.DataUpdatedHandler;
                    broadcaster.DataRemoved -= listener.DataRemovedHandler;

                    if (broadcaster is IGVDataLinkBroadcaster && listener is IGVDataLinkListener)
                    {
                        IGVDataLinkBroadcaster igvBroadcaster = (IGVDataLinkBroadcaster)broadcaster;
                        IGVDataLinkListener igvListener = (IGVDataLinkListener)listener;

                        igvBroadcaster.GVSelectionChanged -= igvListener.GVSelectionChangedHandler;
                        igvBroadcaster.GVDataRemoved -= igvListener.GVDataRemovedHandler;
                        igvBroadcaster.GVExmainedChanged -= igvListener.GVExmainedChangedHandler;
                        igvBroadcaster.GVDataSorted -= igvListener.GVDataSortedHandler;
                    }
                }
            }
        }


        /// <summary>
        /// An object that implements both interfaces is removed on both sides. An object that
        /// implements neither is ignored without error.
        /// </summary>
        public void Remove(object listenerBroadcaster, object linkObject)
        {
            IDataLinkListener listener = listenerBroadcaster as IDataLinkListener;
            if (listener != null)
                RemoveListener(listener, linkObject);

            IDataLinkBroadcaster broadcaster = listenerBroadcaster as IDataLinkBroadcaster;
            if (broadcaster != null)
                RemoveBroadcaster(broadcaster, linkObject);
        }


        public void RemoveBroadcaster(IDataLinkBroadcaster broadcaster)
        {
            // The keys are copied first because each RemoveBroadcaster(broadcaster, key) call may
            // delete a key from the hashtable, and changing a Hashtable while enumerating its Keys
            // throws.
            object[] keys = new object[broadcasters.Count];
            broadcasters.Keys.CopyTo(keys, 0);

            foreach (object key in keys)
                RemoveBroadcaster(broadcaster, key);
        }

        public void RemoveListener(IDataLinkListener listener)
        {
            // The keys are snapshotted for the same reason as in RemoveBroadcaster: emptied
            // listener lists are removed during the loop.
            object[] keys = new object[listeners.Count];
            listeners.Keys.CopyTo(keys, 0);

            foreach (object key in keys)
                RemoveListener(listener, key);
        }

        /// <summary>
        /// Unlinks the object from every key it is registered under, on each side it implements.
        /// </summary>
        public void Remove(object listenerBroadcaster)
        {
            IDataLinkListener listener = listenerBroadcaster as IDataLinkListener;
            if (listener != null)
                RemoveListener(listener);

            IDataLinkBroadcaster broadcaster = listenerBroadcaster as IDataLinkBroadcaster;
            if (broadcaster != null)
                RemoveBroadcaster(broadcaster);
        }

        /// <summary>
        /// The selection is read live from the main form's tree view, so MainForm.Instance and its
        /// explorer must already exist when this is called.
        /// </summary>
        public int[] GetSelectedSamples()
        {
            return MainForm.Instance.SVCellObjectExplorer.OthersTreeView.SelectedSamples;
        }

        /// <summary>
        /// Returns the nullable value that the main form's tree view reports for the examined
        /// sample, unchanged.
        /// </summary>
        public int? GetGVExaminedSample()
        {
            return MainForm.Instance.SVCellObjectExplorer.OthersTreeView.GVExmainedSample;
        }

        /// <summary>
        /// True if the pair is still registered together under some link object, in which case
        /// its single shared subscription must stay.
        /// </summary>
        private bool IsLinkedUnderAnyKey(IDataLinkBroadcaster broadcaster, IDataLinkListener listener)
        {
            // Walks every key that has broadcasters and returns true on the first key whose
            // broadcaster list holds this broadcaster and whose listener list holds this listener.
            foreach (DictionaryEntry entry in broadcasters)
            {
                ArrayList listenerList = listeners[entry.Key] as ArrayList;
                if (listenerList != null && ((ArrayList)entry.Value).Contains(broadcaster) && listenerList.Contains(listener))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Keys are link objects, matched by their Equals and GetHashCode. Each value is an
        /// ArrayList that is created in AddToLists and removed once it becomes empty.
        /// </summary>
        private Hashtable broadcasters = new Hashtable();
        private Hashtable listeners = new Hashtable();

        private static LogMessenger Msg = new LogMessenger("DataLinker");
    }
}
