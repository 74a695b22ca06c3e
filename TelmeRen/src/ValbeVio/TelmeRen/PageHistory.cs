using SVCell.TelmeRen;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValbeVio.TelmeRen
{
    /// <summary>
    /// Helper class to record the page change history
    /// </summary>
    public class PageHistory
    {
        private List<PageSnapshot> record;

        /// <summary>
        /// This marks the current page; entries after it are forward history and entries before it
        /// are back history.
        /// </summary>
        private int activeIndex;  // record the index of active record in the list

        /// <summary>
        /// Gets the previous record, will return null if there is no previous record
        /// </summary>
        public PageSnapshot PreviousRecord
        {
            get { 
                // An index equal to Count is rejected so that an index past the list never reads
                // outside it.
                if(record.Count == 0 || activeIndex <= 0 || activeIndex > record.Count)
                {
                    return null;
                }
                return record[activeIndex - 1];
            }            
        }

        /// <summary>
        /// Gets the next record, will return null if the active index is the last element
        /// </summary>
        public PageSnapshot NextRecord
        {
            get
            {
                // With one record at index 0, Count - 1 is 0, so there is no next record.
                if (record.Count == 0 || activeIndex < 0 || activeIndex >= record.Count - 1)
                {
                    return null;
                }
                return record[activeIndex + 1];
            }
        }

        /// <summary>
        /// Gets the active record, will return null if the record list is empty
        /// </summary>
        public PageSnapshot ActiveRecord
        {
            get
            {
                // On an empty history activeIndex is 0, so the Count check is what makes this
                // return null.
                if (record.Count == 0 || activeIndex>=record.Count)
                {
                    return null;
                }
                return record[activeIndex];
            }
        }

        /// <summary>
        /// Indicates if the history record is empty
        /// </summary>
        public bool isEmpty
        {
            get
            {                
                if (record.Count == 0)
                {
                    return true;
                }
                return false;                
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public PageHistory()
        {
            record = new List<PageSnapshot>();
            activeIndex = 0;
        }

        /// <summary>
        /// Add a new record to the history queue, remove all the elements after the index if the activeIndex is not the last of the record
        /// </summary>
        /// <param name="history">the new snapshot to be recorded</param>
        public void addNewRecord(PageSnapshot history)
        {
            // Adding while stepped back drops all forward entries, as a browser does; with records
            // A, B, C and the index at 0, adding D leaves A, D.
            if(activeIndex < record.Count-1)
            {
                record.RemoveRange(activeIndex + 1, record.Count - (activeIndex + 1));
            }

            record.Add(history);
            // The new snapshot always becomes the active one.
            activeIndex = record.Count - 1;
        }

        /// <summary>
        /// Get the certain record by its index
        /// </summary>
        /// <param name="index">the index of the record to be returned</param>
        /// <returns>the snapshot at the selected index</returns>
        public PageSnapshot getRecord(int index)
        {
            if (record.Count < 0 || index<0 || index>=record.Count)
            {
                return null;
            }
            return record[index];
        }

        /// <summary>
        /// Move back one step in history and return the previous history
        /// </summary>
        /// <returns>the snapshot of the previous step with information</returns>
        public PageSnapshot moveBack()
        {
            // Both guards are checked before activeIndex is decreased, so it never drops below 0.
            if(activeIndex <= 0 || PreviousRecord == null)
            {
                return null;
            }
            PageSnapshot re = PreviousRecord;    // get the previous record
            activeIndex--;
            return re;
        }

        /// <summary>
        /// Move forward one step and return the page after the current one, or null if there's no new one
        /// </summary>
        /// <param name="currentP">the current page</param>
        /// <returns>the snapshot of the page after current one</returns>
        public PageSnapshot moveForward(PageSnapshot currentP)
        {
            if(currentP == null)
            {
                return null;
            }

            // Moving forward only replays existing records; a null currentP returns null without
            // moving.
            if(activeIndex < 0 || activeIndex >= record.Count - 1 || NextRecord == null)
            {
                return null;
            }

            PageSnapshot re = NextRecord;
            activeIndex++;
            return re;
        }

        /// <summary>
        /// Jump to the certain type of page, mainly use in jump back from end page to main page
        /// </summary>
        /// <param name="type">the type of the subwizard to jump to</param>
        /// <returns>the snapshot of the page to be jumped to</returns>
        public PageSnapshot jumpToRecord(SubwizardType type)
        {
            // The loop stops before the last record, so a match held only in the last entry is
            // never found and null is returned.
            for(int i=0; i<record.Count - 1; i++)
            {
                PageSnapshot temp = record[i];
                // The first matching record wins, and forward entries after it are kept until the
                // next addNewRecord.
                if(temp.SubwizardType == type)
                {
                    activeIndex = i;
                    return temp;
                }
            }
            return null;
        }
     }
}
