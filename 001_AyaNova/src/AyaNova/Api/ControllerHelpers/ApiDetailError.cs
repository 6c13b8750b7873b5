namespace AyaNova.Api.ControllerHelpers
{
    /// <summary>
    /// One detail of an ApiError: the error code (as text), the message and the field it concerns.
    /// </summary>
    public class ApiDetailError
    {
        public string Error { get; set; }
        public string Message { get; set; }
        public string Target { get; set; }
    }
}
