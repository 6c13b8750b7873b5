using System;
using Microsoft.EntityFrameworkCore;
using System.Data;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using AyaNova.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Dynamic;
using System.Security.Cryptography;
using Microsoft.AspNetCore.Mvc;
using AyaNova.Models;


namespace AyaNova.Biz
{
    internal partial class PMBiz : BizObject, IJobObject, ISearchAbleObject, IReportAbleObject, IExportAbleObject
    {
        #region Partial
        //for reporting includes all user fields
        internal async Task<PM> PMGetPartialAsync(AyaType ayaType, long id, bool includeWoItemDescendants, bool populateForReporting)
        {
            //type is PM ?
            if (ayaType == AyaType.PM)
            {
                // When the type is the PM itself, the full graph is returned and the descendant
                // flag is ignored.
                return await PMGetAsync(id, true, false, populateForReporting);
            }

            //if not look for it as one below it and return full graph starting there

            //First get the WO ID
            ParentAndChildItemId woIdParent = await GetPMIdFromRelativeAsync(ayaType, id, ct);
            //Go get the WO
            PM ret = await ct.PM.AsNoTracking().SingleOrDefaultAsync(x => x.Id == woIdParent.ParentId).ConfigureAwait(false);

            // If no parent PM is found, null is passed back to the caller.
            if (ret == null)
            {
                return ret;
            }
            //remove anything not in the descendant tree for WI
            PMItem workorderitem;

            // With descendants, the item comes back with every child collection loaded in split
            // queries, so one wide join is avoided.
            if (includeWoItemDescendants)
            {
                workorderitem = await ct.PMItem.AsNoTracking()
                    .AsSplitQuery()
                    .Include(wi => wi.Expenses)
                    .Include(wi => wi.Labors)
                    .Include(wi => wi.Loans)
                    .Include(wi => wi.Parts)
                    .Include(wi => wi.ScheduledUsers)
                    .Include(wi => wi.Tasks)
                    .Include(wi => wi.Travels)
                    .Include(wi => wi.Units)
                    .Include(wi => wi.OutsideServices)
                    .SingleOrDefaultAsync(z => z.Id == woIdParent.ChildItemId).ConfigureAwait(false);
            }
            else
            {
                // Without descendants, the item is loaded bare. The switch then adds only the one
                // child record asked for, and a PMItem request adds nothing more.
                workorderitem = await ct.PMItem.AsNoTracking().SingleOrDefaultAsync(x => x.Id == woIdParent.ChildItemId).ConfigureAwait(false);

                //because at the top of the WO w/Adescendants the ID is the WO item id and none of the below are true, it will always reach that valid root by default                      
                switch (ayaType)
                {
                    case AyaType.PMItemExpense:
                        workorderitem.Expenses.Add(await ct.PMItemExpense.AsNoTracking().Where(z => z.Id == id).SingleOrDefaultAsync().ConfigureAwait(false));
                        break;
                    case AyaType.PMItemLabor:
                        workorderitem.Labors.Add(await ct.PMItemLabor.AsNoTracking().Where(z => z.Id == id).SingleOrDefaultAsync().ConfigureAwait(false));
                        break;
                    case AyaType.PMItemLoan:
                        workorderitem.Loans.Add(await ct.PMItemLoan.AsNoTracking().Where(z => z.Id == id).SingleOrDefaultAsync().ConfigureAwait(false));
                        break;
                    case AyaType.PMItemPart:
                        workorderitem.Parts.Add(await ct.PMItemPart.AsNoTracking().Where(z => z.Id == id).SingleOrDefaultAsync().ConfigureAwait(false));
                        break;
                    case AyaType.PMItemScheduledUser:
                        workorderitem.ScheduledUsers.Add(await ct.PMItemScheduledUser.AsNoTracking().Where(z => z.Id == id).SingleOrDefaultAsync().ConfigureAwait(false));
                        break;
                    case AyaType.PMItemTask:
                        workorderitem.Tasks.Add(await ct.PMItemTask.AsNoTracking().Where(z => z.Id == id).SingleOrDefaultAsync().ConfigureAwait(false));
                        break;
                    case AyaType.PMItemTravel:
                        workorderitem.Travels.Add(await ct.PMItemTravel.AsNoTracking().Where(z => z.Id == id).SingleOrDefaultAsync().ConfigureAwait(false));
                        break;
                    case AyaType.PMItemOutsideService:
                        workorderitem.OutsideServices.Add(await ct.PMItemOutsideService.AsNoTracking().Where(z => z.Id == id).SingleOrDefaultAsync().ConfigureAwait(false));
                        break;
                    case AyaType.PMItemUnit:
                        workorderitem.Units.Add(await ct.PMItemUnit.AsNoTracking().Where(z => z.Id == id).SingleOrDefaultAsync().ConfigureAwait(false));
                        break;

                }
            }

            // Only the single matching item is attached, so Items holds at most one entry here.
            if (workorderitem != null)
            {
                ret.Items.Add(workorderitem);
            }

            // Display fields are filled after the trimmed graph is built, so they cover only the
            // items it holds.
            await PMPopulateVizFields(ret, false, populateForReporting);
            return ret;
        }

        #endregion



        #region Report interface
        public async Task<JArray> GetReportData(DataListSelectedRequest dataListSelectedRequest, Guid jobId)
        {
            //send a list of ID's to report on and:
            //send ids and post for report/export

            var idList = dataListSelectedRequest.SelectedRowIds;


            JArray ReportData = new JArray();
            var batchResults = new List<PM>();

            while (idList.Any())
            {
                // Ids are taken 100 at a time and the rest kept for the next pass. For 250 ids the
                // batches are 100, 100 and 50.
                IEnumerable<long> currentBatchIdList = idList.Take<long>(100);
                idList = idList.Skip(100).ToArray();
                batchResults.Clear();
                foreach (var currentId in currentBatchIdList)
                {
                    // A cancelled render returns null instead of a partial array, so callers must
                    // handle null.
                    if (!ReportRenderManager.KeepGoing(jobId))
                    {
                        //they gave up, count is incorrect
                        return null;
                    }

#pragma warning disable CS0618 // Type or member is obsolete
                    // With a PM type this returns the whole PM. Any other type returns the parent
                    // PM holding only the one item that leads to the requested record.
                    var partial = await PMGetPartialAsync(dataListSelectedRequest.AType, currentId, dataListSelectedRequest.IncludeWoItemDescendants, true);
                    if (partial != null)
                        batchResults.Add(partial);

#pragma warning restore CS0618 // Type or member is obsolete
                };
                //Map the pm fields we need
                foreach (var wo in batchResults)
                {
                    if (!ReportRenderManager.KeepGoing(jobId))
                    {
                        //they gave up, count is incorrect
                        return null;
                    }

                    // CustomFields is held as a JSON string. It is parsed into an object here, at
                    // the PM, item and unit levels, so reports see real fields and not escaped
                    // text.
                    JObject woObj = JObject.FromObject(wo);

                    //just need to convert the CF into expanded json like wiki                    
                    //CF
                    if (!JsonUtil.JTokenIsNullOrEmpty(woObj["CustomFields"]))
                        woObj["CustomFields"] = JObject.Parse((string)woObj["CustomFields"]);
                    //CF
                    foreach (JObject z in woObj["Items"])
                    {

                        if (!JsonUtil.JTokenIsNullOrEmpty(z["CustomFields"]))
                            z["CustomFields"] = JObject.Parse((string)z["CustomFields"]);
                        //CF
                        foreach (JObject c in z["Units"])
                        {
                            if (!JsonUtil.JTokenIsNullOrEmpty(c["CustomFields"]))
                                c["CustomFields"] = JObject.Parse((string)c["CustomFields"]);
                        }
                    }

                    ReportData.Add(woObj);
                }
            }
            //Free WO memory
            vc.Clear();
            // These caches are cleared once all batches are done, so memory built up during the
            // report is released.
            oc.Clear();
            return ReportData;
        }

        #endregion //report iface related


        #region Batching Helpers
        /// <summary>
        /// An export uses exactly the same data as a report, including the null result on cancel.
        /// </summary>
        public async Task<JArray> GetExportData(DataListSelectedRequest dataListSelectedRequest, Guid jobId)
        {
            return await GetReportData(dataListSelectedRequest, jobId);
        }

        /// <summary>
        /// Only batch operations are handled. Any other job type throws.
        /// </summary>
        public async Task HandleJobAsync(OpsJob job)
        {
            switch (job.JobType)
            {
                case JobType.BatchCoreObjectOperation:
                    await ProcessBatchJobAsync(job);
                    break;
                default:
                    throw new ArgumentOutOfRangeException($"PM.HandleJob-> Invalid job type{job.JobType.ToString()}");
            }
        }

        private async Task ProcessBatchJobAsync(OpsJob job)
        {
            await JobsBiz.UpdateJobStatusAsync(job.GId, JobStatus.Running);

            await JobsBiz.LogJobAsync(job.GId, $"LT:StartJob {job.SubType}");

            //BATCH OPERATION ON WO's
            List<long> idList = new List<long> { };
            // This counts only delete and save failures, and the summary line at the end reports
            // it next to the total number of ids.
            long FailedObjectCount = 0;
            JObject jobData = JObject.Parse(job.JobInfo);

            //validate job type has valid WO's and get the wo id's for this job type
            if (jobData.ContainsKey("idList"))
            {
                // An explicit idList limits the job to those ids. Without one, every PM in the
                // table is processed.
                idList = ((JArray)jobData["idList"]).ToObject<List<long>>();
            }
            else
            {
                //get all of em
                idList = await ct.PM.Select(z => z.Id).ToListAsync();
            }
            bool SaveIt = false;

            //progress monitoring
            TimeSpan ProgressAndCancelCheckSpan = new TimeSpan(0, 0, 5);
            // This starts the last check just over a day in the past so the first pass through the
            // loop always sends progress and checks for cancel at once. After that the check runs
            // at most once every five seconds.
            DateTime LastProgressCheck = DateTime.UtcNow.Subtract(new TimeSpan(1, 1, 1, 1, 1));//init this to a time in the past so progress gets sent first time through
            long TotalRecords = idList.LongCount<long>();
            long CurrentRecord = -1;

            foreach (long id in idList)
            {
                try
                {
                    // The counter is bumped before anything that can skip or fail, so every id is
                    // counted even when the body throws into the catch below. It starts at -1, so
                    // the first id is record 0 and the first progress report reads "0/N".
                    CurrentRecord++;//NOTE:placed here because otherwise it would be skipping records because of the record skip/continue functions
                    //check for job cancel or pause?
                    if (DateUtil.IsAfterDuration(LastProgressCheck, ProgressAndCancelCheckSpan))
                    {
                        //Update progress
                        await JobsBiz.UpdateJobProgressAsync(job.GId, $"{CurrentRecord}/{TotalRecords}");
                        //we take advantage of this scheduled progress to check if the job is cancelled
                        JobStatus CurrentJobStatus = await JobsBiz.GetJobStatusAsync(job.GId);
                        // Cancel is only seen at these five-second checks, so a few more records
                        // may be processed after a cancel is requested. Records already saved or
                        // deleted stay that way.
                        if (CurrentJobStatus == JobStatus.CancelRequested)
                        {
                            //BAIL OUT
                            break;
                        }
                        LastProgressCheck = DateTime.UtcNow;
                    }

                    // These are reset for each id so errors and the save flag from the last record
                    // can't leak into this one's log line or decision.
                    SaveIt = false;
                    ClearErrors();
                    ICoreBizObjectModel o = null;
                    // A delete works from the id alone, so the graph item is only loaded for the
                    // tag operations, which change its Tags in place.
                    if (job.SubType != JobSubType.Delete)
                    {
                        o = await GetPMGraphItem(job.AType, id);
                    }
                    switch (job.SubType)
                    {
                        case JobSubType.TagAdd:
                        case JobSubType.TagAddAny:
                        case JobSubType.TagRemove:
                        case JobSubType.TagRemoveAny:
                        case JobSubType.TagReplace:
                        case JobSubType.TagReplaceAny:
                            // "toTag" is optional and becomes null when absent. Only a true result
                            // here leads to a save below.
                            SaveIt = TagBiz.ProcessBatchTagOperation(o.Tags, (string)jobData["tag"], (jobData.ContainsKey("toTag")) ? (string)jobData["toTag"] : null, job.SubType);
                            break;
                        case JobSubType.Delete:
                            bool deleteSuccess = await DeletePMGraphItem(job.AType, id);
                            if (!deleteSuccess)
                            {
                                await JobsBiz.LogJobAsync(job.GId, $"LT:Errors {GetErrorsAsString()} id {id}");
                                FailedObjectCount++;//log the original error that caused failure
                                //and DO NOT SAVE
                            }
                            break;
                        default:
                            throw new ArgumentOutOfRangeException($"ProcessBatchJobAsync -> Invalid job Subtype{job.SubType}");

                    }//end switch
                    // This is reached only after a tag operation that reported a change. A null
                    // result from the put counts as a failure, and the errors gathered for this id
                    // are logged.
                    if (SaveIt)
                    {
                        o = await PutPMGraphItem(job.AType, o);
                        if (o == null)
                        {
                            await JobsBiz.LogJobAsync(job.GId, $"LT:Errors {GetErrorsAsString()} id {id}");
                            FailedObjectCount++;//log the original error that caused failure
                        }
                    }
                    // This pause is taken after every record, so 1000 ids take at least 200
                    // seconds of delay in total.
                    await Task.Delay(200);
                    o = null;
                }
                catch (Exception ex)
                {
                    // An exception is logged with the id and all nested messages, then the loop
                    // goes on to the next id. It does not add to FailedObjectCount.
                    await JobsBiz.LogJobAsync(job.GId, $"LT:Errors id({id})");
                    await JobsBiz.LogJobAsync(job.GId, ExceptionUtil.ExtractAllExceptionMessages(ex));
                }
            }//end of for each id

            //Update progress for the final object total
            CurrentRecord++;//ticky tack here for the actual final count
            // The loop leaves CurrentRecord one below the number of ids handled, so this increment
            // brings it up to the count. For 3 ids the indexes are 0, 1 and 2, and the final
            // report reads "3/3".
            await JobsBiz.UpdateJobProgressAsync(job.GId, $"{CurrentRecord}/{TotalRecords}");


            //Log records failed
            await JobsBiz.LogJobAsync(job.GId, $"LT:BatchJob {job.SubType} {idList.Count}{(FailedObjectCount > 0 ? " - LT:Failed " + FailedObjectCount.ToString() : "")}");

            //job status auto set on completion of async job exit
            await JobsBiz.UpdateJobStatusAsync(job.GId, JobStatus.Completed);
        }//eof ProcessBatchjob
        #endregion //batching helpers

    }//eoc
}//eons
