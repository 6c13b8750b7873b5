namespace AyaNova.Api.ControllerHelpers
{
    /// <summary>
    /// Body of a 201 Created reply: the new object wrapped in "data", like ApiOkResponse.
    /// </summary>
    public class ApiCreatedResponse
    {
        public object Data { get; }

        public ApiCreatedResponse(object result)
        {
            Data = result;
        }
    }
}
