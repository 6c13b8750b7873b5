using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using Microsoft.EntityFrameworkCore;
using System.Net.Http.Headers;
using AyaNova.Util;
using AyaNova.Models;
using AyaNova.Biz;
using System.Collections.Generic;
using AyaNova.Api.ControllerHelpers;
using System.IO;
using Microsoft.Extensions.Primitives;
using Microsoft.Extensions.Configuration;
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using System.ComponentModel.DataAnnotations;
using Asp.Versioning;
namespace AyaNova.Api.Controllers
{
    [ApiController]
    [ApiVersion("8.0")]
    [Route("api/v{version:apiVersion}/attachment")]
    [Produces("application/json")]
    public class AttachmentController : ControllerBase
    {
        private readonly AyContext ct;
        private readonly ILogger<AttachmentController> log;
        private readonly ApiServerState serverState;
        public AttachmentController(AyContext dbcontext, ILogger<AttachmentController> logger, ApiServerState apiServerState)
        {
            ct = dbcontext;
            log = logger;
            serverState = apiServerState;
        }

        //small input model for changing an attachment's mutable properties
        public class UpdateAttachmentInfo
        {
            [Required]
            public UInt32 Concurrency { get; set; }
            [Required]
            public string DisplayFileName { get; set; }
            public string Notes { get; set; }
        }

        // ------------------------------------ PUT -----------------------------------
        //
        //InShort: Modify a FileAttachment's mutable properties
        //PUT api/v8/attachment/5
        //ROLES: Any user
        //This one is unique since there is ONLY the ability to change DisplayFileName and Notes so we have a simple inline UpdateFileAttachmentInfo model as input and no need for automapper 
        [Authorize]
        [HttpPut("{id}")]
        public async Task<IActionResult> PutAttachment([FromRoute] long id, [FromBody] UpdateAttachmentInfo inObj)
        {
            //Quick check if server is not open then don't allow
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            var dbObject = await ct.FileAttachment
                .Where(z => z.Id == id)
                .SingleOrDefaultAsync();
            if (dbObject == null) return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));

            long UserId = UserIdFromContext.Id(HttpContext.Items);

            //PERMISSIONS NOTE:
            //If right to modify the base object you can also modify any attachment related to and of that object type
            //It's a feature not a bug ;) see specs for more details
            if (!HttpContext.Items.HasModifyRole(dbObject.AttachToAType))
                return StatusCode(403, new ApiNotAuthorizedResponse());

            try
            {
                //log any changes  
                string msg = string.Empty;
                if (dbObject.DisplayFileName != inObj.DisplayFileName)
                {
                    msg = $"\"{dbObject.DisplayFileName}\" => \"{inObj.DisplayFileName}\"";
                }
                if (dbObject.Notes != inObj.Notes)
                {
                    if (!string.IsNullOrWhiteSpace(msg)) msg += ", ";
                    msg += "Notes";
                }
                dbObject.DisplayFileName = inObj.DisplayFileName;
                dbObject.Notes = inObj.Notes;


                ct.Entry(dbObject).OriginalValues["Concurrency"] = inObj.Concurrency;

                await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, dbObject.AttachToObjectId, dbObject.AttachToAType, AyaEvent.AttachmentModified, msg), ct);

                var processParams = new Biz.Search.SearchIndexProcessObjectParameters(UserTranslationIdFromContext.Id(HttpContext.Items), id, AyaType.FileAttachment);
                processParams.AddText(inObj.Notes).AddText(inObj.DisplayFileName);
                await Biz.Search.ProcessUpdatedObjectKeywordsAsync(processParams);

            }
            catch (DbUpdateConcurrencyException)
            {
                return StatusCode(409, new ApiErrorResponse(ApiErrorCode.CONCURRENCY_CONFLICT));
            }

            object ret = await GetFileListForObjectAsync(dbObject.AttachToAType, dbObject.AttachToObjectId);

            return Ok(ApiOkResponse.Response(ret));

        }

        // ------------------------------------ GET LIST -----------------------------------
        //
        //InShort: returns list of attachments for given objectType/id
        //GET api/v8/attachments/list
        //ROLES: Client, Cust, tech, dispatch -
        [Authorize]
        [HttpGet("list")]
        public async Task<IActionResult> GetList([FromQuery] AyaType ayaType, [FromQuery] long ayaId)
        {
            if (serverState.IsClosed) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));


            UserType userType = UserTypeFromContext.Type(HttpContext.Items);
            //if(base object is workorder and user is customer or head office)
            if (ayaType == AyaType.WorkOrder && (userType == UserType.Customer || userType == UserType.HeadOffice))
            {
                //Permissions can vary per customer per workorder depending on tags, so check if customer is allowed to view work order attachments for this workorder
                var tagsResult = await ct.WorkOrder
                .AsNoTracking()
                .Where(x => x.Id == ayaId)
                .Select(x => x.Tags)
                .FirstOrDefaultAsync();

                List<String> WorkOrderTags = tagsResult;

                var custRights = await UserBiz.CustomerUserEffectiveRightsAsync(UserIdFromContext.Id(HttpContext.Items), WorkOrderTags);
                if (!custRights.ThisWOCanAttachments)
                    return StatusCode(403, new ApiNotAuthorizedResponse());
            }
            else
            {
                //PERMISSION NOTE:
                // User with ability to read a baseobject can read that same base object's attachments
                //so here we don't check for FileAttachment rights, outcome is the same - Ignore typemap errors from checks like this, they're not applied because it's ok for base object implied rights to stand.
                if (!HttpContext.Items.HasReadFullRole(ayaType))
                    return StatusCode(403, new ApiNotAuthorizedResponse());
            }


            object ret = await GetFileListForObjectAsync(ayaType, ayaId);
            return Ok(ApiOkResponse.Response(ret));

        }

        // ------------------------------------ GET PARENT -----------------------------------
        //
        //InShort: Returns the parent info {id, AType} for the given attachment, useful for links and stuff 
        //GET api/v8/attachments/parent/<id>
        //ROLES: Any user
        [Authorize]
        [HttpGet("parent/{id}")]
        public async Task<IActionResult> GetParent([FromRoute] long id)
        {
            if (serverState.IsClosed) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            //PERMISSIONS NOTE:
            //This CAN be checked and direct people clicking links they don't have rights to
            //so we do BUT - and this is important - we do not pay attention to any permissions level so
            //it fails only if they have NO RIGHTS to Attachments and thus to the object that contains them.
            if (!HttpContext.Items.HasReadFullRole(AyaType.FileAttachment))
                return StatusCode(403, new ApiNotAuthorizedResponse());

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            var dbObject = await ct.FileAttachment
                .AsNoTracking()
                .Where(z => z.Id == id)
                .FirstOrDefaultAsync();

            if (dbObject == null) return NotFound();

            return Ok(ApiOkResponse.Response(new { id = dbObject.AttachToObjectId, AType = dbObject.AttachToAType }));

        }




        // ------------------------------------ UPLOAD -----------------------------------
        //
        //
        //In Short: Uploads a file to temp disk space only, it's not associated or stored yet with AyaNova
        //POST: api/v8/Attachment
        //ROLES: Client, Cust, tech, dispatch -
        [Authorize]
        [HttpPost]
        [DisableFormValueModelBinding]//BINDING is done manually for upload so didable auto model binding
        [RequestSizeLimit(10737420000L)]
        public async Task<IActionResult> UploadAsync()
        {
            //Quick check if server is not open then don't allow
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            object DataReturn = null;

            long UserId = 0;
            //************************************
            //VALIDATION AND SETUP
            AyaTypeId attachToObject = null;
            try
            {
                if (!MultipartRequestHelper.IsMultipartContentType(Request.ContentType))
                {
                    return BadRequest(new ApiErrorResponse(ApiErrorCode.INVALID_OPERATION, null, "Expected a multipart request, but got " + Request.ContentType));
                }
                //Flag if the data is bad somehow
                bool badRequest = false;

                //ERROR MESSAGE STORE
                string errorMessage = string.Empty;

                //required form data
                string AttachToAType = string.Empty;
                string AttachToObjectId = string.Empty;
                string Notes = string.Empty;
                long? OverrideUserId = null;
                List<UploadFileData> FileData = new List<UploadFileData>();

                ApiUploadProcessor.ApiUploadedFilesResult uploadFormData = await ApiUploadProcessor.ProcessUploadAsync(HttpContext);

                if (!string.IsNullOrWhiteSpace(uploadFormData.Error))
                {
                    badRequest = true;
                    errorMessage = uploadFormData.Error;
                }


                if (!badRequest)
                {
                    if (!(uploadFormData.FormFieldData.ContainsKey("FileData") && uploadFormData.FormFieldData.ContainsKey("AttachToAType") && uploadFormData.FormFieldData.ContainsKey("AttachToObjectId")))
                    {
                        badRequest = true;
                        errorMessage = "Missing one or more required FormFieldData values: AttachToAType, AttachToObjectId, FileData";
                    }
                }

                if (!badRequest)
                {
                    //optional
                    AttachToAType = uploadFormData.FormFieldData["AttachToAType"].ToString();
                    if (uploadFormData.FormFieldData.ContainsKey("OverrideUserId"))
                    {
                        OverrideUserId = long.Parse(uploadFormData.FormFieldData["OverrideUserId"].ToString());
                    }
                    AttachToObjectId = uploadFormData.FormFieldData["AttachToObjectId"].ToString();
                    if (uploadFormData.FormFieldData.ContainsKey("Notes"))
                    {
                        Notes = uploadFormData.FormFieldData["Notes"].ToString();
                    }
                    FileData = Newtonsoft.Json.JsonConvert.DeserializeObject<List<UploadFileData>>(uploadFormData.FormFieldData["FileData"].ToString());


                    if (string.IsNullOrWhiteSpace(AttachToAType) || string.IsNullOrWhiteSpace(AttachToObjectId))
                    {
                        badRequest = true;
                        errorMessage = "AttachToAType and / or AttachToObjectId are empty and are required";
                    }
                }

                if (!badRequest)
                {
                    attachToObject = new AyaTypeId(AttachToAType, AttachToObjectId);
                    if (attachToObject.IsEmpty)
                    {
                        badRequest = true;
                        errorMessage = "AttachToAType and / or AttachToObjectId are not valid and are required";
                    }
                }

                if (!badRequest && !attachToObject.IsCoreBizObject)
                {
                    badRequest = true;
                    errorMessage = attachToObject.AType.ToString() + " - AttachToAType  does not support attachments";
                }

                if (!badRequest)
                {
                    //Verify the object actually exists!
                    var exIdList = await BizObjectExistsInDatabase.ExistsAsync(attachToObject.AType, attachToObject.ObjectId, ct);
                    if (!exIdList)
                    {
                        badRequest = true;
                        errorMessage = "Invalid attach object";
                    }
                    else
                    {

                        //PERMISSIONS NOTE:
                        //If user has right to modify the object then they can modify the attachment regardless of Attachment rights because
                        //the attachments rights are tied to those of the base object type
                        if (!HttpContext.Items.HasModifyRole(attachToObject.AType))
                        {
                            ApiUploadProcessor.DeleteTempUploadFile(uploadFormData);
                            return StatusCode(403, new ApiNotAuthorizedResponse());
                        }
                    }
                }



                if (badRequest)
                {
                    //delete the temp file
                    ApiUploadProcessor.DeleteTempUploadFile(uploadFormData);
                    if (errorMessage.Contains("413"))
                    {
                        //NGNX http request too big feedback
                        long UTid = UserTranslationIdFromContext.Id(HttpContext.Items);
                        string errText = await TranslationBiz.GetTranslationStaticAsync("AyaFileFileTooLarge", UTid, ct);
                        return BadRequest(new ApiErrorResponse(ApiErrorCode.VALIDATION_LENGTH_EXCEEDED, null, "HTTP ERROR CODE 413 " + string.Format(errText, FileUtil.GetBytesReadable(10737420000L))));
                    }
                    return BadRequest(new ApiErrorResponse(ApiErrorCode.VALIDATION_INVALID_VALUE, null, errorMessage));
                }
                //*******************************
                //PROCESSING
                UserId = UserIdFromContext.Id(HttpContext.Items);
                if (uploadFormData.UploadedFiles.Count > 0)
                {
                    foreach (UploadedFileInfo ufi in uploadFormData.UploadedFiles)
                    {

                        //Get modified date if available
                        DateTime lastModDate = DateTime.MinValue;
                        foreach (var data in FileData)
                        {
                            if (data.name == ufi.OriginalFileName && data.lastModified > 0)
                            {
                                //stamp it
                                lastModDate = System.DateTimeOffset.FromUnixTimeMilliseconds(data.lastModified).UtcDateTime;
                            }
                        }
                        if (lastModDate == DateTime.MinValue)
                            lastModDate = DateTime.UtcNow;

                        //This does NOT move the file, it creates an entity for it with combined information attached to object and eventlog entry
                        var fileAtt = await FileUtil.StoreFileAttachmentAsync(ufi.InitialUploadedPathName, ufi.MimeType, ufi.OriginalFileName, lastModDate, attachToObject, Notes, OverrideUserId.GetValueOrDefault(UserId), ct);

                        await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, attachToObject.ObjectId, attachToObject.AType, AyaEvent.AttachmentCreate, fileAtt.DisplayFileName), ct);
                        //STORE KEYWORDS FOR SEARCH INDEX
                        //add text block for indexing, process it and add to object
                        var processParams = new Biz.Search.SearchIndexProcessObjectParameters(UserTranslationIdFromContext.Id(HttpContext.Items), fileAtt.Id, AyaType.FileAttachment);
                        processParams.AddText(fileAtt.Notes);
                        processParams.AddText(fileAtt.DisplayFileName);
                        await Biz.Search.ProcessNewObjectKeywordsAsync(processParams);

                    }

                    //don't delete the temp directory folder, it's stil there since file wasn't deleted, Marker.DiskSpace() will delete it shortly afterwards
                }


                object ret = await GetFileListForObjectAsync(attachToObject.AType, attachToObject.ObjectId);
                DataReturn = ret;
            }
            // if body is too large, an IOException is thrown by the model binder
            // and the request stream is aborted.
            catch (InvalidDataException ex)
            {
                return BadRequest(new ApiErrorResponse(ApiErrorCode.INVALID_OPERATION, null, ex.Message));
            }

            return Ok(ApiOkResponse.Response(DataReturn));
        }

        // ------------------------------------ DELETE -----------------------------------
        //
        //InShort: Deletes FileAttachment
        //DELETE api/v8/attachment/5
        //ROLES: tech and dispatch only have delete rights
        [Authorize]
        [HttpDelete("{id}")]
        public async Task<IActionResult> DeleteAttachmentAsync([FromRoute] long id)
        {

            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            var dbObject = await ct.FileAttachment.SingleOrDefaultAsync(z => z.Id == id);
            if (dbObject == null) return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));

            long UserId = UserIdFromContext.Id(HttpContext.Items);
            if (!HttpContext.Items.HasDeleteRole(dbObject.AttachToAType))
                return StatusCode(403, new ApiNotAuthorizedResponse());

            await FileUtil.DeleteFileAttachmentAsync(dbObject, ct);


            //LOG IT
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, dbObject.AttachToObjectId, dbObject.AttachToAType, AyaEvent.AttachmentDelete, dbObject.DisplayFileName), ct);

            //Delete keywords from search index
            await Biz.Search.ProcessDeletedObjectKeywordsAsync(dbObject.Id, AyaType.FileAttachment, ct);


            return NoContent(); //204 NoContent successful delete    

        }

        // ------------------------------------ POST BATCH DELETE -----------------------------------
        //
        // POST api/v8/attachment/batch-delete
        [HttpPost("batch-delete")]
        [Authorize]
        public async Task<IActionResult> PostBatchDelete([FromBody] List<long> idList)
        {
            if (serverState.IsClosed) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));
            if (!HttpContext.Items.HasModifyRole(AyaType.FileAttachment))
                return StatusCode(403, new ApiNotAuthorizedResponse());

            long UserId = UserIdFromContext.Id(HttpContext.Items);
            foreach (var id in idList)
            {
                var dbObject = await ct.FileAttachment.FirstOrDefaultAsync(z => z.Id == id);
                if (dbObject != null)
                {
                    await FileUtil.DeleteFileAttachmentAsync(dbObject, ct);

                    //LOG IT
                    await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, dbObject.AttachToObjectId, dbObject.AttachToAType, AyaEvent.AttachmentDelete, dbObject.DisplayFileName), ct);

                    //Delete keywords from search index
                    await Biz.Search.ProcessDeletedObjectKeywordsAsync(dbObject.Id, AyaType.FileAttachment, ct);
                }
            }

            return NoContent(); //204
        }

        // ------------------------------------ POST BATCH MOVE -----------------------------------
        //
        // POST api/v8/attachment/batch-move
        public class dtoBatchMove
        {
            public List<long> IdList { get; set; }
            public AyaType ToType { get; set; }
            public long ToId { get; set; }
        }
        [HttpPost("batch-move")]
        [Authorize]
        public async Task<IActionResult> PostBatchMove([FromBody] dtoBatchMove dt)
        {
            if (serverState.IsClosed) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));
            if (!HttpContext.Items.HasModifyRole(AyaType.FileAttachment))
                return StatusCode(403, new ApiNotAuthorizedResponse());


            bool exIdList = await BizObjectExistsInDatabase.ExistsAsync(dt.ToType, dt.ToId, ct);
            if (!exIdList)
            {
                return BadRequest(new ApiErrorResponse(ApiErrorCode.NOT_FOUND, null, "LT:ErrorAPI2010"));
            }


            long UserId = UserIdFromContext.Id(HttpContext.Items);
            foreach (var id in dt.IdList)
            {
                //Save it
                var dbObject = await ct.FileAttachment.FirstOrDefaultAsync(z => z.Id == id);
                if (dbObject != null)
                {
                    string msg = $"{dbObject.DisplayFileName} moved from {dbObject.AttachToAType}-{dbObject.AttachToObjectId} to {dt.ToType}-{dt.ToId} ";
                    dbObject.AttachToObjectId = dt.ToId;
                    dbObject.AttachToAType = dt.ToType;
                    await ct.SaveChangesAsync();
                    //LOG IT
                    await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, dbObject.AttachToObjectId, dbObject.AttachToAType, AyaEvent.AttachmentModified, msg), ct);

                }
            }

            return NoContent(); //204
        }


        // do NOT need authentication cause it's an attachment by itself
        // ------------------------------------ GET DOWNLOAD -----------------------------------
        //
        //GET api/v8/attachments/download/<id>
        //ROLES: Anonymous but requires token
        [HttpGet("download/{id}")]
        public async Task<IActionResult> DownloadAsync([FromRoute] long id, [FromQuery] string t)//<-dl token
        {
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            //Through experimenting I've found that IE is NOT able to pass in auth headers
            //and man Safari seems to have it's own way of doing things such as ignoring content-disposition headers etc...ANYWAY
            //A token scheme is being attempted that will accept a token good for 30 seconds to allow anon access to the url for the file.

            User DownloadUser = await UserBiz.ValidateDownloadTokenAndReturnUserAsync(t, ct);
            if (DownloadUser == null)
            {
                await Task.Delay(3000);
                return StatusCode(401, new ApiErrorResponse(ApiErrorCode.AUTHENTICATION_FAILED));
            }


            var dbObject = await ct.FileAttachment.SingleOrDefaultAsync(z => z.Id == id);
            if (dbObject == null)
            {
                await Task.Delay(3000);
                return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));
            }

            //PERMISSIONS NOTE: rights are tied to those of the base object parent type
            // 
            //Permissions can vary per customer per workorder depending on tags, so check if customer is allowed to view work order attachments for this workorder
            if (dbObject.AttachToAType == AyaType.WorkOrder && (DownloadUser.UserType == UserType.Customer || DownloadUser.UserType == UserType.HeadOffice))
            {
                var tagsResult = await ct.WorkOrder
                .AsNoTracking()
                .Where(x => x.Id == dbObject.AttachToObjectId)
                .Select(x => x.Tags)
                .FirstOrDefaultAsync();

                List<String> WorkOrderTags = tagsResult;
                var custRights = await UserBiz.CustomerUserEffectiveRightsAsync(DownloadUser.Id, WorkOrderTags);
                if (!custRights.ThisWOCanAttachments)
                    return StatusCode(403, new ApiNotAuthorizedResponse());
            }
            else
            {
                if (!Authorized.HasReadFullRole(DownloadUser.Roles, dbObject.AttachToAType))
                {
                    await Task.Delay(3000);
                    return StatusCode(403, new ApiNotAuthorizedResponse());
                }
            }

            //Return the file - Fingers crossed that Content Type works out, 
            //if it's a problem could store the orig content type in the attachment file and store and return that instead
            string mimetype = dbObject.ContentType;
            string filePath = FileUtil.GetPermanentAttachmentFilePath(dbObject.StoredFileName);
            if (!System.IO.File.Exists(filePath))
            {
                string errText = "Physical file " + dbObject.StoredFileName + " not found despite attachment record, this file is missing";
                log.LogError(errText);
                await NotifyEventHelper.AddOpsProblemEvent("File attachment issue: " + errText);
                return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND, null, errText));
            }
            // return file

            await EventLogProcessor.LogEventToDatabaseAsync(new Event(DownloadUser.Id, dbObject.AttachToObjectId, dbObject.AttachToAType, AyaEvent.AttachmentDownload, dbObject.DisplayFileName), ct);
            return PhysicalFile(filePath, mimetype, dbObject.DisplayFileName);
        }

        //======================================================
        //UTILITY METHODS
        // FileAttachmentListItem object which onyl sends id,filename,contenttype to reduce bandwidth
        //small utility class
        private class FileAttachmentListItem
        {
            public long Id { get; set; }
            public UInt32 Concurrency { get; set; }
            public string DisplayFileName { get; set; }
            public string ContentType { get; set; }
            public DateTime LastModified { get; set; }
            public string Notes { get; set; }

            public string AttachedByUser { get; set; }

            public long Size { get; set; }
        }
        private async Task<object> GetFileListForObjectAsync(AyaType ayaType, long ayaId)
        {
            List<FileAttachmentListItem> retList = new List<FileAttachmentListItem>();
            using (var cmd = ct.Database.GetDbConnection().CreateCommand())
            {
                await ct.Database.OpenConnectionAsync();
                cmd.CommandText = $@"select afileattachment.id, afileattachment.xmin as concurrency, displayfilename,contenttype,lastmodified, afileattachment.notes, size, auser.name as attachedbyuser from afileattachment 
                                        left join auser on (afileattachment.attachedByUserId=auser.id)
                                        where attachtoatype={(int)ayaType} and attachtoobjectid={ayaId}
                                        order by displayfilename";

                using (var reader = await cmd.ExecuteReaderAsync())
                {
                    while (reader.Read())
                    {
                        retList.Add(new FileAttachmentListItem
                        {
                            Id = reader.GetInt64(0),
                            Concurrency = (UInt32)reader.GetValue(1),
                            DisplayFileName = reader.GetString(2),
                            ContentType = reader.GetString(3),
                            LastModified = reader.GetDateTime(4),
                            Notes = reader.IsDBNull(5) ? null : reader.GetString(5),
                            Size = reader.GetInt64(6),
                            AttachedByUser = reader.GetString(7),
                        });
                    }
                }
            }

            return retList;
        }





        // ------------------------------------ POST -----------------------------------
        //
        // api/v8/attachments/maintenance
        // Trigger attachment maintenance demand
        // See AttachmentMaintenance.cs for what it does
        [HttpPost("maintenance")]
        [Authorize]
        public async Task<IActionResult> PostTriggerAttachmentMaintenanceJob()
        {
            if (serverState.IsClosed) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));

            //MUST BE ABLE TO MODIFY FILEATTACHMENT's TO DO THIS
            if (!HttpContext.Items.HasModifyRole(AyaType.FileAttachment))
                return StatusCode(403, new ApiNotAuthorizedResponse());

            const string jobNameBase = "Attachment maintenance (demand) LT:User ";
            string JobName = jobNameBase + UserNameFromContext.Name(HttpContext.Items);
            //Create the job
            var newJob = new OpsJob();

            newJob.Name = JobName;
            newJob.AType = AyaType.FileAttachment;
            newJob.JobType = JobType.AttachmentMaintenance;
            newJob.SubType = JobSubType.NotSet;
            newJob.Exclusive = true;

            await JobsBiz.AddJobAsync(newJob);

            //EventLog.Created
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserIdFromContext.Id(HttpContext.Items), 0, AyaType.ServerJob, AyaEvent.Created, JobName), ct);

            return Accepted(new { JobId = newJob.GId });
        }
    }//eoc

}//eons
