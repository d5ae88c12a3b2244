namespace brideVo.BaseClassesNStructs
{
    /// <summary>
    /// Delivery channels. Message box, bar and balloon all collapse into ONLINE.
    /// </summary>
    public enum enumBrideVoChannels
    {
        ONLINE = 4,
        BANKAPI = 5
    }

    /// <summary>
    /// Status of a row in the message log.
    /// </summary>
    public enum enumMessageStatus
    {
        INVALID_MESSAGE
    }
}
