namespace Base
{
    /// <summary>
    /// This specifies how the text within a cell will be aligned
    /// </summary>
    public enum TableCellAlignment
    {
        /// <summary>
        /// align to the left-hand side of the cell
        /// </summary>
        TA_Left = 0,

        /// <summary>
        /// align the contents of the cell to be in center of cell
        /// </summary>
        TA_Center = 1,

        /// <summary>
        /// align to the right-hand side of the cell
        /// </summary>
        TA_Right = 2
    }
}
