namespace AyaNova.Biz
{
    /// <summary>
    /// How a notification reaches the user.
    /// </summary>
    public enum NotifyDeliveryMethod : int
    {
        App = 1,
        SMTP = 2,
    }
}
