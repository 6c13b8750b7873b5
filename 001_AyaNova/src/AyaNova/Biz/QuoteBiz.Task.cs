using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using System.Linq;
using System.Collections.Generic;
using AyaNova.Util;
using AyaNova.Models;
using AyaNova.Api.ControllerHelpers;
using System;
using AyaNova.Api.Controllers;
using Microsoft.EntityFrameworkCore.Storage;

namespace AyaNova.Biz
{
    internal partial class QuoteBiz : BizObject, IJobObject, ISearchAbleObject, IReportAbleObject, IExportAbleObject
    {

        private async Task PartValidateAsync(QuoteItemPart proposedObj, QuoteItemPart currentObj)
        {
            var isNew = currentObj == null;

            // Parts reject restricted users before any other check, both on create and on update.
            if (UserIsRestrictedType)
            {
                AddError(ApiErrorCode.NOT_AUTHORIZED);
                return;
            }

            //QuoteItemId
            if (proposedObj.QuoteItemId == 0)
            {
                AddError(ApiErrorCode.VALIDATION_REQUIRED, nameof(proposedObj.QuoteItemId));
                return;
            }
            else
            {
                var exists = await ItemExistsAsync(proposedObj.QuoteItemId);
                if (!exists)
                {
                    AddError(ApiErrorCode.VALIDATION_INVALID_VALUE, nameof(proposedObj.QuoteItemId));
                    return;
                }
            }


            // The lock status is only checked for existing rows, where it is looked up from this
            // row's own type and id. A new row is not checked against a locked quote here.
            if (!isNew)
            {
                //check related object locked status
                var ces = await GetCurrentQuoteStatusFromRelatedAsync(proposedObj.AyaType, proposedObj.Id);
                //Related objects are not editable if locked
                if (ces.Locked)
                {
                    var msg = await Translate("QuoteErrorLocked");
                    AddError(ApiErrorCode.VALIDATION_NOT_CHANGEABLE, "generalerror", msg);
                    return;
                }
            }



            //part is not unique so no need to check for unique for that

            //part must exist
            if (!await BizObjectExistsInDatabase.ExistsAsync(AyaType.Part, proposedObj.PartId, ct))
            {
                AddError(ApiErrorCode.NOT_FOUND, nameof(proposedObj.PartId));
                return;
            }



            // Custom required-field rules are shared with the quote form, so all line types read
            // the "Quote" form key. If no custom form is stored, no extra fields are required.
            var fc = await ct.FormCustom.AsNoTracking().SingleOrDefaultAsync(z => z.FormKey == AyaType.Quote.ToString());
            if (fc != null)
            {
                RequiredFieldsValidator.Validate(this, fc, proposedObj);
            }


        }//validate



        private void PartValidateCanDelete(QuoteItemPart obj)
        {
            if (UserIsRestrictedType)
            {
                AddError(ApiErrorCode.NOT_AUTHORIZED);
                return;
            }

            if (obj == null)
            {
                AddError(ApiErrorCode.NOT_FOUND, "id");
                return;
            }



            // The role check runs last, after the null check, so a missing row reports NOT_FOUND
            // rather than NOT_AUTHORIZED.
            if (!Authorized.HasDeleteRole(CurrentUserRoles, AyaType.QuoteItemPart))
            {
                AddError(ApiErrorCode.NOT_AUTHORIZED);
                return;
            }


        }//validate can delete



        //---------------------------------------------------
        //---------------------------------------------------
        //---------------------------------------------------



        internal async Task<bool> ScheduledUserExistsAsync(long id)
        {
            return await ct.QuoteItemScheduledUser.AnyAsync(z => z.Id == id);
        }


        ////////////////////////////////////////////////////////////////////////
        // CREATE
        //
        internal async Task<QuoteItemScheduledUser> ScheduledUserCreateAsync(QuoteItemScheduledUser newObject)
        {
            //VALIDATE
            //validate works off DTO object which matches model exactly so just pass it
            await ScheduledUserValidateAsync(newObject, null);
            if (HasErrors)
                return null;


            //Handle child item lists

            //Add the new object to context
            await ct.QuoteItemScheduledUser.AddAsync(newObject);

            //SAVE
            await ct.SaveChangesAsync();

            //LOG THE CREATION with event logger
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, newObject.Id, newObject.AyaType, AyaEvent.Created), ct);

            //POPULATE Viz fields
            await ScheduledUserPopulateVizFields(newObject);

            //NOTIFICATION 
            await ScheduledUserHandlePotentialNotificationEvent(AyaEvent.Created, newObject, null);

            return newObject;
        }//end create



        ////////////////////////////////////////////////////////////////////////
        // GET
        //
        internal async Task<QuoteItemScheduledUser> ScheduledUserGetAsync(long id, bool logTheGetEvent = true)
        {
            //If restricted type, make sure that this userId is the same as the current caller 
            //get it plain
            var ret = await ct.QuoteItemScheduledUser.AsNoTracking().SingleOrDefaultAsync(z => z.Id == id);

            if (UserIsRestrictedType)
            {
                // A restricted caller only sees scheduled-user rows assigned to themselves. Other
                // rows come back as null, exactly like a missing id, so the caller learns nothing
                // about whether the row exists.
                if (ret != null && ret.UserId != UserId)
                {
                    // Returning here also skips the Retrieved log entry for a row the caller was
                    // not allowed to see.
                    return null;//hide it's not theirs
                }

            }


            //SPECIAL CASE WHERE WE DON'T WANT TO LOG
            if (logTheGetEvent && ret != null)
            {
                //log it                
                await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, id, ret.AyaType, AyaEvent.Retrieved), ct);
            }

            return ret;

        }//end get



        ////////////////////////////////////////////////////////////////////////
        // PUT
        //
        internal async Task<QuoteItemScheduledUser> ScheduledUserPutAsync(QuoteItemScheduledUser putObject)
        {
            //FETCH
            //db object with child lists
            AyaNova.Models.QuoteItemScheduledUser dbObject = await ScheduledUserGetAsync(putObject.Id, false);



            // Fetching with logTheGetEvent false means an update does not also write a Retrieved
            // event. For a restricted user this fetch returns null on another user's row, so the
            // update fails as NOT_FOUND.
            if (dbObject == null)
            {
                AddError(ApiErrorCode.NOT_FOUND, "id");
                return null;
            }

            //Check the tag
            if (dbObject.Concurrency != putObject.Concurrency)
            {
                AddError(ApiErrorCode.CONCURRENCY_CONFLICT);
                return null;
            }


            //VALIDATE
            //validate works off DTO object which matches model exactly so just pass it
            await ScheduledUserValidateAsync(putObject, dbObject);
            if (HasErrors)
                return null;


            //UPDATE
            //Perform the potentially overridden actual update operation
            ct.Replace(dbObject, putObject);


            //SAVE
            //now in context so save it
            try//again #dbConcurrency
            {
                await ct.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {

                // When the save fails on concurrency, this re-check tells apart a row deleted in
                // the meantime (NOT_FOUND) from one modified in the meantime
                // (CONCURRENCY_CONFLICT).
                if (!await ScheduledUserExistsAsync(putObject.Id))
                {
                    AddError(ApiErrorCode.NOT_FOUND);
                }
                else
                {
                    AddError(ApiErrorCode.CONCURRENCY_CONFLICT);
                }

                return null;

            }


            //LOG THE UPDATE with event logger
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, dbObject.Id, putObject.AyaType, AyaEvent.Modified), ct);


            //POPULATE Viz fields
            await ScheduledUserPopulateVizFields(putObject);


            //NOTIFICATION 
            await ScheduledUserHandlePotentialNotificationEvent(AyaEvent.Modified, putObject, dbObject);


            return putObject;
        }//end update



        ////////////////////////////////////////////////////////////////////////
        // DELETE
        //
        internal async Task<bool> ScheduledUserDeleteAsync(long id, IDbContextTransaction parentTransaction = null)
        {
            //start a transaction if needed
            await using var ownTransaction = parentTransaction == null ? await ct.Database.BeginTransactionAsync() : null;
            var transaction = parentTransaction ?? ownTransaction;

            {
                //fetch with child lists         
                AyaNova.Models.QuoteItemScheduledUser dbObject = await ScheduledUserGetAsync(id, false);


                //DELETE
                //authorized?  
                ScheduledUserValidateCanDelete(dbObject);
                // Returning on a validation error leaves a self-started transaction uncommitted.
                // The delete has not run yet, so nothing is written.
                if (HasErrors)
                    return false;

                //Perform the actual delete
                ct.QuoteItemScheduledUser.Remove(dbObject);
                await ct.SaveChangesAsync();

                //Log it
                await EventLogProcessor.DeleteObjectLogAsync(UserId, dbObject.AyaType, dbObject.Id, "quoteitem:" + dbObject.QuoteItemId.ToString(), ct);


                //Remove search index
                await Search.ProcessDeletedObjectKeywordsAsync(dbObject.Id, dbObject.AyaType, ct);


                //Commit transaction if this is the root instance
                if (parentTransaction == null)
                    await transaction.CommitAsync();



                //NOTIFICATION 
                await ScheduledUserHandlePotentialNotificationEvent(AyaEvent.Deleted, dbObject, null);

                return true;
            }


        }//end delete



        ////////////////////////////////////////////////////////////////////////
        // POPULATE Viz fields
        //
        private async Task ScheduledUserPopulateVizFields(QuoteItemScheduledUser o)
        {
            //user viz    
            if (o.UserId != null)
            {
                // Names are cached in vc by kind and id. Repeated users or rates across many items
                // cost one query each. If the id has no matching row, FirstOrDefaultAsync caches
                // and returns null.
                if (!vc.Has("user", o.UserId))
                    vc.Add(await ct.User.AsNoTracking().Where(x => x.Id == o.UserId).Select(x => x.Name).FirstOrDefaultAsync(), "user", o.UserId);
                o.UserViz = vc.Get("user", o.UserId);
            }

            //rate viz    
            if (o.ServiceRateId != null)
            {
                if (!vc.Has("servicerate", o.ServiceRateId))
                    vc.Add(await ct.ServiceRate.AsNoTracking().Where(x => x.Id == o.ServiceRateId).Select(x => x.Name).FirstOrDefaultAsync(), "servicerate", o.ServiceRateId);
                o.ServiceRateViz = vc.Get("servicerate", o.ServiceRateId);
            }


        }//PopulateVizFields

        ///////////////////////////////////////////////////////////
        //
        //VALIDATE  (applies business rules)
        //      
        private async Task ScheduledUserValidateAsync(QuoteItemScheduledUser proposedObj, QuoteItemScheduledUser currentObj)
        {
            var isNew = currentObj == null;

            //QuoteItemId
            if (proposedObj.QuoteItemId == 0)
            {
                AddError(ApiErrorCode.VALIDATION_REQUIRED, nameof(proposedObj.QuoteItemId));
                return;
            }
            else
            {
                var exists = await ItemExistsAsync(proposedObj.QuoteItemId);
                if (!exists)
                {
                    AddError(ApiErrorCode.VALIDATION_INVALID_VALUE, nameof(proposedObj.QuoteItemId));
                    return;
                }
            }


            //SECURITY
            if (UserIsRestrictedType)
            {
                AddError(ApiErrorCode.NOT_AUTHORIZED);
                return;
            }

            if (!isNew)
            {
                //check related object locked status
                var ces = await GetCurrentQuoteStatusFromRelatedAsync(proposedObj.AyaType, proposedObj.Id);
                //Related objects are not editable if locked
                if (ces.Locked)
                {
                    var msg = await Translate("QuoteErrorLocked");
                    AddError(ApiErrorCode.VALIDATION_NOT_CHANGEABLE, "generalerror", msg);
                    return;
                }
            }


            //Start and End date rules
            if (proposedObj.StartDate == null && proposedObj.StopDate != null)
            {
                AddError(ApiErrorCode.VALIDATION_REQUIRED, nameof(proposedObj.StopDate));
            }

            if (proposedObj.StartDate != null && proposedObj.StopDate == null)
            {
                AddError(ApiErrorCode.VALIDATION_REQUIRED, nameof(proposedObj.StopDate));
            }


            // Equal start and stop times are allowed; only a start later than the stop is
            // rejected.
            if (proposedObj.StartDate != null && proposedObj.StopDate != null && proposedObj.StartDate > proposedObj.StopDate)
            {
                AddError(ApiErrorCode.VALIDATION_STARTDATE_AFTER_ENDDATE, nameof(proposedObj.StartDate));
            }





            var fc = await ct.FormCustom.AsNoTracking().SingleOrDefaultAsync(z => z.FormKey == AyaType.Quote.ToString());
            if (fc != null)
            {
                RequiredFieldsValidator.Validate(this, fc, proposedObj);
            }


        }//validate




        ////////////////////////////////////////////////////////////////////////
        // SECURITY
        //
        private void ScheduledUserValidateCanDelete(QuoteItemScheduledUser obj)
        {
            if (obj == null)
            {
                AddError(ApiErrorCode.NOT_FOUND, "id");
                return;
            }



            if (UserIsRestrictedType)
            {
                AddError(ApiErrorCode.NOT_AUTHORIZED);
                return;
            }

            if (!Authorized.HasDeleteRole(CurrentUserRoles, AyaType.QuoteItemScheduledUser))
            {
                AddError(ApiErrorCode.NOT_AUTHORIZED);
                return;
            }


        }//validate can delete



        //---------------------------------------------------
        //---------------------------------------------------
        //---------------------------------------------------


        internal async Task<bool> TaskExistsAsync(long id)
        {
            return await ct.QuoteItemTask.AnyAsync(z => z.Id == id);
        }


        ////////////////////////////////////////////////////////////////////////
        // CREATE
        //
        internal async Task<QuoteItemTask> TaskCreateAsync(QuoteItemTask newObject)
        {
            //VALIDATE
            //validate works off DTO object which matches model exactly so just pass it
            await TaskValidateAsync(newObject, null);
            if (HasErrors)
                return null;


            //Handle child item lists

            //Add the new object to context
            await ct.QuoteItemTask.AddAsync(newObject);

            //SAVE
            await ct.SaveChangesAsync();

            //LOG THE CREATION with event logger
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, newObject.Id, newObject.AyaType, AyaEvent.Created), ct);

            //search index
            await TaskSearchIndexAsync(newObject, true);

            //POPULATE Viz fields
            await TaskPopulateVizFields(newObject);

            //NOTIFICATION 
            await TaskHandlePotentialNotificationEvent(AyaEvent.Created, newObject, null);

            return newObject;
        }//end create



        ////////////////////////////////////////////////////////////////////////
        // GET
        //
        internal async Task<QuoteItemTask> TaskGetAsync(long id, bool logTheGetEvent = true)
        {
            //get it plain
            var ret = await ct.QuoteItemTask.AsNoTracking()
                                .SingleOrDefaultAsync(z => z.Id == id);

            //SPECIAL CASE WHERE WE DON'T WANT TO LOG
            if (logTheGetEvent && ret != null)
            {
                //log it                
                await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, id, ret.AyaType, AyaEvent.Retrieved), ct);
            }

            return ret;

        }//end get



        ////////////////////////////////////////////////////////////////////////
        // PUT
        //
        internal async Task<QuoteItemTask> TaskPutAsync(QuoteItemTask putObject)
        {
            //FETCH
            //db object with child lists
            QuoteItemTask dbObject = await TaskGetAsync(putObject.Id, false);



            if (dbObject == null)
            {
                AddError(ApiErrorCode.NOT_FOUND, "id");
                return null;
            }

            //Check the tag
            if (dbObject.Concurrency != putObject.Concurrency)
            {
                AddError(ApiErrorCode.CONCURRENCY_CONFLICT);
                return null;
            }


            //VALIDATE
            //validate works off DTO object which matches model exactly so just pass it
            await TaskValidateAsync(putObject, dbObject);
            if (HasErrors)
                return null;


            //UPDATE
            //Perform the potentially overridden actual update operation
            ct.Replace(dbObject, putObject);


            //SAVE
            //now in context so save it
            try//again #dbConcurrency
            {
                await ct.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {

                if (!await TaskExistsAsync(putObject.Id))
                {
                    AddError(ApiErrorCode.NOT_FOUND);
                }
                else
                {
                    AddError(ApiErrorCode.CONCURRENCY_CONFLICT);
                }

                return null;

            }


            //LOG THE UPDATE with event logger
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, dbObject.Id, putObject.AyaType, AyaEvent.Modified), ct);

            //search index
            await TaskSearchIndexAsync(putObject, false);


            //POPULATE Viz fields
            await TaskPopulateVizFields(putObject);


            //NOTIFICATION 
            await TaskHandlePotentialNotificationEvent(AyaEvent.Modified, putObject, dbObject);


            return putObject;
        }//end update



        ////////////////////////////////////////////////////////////////////////
        // DELETE
        //
        internal async Task<bool> TaskDeleteAsync(long id, IDbContextTransaction parentTransaction = null)
        {
            //start a transaction if needed
            await using var ownTransaction = parentTransaction == null ? await ct.Database.BeginTransactionAsync() : null;
            var transaction = parentTransaction ?? ownTransaction;

            {
                //fetch with child lists         
                QuoteItemTask dbObject = await TaskGetAsync(id, false);


                //DELETE
                //authorized?  
                TaskValidateCanDelete(dbObject);
                if (HasErrors)
                    return false;

                //Perform the actual delete
                ct.QuoteItemTask.Remove(dbObject);
                await ct.SaveChangesAsync();

                //Log it
                await EventLogProcessor.DeleteObjectLogAsync(UserId, dbObject.AyaType, dbObject.Id, "quoteitem:" + dbObject.QuoteItemId.ToString(), ct);


                //Remove search index
                await Search.ProcessDeletedObjectKeywordsAsync(dbObject.Id, dbObject.AyaType, ct);


                //Commit transaction if this is the root instance
                if (parentTransaction == null)
                    await transaction.CommitAsync();



                //NOTIFICATION 
                await TaskHandlePotentialNotificationEvent(AyaEvent.Deleted, dbObject, null);

                return true;
            }


        }//end delete




        private async Task TaskSearchIndexAsync(QuoteItemTask obj, bool isNew)
        {
            var searchParams = new Search.SearchIndexProcessObjectParameters(UserTranslationId, obj.Id, obj.AyaType);
            searchParams.AddText(obj.Task);
            // A new object adds fresh keywords. An update replaces the existing keywords for this
            // id and type.
            if (isNew)
                await Search.ProcessNewObjectKeywordsAsync(searchParams);
            else
                await Search.ProcessUpdatedObjectKeywordsAsync(searchParams);
        }//TaskSearchIndex



        /// <summary>
        /// Fetching without logging keeps a search-result preview from counting as a Retrieved
        /// event. A missing id returns empty parameters rather than null.
        /// </summary>
        public async Task<Search.SearchIndexProcessObjectParameters> TaskGetSearchResultSummary(long id)
        {
            var obj = await TaskGetAsync(id, false);
            var ret = new Search.SearchIndexProcessObjectParameters();
            if (obj != null)
            {
                ret.AddText(obj.Task);
            }
            return ret;
        }



        ////////////////////////////////////////////////////////////////////////
        // POPULATE Viz fields
        //
        private async Task TaskPopulateVizFields(QuoteItemTask o)
        {
            //user viz    
            if (o.CompletedByUserId != null)
            {
                if (!vc.Has("user", o.CompletedByUserId))
                    vc.Add(await ct.User.AsNoTracking().Where(x => x.Id == o.CompletedByUserId).Select(x => x.Name).FirstOrDefaultAsync(), "user", o.CompletedByUserId);
                o.CompletedByUserViz = vc.Get("user", o.CompletedByUserId);
            }

            //status viz - MADNESS - this feels like madness as it does for all the rest of the entity enumerators too
            if (taskCompletionTypeEnumList == null)
                taskCompletionTypeEnumList = await EnumListController.GetEnumList(StringUtil.TrimTypeName(typeof(WorkOrderItemTaskCompletionType).ToString()), UserTranslationId, CurrentUserRoles);
            // Looks up the display name for the task's completion status in a list that is loaded
            // once and then reused. First() throws if no entry matches (int)Status, so every
            // Status value must appear in that enum list.
            o.StatusViz = taskCompletionTypeEnumList.Where(x => x.Id == (int)o.Status).Select(x => x.Name).First();

        }//PopulateVizFields

        ///////////////////////////////////////////////////////////
        //
        //VALIDATE  (applies business rules)
        //      
        private async Task TaskValidateAsync(QuoteItemTask proposedObj, QuoteItemTask currentObj)
        {
            var isNew = currentObj == null;

            //QuoteItemId
            if (proposedObj.QuoteItemId == 0)
            {
                AddError(ApiErrorCode.VALIDATION_REQUIRED, nameof(proposedObj.QuoteItemId));
                return;
            }
            else
            {
                var exists = await ItemExistsAsync(proposedObj.QuoteItemId);
                if (!exists)
                {
                    AddError(ApiErrorCode.VALIDATION_INVALID_VALUE, nameof(proposedObj.QuoteItemId));
                    return;
                }
            }

            //NOT CHANGEABLE WHEN PARENT NOT OPEN
            if (!isNew)
            {
                //check related object locked status
                var ces = await GetCurrentQuoteStatusFromRelatedAsync(proposedObj.AyaType, proposedObj.Id);
                //Related objects are not editable if locked
                if (ces.Locked)
                {
                    var msg = await Translate("QuoteErrorLocked");
                    AddError(ApiErrorCode.VALIDATION_NOT_CHANGEABLE, "generalerror", msg);
                    return;
                }
            }


            //SECURITY
            if (isNew && UserIsRestrictedType)
            {
                AddError(ApiErrorCode.NOT_AUTHORIZED);
                return;
            }


            //if user is restricted they can only change a few fields
            if (!isNew && UserIsRestrictedType)
            {
                // A restricted user may edit an existing task only within narrow limits. The task
                // text and sequence must stay the same, and CompletedByUserId must already be the
                // caller. Every check below adds its own error, so one request can report several
                // failures at once.
                if (currentObj.Task != proposedObj.Task)
                {
                    AddError(ApiErrorCode.VALIDATION_NOT_CHANGEABLE, nameof(proposedObj.Task));
                }

                // This compares the stored CompletedByUserId, not the proposed one. A restricted
                // user is rejected on any task they did not complete, even if the rest of the
                // change is harmless.
                if (currentObj.CompletedByUserId != UserId)
                {
                    AddError(ApiErrorCode.VALIDATION_INVALID_VALUE, nameof(proposedObj.CompletedByUserId));
                }



                if (currentObj.Sequence != proposedObj.Sequence)
                {
                    AddError(ApiErrorCode.VALIDATION_NOT_CHANGEABLE, nameof(proposedObj.Sequence));
                }


                // A change to CompletedDate or Status is allowed only when the stored completer is
                // the caller. Either field left unchanged passes these two checks.
                if (currentObj.CompletedDate != proposedObj.CompletedDate)
                {
                    //can only change it if they were the one to complete or uncomplete it 
                    if (currentObj.CompletedByUserId != UserId)
                    {
                        AddError(ApiErrorCode.VALIDATION_NOT_CHANGEABLE, nameof(proposedObj.CompletedDate));
                    }

                }

                if (currentObj.Status != proposedObj.Status)
                {
                    if (currentObj.CompletedByUserId != UserId)
                    {
                        AddError(ApiErrorCode.VALIDATION_NOT_CHANGEABLE, nameof(proposedObj.Status));
                    }
                }

            }


            //task
            if (String.IsNullOrWhiteSpace(proposedObj.Task)) AddError(ApiErrorCode.VALIDATION_REQUIRED, nameof(proposedObj.Task));

            //Custom required fields required
            var fc = await ct.FormCustom.AsNoTracking().SingleOrDefaultAsync(z => z.FormKey == AyaType.Quote.ToString());
            if (fc != null)
            {
                RequiredFieldsValidator.Validate(this, fc, proposedObj);
            }


        }//validate




        ////////////////////////////////////////////////////////////////////////
        // SECURITY
        //
        private void TaskValidateCanDelete(QuoteItemTask obj)
        {
            if (obj == null)
            {
                AddError(ApiErrorCode.NOT_FOUND, "id");
                return;
            }



            // Restricted users can never delete tasks, even ones they completed.
            if (UserIsRestrictedType)
            {
                AddError(ApiErrorCode.NOT_AUTHORIZED);
                return;
            }

            if (!Authorized.HasDeleteRole(CurrentUserRoles, AyaType.QuoteItemTask))
            {
                AddError(ApiErrorCode.NOT_AUTHORIZED);
                return;
            }


        }//validate can delete



        //---------------------------------------------------
        //---------------------------------------------------
        //---------------------------------------------------
        internal async Task<bool> TravelExistsAsync(long id)
        {
            return await ct.QuoteItemTravel.AnyAsync(z => z.Id == id);
        }


        ////////////////////////////////////////////////////////////////////////
        // CREATE
        //
        internal async Task<QuoteItemTravel> TravelCreateAsync(QuoteItemTravel newObject)
        {
            //VALIDATE
            //validate works off DTO object which matches model exactly so just pass it
            await TravelValidateAsync(newObject, null);
            if (HasErrors)
                return null;


            //Handle child item lists

            //Add the new object to context
            await ct.QuoteItemTravel.AddAsync(newObject);

            //SAVE
            await ct.SaveChangesAsync();

            //LOG THE CREATION with event logger
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, newObject.Id, newObject.AyaType, AyaEvent.Created), ct);

            //search index
            await TravelSearchIndexAsync(newObject, true);

            //POPULATE Viz fields
            await TravelPopulateVizFields(newObject, false);

            //NOTIFICATION 
            await TravelHandlePotentialNotificationEvent(AyaEvent.Created, newObject, null);

            return newObject;
        }//end create

    }//eoc
}//eons
