using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Runtime.CompilerServices;
using Microsoft.Extensions.Logging;
using AyaNova.Api;
using AyaNova.Util;
using AyaNova.Models;

namespace AyaNova.Biz
{
	internal class PartAssemblyBiz : BizObject, IJobObject, ISearchAbleObject, IReportAbleObject, IExportAbleObject, IImportAbleObject, INotifiableObject
	{
		///
		///VizCache for lookups
		///
		private Util.VizCache vc = new Util.VizCache();

		internal PartAssemblyBiz(AyContext dbcontext, long currentUserId, long userTranslationId, AuthorizationRoles UserRoles)
		{
			ct = dbcontext;
			UserId = currentUserId;
			UserTranslationId = userTranslationId;
			CurrentUserRoles = UserRoles;
			BizType = AyaType.PartAssembly;
		}


		//Factory style GetBiz that enforces internal creation only by other biz objects
		internal static PartAssemblyBiz GetBiz(AyContext ct, HttpContext? httpContext = null)
		{
			if (httpContext is not null)
				return new PartAssemblyBiz(ct, Api.ControllerHelpers.UserIdFromContext.Id(httpContext.Items), Api.ControllerHelpers.UserTranslationIdFromContext.Id(httpContext.Items), Api.ControllerHelpers.UserRolesFromContext.Roles(httpContext.Items));
			else
				return new PartAssemblyBiz(ct, 1, ServerBootConfig.AYANOVA_DEFAULT_TRANSLATION_ID, AuthorizationRoles.BizAdmin);
		}



		/// 
		///  Exists
		/// See if record exists - overrides base exists for performance
		/// 
		internal async Task<bool> ExistsAsync(long id)
		{
			return await ct.PartAssembly.AnyAsync(z => z.Id == id);
		}

		///
		/// CREATE
		///

		internal async Task<PartAssembly?> CreateAsync(PartAssembly newObject)
		{
			//Validate
			await ValidateAsync(newObject, null);
			if (HasErrors)
				return null;

			//all clear, add the record and save
			newObject.Tags = TagBiz.NormalizeTags(newObject.Tags);
			newObject.CustomFields = JsonUtil.CompactJson(newObject.CustomFields);

			await ct.PartAssembly.AddAsync(newObject);

			//Save and get updated concurrency token and no tracking
			await ct.SaveChangesAsync();

			//event log
			await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, newObject.Id, BizType, AyaEvent.Created), ct);

			//SEARCH INDEXING
			await SearchIndexAsync(newObject, true);

			//Tag processing
			await TagBiz.ProcessUpdateTagsInRepositoryAsync(ct, newObject.Tags, null);

			//Notify
			await HandlePotentialNotificationEvent(AyaEvent.Created, newObject);

			return newObject;
		}

		///
		/// GET
		///
		internal async Task<PartAssembly?> GetAsync(long id, bool logTheGetEvent = true, bool populatePartNames = false)
		{
			var ret = await ct.PartAssembly
				.AsNoTracking()
				.Include(z => z.Items)
				.SingleOrDefaultAsync(m => m.Id == id);

			if (logTheGetEvent && ret != null)
			{
				await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, id, BizType, AyaEvent.Retrieved), ct);
			}

			if (populatePartNames && ret != null && ret.Items != null && ret.Items.Count > 0)
			{
				var pids = ret.Items.Select(z => z.PartId).ToArray();

				var p = PickList.PickListFactory.GetAyaPickList(AyaType.Part);
				var names = await PickList.PickListFetcher.GetResponseAsync(p, null, null, true, pids, null, ct);

				foreach (var pai in ret.Items)
				{
					// First() throws if the pick list returns no entry for a part id, so every
					// item must reference an existing part.
					pai.PartNameViz = names.Where(z => z.Id == pai.PartId).First().Name;
				}
				//resort
				ret.Items.Sort(delegate (PartAssemblyItem lhs, PartAssemblyItem rhs) { return lhs.PartNameViz.CompareTo(rhs.PartNameViz); });

			}
			return ret;
		}



		///
		/// PUT
		///
		internal async Task<PartAssembly?> PutAsync(PartAssembly putObject)
		{
			var dbObject = await GetAsync(putObject.Id, false);

			if (dbObject == null)
			{
				AddError(ApiErrorCode.NOT_FOUND, "id");
				return null;
			}

			//Check rowversion client version against current rowversion
			if (dbObject.Concurrency != putObject.Concurrency)
			{
				AddError(ApiErrorCode.CONCURRENCY_CONFLICT, "generalerror");
				return null;
			}

			// Normalize before validation so the stored form and the one compared for uniqueness
			// or required fields are the same.
			putObject.Tags = TagBiz.NormalizeTags(putObject.Tags);
			putObject.CustomFields = JsonUtil.CompactJson(putObject.CustomFields);

			//Validate
			await ValidateAsync(putObject, dbObject);
			if (HasErrors)
				return null;

			//all clear, save the updated record

			// THIS IS THE HACK TO DO "deep" UPDATES
			ct.Replace(dbObject, putObject);

			try
			{
				await ct.SaveChangesAsync();
			}
			catch (DbUpdateConcurrencyException)
			{
				//check to see if it still exists, if not then a delete collided with an edit
				var z = await ExistsAsync(putObject.Id);
				if (!z)
					AddError(ApiErrorCode.NOT_FOUND, "generalerror");
				else //it's a concurrency error
					AddError(ApiErrorCode.CONCURRENCY_CONFLICT, "generalerror");

				return null;
			}

			//event log
			await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, dbObject.Id, BizType, AyaEvent.Modified), ct);

			//SEARCH INDEXING: only for core object itself, child objects don't get this
			await SearchIndexAsync(putObject, false);

			//Tag processing
			await TagBiz.ProcessUpdateTagsInRepositoryAsync(ct, putObject.Tags, dbObject.Tags);

			//Notify
			await HandlePotentialNotificationEvent(AyaEvent.Modified, putObject, dbObject);

			return putObject;
		}

		///
		/// DELETE
		///

		internal async Task<bool> DeleteAsync(long id)
		{
			// Everything from review deletion to attachment cleanup shares one transaction so a
			// failure leaves no partial delete.
			using (IDbContextTransaction transaction = await ct.Database.BeginTransactionAsync())
			{
				var dbObject = await GetAsync(id, false);
				if (dbObject == null)
				{
					AddError(ApiErrorCode.NOT_FOUND, "generalerror");
					return false;
				}

				ValidateCanDelete(dbObject);
				if (HasErrors)
					return false;

				//DELETE REVIEWS 
				var ItemsToDelete = await ct.Review.AsNoTracking().Where(x => x.AType == AyaType.PartAssembly && x.ObjectId == id).Select(x => x.Id).ToListAsync();
				if (ItemsToDelete.Count() > 0)
				{
					//delete reviews returning errors if found
					var deleteBiz = new ReviewBiz(ct, UserId, UserTranslationId, CurrentUserRoles);
					foreach (long IdItemToDelete in ItemsToDelete)
					{
						// Reviews are deleted inside the same transaction; the first failure
						// aborts and the transaction is disposed without commit.
						if (!await deleteBiz.DeleteAsync(IdItemToDelete, transaction))
						{
							//CAN'T DELETE SO RETURN ISSUE
							AddError(ApiErrorCode.CHILD_OBJECT_ERROR, null, "Review [" + IdItemToDelete + "]: " + deleteBiz.GetErrorsAsString());
							return false;
						}
					}
				}


				ct.PartAssembly.Remove(dbObject);

				//Save and get updated concurrency token
				await ct.SaveChangesAsync();

				//EVENT LOG PROCESSING
				//ONLY log delete event to event log, remove all other traces, to keep the size manageable.
				await EventLogProcessor.DeleteObjectLogAsync(UserId, BizType, dbObject.Id, dbObject.Name, ct);

				//SEARCH INDEXING: delete keyword join recs and orphaned keywords for this object
				await Search.ProcessDeletedObjectKeywordsAsync(dbObject.Id, BizType, ct);

				//TAG PROCESSING couldn't do it beforehand because it will cause a orphaned tag on unique constraint delete rollback
				await TagBiz.ProcessDeleteTagsInRepositoryAsync(ct, dbObject.Tags);

				//DELETE ATTACHMENT RECORDS FROM DB AND NUKE FOLDER AND ALL FILES IN IT 
				await FileUtil.DeleteAttachmentsForObjectAsync(BizType, dbObject.Id, ct);

				await transaction.CommitAsync();

				//NOTIFICATION EVENT
				await HandlePotentialNotificationEvent(AyaEvent.Deleted, dbObject);

				//FINISHED
				return true;
			}

		}


		///
		/// SEARCH INDEXING (ISearchAbleObject implementation)
		///
		///
		private async Task SearchIndexAsync(PartAssembly obj, bool isNew)
		{
			//populate indexablecontent with object keywords that are to be indexed
			var sip = new Search.SearchIndexProcessObjectParameters(UserTranslationId, obj.Id, BizType);
			DigestSearchText(obj, sip);
			if (isNew)
				await Search.ProcessNewObjectKeywordsAsync(sip);
			else
				await Search.ProcessUpdatedObjectKeywordsAsync(sip);
		}


		//Called by global search manager to build results summary on the fly
		public async Task<Search.SearchIndexProcessObjectParameters> GetSearchResultSummary(long id, AyaType specificType)
		{
			var x = await GetAsync(id, true);
			Search.SearchIndexProcessObjectParameters sr = new Search.SearchIndexProcessObjectParameters();
			DigestSearchText(x, sr);
			return sr;
		}
		//This is the 'digester' that takes all relevant text fields and pushes them into the referenced SearchIndexProcessObjectParameters object
		public void DigestSearchText(PartAssembly obj, Search.SearchIndexProcessObjectParameters searchParams)
		{
			if (obj != null)
			{
				searchParams
				.AddText(obj.Notes)
				.AddText(obj.Name)
				.AddText(obj.Wiki)
				.AddText(obj.Tags)
				.AddCustomFields(obj.CustomFields);
			}
		}

		///
		/// VALIDATION
		///
		private async Task ValidateAsync(PartAssembly proposedObj, PartAssembly? currentObj)
		{
			if (string.IsNullOrWhiteSpace(proposedObj.Name))
				AddError(ApiErrorCode.VALIDATION_REQUIRED, nameof(PartAssembly.Name));

			//Unique Name Check
			if (!PropertyHasErrors(nameof(PartAssembly.Name)))
			{
				// Excludes the record's own id so an update keeping its name is not flagged as a
				// duplicate; on create the id is not yet assigned.
				if (await ct.PartAssembly.AnyAsync(m => m.Name == proposedObj.Name && m.Id != proposedObj.Id))
					AddError(ApiErrorCode.VALIDATION_NOT_UNIQUE, nameof(PartAssembly.Name));
			}



			//Validate items - can't have more than one item pointing to the same part
			var PartIdCheckList = new List<long>();

			// Each repeated part id after the first is reported at its own index, so three items
			// for one part yield two errors.
			for (var i = 0; i < proposedObj.Items.Count; i++)
			{
				if (!PartIdCheckList.Contains(proposedObj.Items[i].PartId))
				{
					PartIdCheckList.Add(proposedObj.Items[i].PartId);
				}
				else
				{
					AddError(ApiErrorCode.VALIDATION_NOT_UNIQUE, $"Items[{i}].PartId");
				}
			}


			//default qty
			foreach (var item in proposedObj.Items)
			{
				// Quantities below 1, including zero and negatives, are silently raised to 1
				// rather than rejected.
				if (item.Quantity < 1) item.Quantity = 1;
			}


			//Get required fields and validate against the ReqFields property
			var formCustom = await ct.FormCustom.AsNoTracking().SingleOrDefaultAsync(x => x.FormKey == AyaType.PartAssembly.ToString());
			// Required-field and custom-field rules apply only when a form customization exists
			// for this type.
			if (formCustom != null)
			{
				RequiredFieldsValidator.Validate(this, formCustom, proposedObj);
				CustomFieldsValidator.Validate(this, formCustom, proposedObj.CustomFields);
			}

			return;
		}

		//called just before db delete, 
		//anything extra beyond std object perms, integrity etc..
		private void ValidateCanDelete(PartAssembly inObj)
		{
		}

		#region IReportAbleObject implementation

		public async Task<Newtonsoft.Json.Linq.JArray?> GetReportData(DataListSelectedRequest dataListSelectedRequest, Guid jobId)
		{
			//Because BATCH REPORTS can cause a deluge of object requests request these from the DB in batches
			long[] idList = dataListSelectedRequest.SelectedRowIds;

			var ReportData = new JArray();
			// Pull records 100 ids at a time; 250 selected ids become batches of 100, 100 and 50.
			while (idList.Any())
			{
				IEnumerable<long> batch = idList.Take(100);
				idList = idList.Skip(100).ToArray();

				var list = (await ct.PartAssembly.AsNoTracking()
					.Include(z => z.Items)
				  	.Where(z => batch.Contains(z.Id)).ToArrayAsync());

				// The database returns rows in its own order, so joining back against the batch
				// restores the caller's selection order and drops ids that no longer exist.
				IEnumerable<PartAssembly> FilteredListOfItemsToReport = from id in batch join z in list on id equals z.Id select z;
				list = null;

				//Populate VIZ fields if needed and send to client
				foreach (var i in FilteredListOfItemsToReport)
				{
					//CHECK JOB CANCELLATION REQUEST PER RECORD PROCESSED--------------------------*
					if (!ReportRenderManager.KeepGoing(jobId)) return null;

					await PopulateVizFields(i);
					var j = JObject.FromObject(i);
					//Stringified value types must be expanded into their real type (JTokenType.Object) or they output as strings in reports
					if (!Util.JsonUtil.JTokenIsNullOrEmpty(j["CustomFields"]))
						j["CustomFields"] = JObject.Parse((string)j["CustomFields"]);

					ReportData.Add(j);
				}

				FilteredListOfItemsToReport = null;
			}
			// Clear the lookup cache so part names are not kept beyond this report run.
			vc.Clear();
			return ReportData;
		}

		//Get any viz fields that the report may need, cache these to save repeated db fetches
		private async Task PopulateVizFields(PartAssembly pa)
		{
			foreach (var pai in pa.Items)
			{
				// Cache part names across the whole report so a part used by many assemblies is
				// looked up once.
				if (!vc.Has("part", pai.PartId))
				{
					vc.Add(await ct.Part.AsNoTracking().Where(x => x.Id == pai.PartId).Select(x => x.Name).FirstOrDefaultAsync(), "part", pai.PartId);
				}
				pai.PartNameViz = vc.Get("part", pai.PartId);
			}
		}
		#endregion


		#region IExportAbleObject implementation

		public async Task<Newtonsoft.Json.Linq.JArray?> GetExportData(DataListSelectedRequest dataListSelectedRequest, Guid jobId)
		{
			return await GetReportData(dataListSelectedRequest, jobId);
		}

		#endregion


		#region IJobObject implementation

		///Batch Job Processing 
		#region Import data

		public async Task<List<string>> ImportData(AyImportData importData)
		{
		    List<string> ImportResult = new List<string>();
		    string ImportTag = "imported-" + FileUtil.GetSafeDateFileName();
		    //don't want the readonly or secret stuff
		    var jsset = JsonSerializer.CreateDefault(new JsonSerializerSettings()
		    {
				ContractResolver = new JsonUtil.ShouldSerializeContractResolver(new string[] { "Concurrency", "Id", "CustomFields" })
		    });
		    foreach (JObject jObj in importData.Data)
		    {
				var i = jObj.ToObject<PartAssembly>(jsset);
				if (jObj["CustomFields"] != null)
				    i.CustomFields = jObj["CustomFields"].ToString();
				i.Tags.Add(ImportTag);
				if (await CreateAsync(i) == null)
				{
				    ImportResult.Add("* " + i.Name + " - " + GetErrorsAsString());
				    ClearErrors();
				}
				else
				    ImportResult.Add(i.Name + " - ok");
		    }
		    return ImportResult;
		}
		#endregion import data

		public async Task HandleJobAsync(OpsJob job)
		{
			//figure out job type:
			switch (job.JobType)
			{
				case JobType.BatchCoreObjectOperation:
					await ProcessBatchJobAsync(job);
					break;
				default:
					throw new System.ArgumentOutOfRangeException("PartAssemblyBiz.HandleJob-> Invalid job type" + job.JobType.ToString());
			}
		}


		//Note that any exceptions thrown in here are handled/logged by JobsManager caller
		private async Task ProcessBatchJobAsync(OpsJob job)
		{
			await JobsBiz.UpdateJobStatusAsync(job.GId, JobStatus.Running);

			await JobsBiz.LogJobAsync(job.GId, $"LT:StartJob {job.SubType.ToString()}");

			//BATCH JOB START--------------------------*
			List<long> idList = new List<long>();
			long FailedObjectCount = 0;

			JObject jobData = JObject.Parse(job.JobInfo);
			if (jobData.ContainsKey("idList"))
			{
				// An explicit idList limits the job to those records; without it the job applies
				// to every assembly in the table.
				idList = ((JArray)jobData["idList"]).ToObject<List<long>>();
			}
			else
			{
				idList = await ct.PartAssembly.AsNoTracking().Select(z => z.Id).ToListAsync();
			}

			bool SaveIt = false;

			//Cancellation checker periodic
			TimeSpan ProgressAndCancelCheckSpan = new TimeSpan(0, 0, 5);
			// Start a day and more in the past so the first record always triggers a progress
			// report and a cancellation check.
			DateTime LastProgressCheck = DateTime.UtcNow.Subtract(new TimeSpan(1, 1, 1, 1, 1));

			//Progress reporting
			long TotalRecords = idList.LongCount();
			long CurrentRecord = -1;
			foreach (var id in idList)
			{
				try
				{
					CurrentRecord++;

					//PROGRESS and CANCELLATION CHECK each time duration passes
					if (DateUtil.IsAfterDuration(LastProgressCheck, ProgressAndCancelCheckSpan))
					{
						//Check progress and report
						await JobsBiz.UpdateJobProgressAsync(job.GId, $"{CurrentRecord}/{TotalRecords}");

						//Check for cancellation
						var JobStatus = await JobsBiz.GetJobStatusAsync(job.GId);
						if (JobStatus == JobStatus.CancelRequested)
							break;

						LastProgressCheck = DateTime.UtcNow;
					}


					//Get the object in question
					SaveIt = false;
					// Errors accumulate on this biz object, so they must be cleared per record or
					// one failure would make every later PutAsync or DeleteAsync return early.
					ClearErrors();
					PartAssembly? dbObject = null;
					// Delete loads its own copy inside DeleteAsync, so fetching here would be a
					// wasted query; for tag ops dbObject stays null when the id no longer exists
					// and the tag call throws, which the catch below logs.
					if (job.SubType != JobSubType.Delete)
						dbObject = await GetAsync(id, false);
					switch (job.SubType)
					{
						case JobSubType.TagAdd:
						case JobSubType.TagAddAny:
						case JobSubType.TagRemove:
						case JobSubType.TagRemoveAny:
						case JobSubType.TagReplace:
						case JobSubType.TagReplaceAny:
							//This call returns true if the tags should be saved or false if not
							//toTag will be null unless this is a change op
							SaveIt = TagBiz.ProcessBatchTagOperation(dbObject.Tags, (string)jobData["tag"], jobData.ContainsKey("toTag") ? (string)jobData["toTag"] : null, job.SubType);
							break;

						case JobSubType.Delete:
							//DELETE OBJECT
							if (!await DeleteAsync(id))
							{
								await JobsBiz.LogJobAsync(job.GId, "LT:Errors " + GetErrorsAsString() + " id " + id);
								FailedObjectCount++;
							}
							break;


						default:
							throw new System.ArgumentOutOfRangeException($"ProcessBatchJobAsync -> Invalid job Subtype{job.SubType}");
					}

					//Save it if required
					if (SaveIt)
					{
						// Tag changes go through the full PutAsync path so validation,
						// concurrency, search indexing, tag repository counts and notifications
						// all run as for a user edit.
						dbObject = await PutAsync(dbObject);
						if (dbObject == null)
						{
							await JobsBiz.LogJobAsync(job.GId, "LT:Errors " + GetErrorsAsString() + " id " + id);
							FailedObjectCount++;
						}
					}

					// Pause between records to space out database work; with thousands of ids this
					// adds 200 ms each, so 1000 records take at least 200 seconds.
					await Task.Delay(200);

					dbObject = null;
				}
				catch (Exception ex)
				{
					await JobsBiz.LogJobAsync(job.GId, $"LT:Errors id({id})");
					await JobsBiz.LogJobAsync(job.GId, Util.ExceptionUtil.ExtractAllExceptionMessages(ex));
				}
			}//foreach




			//BATCH JOB WRAP UP
			await JobsBiz.UpdateJobProgressAsync(job.GId, $"{++CurrentRecord}/{TotalRecords}");

			// Reports the total ids requested, not the number succeeded; failures are appended
			// only when non-zero.
			await JobsBiz.LogJobAsync(job.GId, $"LT:BatchJob {job.SubType.ToString()} {idList.Count}" + (FailedObjectCount > 0 ? " - LT:Failed " + FailedObjectCount.ToString() : ""));

			await JobsBiz.UpdateJobStatusAsync(job.GId, JobStatus.Completed);
		}


		#endregion IJobObject implementation

		//Handle object Notification events by sending out subscriber notifications queued up in persistent store
		public async Task HandlePotentialNotificationEvent(AyaEvent ayaEvent, ICoreBizObjectModel proposedObj, ICoreBizObjectModel? currentObj = null)
		{

			//If seeding suppress (also note that migrating is suppressed inside NotifyEvent call)
			var logger = AyaNova.Util.ApplicationLogging.CreateLogger<PartAssemblyBiz>();
			// Seeding and migration bulk-create records, so notifications are skipped to avoid
			// flooding subscribers.
			if (ServerBootConfig.SEEDING || ServerBootConfig.MIGRATING)
			{
				return;
			}
			logger.LogDebug($"HandlePotentialNotificationEvent processing:  [AyaType:{BizType}, AyaEvent:{ayaEvent}]");

			await NotifyEventHelper.ProcessStandardObjectEvents(ayaEvent, proposedObj, ct);
		}


	}//eoc

}//eons
