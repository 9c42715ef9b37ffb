namespace DraveRia
{
    /// <summary>
    /// Virtual-key codes of the Win+P hot key.
    /// </summary>
    public enum HotKeyUsage
    {
        VK_P = 0x50,
        VK_LWIN = 0x5B,
        VK_RWIN = 0x5C
    }

    /// <summary>
    /// The values of AppSetting.m_AdmControlPanelScheme: which panel moderator control opens.
    /// </summary>
    public enum EnumControlPanelScheme
    {
        BasicControlPanel = 0,
        AdminControlPanel = 1
    }

    /// <summary>
    /// The values of Functions.ini MenuMode/ConferencePanel: how the moderator menu offers the panels.
    /// </summary>
    public enum EnumControlPanel
    {
        BasicControlPanel = 0,
        OptionalControlPanel = 1,
        AdminControlPanel = 2
    }

    /// <summary>
    /// Where a preview frame's receipt stands: its 8-byte length, its body, then done.
    /// </summary>
    public enum FileReceiveState
    {
        kFileReceiveOperationStateStart,
        kFileReceiveOperationStateHeader,
        kFileReceiveOperationStateBody,
        kFileReceiveOperationStateTrailer
    }
}
