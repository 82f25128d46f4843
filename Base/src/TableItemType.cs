namespace Base
{
    /// <summary>
    /// This specifies the type of cell within each row and column.
    /// This is consistent with category types that appear in 
    /// VirtualRoomLive/Presenter
    /// </summary>
    public enum TableItemType
    {
        /// <summary>
        /// the type of element is not defined
        /// </summary>
        VRT_Undefined = 0,

        /// <summary>
        /// the item element contains a searchable text value
        /// </summary>
        VRT_TextType = 1,

        /// <summary>
        /// the item element contains a number based value
        /// </summary>
        VRT_NumberType = 2,

        /// <summary>
        /// the item element contains a selection from a list of choices
        /// </summary>
        VRT_ChoiceType = 3,

        /// <summary>
        /// the item element contains the date
        /// </summary>
        VRT_DateType = 4
    }
}
