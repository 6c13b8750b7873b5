using AyaNova.Api.ControllerHelpers;
using AyaNova.Biz;
using AyaNova.Models;
using Asp.Versioning;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace AyaNova.Api.Controllers
{


    /// <summary>
    /// DataListColumnView controller
    /// 
    /// This refers to the user arrangement of columns in lists
    /// </summary>
    [ApiController]
    [ApiVersion("8.0")]
    [Route("api/v{version:apiVersion}/data-list-column-view")]
    [Produces("application/json")]
    [Authorize]
    public class DataListColumnViewController : ControllerBase
    {
        private readonly AyContext ct;
        private readonly ILogger<DataListColumnViewController> log;
        private readonly ApiServerState serverState;
        public DataListColumnViewController(AyContext dbcontext, ILogger<DataListColumnViewController> logger, ApiServerState apiServerState)
        {
            ct = dbcontext;
            log = logger;
            serverState = apiServerState;
        }




        // GET: api/<controller>/{listKey}
        [HttpGet("{listKey}")]
        public async Task<IActionResult> GetDataListColumnView([FromRoute] string listKey)
        {
            //ok some data is allowed when offline obviously such as settings
            if (!serverState.IsOpen && UserIdFromContext.Id(HttpContext.Items) != 1)
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            var biz = DataListColumnViewBiz.GetBiz(ct, HttpContext);

            //NOTE: _No_ authorization on this because users default is available at GUEST level and all it returns is this which is not biz type
            //least user can do is read the users configured lists but that's it

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));


            // The user id always comes from the business object built from the request context, so
            // a user can read only their own column views for a list key.
            var defView = await biz.GetAsync(biz.UserId, listKey, true);
            if (defView == null)
                return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));


            return Ok(ApiOkResponse.Response(defView));
        }



        [HttpPost]
        /// <summary>
        /// Create a new view for this user and list key
        /// basically the user "resets" the list with the columns provided
        /// </summary>
        /// <returns></returns>
        public async Task<IActionResult> ReplaceDataListColumnView([FromBody] DataListColumnView newObject, ApiVersion apiVersion)
        {
            // A closed server still accepts list settings from user id 1, and every endpoint in
            // this controller repeats the same exception.
            if (!serverState.IsOpen && UserIdFromContext.Id(HttpContext.Items) != 1)
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            var biz = DataListColumnViewBiz.GetBiz(ct, HttpContext);

            //NOTE: _No_ authorization on this because dashboard is available at GUEST level and all it returns is this which is not biz type

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));



            // The posted columns replace this user's arrangement for the list key instead of being
            // merged into the stored one.
            var newObj = await biz.CreateAsync(newObject);
            if (newObj == null)
                return BadRequest(new ApiErrorResponse(biz.Errors));


            return Ok(ApiOkResponse.Response(newObj));

        }



        [HttpDelete("{listKey}")]
        /// <summary>
        /// Restores defaults
        /// </summary>
        /// <param name="listKey"></param>
        /// <returns></returns>
        public async Task<IActionResult> ResetDataListColumnView([FromRoute] string listKey)
        {
            if (!serverState.IsOpen && UserIdFromContext.Id(HttpContext.Items) != 1)
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            var biz = DataListColumnViewBiz.GetBiz(ct, HttpContext);

            // Deleting the stored view restores defaults, and the response carries whatever the
            // business layer returns after the reset, with null meaning failure.
            var deleted = await biz.DeleteAsync(biz.UserId, listKey);
            if (deleted == null)
                return BadRequest(new ApiErrorResponse(biz.Errors));


            return Ok(ApiOkResponse.Response(deleted));

        }


        /// <summary>
        /// This record is not the type SetSort binds to, which takes DataListSortRequest.
        /// </summary>
        public record SortRequest(string ListKey, string[] sortBy, bool[] sortDesc);


        /// <summary>
        /// Resort a list based on sort settings returned
        /// To perform against all records in list since this will sort permanently and will not be temporary
        /// </summary>
        /// <param name="sortRequest"></param>
        /// <param name="apiVersion"></param>
        /// <returns></returns>
        [HttpPost("sort")]
        public async Task<IActionResult> SetSort([FromBody] DataListSortRequest sortRequest, ApiVersion apiVersion)
        {
            if (!serverState.IsOpen && UserIdFromContext.Id(HttpContext.Items) != 1)
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            var biz = DataListColumnViewBiz.GetBiz(ct, HttpContext);

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));


            // The sort is stored in the user's view and so applies to every record in the list,
            // not only the page being shown.
            bool sortSet = await biz.SetSort(sortRequest);
            if (!sortSet)
                return BadRequest(new ApiErrorResponse(biz.Errors));

            return Ok();
        }

    }

}
