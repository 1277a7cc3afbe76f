namespace com.quadaro.commons
{
    /// <summary>
    /// The sort criteria of a grouping column in the layout of an aspx grid control.
    /// </summary>
    public enum AspxGridSort
    {
        /// <summary>
        /// SortAscending is written as "a" before the column index, and the other value as "d".
        /// </summary>
        SortAscending,
        SortDescending
    }
}
