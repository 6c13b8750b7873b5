/*
 * Wraps successful results under a single data property for serialization.
 */
namespace AyaNova.Api.ControllerHelpers
{
    public static class ApiOkResponse
    {
        public static object Response(object ret)
        {
            return new {
                data = ret
            };
        }
    }
}
