/*
 * Handles create, read, update and delete for the scheduled users, tasks and travel records that
 * belong to a PM item, and also holds the delete check for PM parts, as part of the PMBiz class.
 * Writes follow one pipeline: validate by adding errors rather than throwing, save through the
 * shared context ct, write an event log entry, update the search index where the type is indexed,
 * fill display-only viz fields from the vc name cache, then raise a possible notification event. A
 * null or false return means failure, and the reasons are in the error list checked through
 * HasErrors. Updates compare concurrency tokens before saving. Deletes run in their own
 * transaction unless the caller passes a parent transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using AyaNova.Util;
using AyaNova.Models;
using AyaNova.Biz;
using AyaNova.Api.ControllerHelpers;
namespace AyaNova.Biz
{
    internal partial class PMBiz : BizObject, IJobObject, ISearchAbleObject, IReportAbleObject, IExportAbleObject
    {
        //CRUD
        private void PartValidateCanDelete(PMItemPart obj)
        {
            // Restricted users are refused before the existence check, so they get NOT_AUTHORIZED
            // even for an id that matches no row.
            if (UserIsRestrictedType)
            {
                AddError(ApiErrorCode.NOT_AUTHORIZED);
                return;
            }

            //Does it exist?
            if (obj == null)
            {
                // obj is the result of an earlier lookup, so null here means the id matched
                // nothing.
                AddError(ApiErrorCode.NOT_FOUND, "id");
                return;
            }

            //Check Role specific authorization
            if (!Authorized.HasDeleteRole(CurrentUserRoles, AyaType.PMItemPart))
            {
                // The role check runs last. Each failed step returns at once, so at most one error
                // is added.
                AddError(ApiErrorCode.NOT_AUTHORIZED);
                return;
            }
        }


        //##################################################################################
        //##################################################################################
        //##################################################################################








        //CRUD
        internal async System.Threading.Tasks.Task<bool> ScheduledUserExistsAsync(long id)
        {
            // Used after a concurrency exception to tell a row that was deleted from one that was
            // changed.
            return await ct.PMItemScheduledUser.AnyAsync(z => z.Id == id);
        }

        /// <summary>
        /// Returns null with errors set if validation fails; otherwise returns the saved object
        /// with its generated Id and viz fields filled.
        /// </summary>
        internal async Task<PMItemScheduledUser> ScheduledUserCreateAsync(PMItemScheduledUser newObject)
        {
            //Note, do not trap for exceptions here, let them ripple up to the controller 

            await ScheduledUserValidateAsync(newObject, null);
            // Validation reports through the shared error list instead of throwing, so HasErrors
            // is the only signal to stop here.
            if (HasErrors)
                return null;
            //SaveChanges generates concurrency token
            await ct.PMItemScheduledUser.AddAsync(newObject);
            // The save must come first so that newObject.Id holds the generated key used by the
            // log entry below.
            await ct.SaveChangesAsync();
            //log it
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(this.UserId, newObject.Id, newObject.AyaType, AyaEvent.Created), ct);

            //VIZ FIELDS
            await ScheduledUserPopulateVizFields(newObject);

            // The notification runs last, after the row and its log entry are saved and the viz
            // fields are filled.
            await this.ScheduledUserHandlePotentialNotificationEvent(AyaEvent.Created, newObject);

            return newObject;
        }//eof create


        /// <summary>
        /// The row is read without tracking, so the returned object is a detached copy of the
        /// stored row.
        /// </summary>
        internal async Task<PMItemScheduledUser> ScheduledUserGetAsync(long id, bool logTheGetEvent = true)
        {
            //Note, do not trap for exceptions here, let them ripple up to the controller
            var ret = await ct.PMItemScheduledUser.AsNoTracking().SingleOrDefaultAsync(z => z.Id == id);




            // Restricted users only see their own scheduled rows. For any other row the method
            // returns null with no error, so callers treat it like a missing id.
            if (UserIsRestrictedType)
            {
                if (ret != null && ret.UserId != UserId)
                    return null;
            }




            // Put and delete pass false here, so their internal lookups write no Retrieved events.
            if (logTheGetEvent && ret != null)
            {
                await EventLogProcessor.LogEventToDatabaseAsync(new Event(this.UserId, id, ret.AyaType, AyaEvent.Retrieved), ct);
            }
            return ret;
        }

        /// <summary>
        /// The existence check and the restricted-user filter both come through
        /// ScheduledUserGetAsync, so a restricted user editing someone else's row gets NOT_FOUND.
        /// </summary>
        internal async Task<PMItemScheduledUser> ScheduledUserPutAsync(PMItemScheduledUser putObject)
        {
            //Note, do not trap for exceptions here, let them ripple up to the controller
            var dbObject = await ScheduledUserGetAsync(putObject.Id, false);
            if (dbObject == null)
            { AddError(ApiErrorCode.NOT_FOUND, "id"); return null; }//doesn't exist
            // Catches a stale client copy before any validation runs. For example, the client
            // sends token 5 while the stored row now holds 6, which gives a conflict.
            if (dbObject.Concurrency != putObject.Concurrency)
            { AddError(ApiErrorCode.CONCURRENCY_CONFLICT); return null; }//fail concurrency			

            // Passing dbObject as the current state tells validation that this is an update.
            await ScheduledUserValidateAsync(putObject, dbObject);
            if (HasErrors)
                return null;
            //copy to dbobject
            ct.Replace(dbObject, putObject);
            //Save and manage concurrency violation if it occurs
            try
            {
                // The save can still fail if another writer changed the row between the read above
                // and this save.
                await ct.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                // After a concurrency exception the row is checked again: if it was deleted
                // meanwhile the error is NOT_FOUND, otherwise CONCURRENCY_CONFLICT.
                if (!await ScheduledUserExistsAsync(putObject.Id))
                    AddError(ApiErrorCode.NOT_FOUND);
                else
                    AddError(ApiErrorCode.CONCURRENCY_CONFLICT);
                return null;
            }
            //log it
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(this.UserId, dbObject.Id, putObject.AyaType, AyaEvent.Modified), ct);

            //VIZ FIELDS
            await ScheduledUserPopulateVizFields(putObject);

            // Both the new and the stored version are passed so the notification handler can
            // compare them.
            await ScheduledUserHandlePotentialNotificationEvent(AyaEvent.Modified, putObject, dbObject);

            return putObject;
        }//eof update

        /// <summary>
        /// A caller deleting a larger graph passes its own transaction here and then decides itself
        /// when to commit.
        /// </summary>
        internal async Task<bool> ScheduledUserDeleteAsync(long id, IDbContextTransaction parentTransaction = null)
        {
            // A transaction is opened only when none is passed in. await using disposes it on
            // every exit, so an early return on errors leaves it uncommitted.
            await using var ownTransaction = parentTransaction == null ? await ct.Database.BeginTransactionAsync() : null;
            var transaction = parentTransaction ?? ownTransaction;

            //Note, do not trap for exceptions here, let them ripple up to the controller
            var dbObject = await ScheduledUserGetAsync(id, false);
            // The null case is handled by this validation, so dbObject is only used after
            // HasErrors is false.
            ScheduledUserValidateCanDelete(dbObject);
            if (HasErrors)
                return false;
            ct.PMItemScheduledUser.Remove(dbObject);
            await ct.SaveChangesAsync();
            // The object's event log is removed under a tag built from the parent id, for example
            // "pmitem:42" for PMItemId 42.
            await EventLogProcessor.DeleteObjectLogAsync(this.UserId, dbObject.AyaType, dbObject.Id, $"pmitem:{dbObject.PMItemId}", ct);
            // Drops any search keywords stored for the deleted id.
            await Search.ProcessDeletedObjectKeywordsAsync(dbObject.Id, dbObject.AyaType, ct);
            // The commit happens only when this method opened the transaction itself.
            if (parentTransaction == null)
                await transaction.CommitAsync();
            // The notification is raised after the commit, using the copy that was read before the
            // row was removed.
            await ScheduledUserHandlePotentialNotificationEvent(AyaEvent.Deleted, dbObject);
            return true;
        }//eof delete

        /// <summary>
        /// Fills display names for the user and service rate ids. The vc cache holds names by kind
        /// and id, so repeated calls for the same id query the database once.
        /// </summary>
        private async Task ScheduledUserPopulateVizFields(PMItemScheduledUser o)
        {
            if (o.UserId != null)
            {
                // On a cache miss the name is read and stored. FirstOrDefaultAsync yields null if
                // the referenced user row no longer exists.
                if (!vc.Has("user", o.UserId))
                    vc.Add(await ct.User.AsNoTracking().Where(x => x.Id == o.UserId).Select(x => x.Name).FirstOrDefaultAsync(), "user", o.UserId);

                o.UserViz = vc.Get("user", o.UserId);
            }

            // Same pattern for the service rate, under its own cache kind, so equal ids from
            // different tables never collide.
            if (o.ServiceRateId != null)
            {
                if (!vc.Has("servicerate", o.ServiceRateId))
                    vc.Add(await ct.ServiceRate.AsNoTracking().Where(x => x.Id == o.ServiceRateId).Select(x => x.Name).FirstOrDefaultAsync(), "servicerate", o.ServiceRateId);

                o.ServiceRateViz = vc.Get("servicerate", o.ServiceRateId);
            }


        }

        /// <summary>
        /// Returns at the first structural error, either a missing PM item or a restricted user.
        /// Otherwise it collects every date error and form error.
        /// </summary>
        private async Task ScheduledUserValidateAsync(PMItemScheduledUser proposedObj, PMItemScheduledUser currentObj)
        {
            //Check all business rules and return errors if any
            bool isNew = currentObj == null;

            //does PM exist?
            if (proposedObj.PMItemId == 0) { AddError(ApiErrorCode.VALIDATION_REQUIRED, "PMItemId"); return; }
            // PMItemId 0 means unset and is reported as required. A nonzero id that matches no PM
            // item is reported as invalid.
            if (!(await ItemExistsAsync(proposedObj.PMItemId))) { AddError(ApiErrorCode.VALIDATION_INVALID_VALUE, "PMItemId"); return; }




            //RESTRICTED USER
            if (UserIsRestrictedType)
            {
                // Restricted users may neither create nor change scheduled users. Tasks below
                // allow restricted users limited edits.
                AddError(ApiErrorCode.NOT_AUTHORIZED);
                return;
            }



            // Start and stop dates must be set together or left empty together. Both one-sided
            // cases report StopDate as the missing field.
            if (proposedObj.StartDate == null)
            {
                if (proposedObj.StopDate != null)
                {
                    AddError(ApiErrorCode.VALIDATION_REQUIRED, "StopDate");
                }
            }
            if (proposedObj.StartDate != null)
            {
                if (proposedObj.StopDate == null)
                {
                    AddError(ApiErrorCode.VALIDATION_REQUIRED, "StopDate");
                }
            }
            if (proposedObj.StartDate != null && proposedObj.StopDate != null)
            {
                // Example: a StartDate of 10:00 and a StopDate of 09:00 on the same day adds
                // VALIDATION_STARTDATE_AFTER_ENDDATE on StartDate. Equal times pass.
                if (proposedObj.StartDate > proposedObj.StopDate)
                {
                    AddError(ApiErrorCode.VALIDATION_STARTDATE_AFTER_ENDDATE, "StartDate");
                }
            }

            //Form defined required fields being present in the saved object if any
            var thisForm = await ct.FormCustom.AsNoTracking().SingleOrDefaultAsync(z => z.FormKey == AyaType.PM.ToString());
            // Required fields come from the custom form stored under the PM type key, so the PM
            // form's settings also apply to this child row.
            if (thisForm != null)
                RequiredFieldsValidator.Validate(this, thisForm, proposedObj);
        }



        /// <summary>
        /// Unlike PartValidateCanDelete, the null check runs before the restricted-user check here,
        /// so a missing id gives NOT_FOUND.
        /// </summary>
        private void ScheduledUserValidateCanDelete(PMItemScheduledUser obj)
        {
            //Does it exist?
            if (obj == null) { AddError(ApiErrorCode.NOT_FOUND, "id"); return; }

            if (UserIsRestrictedType)
            {
                AddError(ApiErrorCode.NOT_AUTHORIZED); return;
            }


            //Check Role specific authorization
            if (!Authorized.HasDeleteRole(CurrentUserRoles, AyaType.PMItemScheduledUser)) { AddError(ApiErrorCode.NOT_AUTHORIZED); return; }

        }


        //##################################################################################
        //##################################################################################
        //##################################################################################








        //CRUD
        internal async System.Threading.Tasks.Task<bool> TaskExistsAsync(long id)
        {
            // Used after a concurrency exception in TaskPutAsync to tell a deleted row from a
            // changed one.
            return await ct.PMItemTask.AnyAsync(z => z.Id == id);
        }

        /// <summary>
        /// Same create pipeline as scheduled users, with a search index insert added after the log
        /// entry.
        /// </summary>
        internal async Task<PMItemTask> TaskCreateAsync(PMItemTask newObject)
        {

            //Note, do not trap for exceptions here, let them ripple up to the controller 

            await TaskValidateAsync(newObject, null);
            if (HasErrors)
                return null;
            //SaveChanges generates concurrency token
            await ct.PMItemTask.AddAsync(newObject);
            // The generated Id is needed by both the log entry and the search index entry that
            // follow.
            await ct.SaveChangesAsync();
            //log it
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(this.UserId, newObject.Id, newObject.AyaType, AyaEvent.Created), ct);
            //index it DO INSERT ACTION
            await TaskSearchIndexAsync(newObject, true);

            //VIZ FIELDS
            await TaskPopulateVizFields(newObject);

            await this.TaskHandlePotentialNotificationEvent(AyaEvent.Created, newObject);

            return newObject;
        }

        /// <summary>
        /// There is no restricted-user filter on reads here, so any caller gets an existing task.
        /// Restricted edits are limited in TaskValidateAsync instead.
        /// </summary>
        internal async Task<PMItemTask> TaskGetAsync(long id, bool logTheGetEvent = true)
        {
            //Note, do not trap for exceptions here, let them ripple up to the controller
            var ret = await ct.PMItemTask.AsNoTracking().SingleOrDefaultAsync(z => z.Id == id);

            if (logTheGetEvent && ret != null)

            {
                await EventLogProcessor.LogEventToDatabaseAsync(new Event(this.UserId, id, ret.AyaType, AyaEvent.Retrieved), ct);
            }
            return ret;
        }

        internal async Task<PMItemTask> TaskPutAsync(PMItemTask putObject)
        {
            //Note, do not trap for exceptions here, let them ripple up to the controller
            var dbObject = await TaskGetAsync(putObject.Id, false);
            if (dbObject == null)
            { AddError(ApiErrorCode.NOT_FOUND, "id"); return null; }//doesn't exist
            // Same early token comparison as for scheduled users; a mismatch stops the update
            // before validation.
            if (dbObject.Concurrency != putObject.Concurrency)
            { AddError(ApiErrorCode.CONCURRENCY_CONFLICT); return null; }//fail concurrency			

            await TaskValidateAsync(putObject, dbObject);
            if (HasErrors)
                return null;
            //copy to dbobject
            ct.Replace(dbObject, putObject);
            //Save and manage concurrency violation if it occurs
            try
            {
                await ct.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                // Same split as for scheduled users: a row deleted meanwhile gives NOT_FOUND, a
                // changed one gives CONCURRENCY_CONFLICT.
                if (!await TaskExistsAsync(putObject.Id))
                    AddError(ApiErrorCode.NOT_FOUND);
                else
                    AddError(ApiErrorCode.CONCURRENCY_CONFLICT);
                return null;
            }
            //log it
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(this.UserId, dbObject.Id, putObject.AyaType, AyaEvent.Modified), ct);
            //index it DO UPDATE ACTION
            await TaskSearchIndexAsync(putObject, false);

            //VIZ FIELDS
            await TaskPopulateVizFields(putObject);

            await TaskHandlePotentialNotificationEvent(AyaEvent.Modified, putObject, dbObject);

            return putObject;

        }

        /// <summary>
        /// Same transaction ownership as ScheduledUserDeleteAsync: the method opens and commits its
        /// own transaction only when no parent is given.
        /// </summary>
        internal async Task<bool> TaskDeleteAsync(long id, IDbContextTransaction parentTransaction = null)
        {
            await using var ownTransaction = parentTransaction == null ? await ct.Database.BeginTransactionAsync() : null;
            var transaction = parentTransaction ?? ownTransaction;

            //Note, do not trap for exceptions here, let them ripple up to the controller
            var dbObject = await TaskGetAsync(id, false);
            TaskValidateCanDelete(dbObject);
            if (HasErrors)
                return false;
            ct.PMItemTask.Remove(dbObject);
            await ct.SaveChangesAsync();
            await EventLogProcessor.DeleteObjectLogAsync(this.UserId, dbObject.AyaType, dbObject.Id, $"pmitem:{dbObject.PMItemId}", ct);
            await Search.ProcessDeletedObjectKeywordsAsync(dbObject.Id, dbObject.AyaType, ct);
            // Only an owned transaction is committed. With a parent transaction the removal stays
            // pending until the caller commits.
            if (parentTransaction == null)
                await transaction.CommitAsync();
            await TaskHandlePotentialNotificationEvent(AyaEvent.Deleted, dbObject);
            return true;
        }



        /// <summary>
        /// Only the Task text is indexed. isNew selects insert processing for a fresh id and update
        /// processing for an existing one.
        /// </summary>
        async private Task TaskSearchIndexAsync(PMItemTask obj, bool isNew)
        {
            var x = new Search.SearchIndexProcessObjectParameters(this.UserTranslationId, obj.Id, obj.AyaType);

            //add text to search sources
            x.AddText(obj.Task);

            if (isNew)
                await Search.ProcessNewObjectKeywordsAsync(x);
            else
                await Search.ProcessUpdatedObjectKeywordsAsync(x);
        }




        /// <summary>
        /// Returns an empty parameter object when the task does not exist, so callers always
        /// receive a non-null result.
        /// </summary>
        public async Task<Search.SearchIndexProcessObjectParameters> TaskGetSearchResultSummary(long id)
        {
            var obj = await this.TaskGetAsync(id, false);
            var x = new Search.SearchIndexProcessObjectParameters();
            //add text to search sources
            if (obj != null)
            {
                x.AddText(obj.Task);
            }
            return x;
        }



        /// <summary>
        /// Resolves the completing user's name through the vc cache and the status text through a
        /// translated enum list.
        /// </summary>
        private async Task TaskPopulateVizFields(PMItemTask o)
        {
            if (o.CompletedByUserId != null)
            {
                if (!vc.Has("user", o.CompletedByUserId))
                    vc.Add(await ct.User.AsNoTracking().Where(x => x.Id == o.CompletedByUserId).Select(x => x.Name).FirstOrDefaultAsync(), "user", o.CompletedByUserId);

                o.CompletedByUserViz = vc.Get("user", o.CompletedByUserId);
            }

            //get enum type text for each status enum int
            //status
            if (taskCompletionTypeEnumList == null)
                taskCompletionTypeEnumList = await Api.Controllers.EnumListController.GetEnumList(AyaNova.Util.StringUtil.TrimTypeName(typeof(WorkOrderItemTaskCompletionType).ToString()), UserTranslationId, CurrentUserRoles);
            // taskCompletionTypeEnumList is kept on the instance, loaded once in the user's
            // translation and then reused. StatusViz is the name of the entry whose Id equals the
            // integer value of Status.
            o.StatusViz = taskCompletionTypeEnumList.Where(x => x.Id == (int)o.Status).Select(x => x.Name).First();


        }


        /// <summary>
        /// Restricted users cannot create tasks. On update they are held to the stored row: Task
        /// and Sequence are fixed, and the completion fields depend on who the stored completer is.
        /// </summary>
        private async Task TaskValidateAsync(PMItemTask proposedObj, PMItemTask currentObj)
        {
            //Check all business rules and return errors if any
            bool isNew = currentObj == null;

            //does PM exist?
            if (proposedObj.PMItemId == 0) { AddError(ApiErrorCode.VALIDATION_REQUIRED, "PMItemId"); return; }
            // PMItemId 0 is reported as required; a nonzero id that matches no PM item is reported
            // as invalid. Either one ends validation.
            if (!(await ItemExistsAsync(proposedObj.PMItemId))) { AddError(ApiErrorCode.VALIDATION_INVALID_VALUE, "PMItemId"); return; }



            //RESTRICTED USER
            if (isNew && UserIsRestrictedType)
            {
                AddError(ApiErrorCode.NOT_AUTHORIZED);
                return;
            }



            // Every restricted-user check below compares against the stored row, never against the
            // submitted CompletedByUserId.
            if (!isNew && UserIsRestrictedType)
            {
                if (currentObj.Task != proposedObj.Task)
                {
                    AddError(ApiErrorCode.VALIDATION_NOT_CHANGEABLE, "Task");
                }
                // Adds an error whenever the stored completer is anyone other than the current
                // user, including null. For example, stored 7 with current user 9 fails here
                // regardless of which fields changed.
                if (currentObj.CompletedByUserId != UserId)
                {
                    AddError(ApiErrorCode.VALIDATION_INVALID_VALUE, "CompletedByUserId");
                }
                if (currentObj.Sequence != proposedObj.Sequence)
                {
                    AddError(ApiErrorCode.VALIDATION_NOT_CHANGEABLE, "Sequence");
                }
                // A change to CompletedDate is reported as not changeable when the stored
                // completer is another user.
                if (currentObj.CompletedDate != proposedObj.CompletedDate)
                {
                    if (currentObj.CompletedByUserId != UserId)
                    {
                        AddError(ApiErrorCode.VALIDATION_NOT_CHANGEABLE, "CompletedDate");
                    }
                }
                // The Status change rule matches the CompletedDate rule above.
                if (currentObj.Status != proposedObj.Status)
                {
                    if (currentObj.CompletedByUserId != UserId)
                    {
                        AddError(ApiErrorCode.VALIDATION_NOT_CHANGEABLE, "Status");
                    }
                }
            }



            // The Task text is required for every user, and whitespace-only text counts as
            // missing.
            if (string.IsNullOrWhiteSpace(proposedObj.Task)) AddError(ApiErrorCode.VALIDATION_REQUIRED, "Task");


            //Form defined required fields being present in the saved object if any
            var thisForm = await ct.FormCustom.AsNoTracking().SingleOrDefaultAsync(z => z.FormKey == AyaType.PM.ToString());
            // The same PM form rules that apply to scheduled users are checked here against the
            // task.
            if (thisForm != null)
                RequiredFieldsValidator.Validate(this, thisForm, proposedObj);
        }



        /// <summary>
        /// Same order as ScheduledUserValidateCanDelete: existence first, then restricted users,
        /// then the delete role for PMItemTask.
        /// </summary>
        private void TaskValidateCanDelete(PMItemTask obj)
        {
            //Does it exist?
            if (obj == null) { AddError(ApiErrorCode.NOT_FOUND, "id"); return; }

            if (UserIsRestrictedType)
            {
                AddError(ApiErrorCode.NOT_AUTHORIZED); return;
            }


            //Check Role specific authorization
            if (!Authorized.HasDeleteRole(CurrentUserRoles, AyaType.PMItemTask)) { AddError(ApiErrorCode.NOT_AUTHORIZED); return; }

        }


        //##################################################################################
        //##################################################################################
        //##################################################################################






        internal async System.Threading.Tasks.Task<bool> TravelExistsAsync(long id)
        {
            // Used after a concurrency exception in TravelPutAsync to tell a deleted row from a
            // changed one.
            return await ct.PMItemTravel.AnyAsync(z => z.Id == id);
        }


        /// <summary>
        /// Same create pipeline as tasks: validate, insert, log, index, fill viz fields, then
        /// notify.
        /// </summary>
        internal async Task<PMItemTravel> TravelCreateAsync(PMItemTravel newObject)
        {


            //Note, do not trap for exceptions here, let them ripple up to the controller 

            await TravelValidateAsync(newObject, null);
            if (HasErrors)
                return null;
            //SaveChanges generates concurrency token
            await ct.PMItemTravel.AddAsync(newObject);
            await ct.SaveChangesAsync();
            //log it
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(this.UserId, newObject.Id, newObject.AyaType, AyaEvent.Created), ct);
            //index it DO INSERT ACTION
            await TravelSearchIndexAsync(newObject, true);

            //VIZ FIELDS
            await TravelPopulateVizFields(newObject, false);

            await this.TravelHandlePotentialNotificationEvent(AyaEvent.Created, newObject);

            return newObject;
        }

        /// <summary>
        /// Restricted users only read their own travel rows. Unlike scheduled users, reading
        /// another user's row both adds NOT_AUTHORIZED and returns null.
        /// </summary>
        internal async Task<PMItemTravel> TravelGetAsync(long id, bool logTheGetEvent = true)
        {
            //Note, do not trap for exceptions here, let them ripple up to the controller
            var ret = await ct.PMItemTravel.AsNoTracking().SingleOrDefaultAsync(z => z.Id == id);


            if (UserIsRestrictedType)
            {
                if (ret != null && ret.UserId != UserId)
                {
                    AddError(ApiErrorCode.NOT_AUTHORIZED);
                    return null;
                }
            }



            // As with the other reads, lookups made from put pass false and write no Retrieved
            // event.
            if (logTheGetEvent && ret != null)
            {
                await EventLogProcessor.LogEventToDatabaseAsync(new Event(this.UserId, id, ret.AyaType, AyaEvent.Retrieved), ct);
            }
            return ret;
        }

        internal async Task<PMItemTravel> TravelPutAsync(PMItemTravel putObject)
        {
            //Note, do not trap for exceptions here, let them ripple up to the controller
            var dbObject = await TravelGetAsync(putObject.Id, false);
            // When a restricted user targets another user's travel row, the lookup has already
            // added NOT_AUTHORIZED, so the error list ends with both that and NOT_FOUND.
            if (dbObject == null)
            { AddError(ApiErrorCode.NOT_FOUND, "id"); return null; }//doesn't exist
            // Same early token comparison as the other update paths.
            if (dbObject.Concurrency != putObject.Concurrency)
            { AddError(ApiErrorCode.CONCURRENCY_CONFLICT); return null; }//fail concurrency			

            await TravelValidateAsync(putObject, dbObject);
            if (HasErrors)
                return null;
            //copy to dbobject
            ct.Replace(dbObject, putObject);
            //Save and manage concurrency violation if it occurs
            try
            {
                await ct.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                // Same NOT_FOUND versus CONCURRENCY_CONFLICT split as the other update paths.
                if (!await TravelExistsAsync(putObject.Id))
                    AddError(ApiErrorCode.NOT_FOUND);
                else
                    AddError(ApiErrorCode.CONCURRENCY_CONFLICT);
                return null;
            }
            //log it
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(this.UserId, dbObject.Id, putObject.AyaType, AyaEvent.Modified), ct);
            //index it DO UPDATE ACTION
            await TravelSearchIndexAsync(putObject, false);

            //VIZ FIELDS
            await TravelPopulateVizFields(putObject, false);

            // The stored version is passed alongside the new one so the handler can compare them.
            await TravelHandlePotentialNotificationEvent(AyaEvent.Modified, putObject, dbObject);

            return putObject;

        }



    }//eoc


}
