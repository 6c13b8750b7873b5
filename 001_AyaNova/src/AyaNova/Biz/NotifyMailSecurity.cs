namespace AyaNova.Biz
{
    /// <summary>
    /// Connection security of the outgoing mail server. None is 0, the column default.
    /// </summary>
    public enum NotifyMailSecurity : int
    {
        None = 0,
        SSLTLS = 1,
        StartTls = 2,
    }
}
