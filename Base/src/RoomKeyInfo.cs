/*
 * Holds one room key: its type, meeting role, key string, description and expiry value, which the
 * constructors set either to empty defaults or all at once.
 */
using static Base.Util;

namespace Base
{
    //
    // This class defines room key
    //
    public class RoomKeyInfo
    {
        public RoomKeyType     keyType;
        public MeetingRoleType meetingRole;
        public string          key;
        public string          description;
        public ulong           expires;

        // Default constructor
        public RoomKeyInfo()
        {
            key = string.Empty;
            description = string.Empty;
            expires = 0;
        }

        // Room key constructor
        public RoomKeyInfo(RoomKeyType _keyType, MeetingRoleType _meetingRole, string _key, string _description, ulong _expires = 0)
        {
            keyType = _keyType;
            meetingRole = _meetingRole;
            key = _key;
            description = _description;
            expires = _expires;
        }

        /// <summary>
        /// Empties only the key string; type, role, description and expiry keep their values.
        /// </summary>
        public void Clear()
        {
            key = string.Empty;
        }
    }
}
