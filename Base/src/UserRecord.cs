/*
 * Holds the state of the signed-in user: identity and profile, room and meeting context, device
 * details, and two permission bitmaps, one for the user and one for the current room. RecvData
 * fills the profile from an ObjectMsg in a fixed read order, replaces the user settings and marks
 * the record authenticated. RecvCustomStatusStrings replaces the list of custom presence texts.
 * Callers set the other fields directly, and those start from the defaults in their initializers.
 */
using System;
using System.Collections.Generic;

namespace Base
{
    public class UserRecord
    {
        public string Key = "ROOM_KEY_PLACEHOLDER";

        public string displayName { get; set; }
        
        public ulong userId { get; set; }
        
        public ulong myImageTimeStamp;
        public ulong chatBuddyId;
        public ulong Invitor;
        public ulong CurrentRoomId;

        public Guid OldLogonToken = Guid.Empty;
        public Guid OldRoomToken = Guid.Empty;
        public Util.RoomEnterType roomEnterType = Util.RoomEnterType.RoomEnterKeyType;
        public Util.RoomType roomType = Util.RoomType.StdVroomType;
        public string latestVersion;
        public Util.MeetingRoleType origMeetingRole;
        public Util.MeetingRoleType currentMeetingRole;

        /// <summary>
        /// User permission bitmap, tested bit by bit with Util.doesUserHavePermission and the
        /// UserPermissions values. permissionCount is the count passed to ReadBytes and, being a
        /// byte, is at most 255.
        /// </summary>
        public byte[] permissions;
        public byte permissionCount;

        public string platformString = "Windows";
        public string deviceId = "unknown";
        public string model = "unknown";
        public string manufacturer = "unknown";
        public string osVersion = "unknown";
        public string baseUrl = "unknown";
        public ushort contentStreamId = 5;


        public string organizationName = string.Empty;
        /// <summary>
        /// Taken from the current UI culture when the record is created, as a two-letter code such
        /// as en or de. Nothing in this class updates it afterwards.
        /// </summary>
        public string UserLanguage = System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
        public string version = "";
        public string pwd = " ";
        public string lang = "en";
        public string firstName;
        public string lastName;
        public string phone;
        public string country;
        public string company;
        public string email = " ";
        public string clientTimezone = " ";
        public ulong imageTimeStamp;
        public System.Guid clientInstanceId;
        public System.Guid logonToken;
        public Util.ClientType clientType;
        public Util.PlatformCode platformCode;
        public string clientVersion;
        public string clientLang;
        public string presenceString;
        public Util.PresenceState presenceState;
        public Util.UserMode userMode;
        public Util.LogonType logonType = Util.LogonType.LogonTypeOpaque;
        public bool authenticated = false;


        public bool automaticallyLogon = true;
        public bool automaticallyEnterRoom = true;
        public List<UserSetting> userSettings;
        public String CurrentRoomKey = "";
        public List<CustomStatus> presenceStrings;

        public string FederatedIdLogonKey;
        public string FederatedIdAuthenticationKey;
        public uint CurrentOrganizationId = 0;


        /// <summary>
        /// Room permission bitmap, tested with Util.haveRoomPermission and the RoomPermissions
        /// values. SetRoomPermissions fills it and keeps the count within the array length.
        /// </summary>
        public byte[] roomPermissions;
        public byte roomPermissionsCount;


        /// <summary>
        /// The lists are created here so that RecvData and RecvCustomStatusStrings can clear them
        /// without a null check. displayName starts as a single space.
        /// </summary>
        public UserRecord()
        {
            userSettings = new List<UserSetting>();
            presenceStrings = new List<CustomStatus>();
            userId = 0;
            displayName = " ";

        }

        private void SendData(ObjectMsg msg)
        {
        }

        private void SendStatus(ObjectMsg msg)
        {
        }

        /// <summary>
        /// Reads the fields in exactly the order the sender wrote them. A change on either side
        /// must be made on both, or every later field is misread.
        /// </summary>
        public void RecvData(ObjectMsg msg)
        {
            userId = msg.ReadUInt64();
            firstName = msg.ReadString();
            lastName = msg.ReadString();
            displayName = msg.ReadString();
            lang = msg.ReadString();
            // The language code is stored in lower case, so a received EN becomes en.
            lang = lang.ToLower();
            phone = msg.ReadString();
            country = msg.ReadString();
            email = msg.ReadString();
            company = msg.ReadString();
            imageTimeStamp = msg.ReadUInt64();

            // Reset first, so that a zero count leaves permissions null and does not keep bits
            // from an earlier message.
            permissions = null;
            permissionCount = msg.ReadByte();
            if (permissionCount > 0)
            {
                permissions = msg.ReadBytes(permissionCount);
            }

            // Cleared before reading, so each RecvData replaces the settings from a previous one
            // instead of adding to them. msg is passed by ref to UserSetting.ReadSettings.
            userSettings.Clear();
            UserSetting.ReadSettings(userSettings, ref msg);

            // Set only after every read has returned. If a read throws, the flag keeps whatever
            // value it had before.
            authenticated = true;
        }

        /// <summary>
        /// Reads a 32-bit count, then for each entry a 64-bit value, a byte cast to UserMode and
        /// the text, appending entries in order. The old list is dropped first, so a count of zero
        /// leaves the list empty.
        /// </summary>
        public void RecvCustomStatusStrings(ObjectMsg msg)
        {
            uint numStrings = msg.ReadUInt32();
            presenceStrings.Clear();
            for (int i = 0; i < (long) numStrings; i++)
            {
                ulong uiStringModeInt = msg.ReadUInt64();

                Util.UserMode uiStringModeEnum = ((Util.UserMode) msg.ReadByte());
                string presenceString = msg.ReadString();

                CustomStatus statusString = new CustomStatus(uiStringModeInt, uiStringModeEnum, presenceString);

                presenceStrings.Add(statusString);
            }
        }

        /// <summary>
        /// Stores the array without copying and clamps the count to its length: a count of 20 with
        /// a 14-byte array keeps 14. A null array keeps the count as given.
        /// </summary>
        public void SetRoomPermissions(byte[] permissions, byte count)
        {
            roomPermissions = permissions;
            roomPermissionsCount = count;
            if (roomPermissions != null && roomPermissionsCount > roomPermissions.Length)
            {
                roomPermissionsCount = (byte) roomPermissions.Length;
            }
        }



        public void SetCurrentMeetingRole(Util.MeetingRoleType aMeetingRole)
        {
            currentMeetingRole = aMeetingRole;
        }
    }
}
