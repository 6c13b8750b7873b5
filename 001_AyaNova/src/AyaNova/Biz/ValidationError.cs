/*
 * Holds one error's code, target field and message.
 */
namespace AyaNova.Biz;

public class ValidationError
{
    public ApiErrorCode Code { get; set; }
    public string Target { get; set; }
    public string Message { get; set; }
}//eoc
