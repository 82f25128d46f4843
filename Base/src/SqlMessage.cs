/*
 * Numeric ids for SQL content requests, their results and change notifications, kept in three
 * ranges: requests below 99, results from 99 to 135 and notifications from 200. Every value in the
 * class is distinct, so one number names one message, and a new id must take a number not yet used
 * here.
 */
namespace Base
{
    public static class SqlMessage
    {
        /// <summary>
        /// The search tag ids sit apart at 1 and 2, well below the 50 to 98 run of item and
        /// sub-item requests.
        /// </summary>
        public const ushort SQL_getSearchTags = 1;

        public const ushort SQL_modifySearchTags = 2;

        public const ushort SQL_testConnection = 50;

        public const ushort SQL_getItem = 52;

        public const ushort SQL_getData = 54;

        public const ushort SQL_addItem = 55;

        public const ushort SQL_delItem = 58;

        public const ushort SQL_delSubItem = 59;

        public const ushort SQL_delItemSubItems = 60;

        public const ushort SQL_modifyItem = 61;

        public const ushort SQL_modifyData = 63;

        /// <summary>
        /// The 10_0 copy and SQL_copyItem at 73 carry separate numbers, so each copy form has its
        /// own id.
        /// </summary>
        public const ushort SQL_copyItem10_0 = 64;

        public const ushort SQL_delAllContent = 65;

        public const ushort SQL_delItemList = 66;

        public const ushort SQL_getThumbNail = 68;

        /// <summary>
        /// copyItem - RequestId = SQL_copyItem, should include a ParamDataMessage with the parameters
        /// </summary>
        public const ushort SQL_copyItem = 73;

        public const ushort SQL_copySubItem = 74;

        public const ushort SQL_getRoomTree = 81;

        public const ushort SQL_getSubItems = 83;

        public const ushort SQL_addSubItem = 86;

        public const ushort SQL_modifySubItem = 92;

        public const ushort SQL_addItemAndData = 95;

        public const ushort SQL_addSubItemAndData = 96;

        public const ushort SQL_modifyItemList = 97;

        /// <summary>
        /// SQL_convertPdfItem at 98 is the highest request; the next number, 99, opens the result
        /// range.
        /// </summary>
        public const ushort SQL_convertPdfItem = 98;

        /// <summary>
        /// SQL Result messages
        /// </summary>
        public const ushort SQL_testConnection_Result = 99;

        /// <summary>
        /// Result numbers are no fixed offset from requests: SQL_getItem 52 gives 101 (plus 49),
        /// SQL_getThumbNail 68 gives 113, and the 10_0 tree and sub-item results at 100 and 102
        /// stand beside 131 and 133.
        /// </summary>
        public const ushort SQL_getRoomTree10_0_Result = 100;

        public const ushort SQL_getItem_Result = 101;

        public const ushort SQL_getSubItems10_0_Result = 102;

        public const ushort SQL_getData_Result = 103;

        public const ushort SQL_addItem_Result = 104;

        public const ushort SQL_addSubItem_Result = 105;

        public const ushort SQL_delItem_Result = 107;

        public const ushort SQL_delSubItem_Result = 108;

        public const ushort SQL_delItemSubItems_Result = 109;

        public const ushort SQL_modifyItem_Result = 110;

        public const ushort SQL_modifySubItem_Result = 111;

        public const ushort SQL_modifyData_Result = 112;

        public const ushort SQL_getThumbNail_Result = 113;

        /// <summary>
        /// Number given here: the client reads it as a DBSubItem, like SQL_modifySubItem_Result.
        /// </summary>
        public const ushort SQL_modifyItemSubItem_Result = 114;

        public const ushort SQL_delAllContent_Result = 115;

        public const ushort SQL_delItemList_Result = 116;

        /// <summary>
        /// The combined add results are their request plus 30: SQL_addItemAndData 95 gives 125 and
        /// SQL_addSubItemAndData 96 gives 126.
        /// </summary>
        public const ushort SQL_addItemAndData_Result = 125;

        public const ushort SQL_addSubItemAndData_Result = 126;

        public const ushort SQL_getRoomTree_Result = 131;

        public const ushort SQL_getSubItems_Result = 133;

        public const ushort SQL_getSearchTags_Result = 135;

        /// <summary>
        /// Generic Notification Messages
        /// </summary>
        public const ushort SQL_contentAdded_Result = 200;

        /// <summary>
        /// Notifications run 200 to 204, then SQL_modifySearchTags_Notify at 207; 205 and 206 have
        /// no name.
        /// </summary>
        public const ushort SQL_itemDeleted_Result = 201;

        public const ushort SQL_subItemDeleted_Result = 202;

        public const ushort SQL_itemModified_Result = 203;

        public const ushort SQL_subItemAdded_Result = 204;

        /// <summary>
        /// This is a notification message if another device modifies search tags in VRS
        /// </summary>
        public const ushort SQL_modifySearchTags_Notify = 207;
    }
}
