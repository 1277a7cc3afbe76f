using System;
using System.Collections.Generic;
using System.Linq;

namespace com.quadaro.commons
{
    /// <summary>
    /// Encapsulates the logic to manipulate the layout property of an aspx grid control. 
    /// This property can containg three main arrays of elements: page, group and sort.
    /// The methods defined in this class are used to parse and update the layout content so that 
    /// a client script can request a page and/or sort of grouping operation both in client and server side.
    /// </summary>
    public class AspxGridLayoutHelper
    {

        /// <summary>
        /// The chracter used to delimiter the array of elements in the layout property.
        /// </summary>
        public const string ASPX_GRID_LAYOUT_SEPARATOR = "|";

        /// <summary>
        /// The page element absolute index
        /// </summary>
        private const int PAGE_ELEMENT_ABSOLUTE_INDEX = 0;

        /// <summary>
        /// The grouping element absolute index
        /// </summary>
        private const int GROUP_ELEMENT_ABSOLUTE_INDEX = 1;

        /// <summary>
        /// Represents the page element content
        /// </summary>
        private const string PAGE_ELEMENT_CONTEN = "page";

        /// <summary>
        /// Represents the group element content
        /// </summary>
        private const string GROUP_ELEMENT_CONTEN = "group";

        /// <summary>
        /// Represents the sort element content
        /// </summary>
        private const string SORT_ELEMENT_CONTEN = "sort";

        /// <summary>
        /// Represents the sort ascending order element content
        /// </summary>
        private const string SORT_ASCENDING_ELEMENT_CONTEN = "a";

        /// <summary>
        /// Represents the sort descending order element content
        /// </summary>
        private const string SORT_DESCENDING_ELEMENT_CONTEN = "d";

        /// <summary>
        /// Gets a layout with the corresponding page element updated. Before invoking any method to retrieve
        /// or manipulate the grid layout property call one of these methods to obtain the corresponding updated content. 
        /// Only the returning string result must to be used Within the layout of the grid otherwise unexpected results will occur.
        /// </summary>
        /// <param name="layout">Layout</param>
        /// <param name="page">Page</param>
        public static string UpdatePage(string layout, int page)
        {
            // Element 0 is replaced whole with "page" and the number as given, with no range
            // check. For page 3, "page0|sort0" becomes "page3|sort0". An empty layout splits to
            // one empty element, so the result is just "page3".
            string[] elements = parseLayoutToArray(layout);
            elements[PAGE_ELEMENT_ABSOLUTE_INDEX] = PAGE_ELEMENT_CONTEN + page;
            return ToString(elements);
        }

        /// <summary>
        /// Gets a layout with the corresponding group and sort elements added by a given sort criteria and a 
        /// dataveiw column index. Before invoking any method to retrieve
        /// or manipulate the grid layout property call one of these methods to obtain the corresponding updated content. 
        /// Only the returning string result must to be used Within the layout of the grid otherwise unexpected results will occur.
        /// </summary>
        /// <param name="layout">Layout</param>
        /// <param name="sortCriteria">Sort Criteria</param>
        /// <param name="columnIndex">Dataview columnIndex</param>
        public static string AddGroupByColumn(string layout, AspxGridSort sortCriteria, int columnIndex)
        {
            // This method expects this layout: element 0 is "page<N>", element 1 is "group<G>"
            // only when grouped, then "sort<S>", then one entry per grouping column in grouping
            // order. Each entry is "a" or "d" followed by the column index. For example,
            // "page0|sort0" with ascending column 4 becomes "page0|group1|sort1|a4".
            List<string> elements = parseLayoutToList(layout);
            int[] groupingColumnsIndex = GetGroupingColumnsIndex(layout);

            // First grouping criteria
            if (groupingColumnsIndex.Length == 0)
            {
                // On an ungrouped layout the sort element sits at index 1. Inserting the group
                // element here shifts it to index 2, so sortElementIndex below is valid only after
                // this step.
                elements.Insert(GROUP_ELEMENT_ABSOLUTE_INDEX, getGroupElement(1));
            }
            // Adding one more grouping column 
            else
            {
                elements[GROUP_ELEMENT_ABSOLUTE_INDEX] = getGroupElement(groupingColumnsIndex.Length + 1);
            }

            int sortElementIndex = GROUP_ELEMENT_ABSOLUTE_INDEX + 1;
            // The sort count rises by one with each grouping column. If the element here is not
            // "sort" followed by a number, this throws FormatException.
            elements[sortElementIndex] = getSortElement(getAmountOfSortingColumns(elements[sortElementIndex]) + 1);
            // The new entry goes after the existing grouping entries, at 3 + G, so grouping order
            // is kept. Adding descending column 2 to "page0|group1|sort1|a4" gives
            // "page0|group2|sort2|a4|d2". Nothing here rejects a column that is already grouped;
            // it gets a second entry.
            elements.Insert(sortElementIndex + 1 + groupingColumnsIndex.Length, getSortingGroupingColumnElement(sortCriteria, columnIndex));
            return ToString(elements);
        }

        /// <summary>
        /// Gets a layout with the corresponding group and sort elements removed by a given column index. Before invoking any method to retrieve
        /// or manipulate the grid layout property call one of these methods to obtain the corresponding updated content. 
        /// Only the returning string result must to be used Within the layout of the grid otherwise unexpected results will occur.
        /// </summary>
        /// <param name="layout">Layout</param>
        /// <param name="columnIndex">Dataveiw column index</param>
        public static string RemoveGroupingByColumn(string layout, int columnIndex)
        {
            // No grouping criteria defined
            if (!isGrouped(layout))
            {
                return layout;
            }

            List<string> elements = parseLayoutToList(layout);
            int amountOfGroupingColumns = getAmountOfGroupingColumns(elements[GROUP_ELEMENT_ABSOLUTE_INDEX]);
            int sortElementIndex = GROUP_ELEMENT_ABSOLUTE_INDEX + 1;
            // This position in the grouping order is also the entry's offset after the sort
            // element. If a column appears more than once, only its first entry is removed.
            int groupingColumnPosition = Array.IndexOf(GetGroupingColumnsIndex(layout), columnIndex);

            // The column is not a grouping column
            if (groupingColumnPosition < 0)
            {
                return layout;
            }

            // Removing the sorting column of the grouping column
            elements.RemoveAt(sortElementIndex + 1 + groupingColumnPosition);

            // The sort and group counts drop by one together. For example, removing column 4 from
            // "page0|group2|sort2|a4|d2" gives "page0|group1|sort1|d2".
            elements[sortElementIndex] = getSortElement(getAmountOfSortingColumns(elements[sortElementIndex]) - 1);
            if (amountOfGroupingColumns > 1)
            {
                elements[GROUP_ELEMENT_ABSOLUTE_INDEX] = getGroupElement(amountOfGroupingColumns - 1);
            }
            else
            {
                // Removing the last grouping column drops the group element itself, so the sort
                // element returns to index 1 and the layout to its ungrouped shape. This must
                // follow the entry removal above, because removing it earlier would shift the
                // entry index by one.
                elements.RemoveAt(GROUP_ELEMENT_ABSOLUTE_INDEX);
            }
            return ToString(elements);
        }

        /// <summary>
        /// Gets an array containing the indexes of the grouping columns. The returning array will be
        /// empty in case of null layout or with no gruoping criteria defined.
        /// </summary>
        /// <param name="layout">Layout</param>
        /// <returns>An array containing the indexes of the grouping columns. An array with zero length in case of null layout or with no gruoping criteria defined</returns>
        public static int[] GetGroupingColumnsIndex(string layout)
        {
            int[] result;
            // Grupping layout
            if (isGrouped(layout))
            {
                string[] elements = parseLayoutToArray(layout);
                // The count comes from the group element, not from the number of entries present.
                // A layout with fewer entries than that count throws IndexOutOfRangeException.
                int amountOfGroupingColumns = getAmountOfGroupingColumns(elements[GROUP_ELEMENT_ABSOLUTE_INDEX]);
                result = new int[amountOfGroupingColumns];
                for (int i = 0; i < amountOfGroupingColumns; i++)
                {
                    // Entries start two after the group element, right after the sort count.
                    // Substring(1) drops the one-letter direction, so "a4" yields 4; a non-numeric
                    // remainder throws FormatException.
                    result[i] = Int32.Parse(elements[GROUP_ELEMENT_ABSOLUTE_INDEX + 2 + i].Substring(1));
                }
            }
            // Non grouping layout definition
            else
            {
                result = new int[0];
            }
            return result;
        }

        /// <summary>
        /// Gets trus in case the grid layout property represents a grouping layout
        /// </summary>
        /// <param name="layout">Layout</param>
        /// <returns>True in case of grouping layout</returns>
        public static bool isGrouped(string layout)
        {
            // This is true whenever the text "group" appears anywhere in the layout, not only as
            // element 1. A null layout throws.
            return layout.Contains(GROUP_ELEMENT_CONTEN);
        }

        /// <summary>
        /// Gets a string representing an element layout of a sorting for grouping layout.
        /// </summary>
        /// <param name="sortCriteria">Sort Criteria</param>
        /// <param name="columnIndex">Dataveiw column index</param>
        /// <returns>Byte representing the sort element of the grouping layout element</returns>
        private static string getSortingGroupingColumnElement(AspxGridSort sortCriteria, int columnIndex)
        {
            // Any value other than SortAscending, including an undefined one, writes "d".
            return (sortCriteria == AspxGridSort.SortAscending ? SORT_ASCENDING_ELEMENT_CONTEN : SORT_DESCENDING_ELEMENT_CONTEN) + columnIndex;
        }

        /// <summary>
        /// Gets a string representing an element layout with a given amount of grouping elements.
        /// </summary>
        /// <param name="amountOfGroupingColumns">Amount of sorting columns</param>
        /// <returns>String representing the group layout element</returns>
        private static string getGroupElement(int amountOfGroupingColumns)
        {
            return GROUP_ELEMENT_CONTEN + amountOfGroupingColumns;
        }

        /// <summary>
        /// Gets a string array representing an element layout with a given amount of sorting elements.
        /// </summary>
        /// <param name="amountOfSortingColumns">Amount of sorting columns</param>
        /// <returns>String representing the sort layout element</returns>
        private static string getSortElement(int amountOfSortingColumns)
        {
            return SORT_ELEMENT_CONTEN + amountOfSortingColumns;
        }

        /// <summary>
        /// Gets an integer representing the amount of grouping columns
        /// </summary>
        /// <param name="groupingElementContent">Grouping element content</param>
        /// <returns>Amount of grouping columns</returns>
        private static int getAmountOfGroupingColumns(string groupingElementContent)
        {
            // Every "group" occurrence is stripped and the rest parsed, so "group12" gives 12.
            return Int32.Parse(groupingElementContent.Replace(GROUP_ELEMENT_CONTEN, string.Empty));
        }

        /// <summary>
        /// Gets an integer representing the amount of sorting columns
        /// </summary>
        /// <param name="groupingElementContent">Sorting element content</param>
        /// <returns>Amount of sorting columns</returns>
        private static int getAmountOfSortingColumns(string sortingElementContent)
        {
            return Int32.Parse(sortingElementContent.Replace(SORT_ELEMENT_CONTEN, string.Empty));
        }

        /// <summary>
        /// Transforms a layout into an array of elements defining a grid layout
        /// </summary>
        /// <param name="layout">Layout</param>
        /// <returns>An array of elements representing grid layout</returns>
        private static string[] parseLayoutToArray(string layout)
        {
            // StringSplitOptions.None keeps empty elements, so every element stays at its fixed
            // position; "page0||sort1" keeps an empty element 1.
            return layout.Split(new string[] { ASPX_GRID_LAYOUT_SEPARATOR }, StringSplitOptions.None);
        }

        /// <summary>
        /// Transforms a layout into an array of elements defining a grid layout
        /// </summary>
        /// <param name="layout">Layout</param>
        /// <returns>An array of elements representing grid layout</returns>
        private static List<string> parseLayoutToList(string layout)
        {
            return parseLayoutToArray(layout).ToList<string>();
        }

        /// <summary>
        /// Transforms an array of layout elements into a layout
        /// </summary>
        /// <param name="layoutElements">Layout elements</param>
        /// <returns>Layout as string</returns>
        private static string ToString(IEnumerable<string> layoutElements)
        {
            // This is the inverse of parseLayoutToArray. An empty sequence yields an empty string.
            string result = string.Empty;
            bool isFirst = true;
            foreach (string layoutElement in layoutElements)
            {
                if (isFirst)
                {
                    isFirst = false;
                    result = layoutElement;
                }
                else
                {
                    result = result + ASPX_GRID_LAYOUT_SEPARATOR + layoutElement;
                }
            }
            return result;
        }

    }
}
