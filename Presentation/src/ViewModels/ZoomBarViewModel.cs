/*
 * Builds a zoom selector from a stock list of scales in percent, turning each into a PercentItem
 * divided by 100. Each selection change is pushed out by invoking changeScale with the new scale
 * as one float. GoIn and GetOut rebuild the items, step to the nearest larger or smaller scale
 * than currentItem, and then invoke notify if it is set. currentItem must be set before either of
 * them is called.
 */
using System;

using ValbeVio.Presentation.Support;
using ValbeVio.Presentation.Controls;

using System.Collections.Generic;
using ValbeVio.Presentation.Interop;


namespace ValbeVio.Presentation.ViewModels
{
    public class ZoomBarViewModel
    {
        #region Constructors

        public ZoomBarViewModel(List<Single> items, Single startScale, Delegate swapMethod)
        {
            // init must run before CreatePercentItemList, which clears the list.
            init();
            stockList = items;
            CreatePercentItemList(items);
            changeScale = swapMethod;
        }

        #endregion

        #region Delegates

        /// <summary>
        /// Invoked with no arguments, so it must be a parameterless delegate.
        /// </summary>
        public Delegate notify;
        /// <summary>
        /// Invoked with one float, the new scale.
        /// </summary>
        public Delegate changeScale;

        #endregion //Delegates

        #region Fields

        private Single                           currentPercent;
        private PercentItem                      currentItem;
        private List<Single>                     stockList;
        private int                              currentIndex;
        private List<PercentItem>                percentItems;

        #endregion //Fields

        public Single Format(Single target)
        {
            // Turns a percent into a factor: 150 becomes 1.5.
            return (target / 100);
        }

        private System.Windows.Data.CollectionView percentView;
        public System.Windows.Data.CollectionView PercentView
        {
            get
            {
                // Stays -1 when no item matches, which leaves the view with no current item; when
                // several match, the last one wins.
                int i = -1;
                for (int n = 0; n < percentItems.Count; ++n)
                {
                    if (percentItems[n].Percent == currentPercent)
                    {
                        i = n;
                    }
                }

                // A new view is built on each read, so a value assigned through the setter is
                // never returned.
                percentView = new System.Windows.Data.CollectionView(percentItems);
                percentView.MoveCurrentToPosition(i);
                return percentView;
            }
            set { percentView = value; }
        }

        public PercentItem CurrentItem
        {
            get { return currentItem; }
            set
            {
                if (this.currentItem == value)
                {
                    return;
                }
                currentItem = value;
            }
        }

        public Single CurrentPercent
        {
            get { return currentPercent; }
            set
            {
                currentPercent = value;
                // Pushed out immediately, even when the value is unchanged.
                ChangeScale(value);
            }
        }

        public List<PercentItem> PercentItems
        {
            get { return percentItems; }
            set { percentItems = value; }
        }

        public void NewSelectedIndex(int newOne)
        {
            // Throws for an index outside the list; currentPercent is not updated here.
            currentItem = percentItems[newOne];
            changeScale.DynamicInvoke(currentItem.Percent);
        }

        public void CreatePercentItemList(List<Single> newList)
        {
            percentItems.Clear(); 
            newList.ForEach(f => { percentItems.Add(new PercentItem(Format(f))); });
        }

        private void init()
        {
            percentItems = new List<PercentItem>();
        }

        private void ChangeScale(Single newScale)
        {
            changeScale.DynamicInvoke(newScale);
        }

        public void GoIn()
        {
            CreatePercentItemList(stockList);
            // Assumes ascending stock values and picks the first item above the current one: with
            // 0.25, 0.5, 1.0 and current 0.5, it steps to 1.0. If no item is larger, currentIndex
            // keeps its previous value.
            for (int i = 0; i < stockList.Count; i++)
            {
                if (percentItems[i].Percent > this.currentItem.Percent)
                {
                    this.currentIndex = i;
                    break;
                }
            }
            this.currentItem = percentItems[currentIndex];
            ChangeScale(percentItems[currentIndex].Percent);
            if (notify != null)
            {
                notify.DynamicInvoke();
            }
        }

        public void GetOut()
        {
            CreatePercentItemList(stockList);
            // Scans from the end for the nearest smaller item: with 0.25, 0.5, 1.0 and current
            // 0.5, it lands on 0.25.
            for (int i = stockList.Count - 1; i >= 0 ; i--)
            {
                if (percentItems[i].Percent < this.currentItem.Percent)
                {
                    this.currentIndex = i;
                    break;
                }
            }
            this.currentItem = percentItems[currentIndex];
            ChangeScale(percentItems[currentIndex].Percent);
            if (notify != null)
            {
                notify.DynamicInvoke();
            }
        }
    }
}
