using static Base.Util;
using System;
using System.Collections.Generic;

namespace Base
{
    //
    // This class defines a room - it's name and unique identifier. Title is what will
    // be visible to the user. ID will be sent to the server to request the corresponding
    // room.
    //
    public class RoomRecord
    {
        //
        // This enum defines whether the user is entering a regular or temporary room.
        //
        public enum VREnterRoomType
        {
            ByRoomId = 0,
            ByKey,
            ROOMS = ByRoomId
        }

        //
        // This enum defines whether the room has been accepted (can be referenced)
        // or rejected
        //
        public enum VRRoomAccessStatus
        {
            RAowned = 0,
            RAoffered,
            RAaccepted,
            RAtemp,
            RRAS_OfferedAccess = RAoffered
        }

        public ulong                rid;
        public ushort               roomTypeId;
        public ulong                roomGroupId;
        public string               roomName;
        public string               shortRoomName;
        public VRRoomAccessStatus   status;
        public ushort               maxUsers;
        public string               roleDescription;
        public string               ownerStatus;
        public string               ownerDescription;
        public bool                 isFavorite;

        public byte                 permissionCount;
        public byte[]               permissions;

        public List<RoomSetting>    settings;
        public List<RoomKeyInfo>    presentationKeys;
        public List<RoomKeyInfo>    persistentKeys;
        public RoomKeyInfo          quickKey;
        public RoomKeyInfo          dayKey;

        // -------------------------------------------------------
        // Added to track if entering regular or temporary room
        // -------------------------------------------------------
        public VREnterRoomType  enterRoomType { get; set; }

        // -------------------------------------------------------
        // Room key and expiration date
        // -------------------------------------------------------
        public string           enterRoomKey { get; set; }
        public DateTime         roomKeyExpirationDateTime { get; set; }

        // Default constructor
        public RoomRecord()
        {
            settings          = new List<RoomSetting>();

            presentationKeys = new List<RoomKeyInfo>();
            persistentKeys   = new List<RoomKeyInfo>();
        }

        /// <summary>
        ///     Loads membership room data received from the server
        ///     in the ObjectMsg into the Base.RoomRecord class object.
        /// </summary>
        /// <param name="msg">message containing room data.</param>
        public void RecvRoom(ObjectMsg msg)
        {
            enterRoomType = VREnterRoomType.ByRoomId;   // Regular room

            // Fields must be read in exactly this order, since the message holds no field tags.
            rid = msg.ReadUInt64();
            roomTypeId = msg.ReadUInt16();
            roomGroupId = msg.ReadUInt64();
            roomName = msg.ReadString();
            shortRoomName = roomName;
            status = (VRRoomAccessStatus)msg.ReadByte();
            maxUsers = msg.ReadUInt16();
            roleDescription = msg.ReadString();
            isFavorite = msg.ReadBool();
            // Permissions stay null when the count is zero, so readers must check for null rather
            // than an empty array.
            permissions = null;

            // Copy permissions from client buffer (if provided any)
            permissionCount = msg.ReadByte();
            if (permissionCount > 0)
                permissions = msg.ReadBytes(permissionCount);

            // Settings are replaced rather than appended, so a repeated receive does not leave
            // duplicates.
            settings.Clear();
            ReadRoomSettings(settings, msg);

            // By default, room key does not expire
            roomKeyExpirationDateTime = DateTime.MaxValue;

            // A missing OwnerStatus setting yields an empty string, which is treated as "0".
            ownerStatus = GetSetting("OwnerStatus");
            if (ownerStatus.Length == 0)
                ownerStatus = "0";

            // Only accepted rooms with owner status "1" and a description get it appended, e.g.
            // "Lab" becomes "Lab (Team A)"; shortRoomName keeps the bare name.
            if (ownerStatus != "0" && status == VRRoomAccessStatus.RAaccepted)
            {
                ownerDescription = GetSetting("OwnerDescription");
                if (ownerStatus == "1" && !string.IsNullOrEmpty(ownerDescription))
                {
                    this.roomName += " (";
                    this.roomName += ownerDescription;
                    this.roomName += ")";
                }
            }
        }  // End RecvRoom()

        static void ReadRoomSettings(List<RoomSetting> _settings, ObjectMsg msg)
        {
            // The count is one byte, so at most 255 settings are read.
            byte settingCount = msg.ReadByte();
            for (int i = 0; i < settingCount; ++i)
            {
                RoomSetting rs = new RoomSetting();
                rs.settingName  = msg.ReadString();
                rs.settingValue = msg.ReadString();
                _settings.Add(rs);
            }
        }  // End ReadRoomSettings()

        public string GetSetting(string _name)
        {
            int ssize = settings.Count;
            string value = string.Empty;
            for (int i = 0; i < ssize; ++i)
            {
                RoomSetting rs = settings[i];
                if (null == rs)
                    continue;

                // Ordinal, case-sensitive match; the first matching setting wins when names
                // repeat.
                if (0 == string.Compare(_name, rs.settingName))
                {
                    return rs.settingValue;
                }
            }

            // Returns an empty string, never null, when no setting matches.
            return value;
        }

        /// <summary>
        /// Recv_roomkey RoomRecord from server on key conference (enter room by key)
        /// </summary>
        public void RecvRoomKeyAccess(ObjectMsg msg)
        {
            enterRoomType   = VREnterRoomType.ByKey;   // Temporary-key room
            status          = VRRoomAccessStatus.RAtemp;

            // Read temporary room data from the remote server
            enterRoomKey    = msg.ReadString();
            ulong fileTime  = msg.ReadUInt64();
            // Values at or above long.MaxValue cannot be converted to a signed file time, so they
            // are treated as a key that never expires.
            if (fileTime < (ulong)long.MaxValue)
            {
                long  fileTimeInLong = System.Convert.ToInt64(fileTime);
                // FromFileTime converts to local time and throws if the value is beyond the range
                // of DateTime.
                roomKeyExpirationDateTime = System.DateTime.FromFileTime(fileTimeInLong);
            }
            else
            {
                // re-configure room key expiration time to reflect the unlimited (forever) duration.
                roomKeyExpirationDateTime = System.DateTime.MaxValue;
            }

            // The field order here differs from RecvRoom and must match what the server writes for
            // a key-access message.
            rid             = msg.ReadUInt64();
            roomName        = msg.ReadString();
            shortRoomName   = roomName;
            roomTypeId      = msg.ReadUInt16();
            roomGroupId     = msg.ReadUInt64();
            isFavorite      = msg.ReadBool();
        }  // End RecvRoomKeyAccess()

		/// <summary>
		/// True only for owner status "2"; ownerStatus is set only by RecvRoom.
		/// </summary>
		public bool IsOrganizationRoom()
		{
			if (ownerStatus == "2")
				return true;

			return false;
		}

	}  // End class RoomRecord
}
