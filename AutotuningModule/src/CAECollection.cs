/*
 * An observable list of graph samples that keeps running minimum and maximum bounds for the
 * position and speed command, actual and error values. AddRange and RemoveRangeAt change the inner
 * Items list directly, so they raise one collection-changed event per batch rather than one per
 * item. Adding widens the bounds, but RemoveRangeAt leaves them untouched, and SetMinMax()
 * rebuilds them from the items that remain.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace AutotuningModule
{
    public class CAECollection : ObservableCollection<CAEGraphItem>
    {
        /// <summary>
        /// All bounds start at 0 and can only widen, so each Max is at least 0 and each Min at most
        /// 0; for example, PositionCmd values 5 through 9 give Min 0 and Max 9.
        /// </summary>
        public int PositionCmdMax { get; private set; }
        public int PositionCmdMin { get; private set; }
        public int PositionActMax { get; private set; }
        public int PositionActMin { get; private set; }
        public int PositionErrMax { get; private set; }
        public int PositionErrMin { get; private set; }

        public int SpeedCmdMax { get; private set; }
        public int SpeedCmdMin { get; private set; }
        public int SpeedActMax { get; private set; }
        public int SpeedActMin { get; private set; }
        public int SpeedErrMax { get; private set; }
        public int SpeedErrMin { get; private set; }

        public void AddRange(IList<CAEGraphItem> items)
        {
            foreach (var item in items)
            {
                Items.Add(item);
                SetMinMax(item);
            }

            // The start index is the position of the first new item; with 10 existing and 3 added
            // it is 10.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, (IList)items, Items.Count - items.Count));
        }

        public void Reset()
        {
            PositionCmdMax = PositionCmdMin = PositionActMax = PositionActMin = PositionErrMax = PositionErrMin = 0;
            SpeedCmdMax = SpeedCmdMin = SpeedActMax = SpeedActMin = SpeedErrMax = SpeedErrMin = 0;

            // Clear raises a Reset notification after the bounds have been zeroed.
            Clear();
        }

        public double GetLastArgument()
        {
            return Items.Count > 0 ? Items.Last().Argument : 0.0F;
        }

        public int GetLastIndex()
        {
            // -1 marks an empty collection.
            return Items.Count > 0 ? Items.Last().Index : -1;
        }

        public CAEGraphItem GetLastItem()
        {
            // The placeholder item with Index -1 is returned only and never added to the
            // collection.
            return Items.Count > 0 ? Items.Last() : new CAEGraphItem() { Index = -1 };
        }

        /// <summary>
        /// Removes at the same index on each pass because later items shift down; startingIndex 2
        /// with count 3 removes the items first at 2, 3 and 4.
        /// </summary>
        public void RemoveRangeAt(int startingIndex, int count)
        {
            var removedItems = new List<CAEGraphItem>(count);

            for (var i = 0; i < count; i++)
            {
                removedItems.Add(Items[startingIndex]);
                Items.RemoveAt(startingIndex);
            }

            // A count of 0 raises no event.
            if (0 < count)
            {
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, (IList)removedItems, startingIndex));
            }
        }

        public void SetMinMax()
        {
            if (Items.Count > 0)
            {
                // Bounds are cleared to 0 first, then widened by each remaining item.
                PositionCmdMax = PositionCmdMin = PositionActMax = PositionActMin = PositionErrMax = PositionErrMin = 0;
                SpeedCmdMax = SpeedCmdMin = SpeedActMax = SpeedActMin = SpeedErrMax = SpeedErrMin = 0;
                for (var i = 0; i < Items.Count; i++)
                {
                    SetMinMax(Items[i]);
                }
            }
            else
            {
                PositionCmdMax = PositionCmdMin = PositionActMax = PositionActMin = PositionErrMax = PositionErrMin = 0;
                SpeedCmdMax = SpeedCmdMin = SpeedActMax = SpeedActMin = SpeedErrMax = SpeedErrMin = 0;
            }
        }

        /// <summary>
        /// Strict comparisons mean a value equal to a bound leaves it unchanged; this only widens
        /// and never narrows.
        /// </summary>
        public void SetMinMax(CAEGraphItem item)
        {
            if (PositionCmdMax < item.PositionCmd) { PositionCmdMax = item.PositionCmd; }
            if (PositionCmdMin > item.PositionCmd) { PositionCmdMin = item.PositionCmd; }
            if (PositionActMax < item.PositionAct) { PositionActMax = item.PositionAct; }
            if (PositionActMin > item.PositionAct) { PositionActMin = item.PositionAct; }
            if (PositionErrMax < item.PositionErr) { PositionErrMax = item.PositionErr; }
            if (PositionErrMin > item.PositionErr) { PositionErrMin = item.PositionErr; }

            if (SpeedCmdMax < item.SpeedCmd) { SpeedCmdMax = item.SpeedCmd; }
            if (SpeedCmdMin > item.SpeedCmd) { SpeedCmdMin = item.SpeedCmd; }
            if (SpeedActMax < item.SpeedAct) { SpeedActMax = item.SpeedAct; }
            if (SpeedActMin > item.SpeedAct) { SpeedActMin = item.SpeedAct; }
            if (SpeedErrMax < item.SpeedErr) { SpeedErrMax = item.SpeedErr; }
            if (SpeedErrMin > item.SpeedErr) { SpeedErrMin = item.SpeedErr; }
        }
    }
}
