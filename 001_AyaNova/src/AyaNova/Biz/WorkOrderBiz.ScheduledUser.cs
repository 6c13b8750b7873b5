using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Models;
using AyaNova.Util;
using AyaNova.Biz;
using Microsoft.EntityFrameworkCore.Storage;
using AyaNova.DataList;
namespace AyaNova.Biz
{
    internal partial class WorkOrderBiz : BizObject, IJobObject, ISearchAbleObject, IReportAbleObject, IExportAbleObject
    {

        // 888b     d888 8888888b.        d8888 8888888b.
        // 8888b   d8888 888   Y88b      d88888 888   Y88b
        // 88888b.d88888 888    888     d88P888 888    888
        // 888Y88888P888 888   d88P    d88P 888 888   d88P
        // 888 Y888P 888 8888888P"    d88P  888 8888888P"
        // 888  Y8P  888 888         d88P   888 888 T88b
        // 888   "   888 888        d8888888888 888  T88b
        // 888       888 888       d88P     888 888   T88b
        //  WORK ORDER ITEM PART REQUEST
        // All types should have the event logging handlers RIGHT AFTER each corresponding crud action, simplest and cleanest and means the caller doesn't have to remember anything
        // Only exception is GetNewObject if that's made an override that returns a child object.
        //
        // NO NESTED TRANSACTIONS! (max concurrent transactions == 1)
        //
        // https://docs.microsoft.com/en-us/ef/core/saving/transactions
        // https://docs.microsoft.com/en-us/ef/core/querying/raw-sql
        //
        // CALLER IS RESPONSIBLE FOR CHECKING ERRORS RETURNED!!!
        //


        //PART REQUEST
        private async Task PartRequestValidateAsync(WorkOrderItemPartRequest proposedObj, WorkOrderItemPartRequest currentObj)
        {
            //required fields
            bool isNew = currentObj == null;


            //RULES:
            //1. ENSURE target object exists
            if (UserIsRestrictedType)
            {
                // Restricted users may not create, change or delete part requests at all.
                AddError(ApiErrorCode.NOT_AUTHORIZED, "generalerror");
                return;
            }
            if (proposedObj.WorkOrderItemId == 0)
            {
                AddError(ApiErrorCode.VALIDATION_REQUIRED, "WorkOrderItemId");
                return; //no point in continuing, que the rest of the validations
            }
            bool woitemExists = await ItemExistsAsync(proposedObj.WorkOrderItemId);
            if (!woitemExists)
            {
                AddError(ApiErrorCode.VALIDATION_INVALID_VALUE, "WorkOrderItemId");
                return; //no point in continuing, que the rest of the validations                
            }

            //can't be modified if wo is locked
            if (!isNew)
            {
                var currentWorkOrderStatus = await GetCurrentWorkOrderStatusFromRelatedAsync(proposedObj.AyaType, proposedObj.Id);
                if (currentWorkOrderStatus.Locked)
                {
                    var lockstring = await Translate("WorkOrderErrorLocked");
                    AddError(ApiErrorCode.VALIDATION_NOT_CHANGEABLE, "generalerror", lockstring);
                    return; //no point in continuing, the que is useless
                }
            }


            //2. > part exists
            if (!await BizObjectExistsInDatabase.ExistsAsync(AyaType.Part, proposedObj.PartId, ct))
            {
                AddError(ApiErrorCode.NOT_FOUND, "PartId");
                return; //no point in continuing, que the rest of the validations                                                       
            }

            //3. Part request qty cannot be negative
            if (proposedObj.Quantity < 0)
            {
                AddError(ApiErrorCode.VALIDATION_INVALID_VALUE, "Quantity");
            }


            //If PO item id is null it cannot have received, all it can 
            //have is ordered and thus show in Part Needed report
            if (!proposedObj.PurchaseOrderItemId.HasValue && proposedObj.Received != 0)
            {
                proposedObj.Received = 0;
            }


            // Custom required-field rules are read from the work order form, since part requests
            // are edited inside it; with no custom form nothing extra is required.
            var woCustomForm = await ct.FormCustom.AsNoTracking().SingleOrDefaultAsync(z => z.FormKey == AyaType.WorkOrder.ToString());
            if (woCustomForm != null)
            {
                //Required fields in custom fields
                RequiredFieldsValidator.Validate(this, woCustomForm, proposedObj);
            }

        }

        private void PartRequestValidateCanDelete(WorkOrderItemPartRequest obj)
        {
            // Here the restricted check comes before the null check, so restricted users get not
            // authorized even for an id that does not exist.
            if (UserIsRestrictedType)
            {
                AddError(ApiErrorCode.NOT_AUTHORIZED, "generalerror");
                return;
            }
            if (obj == null)
            {
                AddError(ApiErrorCode.NOT_FOUND, "id");
                return;
            }

            //Authorized to delete?
            if (!Authorized.HasDeleteRole(CurrentUserRoles, AyaType.WorkOrderItemPartRequest))
            {
                AddError(ApiErrorCode.NOT_AUTHORIZED, "generalerror");
                return;
            }
        }


        public async Task PartRequestHandlePotentialNotificationEvent(AyaEvent ayaEvent, ICoreBizObjectModel proposedObj, ICoreBizObjectModel currentObj = null)
        {
            //MUST USE COPY OF OBJECT SUBMITTED AS IT MAY HAVE OTHER PROCESSING DONE TO IT
            string serializedObjectData = AyaNova.Util.JsonUtil.SerializeObject(proposedObj);
            // The type name comes from the object itself, while ayaType below is fixed to the part
            // request type.
            string aType = proposedObj.AyaType.ToString();

            // Events are queued on a channel and dispatched elsewhere, so this call returns once
            // the item is written, not when notifications are sent.
            await ServerBootConfig.AYANOVA_EVENT_DISPATCH_CHANNEL.Writer.WriteAsync(
            new ServerEventDispatchItem
            {
                ayaEvent = ayaEvent,
                jsonObject = serializedObjectData,
                objectType = aType,
                ayaType = AyaType.WorkOrderItemPartRequest,
                TranslationId = UserTranslationId,
                objectId = proposedObj.Id,
                UserId = UserId
            }
            );
        }




        // 888b     d888 8888888b.      .d8888b.   .d8888b.  888      888     888 8888888b.  888      8888888888  .d8888b.
        // 8888b   d8888 888   Y88b    d88P  Y88b d88P  Y88b 888      888     888 888   Y88b 888      888        d88P  Y88b
        // 88888b.d88888 888    888    Y88b.      888    888 888      888     888 888    888 888      888        Y88b.
        // 888Y88888P888 888   d88P     "Y888b.   888        888      888     888 888   d88P 888      8888888     "Y888b.
        // 888 Y888P 888 8888888P"         "Y88b. 888        888      888     888 8888888P"  888      888            "Y88b.
        // 888  Y8P  888 888                 "888 888    888 888      888     888 888        888      888              "888
        // 888   "   888 888           Y88b  d88P Y88b  d88P 888      Y88b. .d88P 888        888      888        Y88b  d88P
        // 888       888 888            "Y8888P"   "Y8888P"  8888888888  "Y88888P"  888        88888888 8888888888  "Y8888P"
        //  WORK ORDER ITEM SCHEDULED USER SERVICE
        // All types should have the event logging handlers RIGHT AFTER each corresponding crud action, simplest and cleanest and means the caller doesn't have to remember anything
        // Only exception is GetNewObject if that's made an override to fillout the user
        //
        // NO NESTED TRANSACTIONS! (max concurrent transactions == 1)
        //
        // https://docs.microsoft.com/en-us/ef/core/saving/transactions
        // https://docs.microsoft.com/en-us/ef/core/querying/raw-sql
        //
        // CALLER IS RESPONSIBLE FOR CHECKING ERRORS RETURNED!!!
        //



        internal async Task<bool> ScheduledUserExistsAsync(long id)
        {
            return await ct.WorkOrderItemScheduledUser.AnyAsync(z => z.Id == id);
        }



        internal async Task<WorkOrderItemScheduledUser> ScheduledUserCreateAsync(WorkOrderItemScheduledUser newObject)
        {
            //Validate
            await ScheduledUserValidateAsync(newObject, null);
            if (HasErrors)
                return null;





            //Save it
            await ct.WorkOrderItemScheduledUser.AddAsync(newObject);
            // Saved first so the database assigns the Id that the event log entry below records.
            await ct.SaveChangesAsync();
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, newObject.Id, newObject.AyaType, AyaEvent.Created), ct);


            ///Fill in Viz fields
            await ScheduledUserPopulateVizFields(newObject);
            //push any relevant signalR messages
            await ScheduledUserHandlePotentialNotificationEvent(AyaEvent.Created, newObject);

            return newObject;
        }



        internal async Task<WorkOrderItemScheduledUser> ScheduledUserGetAsync(long id, bool logTheGetEvent = true)
        {
            var ret = await ct.WorkOrderItemScheduledUser.AsNoTracking().SingleOrDefaultAsync(z => z.Id == id);

            //If user is restricted then verify that it's for them, if not, simulate not found
            if (UserIsRestrictedType)
            {
                // A restricted user asking for another user's booking gets null, the same answer
                // as a missing id, so the record's existence is not revealed.
                if (ret != null && ret.UserId != UserId)
                    return null;
            }

            // Nothing is logged when the row is missing or hidden from a restricted user.
            if (logTheGetEvent && ret != null) await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, id, ret.AyaType, AyaEvent.Retrieved), ct);

            return ret;
        }




        internal async Task<WorkOrderItemScheduledUser> ScheduledUserPutAsync(WorkOrderItemScheduledUser putObject)
        {
            //get current object
            var dbObject = await ScheduledUserGetAsync(putObject.Id, false);
            // Null here also covers a restricted user's attempt on someone else's booking.
            if (dbObject == null)
            {
                AddError(ApiErrorCode.NOT_FOUND, "id");
                return null;
            }

            //Concurrency check
            if (dbObject.Concurrency != putObject.Concurrency)
            {
                AddError(ApiErrorCode.CONCURRENCY_CONFLICT, "generalerror");
                return null;
            }

            //Validate
            await ScheduledUserValidateAsync(putObject, dbObject);
            if (HasErrors)
                return null;


            //Copy the changes over to the DB row and save
            ct.Replace(dbObject, putObject);

            try
            {
                await ct.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                //Check for deleted vs concurrency issue
                if (!await ScheduledUserExistsAsync(putObject.Id))
                {
                    //deleted
                    AddError(ApiErrorCode.NOT_FOUND, "generalerror");
                }
                else
                {
                    //concurrency issue
                    AddError(ApiErrorCode.CONCURRENCY_CONFLICT, "generalerror");
                }
                return null;
            }

            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, dbObject.Id, putObject.AyaType, AyaEvent.Modified), ct);




            //fill in Viz fields    
            await ScheduledUserPopulateVizFields(putObject);

            //push any relevant signalR messages           
            await ScheduledUserHandlePotentialNotificationEvent(AyaEvent.Modified, putObject, dbObject);
            return putObject;
        }


        //PUTNEW
        ///<summary>Update a service with new start and end time and or a user id (as from drag and drop scheduling or map drag and drop scheduling)</summary>
        //Object cannot be modified if its state is locked or it's readOnly
        //when return value is true, next the calling function should fetch this object for whatever it's doing (usually returning a 201 response for the client)
        internal async Task<bool> ScheduledUserPutNewScheduleTimeAsync(ScheduleItemAdjustParams p)
        {
            // Loaded with tracking, unlike ScheduledUserGetAsync, so the property changes below
            // are picked up by SaveChanges.
            var dbObject = await ct.WorkOrderItemScheduledUser.SingleOrDefaultAsync(z => z.Id == p.Id);
            if (dbObject == null)
            {
                AddError(ApiErrorCode.NOT_FOUND, "id");
                return false;
            }

            // The row as it was read, for the checks that compare the new times with the old.
            var currentObj = (WorkOrderItemScheduledUser)ct.Entry(dbObject).OriginalValues.ToObject();

            // The tracked row is changed in place before validating, so SaveChanges writes these
            // three fields together and the caller must not save the context if errors are
            // returned.
            dbObject.StartDate = p.Start;
            dbObject.StopDate = p.End;
            dbObject.UserId = p.UserId;


            //Validate
            await ScheduledUserValidateAsync(dbObject, currentObj);
            if (HasErrors)
                return false;



            try
            {
                await ct.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                //Check for deleted vs concurrency issue
                if (!await ScheduledUserExistsAsync(dbObject.Id))
                {
                    //deleted
                    AddError(ApiErrorCode.NOT_FOUND, "generalerror");
                }
                else
                {
                    //concurrency issue, shouldn't fire hopefully
                    AddError(ApiErrorCode.CONCURRENCY_CONFLICT, "generalerror");
                }
                return false;
            }

            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, dbObject.Id, dbObject.AyaType, AyaEvent.Modified), ct);

            //fill in Viz fields
            await ScheduledUserPopulateVizFields(dbObject);


            //push any relevant signalR messages
            await ScheduledUserHandlePotentialNotificationEvent(AyaEvent.Modified, dbObject, dbObject);

            return true;

        }


        //
        internal async Task<bool> ScheduledUserDeleteAsync(long id, IDbContextTransaction parentTransaction = null)
        {

            // A caller that already holds a transaction passes it in and commits it; only a
            // transaction begun here is committed here, since nested transactions are not used.
            await using var ownTransaction = parentTransaction == null ? await ct.Database.BeginTransactionAsync() : null;
            var transaction = parentTransaction ?? ownTransaction;

            //get current object (includes tracking)
            var dbObject = await ScheduledUserGetAsync(id, false);
            ScheduledUserValidateCanDelete(dbObject);
            if (HasErrors)
                return false;


            //delete the scheduled user
            ct.WorkOrderItemScheduledUser.Remove(dbObject);
            await ct.SaveChangesAsync();
            // The "woitem:" text carries the parent work order item id into the deletion log
            // entry.
            await EventLogProcessor.DeleteObjectLogAsync(UserId, dbObject.AyaType, dbObject.Id, "woitem:" + dbObject.WorkOrderItemId.ToString(), ct);


            //Remove any SearchIndex references            
            await Search.ProcessDeletedObjectKeywordsAsync(dbObject.Id, dbObject.AyaType, ct);

            //Done, finalize the transaction
            if (parentTransaction == null)
                await transaction.CommitAsync();

            //push any relevant signalR messages
            await ScheduledUserHandlePotentialNotificationEvent(AyaEvent.Deleted, dbObject);

            return true;
        }

        /// <summary>
        /// Return schedule info for a WorkOrderItemScheduledUser item
        /// </summary>
        /// <remarks>
        ///     Data returned:
        ///     
        ///     //WO
        ///     Serial                      (long)
        ///     CustomerViz                 (string)
        ///     Notes                       (string) WO notes
        ///     WoStatusViz                 (string)
        ///     WoStatusColor               (string)
        ///     WoStatusComplete            (bool)
        ///     WoStatusLocked              (bool)        
        ///     WoItem.Notes                (string)
        ///     WoItem.TechNotes            (string)
        ///     WoItem.StatusViz            (string)
        ///     WoItem.PriorityViz          (string)
        ///     WoItem.ScheduledUsers[0].UserViz
        ///     WoItem.ScheduledUsers[0].StartDate
        ///     WoItem.ScheduledUsers[0].StopDate
        ///     WoItem.ScheduledUsers[0].Qty
        ///     WoItem.ScheduledUsers[0].Rate
        ///     WO.Tags 
        ///     WoItem.Tags

        /// </remarks>
        /// <param name="id">id of the scheduled user item</param>
        /// <param name="logTheGetEvent">true to log the event</param>
        /// <returns>A custom object with work order info</returns>
        internal async Task<object> ScheduledUserGetScheduleInfoViewAsync(long id, bool logTheGetEvent = true)
        {
            //Wrap full or part work order
            WorkOrder wo = await WorkOrderGetPartialAsync(AyaType.WorkOrderItemScheduledUser, id, false, true);


            //SECURITY first check if user is restricted and if so then return null for anything other than their records
            if (UserIsRestrictedType)
            {
                // The partial work order is built around this one booking, so item 0 and scheduled
                // user 0 are the requested record.
                if (wo.Items[0].ScheduledUsers[0].UserId != UserId)
                    return null;
            }


            //Populate this from the latest state if there is one
            string statusViz = string.Empty;
            string statusColor = string.Empty;
            bool statusCompleted = false;
            bool statusLocked = false;
            bool hasOneState = false;

            // The last entry of States is taken as the current status; with no states, the empty
            // and false defaults are returned and hasOneState stays false.
            if (wo.States.Count > 0)
            {
                var state = wo.States[wo.States.Count - 1];
                hasOneState = true;
                statusViz = state.NameViz;
                statusColor = state.ColorViz;
                statusCompleted = state.CompletedViz;
                statusLocked = state.LockedViz;
            }



            //return it as an anonymous object
            return new
            {
                //WO
                wo.Serial,
                wo.CustomerViz,
                wo.Notes,

                hasOneState,
                woStatusViz = statusViz,
                woStatusColor = statusColor,
                woStatusComplete = statusCompleted,
                woStatusLocked = statusLocked,

                //WOITEM
                woItemNotes = wo.Items[0].Notes,
                woItemTechNotes = wo.Items[0].TechNotes,
                woItemStatusViz = wo.Items[0].WorkOrderItemStatusNameViz,
                woItemStatusColor = wo.Items[0].WorkOrderItemStatusColorViz,
                woItemPriorityViz = wo.Items[0].WorkOrderItemPriorityNameViz,
                woItemPriorityColor = wo.Items[0].WorkOrderItemPriorityColorViz,

                //WOItemScheduledUser
                schedUserViz = wo.Items[0].ScheduledUsers[0].UserViz,
                schedUserStart = wo.Items[0].ScheduledUsers[0].StartDate,
                schedUserStop = wo.Items[0].ScheduledUsers[0].StopDate,
                schedUserQty = wo.Items[0].ScheduledUsers[0].EstimatedQuantity,
                schedUserRate = wo.Items[0].ScheduledUsers[0].ServiceRateViz,

                //TAGS
                woTags = wo.Tags,
                woItemTags = wo.Items[0].Tags


            };
        }




        private async Task ScheduledUserPopulateVizFields(WorkOrderItemScheduledUser o)
        {

            if (o.UserId.HasValue)
            {
                // Names are cached by type and id in vc, so repeated lookups of the same user or
                // rate hit the database once per request.
                if (!vc.Has("user", o.UserId))
                    vc.Add(await ct.User.AsNoTracking().Where(x => x.Id == o.UserId).Select(x => x.Name).FirstOrDefaultAsync(), "user", o.UserId);
                o.UserViz = vc.Get("user", o.UserId);
            }

            if (o.ServiceRateId.HasValue)
            {
                if (!vc.Has("servicerate", o.ServiceRateId))
                    vc.Add(await ct.ServiceRate.AsNoTracking().Where(x => x.Id == o.ServiceRateId).Select(x => x.Name).FirstOrDefaultAsync(), "servicerate", o.ServiceRateId);
                o.ServiceRateViz = vc.Get("servicerate", o.ServiceRateId);
            }


        }


        private async Task ScheduledUserValidateAsync(WorkOrderItemScheduledUser proposedObj, WorkOrderItemScheduledUser currentObj)
        {
            bool isNew = currentObj == null;


            //RULES:
            //1. ENSURE parent object exists
            if (proposedObj.WorkOrderItemId == 0)
            {
                AddError(ApiErrorCode.VALIDATION_REQUIRED, "WorkOrderItemId");
                return; //no point in continuing, que the rest of the validations
            }
            bool parentExists = await ItemExistsAsync(proposedObj.WorkOrderItemId);
            if (!parentExists)
            {
                AddError(ApiErrorCode.VALIDATION_INVALID_VALUE, "WorkOrderItemId");
                return; //no point in continuing, que the rest of the validations                
            }

            //restricted users can't change scheduled users
            if (UserIsRestrictedType)
            {
                AddError(ApiErrorCode.NOT_AUTHORIZED, "generalerror");
                return; //no point in continuing, the que is useless            
            }

            //can't be modified if wo is locked
            if (!isNew)
            {
                var currentWorkOrderStatus = await GetCurrentWorkOrderStatusFromRelatedAsync(proposedObj.AyaType, proposedObj.Id);
                if (currentWorkOrderStatus.Locked)
                {
                    var lockstring = await Translate("WorkOrderErrorLocked");
                    AddError(ApiErrorCode.VALIDATION_NOT_CHANGEABLE, "generalerror", lockstring);
                    return; //no point in continuing, the que is useless
                }
            }


            //start and stop can both be null or both have a value, anything else is invalid             
            if (proposedObj.StartDate == null && proposedObj.StopDate != null)
            {
                AddError(ApiErrorCode.VALIDATION_REQUIRED, "StopDate");
            }
            if (proposedObj.StartDate != null && proposedObj.StopDate == null)
            {
                AddError(ApiErrorCode.VALIDATION_REQUIRED, "StopDate");
            }

            //condition 3, start after stop                
            if (proposedObj.StartDate != null && proposedObj.StopDate != null && proposedObj.StartDate > proposedObj.StopDate)
            {
                AddError(ApiErrorCode.VALIDATION_STARTDATE_AFTER_ENDDATE, "StartDate");
            }

            //Check for conflicts unless overridden
            //only if not pm generated
            //also, only check if new or if new date or user values were submitted (don't want to error if they haven't changed)
            if (!ServerGlobalBizSettings.Cache.AllowScheduleConflicts && !proposedObj.IsPMGenerated)
                if (proposedObj.UserId != null && proposedObj.StartDate != null && proposedObj.StopDate != null)
                    if (isNew || proposedObj.StartDate != currentObj.StartDate || proposedObj.StopDate != currentObj.StopDate || proposedObj.UserId != currentObj.UserId)
                    {
                        //check for conflict
                        // If Start event A1 and event or finish date A2 are both before Start event B1 or after finish date B2.
                        //  ^--A1--A2^ ^--B1--B2^ ^--A1--X--A2-^  ^--B1--X--B2-^ ^--A1-X---B2---A2^ ^--B1-X---A2---B2^ ^-B1-X^ ^-X-A2^  ^--A1-B1-B2--A2^  ^--B1-A1-A2--B2^   
                        //  Does not overlap                     OVERLAPS                                               ENCAPSULATED                       ENCAPSULATED
                        // so to throw an error we say: if neither of the above statements are true then they do overlap

                        //NOTE:  THIS IS ONLY FOR SCHEDULEDUSER OBJECTS AS THE REST OF THE SERVICE IS PART OF THE WORK ORDER          
                        bool scheduleConflict = await ct.WorkOrderItemScheduledUser.AnyAsync(x =>
                                                x.Id != proposedObj.Id &&
                                                x.UserId == proposedObj.UserId &&
                                                x.StartDate <= proposedObj.StopDate && proposedObj.StartDate <= x.StopDate
                            );

                        if (scheduleConflict)
                        {
                            // The same message is attached to both date fields so each one is
                            // flagged in the form.
                            var msg = await Translate("ScheduleConflict");
                            AddError(ApiErrorCode.VALIDATION_FAILED, "StartDate", msg);
                            var msg2 = await Translate("ScheduleConflict");
                            AddError(ApiErrorCode.VALIDATION_FAILED, "StopDate", msg2);
                        }
                    }


            //Check form validations if any
            var woCustomForm = await ct.FormCustom.AsNoTracking().SingleOrDefaultAsync(z => z.FormKey == AyaType.WorkOrder.ToString());
            if (woCustomForm != null)
            {
                //Required fields in custom fields
                RequiredFieldsValidator.Validate(this, woCustomForm, proposedObj);
            }


        }

        private void ScheduledUserValidateCanDelete(WorkOrderItemScheduledUser obj)
        {
            // The null check comes first, so a missing or hidden record reports not found rather
            // than not authorized.
            if (obj == null)
            {
                AddError(ApiErrorCode.NOT_FOUND, "id");
                return;
            }

            if (UserIsRestrictedType)
            {
                AddError(ApiErrorCode.NOT_AUTHORIZED, "generalerror");
                return;
            }

            //Authorized to delete?
            if (!Authorized.HasDeleteRole(CurrentUserRoles, AyaType.WorkOrderItemScheduledUser))
            {
                AddError(ApiErrorCode.NOT_AUTHORIZED, "generalerror");
                return;
            }
        }


        public async Task ScheduledUserHandlePotentialNotificationEvent(AyaEvent ayaEvent, ICoreBizObjectModel proposedObj, ICoreBizObjectModel currentObj = null)
        {
            //MUST USE COPY OF OBJECT SUBMITTED AS IT MAY HAVE OTHER PROCESSING DONE TO IT
            string serializedObjectData = AyaNova.Util.JsonUtil.SerializeObject(proposedObj);
            string aType = proposedObj.AyaType.ToString();

            // Events are queued on a channel and dispatched elsewhere, so this call returns once
            // the item is written, not when notifications are sent.
            await ServerBootConfig.AYANOVA_EVENT_DISPATCH_CHANNEL.Writer.WriteAsync(
            new ServerEventDispatchItem
            {
                ayaEvent = ayaEvent,
                jsonObject = serializedObjectData,
                objectType = aType,
                ayaType = AyaType.WorkOrderItemScheduledUser,
                TranslationId = UserTranslationId,
                objectId = proposedObj.Id,
                UserId = UserId
            }
            );
        }




        // 888               d8888 888888b.   .d88888b.  8888888b.   .d8888b.  8888888b.  8888888888        d8b
        // 888              d88888 888  "88b d88P" "Y88b 888  "Y88b d88P  Y88b 888   Y88b 888               Y8P
        // 888             d88P888 888  .88P 888     888 888    888 888    888 888    888 888
        // 888            d88P 888 8888888K. 888     888 888   d88P 888    888 888   d88P 8888888           888
        // 888           d88P  888 888   "Y8b 888     888 8888888P"  888    888 8888888P"  888        888    888
        // 888          d88P   888 888    888 888     888 888        888    888 888 T88b   888        Y8P.   888
        // 888         d8888888888 888   d88P Y88b. .d88P 888        Y88b  d88P 888  T88b  888         "Y888888
        // 88888888   d88P     888 8888888P"   "Y88888P"  888         "Y8888P"  888   T88b 8888888888       "888
        //  WORKORDER ITEM LABOR TASKS
        // All types should have the event logging handlers RIGHT AFTER each corresponding crud action, simplest and cleanest and means the caller doesn't have to remember anything
        // Only exception is GetNewObject if that's made an override to fillout the user
        //
        // NO NESTED TRANSACTIONS! (max concurrent transactions == 1)
        //
        // https://docs.microsoft.com/en-us/ef/core/saving/transactions
        // https://docs.microsoft.com/en-us/ef/core/querying/raw-sql
        //
        // CALLER IS RESPONSIBLE FOR CHECKING ERRORS RETURNED!!!
        //



        internal async Task<bool> TaskExistsAsync(long id)
        {
            return await ct.WorkOrderItemTask.AnyAsync(z => z.Id == id);
        }



        internal async Task<WorkOrderItemTask> TaskCreateAsync(WorkOrderItemTask newObject)
        {
            //Validate
            await TaskValidateAsync(newObject, null);
            if (HasErrors)
                return null;






            //Save it
            await ct.WorkOrderItemTask.AddAsync(newObject);
            // Saved first so the database assigns the Id used by the event log entry and search
            // index below.
            await ct.SaveChangesAsync();
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, newObject.Id, newObject.AyaType, AyaEvent.Created), ct);

            //Search Indexing IF APPLICABLE
            await TaskSearchIndexAsync(newObject, true);

            ///Fill in Viz fields
            await TaskPopulateVizFields(newObject);
            //push any relevant signalR messages
            await TaskHandlePotentialNotificationEvent(AyaEvent.Created, newObject);

            return newObject;
        }




        internal async Task<WorkOrderItemTask> TaskGetAsync(long id, bool logTheGetEvent = true)
        {
            var ret = await ct.WorkOrderItemTask.AsNoTracking().SingleOrDefaultAsync(z => z.Id == id);

            if (logTheGetEvent && ret != null) await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, id, ret.AyaType, AyaEvent.Retrieved), ct);

            return ret;
        }




        internal async Task<WorkOrderItemTask> TaskPutAsync(WorkOrderItemTask putObject)
        {
            //get current object
            var dbObject = await TaskGetAsync(putObject.Id, false);
            if (dbObject == null)
            {
                AddError(ApiErrorCode.NOT_FOUND, "id");
                return null;
            }

            //Concurrency check
            if (dbObject.Concurrency != putObject.Concurrency)
            {
                AddError(ApiErrorCode.CONCURRENCY_CONFLICT, "generalerror");
                return null;
            }





            //Validate
            await TaskValidateAsync(putObject, dbObject);
            if (HasErrors)
                return null;



            //Copy the changes over to the DB row and save
            ct.Replace(dbObject, putObject);

            try
            {
                await ct.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                //Check for deleted vs concurrency issue
                if (!await TaskExistsAsync(putObject.Id))
                {
                    //deleted
                    AddError(ApiErrorCode.NOT_FOUND, "generalerror");
                }
                else
                {
                    //concurrency issue
                    AddError(ApiErrorCode.CONCURRENCY_CONFLICT, "generalerror");
                }
                return null;
            }

            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, dbObject.Id, putObject.AyaType, AyaEvent.Modified), ct);

            // Search text is refreshed from the saved task, replacing the keywords stored when the
            // task was created.
            await TaskSearchIndexAsync(putObject, false);

            //fill in Viz fields    
            await TaskPopulateVizFields(putObject);

            //push any relevant signalR messages           
            await TaskHandlePotentialNotificationEvent(AyaEvent.Modified, putObject, dbObject);
            return putObject;
        }


        //
        internal async Task<bool> TaskDeleteAsync(long id, IDbContextTransaction parentTransaction = null)
        {

            // A caller that already holds a transaction passes it in and commits it; only a
            // transaction begun here is committed here.
            await using var ownTransaction = parentTransaction == null ? await ct.Database.BeginTransactionAsync() : null;
            var transaction = parentTransaction ?? ownTransaction;

            //get current object (includes tracking)
            var dbObject = await TaskGetAsync(id, false);
            TaskValidateCanDelete(dbObject);
            if (HasErrors)
                return false;


            //delete the task
            ct.WorkOrderItemTask.Remove(dbObject);
            await ct.SaveChangesAsync();
            // The "woitem:" text carries the parent work order item id into the deletion log
            // entry.
            await EventLogProcessor.DeleteObjectLogAsync(UserId, dbObject.AyaType, dbObject.Id, "woitem:" + dbObject.WorkOrderItemId.ToString(), ct);


            //Remove any SearchIndex references            
            await Search.ProcessDeletedObjectKeywordsAsync(dbObject.Id, dbObject.AyaType, ct);

            //Done, finalize the transaction
            if (parentTransaction == null)
                await transaction.CommitAsync();

            //push any relevant signalR messages
            await TaskHandlePotentialNotificationEvent(AyaEvent.Deleted, dbObject);

            return true;
        }

        //
        // SearchIndex processing
        //       
        private async Task TaskSearchIndexAsync(WorkOrderItemTask obj, bool isNew)
        {
            // Only the Task text is indexed, under the current user's translation.
            var searchParms = new Search.SearchIndexProcessObjectParameters(UserTranslationId, obj.Id, obj.AyaType);
            searchParms.AddText(obj.Task);

            if (isNew)
                await Search.ProcessNewObjectKeywordsAsync(searchParms);
            else
                await Search.ProcessUpdatedObjectKeywordsAsync(searchParms);
        }


        public async Task<Search.SearchIndexProcessObjectParameters> TaskGetSearchResultSummary(long id)
        {
            var obj = await TaskGetAsync(id, false);
            var ret = new Search.SearchIndexProcessObjectParameters();
            // A missing id yields empty parameters rather than null.
            if (obj != null)
            {
                ret.AddText(obj.Task);
            }
            return ret;
        }


        private async Task TaskPopulateVizFields(WorkOrderItemTask o)
        {

            if (o.CompletedByUserId != null)
            {
                // Names are cached by type and id in vc, so repeated lookups of the same user hit
                // the database once per request.
                if (!vc.Has("user", o.CompletedByUserId))
                    vc.Add(await ct.User.AsNoTracking().Where(x => x.Id == o.CompletedByUserId).Select(x => x.Name).FirstOrDefaultAsync(), "user", o.CompletedByUserId);
                o.CompletedByUserViz = vc.Get("user", o.CompletedByUserId);
            }

            // The translated completion type list is fetched once and kept in the field for later
            // calls on this instance.
            if (taskCompletionTypeEnumList == null)
            {
                taskCompletionTypeEnumList = await Api.Controllers.EnumListController.GetEnumList(StringUtil.TrimTypeName(typeof(WorkOrderItemTaskCompletionType).ToString()), UserTranslationId, CurrentUserRoles);
            }

            // First throws if the task's Status has no matching entry in the translated list.
            o.StatusViz = taskCompletionTypeEnumList.Where(x => x.Id == (int)o.Status).Select(x => x.Name).First();

        }


    }//eoc
}//eons
