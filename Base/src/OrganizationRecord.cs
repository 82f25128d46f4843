/*
 * Keeps one organization entry decoded from an ObjectMsg: RecvOrganization fills the private
 * fields, and the read-only properties expose them.
 */
namespace Base
{
    public class OrganizationRecord
    {
        public uint Id { get { return m_id; } }
        public string OrganizationName { get { return m_orgName; } }
        public string DeviceToken { get { return m_deviceToken; } }
        public bool IsRegistrationPending { get { return m_isRegistrationPending; } }
        public string DeviceName { get { return m_deviceName; } }

        public OrganizationRecord() { }

        /// <summary>
        /// Fields are read in the sender's order: id, name, token, pending flag, device name. A
        /// short message makes ReadUInt32 or ReadBool throw, but ReadString gives an empty string.
        /// </summary>
        public void RecvOrganization(ObjectMsg msg)
        {
            m_id = msg.ReadUInt32();
            m_orgName = msg.ReadString();
            m_deviceToken = msg.ReadString();
            m_isRegistrationPending = msg.ReadBool();
            m_deviceName = msg.ReadString();
        }
        
        uint m_id;
        string m_orgName;
        string m_deviceToken;
        bool m_isRegistrationPending;
        string m_deviceName;
    }
}
