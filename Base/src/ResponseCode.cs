/*
 * Numeric response codes, grouped by area into blocks that start at set values with gaps between
 * them. A member without a value is one more than the member before it, so inserting or moving a
 * member shifts every later implicit number in that run. The closing group gives second names to
 * existing codes, so several names share one value.
 */
namespace Base
{
    /// <summary>
    /// These correspond to web composite error codes.
    /// </summary>
    public enum ResponseCode
    {
        // Authentication codes.
        Success = 0,
        /// <summary>
        /// UserNotFound is 1 and the run reaches NeedCustomWorkflowStep at 7; 8 and 9 have no name
        /// before LogOnFailed 0xa.
        /// </summary>
        UserNotFound,
        RoomNotFound,
        UserLockedOut,
        LogonTimeout,

        NeedChangePassword,
        NeedEulaAcknowledge,
        NeedCustomWorkflowStep,

        LogOnFailed = 0xa,

        // Key codes
        KeyIsNotYetValid = 0x14,
        /// <summary>
        /// KeyExpired 0x15 through BlackoutInProgress 0x17 fill the block up to EventTooShort 0x18.
        /// </summary>
        KeyExpired,
        KeyInvalid,
        BlackoutInProgress,

        // Event codes
        EventTooShort = 0x18,
        EventTooLong,
        EventTooFarInFuture,
        EventNotFound,
        EventIsInThePast,

        // Presence and User Notification codes
        BuddyGroupInvalid = 0x1E,
        /// <summary>
        /// Counting from 0x1E ends at BuddyNicknameInvalid 0x26, leaving 0x27 unnamed before
        /// ItemNotFound 0x28.
        /// </summary>
        BuddyInvalid,
        BuddyExists,
        BuddyGroupNameExists,
        BuddyGroupNameInvalid,
        BuddyGroupHasBuddies,
        UserMessageInvalid,
        UserMessageNotFound,
        BuddyNicknameInvalid,

        // ItemNotFound, aka ContentNotFound
        ItemNotFound = 0x28,

        // Not Authenticated
        NotAuthenticated = 0x29,

        // Event codes
        EventOverlapsOrTooCloseToOtherEvent = 0x2a,
        EventCapacityNotAllowed,

        // Landing Page Codes
        UserHasNoRoomAccess = 0x2C,
        AtMaxRoomsAllowedForUser,
        RoomGroupNameExists,
        RoomGroupNameInvalid,
        RoomGroupHasRooms,

        /// <summary>
        /// Each explicit value from here to 0x39 equals what counting on would give, so 0x2C to
        /// 0x39 has no gap.
        /// </summary>
        NoSipAccountsAvailable = 0x31,
        DeviceNotRegistered,

        LicenseExpired = 0x33,
        UserNotInRoom,

        DeviceAlreadyRegistered = 0x35,
        InvalidLicense,

        RoomHasDevices = 0x37,

        DeviceDisabled = 0x38,

        ClientNotAllowedInRoom = 0x39,

        // single sign on
        IdentityProviderNotAvailable = 0x3f,
        IdentityProviderLogonUnsuccessful = 0x40,

        FederatedLogInTimeout = 0x65,
        InvalidAuthenticationURL = 0x66,

        // server-side codes
        SystemUnavailable = 0xC8,
        InvalidMessageParameter = 0xC9,
        SecurityException = 0xCA,
        IncorrectApplication = 0xCB,

        // Client-side codes
        InvalidRequest = 0x3e8,
        ManagementServerStillStarting = 0x3e9,
        BadClientVersion = 0x3ea,

        // CAB Authentication and portal codes
        PasswordMismatch = 0x3ed,
        NoUserPrivilege = 0x3ee,
        EmailDoesNotExist = 0x3ef,
        EmailNotVerified,
        EmailUndeliverable,
        DuplicateEmail,
        InvalidPasswordFormat = 0x3f4,
        /// <summary>
        /// DuplicateEmail is 0x3f2 and InvalidPasswordFormat 0x3f4, so 0x3f3 is skipped and
        /// InvalidUserId is 0x3f5.
        /// </summary>
        InvalidUserId,
        RoomNameAlreadyExists,

        // Room Management Codes
        RoomBusyCantDelete,
        /// <summary>
        /// Counting runs on through the heading above: RoomBusyCantDelete 0x3f7, RoomAtMaxUsers
        /// 0x3f8, ContentServiceOffline 0x3f9, leaving 0x3fa and 0x3fb unnamed.
        /// </summary>
        RoomAtMaxUsers,
        ContentServiceOffline,

        HybridServerUnavailable = 0x3fc,

        /// <summary>
        /// These add no codes: OC_PASSWORD_INVALID is 0xa and SESSION_FAILURE 0x29, the values of
        /// the members they name.
        /// </summary>
        OC_SUCCESS = Success,
        OC_ACCOUNT_NOT_PREREGISTERED = UserNotFound,
        OC_PASSWORD_INVALID = LogOnFailed,
        INVITE_NOT_YET_VALID = KeyIsNotYetValid,
        INVITE_EXPIRED = KeyExpired,
        INVITE_INVALID = KeyInvalid,
        SESSION_FAILURE = NotAuthenticated,
        USER_HAS_NO_ROOM_ACCESS = UserHasNoRoomAccess,
        OC_FEDERATED_IDENTITY_SERVER_TIMED_OUT = IdentityProviderNotAvailable,
        OC_FEDERATED_IDENTITY_ACCESS_DENIED = IdentityProviderLogonUnsuccessful,
        OC_FEDERATED_IDENTITY_TIMED_OUT = FederatedLogInTimeout,
        OC_THIRD_PARTY_SETUP_PORTAL_LOGON_FAILED = InvalidAuthenticationURL
    }
}
