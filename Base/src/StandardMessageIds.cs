/*
 * Ids for standard notification messages, numbered one to six in a row with no zero.
 */
namespace Base
{
    public static class StandardMessageIds
    {
        /// <summary>
        /// standard notification message Ids
        /// </summary>
        public const ushort STDMSG_EMAIL_NOT_DELIVERED = 1;

        public const ushort STDMSG_SYS_MAINTENANCE_TO_BEGIN = 2;

        public const ushort STDMSG_SYS_MAINTENANCE_BEGUN = 3;

        /// <summary>
        /// The room messages 4 to 6 follow the maintenance pair 2 and 3.
        /// </summary>
        public const ushort STDMSG_ROOM_ROLE_CHANGED = 4;

        public const ushort STDMSG_ROOM_ACCESS_REMOVED = 5;

        public const ushort STDMSG_ROOM_DELETED = 6;
    }
}
