/*
 * Sorts a Windows Forms ListView when a column header is clicked and shows the matching arrow in
 * that header. ProcessColumnClick, wired to the ColumnClick event, decides the direction and asks
 * LVSort to update the header arrows through Win32 header messages. It then installs a
 * ListViewComparer, and that assignment makes the ListView re-sort. The direction is kept in the
 * static _sortOrder, which LVSort and the comparer both read, so it is shared by every sorter and
 * every ListView in the process.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Collections;

namespace SYLELIN.Utility.UI
{
    public class ListViewSorter
    {
        /// <summary>
        /// Specifies the current sort type
        /// </summary>
        public static int _sortOrder = 0;
        /// <summary>
        /// Column whose header currently shows an arrow, or -1 before the first click; SetSortIcons
        /// updates it through its ref parameter.
        /// </summary>
        int _sortedColumn = -1;

        /// <summary>
        /// Performs the ListView sorting based on the current click
        /// </summary>
        public void ProcessColumnClick(object sender, ColumnClickEventArgs e)
        {
            ListViewComparer LVComparer;
            ListView localView = sender as ListView;
            // The sender must be a ListView whose ListViewItemSorter is null or a
            // ListViewComparer; an existing comparer is reused.
            if (localView.ListViewItemSorter == null)
                LVComparer = new ListViewComparer();
            else
                LVComparer = (ListViewComparer)localView.ListViewItemSorter;

            // Clicking a new column resets the order so that the branch below starts it ascending,
            // and repeated clicks on the same column toggle it. E.g. clicking column 2 three times
            // gives Ascending, Descending, Ascending, and clicking column 0 after that gives
            // Ascending again.
            if (e.Column != _sortedColumn)
                _sortOrder = (int)SortOrder.None;

            if (_sortOrder == (int)SortOrder.Ascending)
            {
                _sortOrder = (int)SortOrder.Descending;
                // Clearing the sorter makes the later assignment of the comparer count as a
                // change, which triggers a new sort with the new direction.
                localView.ListViewItemSorter = null;
            }
            else
            {
                _sortOrder = (int)SortOrder.Ascending;
                localView.ListViewItemSorter = null;
            }

            // _sortOrder must already hold the new direction here, because SetSortIcons reads it
            // to choose the arrow.
            LVSort.SetSortIcons(localView, ref _sortedColumn, e.Column);
            LVComparer.SortColumn = e.Column;
            localView.ListViewItemSorter = LVComparer;			
        }
        
        /// <summary>
        /// API class to help place the sort direction arrow in the header of the list
        /// </summary>
        public class LVSort
        {
            /// <summary>
            /// Two declarations share the SendMessage entry point: one takes plain handles, the
            /// other passes an HDITEM by reference so the header control can fill it or read it.
            /// </summary>
            [DllImport("user32.dll", EntryPoint = "SendMessage")]
            static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

            [DllImport("user32.dll", EntryPoint = "SendMessage")]
            static extern IntPtr SendMessageITEM(IntPtr Handle, Int32 msg, IntPtr wParam, ref HDITEM lParam);

            private const Int32 HDI_FORMAT = 4;
            private const Int32 HDF_LEFT = 0;
            private const Int32 HDF_STRING = 0x4000;
            private const Int32 HDF_SORTUP = 0x400;
            private const Int32 HDF_SORTDOWN = 0x200;
            private const Int32 LVM_GETHEADER = 0x1000 + 31;
            private const Int32 HDM_GETITEM = 0x1200 + 11;
            private const Int32 HDM_SETITEM = 0x1200 + 12;

            /// <summary>
            /// Mirrors the native header item layout, so the field order and types decide what the
            /// marshaller sends; only mask and fmt are used here.
            /// </summary>
            public struct HDITEM
            {
                public Int32 mask;
                public Int32 cxy;
                [MarshalAs(UnmanagedType.LPTStr)]
                public String pszText;
                public IntPtr hbm;
                public Int32 cchTextMax;
                public Int32 fmt;
                public Int32 lParam;
                public Int32 iImage;
                public Int32 iOrder;
            }
            /// <summary>
            /// Set the current sorting icon for the column
            /// </summary>
            public static void SetSortIcons(ListView listview1, ref int previouslySortedColumn, int newSortColumn)
            {
                // Currently, the Windows Forms ListView control does not provide a direct way of adding sort glyphs to header controls.
                // Thus, use the helper Windows HD_ messages to show sort direction on the ListViewColumn.

                // Get the header control from the ListView.
                IntPtr lvHeader = SendMessage(listview1.Handle, LVM_GETHEADER, IntPtr.Zero, IntPtr.Zero);

                // Create values for the lParam and wParam used in the Message function.
                IntPtr wNewSortColumn = new IntPtr(newSortColumn);
                IntPtr wPreviouslySortedColumn = new IntPtr(previouslySortedColumn);

                HDITEM hditem;

                // If there is a column other than this one already sorted, 
                // then we need to turn off that glyph before sorting this column.
                if (previouslySortedColumn != -1 && previouslySortedColumn != newSortColumn)
                {
                    // Modify wParam to the correct value for the call to change the attributes.
                    hditem = new HDITEM();

                    // With HDI_FORMAT in the mask only fmt is read and written, and reading before
                    // each set keeps the column's other format bits, such as alignment, unchanged.
                    hditem.mask = HDI_FORMAT;							// Values to retrieve or change.
                    SendMessageITEM(lvHeader, HDM_GETITEM, wPreviouslySortedColumn, ref hditem);	// Get the current attributes.

                    hditem.fmt &= ~(HDF_SORTDOWN | HDF_SORTUP);		// Turn off the sort up/down display for the old column.
                    SendMessageITEM(lvHeader, HDM_SETITEM, wPreviouslySortedColumn, ref hditem);	// Change it.
                }

                // Update the icon for the new sort column.
                hditem = new HDITEM();

                hditem.mask = HDI_FORMAT;
                SendMessageITEM(lvHeader, HDM_GETITEM, wNewSortColumn, ref hditem);


                // Ascending shows HDF_SORTUP and any other value, None included, shows
                // HDF_SORTDOWN; each branch clears the opposite flag so that only one arrow is
                // set.
                if (_sortOrder == (int)SortOrder.Ascending)
                {
                    // Windows automatically removes the old icon when an item is specified to have the icon, 
                    // so for here we only need specify the icon for the column being sorted.
                    hditem.fmt &= ~(HDF_SORTDOWN);
                    hditem.fmt |= HDF_SORTUP;
                }
                else
                {
                    // Windows automatically removes the old icon when an item is specified to have the icon, 
                    // so for here we only need specify the icon for the column being sorted.
                    hditem.fmt |= HDF_SORTDOWN;
                    hditem.fmt &= ~(HDF_SORTUP);
                }
                SendMessageITEM(lvHeader, HDM_SETITEM, wNewSortColumn, ref hditem);

                // Storing the column lets the next call clear this arrow and lets
                // ProcessColumnClick detect a change of column.
                previouslySortedColumn = newSortColumn;
            }
        }

        /// <summary>
        /// Class used for sorting the ListView
        /// </summary>
        public class ListViewComparer : IComparer
        {
            private int m_sortColumn;

            /// <summary>
            /// Get/Set the column order to sort
            /// </summary>
            public int SortColumn
            {
                set
                {
                    m_sortColumn = value;
                }
                get
                {
                    return m_sortColumn;
                }
            }

            /// <summary>
            /// Empty constructor
            /// </summary>
            public ListViewComparer()
            {
            }

            /// <summary>
            /// Return the result of the comparison "objItem1" relative to "objItem2", as a signed integer. 
            /// Less than zero	==>	"objItem1" is less than "objItem2". 
            /// Zero				==>	"objItem1" equals "objItem2". 
            /// Greater than zero	==>	"objItem1" is greater than "objItem2". 
            /// </summary>
            /// <param name="objItem1">First object to be compared</param>
            /// <param name="objItem2">Second object to be compared</param>
            int IComparer.Compare(Object objItem1, Object objItem2)
            {
                // SortColumn must be a valid index into the owning ListView's Columns, or the
                // Columns lookups below throw.
                ListViewItem item1 = (ListViewItem)objItem1;
                ListViewItem item2 = (ListViewItem)objItem2;

                string sorttype = string.Empty;
                // The column's Tag selects the comparison: "string", "number" or "date" in any
                // letter case. A null Tag or any other text falls through to plain string
                // comparison.
                if (item1.ListView.Columns[SortColumn].Tag != null
                    && item2.ListView.Columns[SortColumn].Tag != null
                    && item1.ListView.Columns[SortColumn].Tag.ToString() ==
                      item2.ListView.Columns[SortColumn].Tag.ToString())
                {
                    sorttype = item1.ListView.Columns[SortColumn].Tag.ToString();
                }

                // An item with fewer than SortColumn + 1 subitems compares as an empty string, so
                // in ascending order short rows sort before filled ones.
                string s1 = string.Empty;
                if (item1.SubItems.Count > SortColumn)
                {
                    s1 = item1.SubItems[SortColumn].Text;
                }
                string s2 = string.Empty;
                if (item2.SubItems.Count > SortColumn)
                {
                    s2 = item2.SubItems[SortColumn].Text;
                }

                // SortOrder.Descending is the only value above Ascending, so only descending order
                // negates every result by multiplying it by -1.
                var OrderMultiplier = ListViewSorter._sortOrder > (int)SortOrder.Ascending ? -1 : 1;

                switch (sorttype.ToLower())
                {
                    case "string":
                        return (string.Compare(s1, s2) * OrderMultiplier);

                    case "number":
                        int i1, i2;
                        // Both texts must parse as int. E.g. "10" against "9" gives a positive
                        // result here, whereas the string fallback puts "10" first because '1'
                        // sorts before '9'. If either value fails to parse, the pair goes to that
                        // fallback.
                        if (int.TryParse(s1, out i1) && int.TryParse(s2, out i2))
                        {
                            return (i1.CompareTo(i2) * OrderMultiplier);
                        }
                        // Under the current design, we assume that numerics are naturally
                        // sorted from lowest to highest and that no letters or other characters appear within.
                        //
                        // Depending on your scenario and the nature of your data, you might need to do a more
                        // rigorous conversion.

                        break;

                    case "date":
                        System.DateTime date1, date2;
                        // Dates are parsed with the current culture's rules, and a failure on
                        // either side also falls back to string comparison.
                        if (System.DateTime.TryParse(s1, out date1)
                            && System.DateTime.TryParse(s2, out date2))
                        {
                            return (date1.CompareTo(date2) * OrderMultiplier);
                        }

                        break;
                }
                // string.Compare here is culture-sensitive and case-sensitive.
                return (String.Compare(s1, s2) * OrderMultiplier);
            }
        }
    }
}
