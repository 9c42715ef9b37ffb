namespace IxroVo
{
    /// <summary>
    /// A receiver found on the LAN, and how this client logs in to it: m_OwnerID is this client's
    /// id on the receiver, m_Password the login code.
    /// </summary>
    public class BelongingsRecordManaged
    {
        public bool m_bValid;
        public int m_Port;
        public uint m_WantedFeature;
        public string m_Name;
        public string m_Address;
        public string m_Password;
        public string m_OwnerID;
        public uint m_MajorVersion;
        public uint m_MinorVersion;

        public bool IsVersionGreaterThan_EqualTo(uint Major, uint Minor)
        {
            if (m_MajorVersion != Major)
                return m_MajorVersion > Major;
            return m_MinorVersion >= Minor;
        }
    }
}
