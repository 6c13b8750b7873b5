using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Biz;
using AyaNova.Models;
using AyaNova.PickList;
using AyaNova.Util;
using Asp.Versioning;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;


namespace AyaNova.Api.Controllers
{
    [ApiController]
    [ApiVersion("8.0")]
    [Route("api/v{version:apiVersion}/translation")]
    [Produces("application/json")]
    [Authorize]
    public class TranslationController : ControllerBase
    {
        private readonly AyContext ct;
        private readonly ILogger<TranslationController> log;

        //STANDARD API SERVER STATE DECLARE
        private readonly ApiServerState serverState;

        public TranslationController(AyContext dbcontext, ILogger<TranslationController> logger, ApiServerState apiServerState)
        {
            ct = dbcontext;
            log = logger;
            serverState = apiServerState;

        }

        ////////////////////////////////////////////////////////////////////////
        //  ___  ____  __    ___  ___    _  _  ___  ____ 
        // / __)( ___)(  )  ( __)(  ,\  ( \( )(  _)(_  _)
        // \__ \ )__)  )(__  ) _)  ) \   )  (  ) _)  )(  
        // (___/(____)(____)(___) (_)\_) (_)\_)(___)(__) 
        //GET GET GET
        // GET: api/Translation/5
        [HttpGet("{id}")]
        public async Task<IActionResult> GetTranslation([FromRoute] long id)
        {
            //STANDARD ACCESS ONLY WHEN SERVER CLOSED CHECK
            //used instead of requiring any role in case of trouble during maintenance
            if (serverState.IsClosed) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            //Robust Model Validation Helper (see notes in helper class):
            //returns 422 Unprocessable Entity plus ApiErrorResponse listing the validation errors if validation fails
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }
            var biz = TranslationBiz.GetBiz(ct, HttpContext);

            // No role check comes before this read; any signed-in user may fetch a translation,
            // because the UI needs its texts before role data matters.
            var dbObject = await biz.GetAsync(id);


            if (dbObject == null)
                return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));

            return Ok(ApiOkResponse.Response(dbObject));
        }


        // PUT: api/Translation
        [HttpPut]
        public async Task<IActionResult> PutTranslation([FromBody] Translation updatedObject)
        {

            //STANDARD ACCESS ONLY WHEN SERVER OPEN CHECK - USUALLY DON'T ALLOW ADMIN
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));


            //Robust Model Validation Helper (see notes in helper class):
            //returns 422 Unprocessable Entity plus ApiErrorResponse listing the validation errors if validation fails
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }

            var biz = TranslationBiz.GetBiz(ct, HttpContext);

            //Role based AUTH
            if (!Authorized.HasModifyRole(HttpContext.Items, biz.BizType)) { return StatusCode(403, new ApiNotAuthorizedResponse()); }

            var dbObject = await biz.PutAsync(updatedObject);
            if (dbObject == null)
            {
                //OR Return Conflict (409) if concurrency check failed else unprocessable entity (422)
                if (biz.Errors.Exists(e => e.Code == ApiErrorCode.CONCURRENCY_CONFLICT))
                    return StatusCode(409, new ApiErrorResponse(biz.Errors));
                else
                    return BadRequest(new ApiErrorResponse(biz.Errors));
            }

            //return 200 ok plus obj concurrency token - standard for successful PUT
            return Ok(ApiOkResponse.Response(new { Concurrency = dbObject.Concurrency }));
        }

        // GET: api/Translation/list
        [HttpGet("list")]
        public async Task<IActionResult> TranslationList()
        {
            //STANDARD ACCESS ONLY WHEN SERVER CLOSED CHECK
            //used instead of requiring any role in case of trouble during maintenance
            if (serverState.IsClosed) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            var biz = TranslationBiz.GetBiz(ct, HttpContext);
            // The list is also returned without a role check so any signed-in user can choose a
            // translation.
            var pickList = await biz.GetTranslationListAsync();
            return Ok(ApiOkResponse.Response(pickList));
        }



        // POST: api/Translation/subset
        [HttpPost("subset")]
        public async Task<IActionResult> SubSet([FromBody] List<string> inObj)
        {
            //STANDARD ACCESS ONLY WHEN SERVER CLOSED CHECK
            //NOTE: exception is given in that a server admin can fetch translations even when server is closed
            if (serverState.IsClosed && UserIdFromContext.Id(HttpContext.Items) != 1) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            var biz = TranslationBiz.GetBiz(ct, HttpContext);


            var response = await biz.GetSubsetAsync(inObj);
            return Ok(ApiOkResponse.Response(response));
        }


        //GET A SUBSET OF SPECIFIED TRANSLATION WITHOUT LOGIN
        // POST: api/Translation/subset/5
        [AllowAnonymous]
        [HttpPost("subset/{id}")]
        public async Task<IActionResult> SubSet([FromRoute] long id, [FromBody] List<string> inObj)
        {
            //STANDARD ACCESS ONLY WHEN SERVER CLOSED CHECK
            if (serverState.IsClosed) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            // This anonymous overload uses the static lookup with an explicit translation id, so
            // no user context or biz object is needed.
            var response = await TranslationBiz.GetSpecifiedTranslationSubsetStaticAsync(inObj, id);

            return Ok(ApiOkResponse.Response(response));
        }


        ////////////////////////////////////////////////////////////////////////
        //  ___  _____  ____  ____    __    ____  ____  
        // / __)(  _  )(  _ \( ___)  /__\  (_  _)(  _ \ 
        // \__ \ )(_)(  )___/ )__)  /(__)\   )(   ) _ <
        // (___/(_____)(__)  (____)(__)(__) (__) (____/
        //STORE STUFF STORE STUFF


        // POST: api/Translation/duplicate/
        [HttpPost("duplicate/{id}")]
        public async Task<IActionResult> DuplicateTranslation([FromRoute] long id, ApiVersion apiVersion)
        {
            //STANDARD ACCESS ONLY WHEN SERVER OPEN CHECK - USUALLY DON'T ALLOW ADMIN
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            var biz = TranslationBiz.GetBiz(ct, HttpContext);
            //Role based AUTH
            if (!Authorized.HasCreateRole(HttpContext.Items, biz.BizType)) { return StatusCode(403, new ApiNotAuthorizedResponse()); }
            //Robust Model Validation Helper (see notes in helper class):
            //returns 422 Unprocessable Entity plus ApiErrorResponse listing the validation errors if validation fails
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }

            var newModelObject = await biz.DuplicateAsync(id);
            if (newModelObject == null)
                return BadRequest(new ApiErrorResponse(biz.Errors));

            // The Location header points at GetTranslation for the new copy and repeats the API
            // version so the route template can be filled in.
            return CreatedAtAction(nameof(GetTranslation), new { id = newModelObject.Id, version = apiVersion.ToString() }, new ApiCreatedResponse(newModelObject));
        }


        // DELETE: api/Translation/5
        [HttpDelete("{id}")]
        public async Task<IActionResult> DeleteTranslation([FromRoute] long id)
        {
            //STANDARD ACCESS ONLY WHEN SERVER CLOSED CHECK
            if (serverState.IsClosed) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            //Robust Model Validation Helper (see notes in helper class):
            //returns 422 Unprocessable Entity plus ApiErrorResponse listing the validation errors if validation fails
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }

            // The items are loaded together with the translation so the delete step gets the whole
            // graph in one object.
            var dbObject = await ct.Translation.Include(z => z.TranslationItems).SingleOrDefaultAsync(z => z.Id == id);
            if (dbObject == null)
                return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));

            //Role based AUTH
            if (!Authorized.HasDeleteRole(HttpContext.Items, AyaType.Translation)) { return StatusCode(403, new ApiNotAuthorizedResponse()); }

            var biz = TranslationBiz.GetBiz(ct, HttpContext);
            var success = await biz.DeleteAsync(dbObject);
            if (!success)
            {
                return BadRequest(new ApiErrorResponse(biz.Errors));
            }

            //standard response is 204, no content returned obviously
            return NoContent();
        }


        ////////////////////////////////////////////////////////////////////////
        //  _  _   ___   ____   __    ____  
        // ( \/ ) / __) ( ___) /__\  (  _ \ 
        //  \  / ( (_-. )__) /(__)\  )(_) )
        //   \/   \___/(____)(__)(__)(____/ 
        //WORMHOLE STUFF WORMHOLE STUFF
        //WORMHOLE DOWNLOAD - export/download

        // GET: api/Translation/download/
        [AllowAnonymous]
        [HttpGet("download/{id}")]
        public async Task<IActionResult> DownloadTranslation([FromRoute] long id, [FromQuery] string t)
        {
            //STANDARD ACCESS ONLY WHEN SERVER CLOSED CHECK
            if (serverState.IsClosed) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            //Robust Model Validation Helper (see notes in helper class):
            //returns 422 Unprocessable Entity plus ApiErrorResponse listing the validation errors if validation fails
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }

            // This endpoint allows anonymous access, so the token in t is the only identity check;
            // the translation is loaded only after a user comes back for it.
            var userForToken = await UserBiz.ValidateDownloadTokenAndReturnUserAsync(t, ct);
            if (userForToken == null)
            {
                // A failed download token waits three seconds before answering 401, which slows
                // repeated token guessing; removing the delay makes each wrong guess return
                // immediately.
                await Task.Delay(3000);
                return StatusCode(401, new ApiErrorResponse(ApiErrorCode.AUTHENTICATION_FAILED));
            }

            var dbObject = await ct.Translation.Include(z => z.TranslationItems).SingleOrDefaultAsync(z => z.Id == id);
            if (dbObject == null)
                return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));

            //ok translation to download, serialize it
            //exclude the parent reference we don't need it and actually want to be able to use 
            //this generic download for custom translations in the demo data
            var exportOutput = dbObject;

            // Concurrency, Id and TranslationId are left out so the file holds only names and
            // texts, and importing it elsewhere does not carry over keys from this database.
            var jsonOutput = JsonConvert.SerializeObject(exportOutput, Formatting.None,
                    new JsonSerializerSettings()
                    {
                        ContractResolver = new AyaNova.Util.JsonUtil.ShouldSerializeContractResolver(new string[]
                        { "Concurrency",
                    "Id",
                    "TranslationId"
                        })
                    });

            // The JSON is sent as UTF-8 bytes with a generic binary content type so browsers save
            // it as a file rather than showing it.
            byte[] output = Encoding.UTF8.GetBytes(jsonOutput);

            var outClean = new FileContentResult(output, "application/octet-stream");
            // The translation name is passed through the safe-file-name helper before ".json" is
            // added, because names can hold characters that are not allowed in a download file
            // name.
            outClean.FileDownloadName = FileUtil.StringToSafeFileName(dbObject.Name) + ".json";
            return outClean;
        }




        //WORMHOLE UPLOAD - IMPORT/UPLOAD
        //NOTES: On "Content-Type": "multipart/form-data; boundary=----WebKitFormBoundary7MA4YWxkTrZu0gW", is present in header
        // formValue model binding for multipart would not work with any version of Swashbuckle > 5.x.x and does not seem to be possible
        // see https://github.com/domaindrivendev/Swashbuckle.NetCore/issues/523#issuecomment-431986322
        // Exception: System.InvalidOperationException: Unsupported field type. Field type must be either string or File. ---> System.ArgumentNullException: Value cannot be null.
        // Having said that it would be cleaner to have a formValue model for multipart form data parms but it's not possible at time of writing


        // POST: api/Translation/upload/
        [Authorize]//Required to check access level for bizrole required!
        [HttpPost("upload")]
        [DisableFormValueModelBinding]
        [RequestSizeLimit(15728640)]//15MB
        public async Task<IActionResult> UploadAsync()
        {
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            //Role based AUTH
            if (!Authorized.HasCreateRole(HttpContext.Items, AyaType.Translation)) { return StatusCode(403, new ApiNotAuthorizedResponse()); }

            // Declared outside the try so the finally block can still reach it; it stays null when
            // the content-type check or the upload processing throws first.
            ApiUploadProcessor.ApiUploadedFilesResult uploadFormData = null;
            try
            {

                if (!MultipartRequestHelper.IsMultipartContentType(Request.ContentType))
                {
                    return BadRequest(new ApiErrorResponse(ApiErrorCode.INVALID_OPERATION, null, "Expected a multipart request, but got " + Request.ContentType));
                }

                //Multipart means there will be files and form data to extract
                var badRequest = false;
                var AType = string.Empty;
                var ObjectId = string.Empty;
                var Error = string.Empty;
                var Notes = string.Empty;
                var fileData = new List<UploadFileData>();




                uploadFormData = await ApiUploadProcessor.ProcessUploadAsync(HttpContext);

                if (!string.IsNullOrWhiteSpace(uploadFormData.Error))
                {
                    //Form processing error
                    Error = uploadFormData.Error;
                    // The temp file is removed as soon as form processing fails; the finally block
                    // removes it again, so the delete helper has to cope with being called twice
                    // for the same upload.
                    ApiUploadProcessor.DeleteTempUploadFile(uploadFormData);


                    //413 request size check condition - see notes in helper class for why this is here at this location
                    if (Error.Contains("413"))
                    {
                        // The too-large message is looked up in the caller's own translation and
                        // gets the limit filled in: 15728640 bytes is 15 × 1024 × 1024, shown in
                        // readable form as about 15 MB.
                        var userTranslationId = UserTranslationIdFromContext.Id(HttpContext.Items);
                        var err = await TranslationBiz.GetTranslationStaticAsync("AyaFileFileTooLarge", userTranslationId, ct);
                        return BadRequest(new ApiErrorResponse(ApiErrorCode.VALIDATION_LENGTH_EXCEEDED, null, string.Format(err, FileUtil.GetBytesReadable(15728640))));
                    }

                    //default error
                    return BadRequest(new ApiErrorResponse(ApiErrorCode.VALIDATION_INVALID_VALUE, null, Error));

                }

                //have any files?
                if (!uploadFormData.FormFieldData.ContainsKey("FileData"))
                { badRequest = true; Error = "Missing required FormFieldData value: FileData"; }
                // Optional fields are read only when FileData exists; AType, ObjectId and Notes
                // are collected but not used by the import below.
                if (!badRequest)
                {


                    if (uploadFormData.FormFieldData.ContainsKey("AType"))
                        AType = uploadFormData.FormFieldData["AType"].ToString();

                    if (uploadFormData.FormFieldData.ContainsKey("ObjectId"))
                        ObjectId = uploadFormData.FormFieldData["ObjectId"].ToString();


                    if (uploadFormData.FormFieldData.ContainsKey("Notes"))
                        Notes = uploadFormData.FormFieldData["Notes"].ToString();

                    // FileData is required and must deserialize as a JSON array of UploadFileData
                    // entries; malformed JSON here throws and is not caught by the
                    // InvalidDataException handler.
                    fileData = JsonConvert.DeserializeObject<List<UploadFileData>>(uploadFormData.FormFieldData["FileData"].ToString());
                }


                var biz = TranslationBiz.GetBiz(ct, HttpContext);

                // Each uploaded file is parsed as one JSON object and imported in turn; the first
                // failed import stops the loop, so files before it stay imported and the ones
                // after it are skipped.
                if (uploadFormData.UploadedFiles.Count > 0)
                {
                    foreach (UploadedFileInfo s in uploadFormData.UploadedFiles)
                    {
                        // The whole file is read into memory before parsing; the 15 MB request
                        // limit bounds how large that read can be.
                        var jsonData = Newtonsoft.Json.Linq.JObject.Parse(System.IO.File.ReadAllText(s.InitialUploadedPathName));
                        var OkImported = await biz.ImportAsync(jsonData);
                        if (!OkImported)
                        {
                            //delete uploaded file(s) thats sitting around taking up space
                            ApiUploadProcessor.DeleteTempUploadFile(uploadFormData);
                            return BadRequest(new ApiErrorResponse(biz.Errors));
                        }
                    }
                }

            }
            catch (InvalidDataException ex)
            {
                // Bad multipart data from the upload helpers becomes a 400 with the exception
                // message instead of a server error.
                return BadRequest(new ApiErrorResponse(ApiErrorCode.INVALID_OPERATION, null, ex.Message));
            }
            finally
            {
                //ALWAYS DELETE UPLOADED TEMP FILE 
                ApiUploadProcessor.DeleteTempUploadFile(uploadFormData);

            }

            //return 202 accepted - accepted doesn't happen until upload is actually processed at the end of this method
            return Accepted();
        }



        //UPDATE TRANSLATION ITEM DISPLAY TEXT
        // PUT: api/Translation/updatetranslationitemsdisplaytext
        /// <summary>
        /// Given a list of translation item(s) with matching translation ID and POCO Record entries in the incoming object(s), update display text
        /// </summary>
        [HttpPut("updatetranslationitemsdisplaytext")]
        public async Task<IActionResult> PutTranslationItemsDisplayText([FromBody] List<NewTextIdConcurrencyTokenItem> inObj)
        {
            //STANDARD ACCESS ONLY WHEN SERVER CLOSED CHECK
            if (serverState.IsClosed) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            //Robust Model Validation Helper (see notes in helper class):
            //returns 422 Unprocessable Entity plus ApiErrorResponse listing the validation errors if validation fails
            if (!ModelState.IsValid) { return BadRequest(new ApiErrorResponse(ModelState)); }

            //get translation from the first item to validate overall
            var oFromDb = await ct.TranslationItem.AsNoTracking().SingleOrDefaultAsync(z => z.Id == inObj[0].Id);
            // Only the first item's translation is looked up; that record stands for the whole
            // batch when checking that the target exists.
            if (oFromDb == null)
                return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));

            // The translation is tracked, not read with AsNoTracking, because it is passed to the
            // biz object that saves the changes.
            var dbObject = await ct.Translation.SingleOrDefaultAsync(z => z.Id == oFromDb.TranslationId);
            if (dbObject == null)
                return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));

            //Role based AUTH
            if (!Authorized.HasModifyRole(HttpContext.Items, AyaType.Translation)) { return StatusCode(403, new ApiNotAuthorizedResponse()); }

            var biz = TranslationBiz.GetBiz(ct, HttpContext);
            try
            {
                var success = await biz.PutTranslationItemsDisplayTextAsync(inObj, dbObject);
                if (!success)
                {
                    return BadRequest(new ApiErrorResponse(biz.Errors));
                }
            }
            catch (DbUpdateConcurrencyException)
            {
                return StatusCode(409, new ApiErrorResponse(ApiErrorCode.CONCURRENCY_CONFLICT));
            }

            // A successful bulk edit returns 204 with no new concurrency tokens; clients have to
            // fetch again before editing the same items.
            return NoContent();
        }




    }
}
