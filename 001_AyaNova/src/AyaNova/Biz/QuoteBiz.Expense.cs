using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using AyaNova.Util;
using AyaNova.Models;
using System.Linq.Expressions;
namespace AyaNova.Biz
{


	internal partial class QuoteBiz : BizObject, IJobObject, ISearchAbleObject, IReportAbleObject, IExportAbleObject
	{

		async public Task<Search.SearchIndexProcessObjectParameters> ItemGetSearchResultSummary(long id)
		{
			// Returns an empty summary instead of null when the item does not exist.
			var obj = await ct.QuoteItem.AsNoTracking().SingleOrDefaultAsync(z => z.Id == id);//this is no tracking since it's just being rendered to the indexer so it won't be tracked
			var ret = new Search.SearchIndexProcessObjectParameters();
			if (obj != null)
			{

				ret.AddText(obj.Notes)
				.AddText(obj.TechNotes)
				.AddText(obj.Wiki)
				.AddText(obj.Tags)
				.AddCustomFields(obj.CustomFields);

			}
			return ret;
		}

		async Task ItemPopulateVizFields(QuoteItem o, bool populateForReporting)
		{


			if (o.WorkOrderItemStatusId != null)
			{
				// Name and color are cached together under one id; a cache hit on the name assumes
				// the color was added with it.
				string strTemp = vc.Get("woistatname", o.WorkOrderItemStatusId);
				if (strTemp == null)
				{
					// The status row is assumed to exist; if it is missing, dbObject is null and
					// the next line throws.
					var dbObject = await ct.WorkOrderItemStatus.AsNoTracking().FirstOrDefaultAsync(x => x.Id == o.WorkOrderItemStatusId);
					vc.Add(dbObject.Name, "woistatname", o.WorkOrderItemStatusId);
					vc.Add(dbObject.Color, "woistatcolor", o.WorkOrderItemStatusId);
					o.WorkOrderItemStatusNameViz = dbObject.Name;
					o.WorkOrderItemStatusColorViz = dbObject.Color;
				}
				else
				{
					o.WorkOrderItemStatusNameViz = strTemp;
					o.WorkOrderItemStatusColorViz = vc.Get("woistatcolor", o.WorkOrderItemStatusId);
				}
			}
			if (o.WorkOrderItemPriorityId != null)
			{
				string strTemp = vc.Get("woipriorityname", o.WorkOrderItemPriorityId);
				if (strTemp == null)
				{
					var dbObject = await ct.WorkOrderItemPriority.AsNoTracking().FirstOrDefaultAsync(x => x.Id == o.WorkOrderItemPriorityId);
					vc.Add(dbObject.Name, "woipriorityname", o.WorkOrderItemPriorityId);
					vc.Add(dbObject.Color, "woiprioritycolor", o.WorkOrderItemPriorityId);
					o.WorkOrderItemPriorityNameViz = dbObject.Name;
					o.WorkOrderItemPriorityColorViz = dbObject.Color;
				}
				else
				{
					o.WorkOrderItemPriorityNameViz = strTemp;
					o.WorkOrderItemPriorityColorViz = vc.Get("woiprioritycolor", o.WorkOrderItemPriorityId);
				}
			}

			//Populate child objects for fileneme label creation

			foreach (QuoteItemExpense exp in o.Expenses)
				await ExpensePopulateVizFields(exp);

			foreach (QuoteItemLabor lab in o.Labors)
				await LaborPopulateVizFields(lab);

			foreach (QuoteItemLoan lon in o.Loans)
				await LoanPopulateVizFields(lon);

			foreach (QuoteItemOutsideService ser in o.OutsideServices)
				await OutsideServicePopulateVizFields(ser);

			foreach (QuoteItemPart par in o.Parts)
				await PartPopulateVizFields(par);

			foreach (QuoteItemScheduledUser sch in o.ScheduledUsers)
				await ScheduledUserPopulateVizFields(sch);

			foreach (QuoteItemTask tas in o.Tasks)
				await TaskPopulateVizFields(tas);

			foreach (QuoteItemTravel tra in o.Travels)
				await TravelPopulateVizFields(tra);

			// Only units take the reporting flag; the other child types fill the same fields
			// either way.
			foreach (QuoteItemUnit uni in o.Units)
				await UnitPopulateVizFields(uni, populateForReporting);

		}


		private async Task ItemValidateAsync(QuoteItem proposedObj, QuoteItem currentObj)
		{

			var isNew = currentObj == null;
			//CHECK REQUIRED FIELDS
			if (proposedObj.QuoteId == 0)
			{
				AddError(ApiErrorCode.VALIDATION_REQUIRED, "QuoteId");
			}
			else
			{
				if (!await QuoteExistsAsync(proposedObj.QuoteId))
				{
					AddError(ApiErrorCode.VALIDATION_INVALID_VALUE, "QuoteId");
				}
			}

			//check restricted tech permissions
			if (isNew && UserIsRestrictedType)
			{
				AddError(ApiErrorCode.NOT_AUTHORIZED, "generalerror");
				return;
			}


			//Only consider status constraints for items that are not new as no previous status to consider
			if (!isNew)
			{
				var currentStatus = await GetCurrentQuoteStatusFromRelatedAsync(proposedObj.AyaType, proposedObj.Id);
				if (currentStatus.Locked)
				{
					var strLockedError = await Translate("QuoteErrorLocked");
					AddError(ApiErrorCode.VALIDATION_NOT_CHANGEABLE, "generalerror", strLockedError);
					return;
				}
			}


			if (String.IsNullOrWhiteSpace(proposedObj.Notes))
			{
				AddError(ApiErrorCode.VALIDATION_INVALID_VALUE, "Notes");
			}


			//Check required custom fields
			var iform = await ct.FormCustom.AsNoTracking().SingleOrDefaultAsync(z => z.FormKey == AyaType.Quote.ToString());
			//If there's an active custom form, validate against it's required settings
			if (iform != null)
			{
				//Validate required fields
				RequiredFieldsValidator.Validate(this, iform, proposedObj);
				//Validate custom fields
				CustomFieldsValidator.Validate(this, iform, proposedObj.CustomFields, "WorkOrderItemCustom");
			}

		}


		private void ItemValidateCanDelete(QuoteItem obj)
		{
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
			if (!AyaNova.Api.ControllerHelpers.Authorized.HasDeleteRole(CurrentUserRoles, AyaType.QuoteItem))
			{
				AddError(ApiErrorCode.NOT_AUTHORIZED, "generalerror");
				return;
			}
		}

		public async Task ItemHandlePotentialNotificationEvent(AyaEvent ayaEvent, ICoreBizObjectModel proposedObj, ICoreBizObjectModel currentObj = null)
		{
#if AY_OUT // foreign notification API; QuoteBiz.Notification HandlePotentialNotificationEvent serves
			await Notify.ProcessEventForNotifications(ayaEvent, AyaType.QuoteItem, proposedObj, currentObj);
#else
			await HandlePotentialNotificationEvent(ayaEvent, proposedObj, currentObj);
#endif
		}








		//
		//QUOTE EXPENSE
		//


		//
		//ISearchAbleObject 
		//
		internal async Task<bool> ExpenseExistsAsync(long id)
		{
			return await ct.QuoteItemExpense.AnyAsync(z => z.Id == id);
		}



		//
		// CORE EXPENSE COMMANDS
		//

		/// <summary>
		/// CREATE
		/// </summary>
		/// <param name="newObject"></param>
		/// <returns></returns>
		internal async Task<QuoteItemExpense> ExpenseCreateAsync(QuoteItemExpense newObject)
		{
			await ExpenseValidateAsync(newObject, null);
			if (HasErrors)
				return null;

			await ct.QuoteItemExpense.AddAsync(newObject);
			await ct.SaveChangesAsync();

			//Event Log
			await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, newObject.Id, newObject.AyaType, AyaEvent.Created), ct);
			//Search index
			await ExpenseSearchIndexAsync(newObject, true);
			//Viz fields
			await ExpensePopulateVizFields(newObject);
			//notification
			await ExpenseHandlePotentialNotificationEvent(AyaEvent.Created, newObject);
			return newObject;
		}



		/// <summary>
		/// GET
		/// If tech restricted then returns null if they don't own the object.
		/// </summary> 
		/// <returns></returns>
		internal async Task<QuoteItemExpense> ExpenseGetAsync(long id, bool logTheGetEvent = true)
		{
			//SUBCONTRACTOR RESTRICTED USERS SHOULD NOT BE ABLE TO DO THIS!
			if (UserIsSubContractorFull || UserIsSubContractorRestricted)
				return null;

			var ret = await ct.QuoteItemExpense.AsNoTracking().SingleOrDefaultAsync(z => z.Id == id);
			// Tech-restricted users only see expenses whose UserId is their own; another user's
			// record yields null plus a NOT_AUTHORIZED error, so callers treating null as "not
			// found" will also record NOT_FOUND on top of it.
			if (UserIsTechRestricted && ret != null && ret.UserId != UserId)
			{
				AddError(ApiErrorCode.NOT_AUTHORIZED, "generalerror");
				return null;
			}

			if (logTheGetEvent && ret != null)
				await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, id, ret.AyaType, AyaEvent.Retrieved), ct);
			return ret;
		}



		/// <summary>
		/// PUT
		/// 
		/// </summary>
		/// <param name="putObject"></param>
		/// <returns></returns>
		internal async Task<QuoteItemExpense> ExpensePutAsync(QuoteItemExpense putObject)
		{
			//Note: as this is within same biz object and code base for full and restricted exact same code works for both
			//there are no deviations like customer service portal which has different side menus that then call the biz methods when acting on work orders

			//ExpenseGetAsync checks, returns null if not exists or if user is restricted above and this object doesn't belong to them
			var dbObject = await ExpenseGetAsync(putObject.Id, false);
			if (dbObject == null)
			{
				AddError(ApiErrorCode.NOT_FOUND, "id");
				return null;
			}

			//Check the rowversion/concurrency token matches, if not then this record has been updated since fetched by requestor and must be fetched again before another attempt to update it
			if (dbObject.Concurrency != putObject.Concurrency)
			{
				AddError(ApiErrorCode.CONCURRENCY_CONFLICT, "generalerror");
				return null;
			}

			await ExpenseValidateAsync(putObject, dbObject);
			if (HasErrors)
				return null;

			//Passes validation, so get and update the db object
			ct.Replace(dbObject, putObject);

			try
			{
				await ct.SaveChangesAsync();
			}
			catch (Microsoft.EntityFrameworkCore.DbUpdateConcurrencyException)
			{
				// A concurrency failure on save means either the row was deleted meanwhile or it
				// changed again; the existence check tells the two apart for the error code.
				if (!await ExpenseExistsAsync(putObject.Id))
				{
					AddError(ApiErrorCode.NOT_FOUND, "generalerror");
				}
				else
				{
					AddError(ApiErrorCode.CONCURRENCY_CONFLICT, "generalerror");
				}
				return null;
			}

			//Event Log
			await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, putObject.Id, putObject.AyaType, AyaEvent.Modified), ct);
			//Search index
			await ExpenseSearchIndexAsync(putObject, false);
			//Viz fields
			await ExpensePopulateVizFields(putObject);
			//notification
			await ExpenseHandlePotentialNotificationEvent(AyaEvent.Modified, putObject, dbObject);
			return putObject;
		}


		/// <summary>
		/// Delete, if transaction is null then one is created, otherwise the passed one is used
		/// </summary>
		/// <param name="id">of object to delete</param>
		/// <param name="parentTransaction">When part of another delete operation a transaction is already in progress</param>
		/// <returns>true on success</returns>
		internal async Task<bool> ExpenseDeleteAsync(long id, IDbContextTransaction parentTransaction = null)
		{
			//this is becomes part of a delete transaction, either it's started there or passed in here as a transaction
			await using var ownTransaction = parentTransaction == null ? await ct.Database.BeginTransactionAsync() : null;
			var transaction = parentTransaction ?? ownTransaction;

			//ExpenseGetAsync checks, returns null if not exists or if user is restricted above and this object doesn't belong to them
			var dbObject = await ExpenseGetAsync(id, false);

			// When this fails, a transaction this method began itself is left neither committed
			// nor rolled back here; a caller-supplied transaction stays owned by the caller.
			ExpenseValidateCanDelete(dbObject);
			if (HasErrors)
			{
				//No need to rollback transaction its not started yet
				return false;
			}

			//DELETE OBJECT not dependent on anything else
			ct.QuoteItemExpense.Remove(dbObject);
			//SAVE IT ALL TO DB
			await ct.SaveChangesAsync();

			//Event Log
			await EventLogProcessor.DeleteObjectLogAsync(UserId, dbObject.AyaType, dbObject.Id, "quoteitem:" + dbObject.QuoteItemId, ct);
			//search index
			await Search.ProcessDeletedObjectKeywordsAsync(dbObject.Id, dbObject.AyaType, ct);

			//Commit the transaction if we started and we are done with it
			if (parentTransaction == null)
				await transaction.CommitAsync();

			//notification (if warranted)
			await ExpenseHandlePotentialNotificationEvent(AyaEvent.Deleted, dbObject);
			return true;
		}




		/// <summary>
		/// Create/Update to the search index
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="isNew"></param>
		/// <returns></returns>
		private async Task ExpenseSearchIndexAsync(QuoteItemExpense obj, bool isNew)
		{
			// The translation id tells the indexer which language rules to apply to the keywords.
			Search.SearchIndexProcessObjectParameters o = new Search.SearchIndexProcessObjectParameters(UserTranslationId, obj.Id, obj.AyaType);
			o.AddText(obj.Name)
				.AddText(obj.Description);
			// New objects add keywords; existing ones replace their old keyword set.
			if (isNew)
				await Search.ProcessNewObjectKeywordsAsync(o);
			else
				await Search.ProcessUpdatedObjectKeywordsAsync(o);
		}

		async public Task<Search.SearchIndexProcessObjectParameters> ExpenseGetSearchResultSummary(long id)
		{
			// This goes through ExpenseGetAsync without logging, so restricted users get an empty
			// summary for expenses they cannot read.
			var obj = await ExpenseGetAsync(id, false);
			var ret = new Search.SearchIndexProcessObjectParameters();
			if (obj != null)
			{

				ret.AddText(obj.Description)
				.AddText(obj.Name);

			}
			return ret;
		}







		private async Task ExpensePopulateVizFields(QuoteItemExpense o, bool calculateTotalsOnly = false)
		{
			//These are semi-permanent
			//Get the user name
			if (!calculateTotalsOnly)
			{
				if (o.UserId != null)
				{
					// A user name that is not found is still cached, as null, so it is not looked
					// up again.
					if (!vc.Has("user", o.UserId))
					{
						vc.Add(await ct.User.AsNoTracking().Where(x => x.Id == o.UserId).Select(x => x.Name).FirstOrDefaultAsync(), "user", o.UserId);
					}
					o.UserViz = vc.Get("user", o.UserId);
				}
			}



			TaxCode tax = null;
			//Set viz fields from tax
			if (o.ChargeTaxCodeId != null)
			{
				// Tax codes go in the object cache keyed by id, so many lines with the same code
				// need one database read per request.
				if (!oc.Has("tax", o.ChargeTaxCodeId))
				{
					tax = await ct.TaxCode.AsNoTracking().FirstOrDefaultAsync(z => z.Id == o.ChargeTaxCodeId);
					oc.Add(tax, "tax", o.ChargeTaxCodeId);
				}
				else
				{
					tax = (TaxCode)oc.Get("tax", o.ChargeTaxCodeId);
				}
			}

			if (tax != null)
				o.TaxCodeViz = tax.Name;
			//calc totals
			if (o.ChargeToCustomer)
			{
				o.TaxAViz = 0;
				o.TaxBViz = 0;

				if (tax != null)
				{

					if (tax.TaxAPct != 0)
						o.TaxAViz = MoneyUtil.Round(o.ChargeAmount * (tax.TaxAPct / 100));
					//taxb calc
					if (tax.TaxBPct != 0)
					{
						if (tax.TaxOnTax)
							o.TaxBViz = MoneyUtil.Round((o.ChargeAmount + o.TaxAViz) * (tax.TaxBPct / 100));
						else
							o.TaxBViz = MoneyUtil.Round(o.ChargeAmount * (tax.TaxBPct / 100));
					}
					o.LineTotalViz = o.ChargeAmount + o.TaxAViz + o.TaxBViz;
				}
				else
				{
					// With no tax code, the total adds the recorded TaxPaid instead of computed
					// taxes, and TaxAViz and TaxBViz stay zero.
					o.LineTotalViz = o.ChargeAmount + o.TaxPaid;
				}
			}
		}




		private async Task ExpenseValidateAsync(QuoteItemExpense proposedObj, QuoteItemExpense currentObj)
		{
			var isNew = currentObj == null;

			//CHECK RESTRICTED OBJECT USER PERMISSIONS
			if (UserIsSubContractorFull || UserIsSubContractorRestricted)
			{
				AddError(ApiErrorCode.NOT_AUTHORIZED, "generalerror");
				return;//BAIL, INVALID
			}

			if (UserIsRestrictedType)
			{
				// A restricted user may only create or edit an expense assigned to themselves, and
				// on edit the stored record must already be theirs, so ownership cannot be moved
				// to or taken from another user.
				if (proposedObj.UserId == UserId && (isNew || currentObj.UserId == UserId))
				{
					//OK TO DO
				}
				else
				{
					AddError(ApiErrorCode.NOT_AUTHORIZED, "generalerror");
					return;//BAIL, INVALID
				}
			}

			// Later lookups depend on a real parent id, so a zero id stops validation here.
			if (proposedObj.QuoteItemId == 0)
			{
				AddError(ApiErrorCode.VALIDATION_REQUIRED, "QuoteItemId");
				return;//BAIL, INVALID
			}

			//CHECK BIZ LOGIC

			if (!await ItemExistsAsync(proposedObj.QuoteItemId))
			{
				AddError(ApiErrorCode.VALIDATION_INVALID_VALUE, "QuoteItemId");
				return;//BAIL, INVALID
			}


			//Only consider status constraints for items that are not new as no current status to consider
			if (!isNew)
			{
				//status constraint check
				var currentStatus = await GetCurrentQuoteStatusFromRelatedAsync(proposedObj.AyaType, proposedObj.Id);
				if (currentStatus.Locked)
				{
					var strLockedError = await Translate("QuoteErrorLocked");
					AddError(ApiErrorCode.VALIDATION_NOT_CHANGEABLE, "generalerror", strLockedError);
					return;
				}
			}



			//Additional validation for techRestricted
			if (!isNew && UserIsTechRestricted)
			{
				// Tech-restricted users may edit an existing expense, but every money field must
				// match the stored values exactly or each differing field gets its own error.
				if (currentObj.ChargeAmount != proposedObj.ChargeAmount)
					AddError(ApiErrorCode.VALIDATION_NOT_CHANGEABLE, "ChargeAmount");
				if (currentObj.ChargeTaxCodeId != proposedObj.ChargeTaxCodeId)
					AddError(ApiErrorCode.VALIDATION_NOT_CHANGEABLE, "ChargeTaxCodeId");
				if (currentObj.ReimburseUser != proposedObj.ReimburseUser)
					AddError(ApiErrorCode.VALIDATION_NOT_CHANGEABLE, "ReimburseUser");
				if (currentObj.ChargeToCustomer != proposedObj.ChargeToCustomer)
					AddError(ApiErrorCode.VALIDATION_NOT_CHANGEABLE, "ChargeToCustomer");
			}

			//Additional validation for new techRestricted 
			if (isNew && UserIsTechRestricted)
			{
				// New expenses from tech-restricted users must carry no charge, tax code,
				// reimbursement or customer charge; these are left for a fuller role to set later.
				if (proposedObj.ChargeAmount != 0)
					AddError(ApiErrorCode.VALIDATION_NOT_CHANGEABLE, "ChargeAmount");
				if (proposedObj.ChargeTaxCodeId != null)
					AddError(ApiErrorCode.VALIDATION_NOT_CHANGEABLE, "ChargeTaxCodeId");
				if (proposedObj.ReimburseUser)
					AddError(ApiErrorCode.VALIDATION_NOT_CHANGEABLE, "ReimburseUser");
				if (proposedObj.ChargeToCustomer)
					AddError(ApiErrorCode.VALIDATION_NOT_CHANGEABLE, "ChargeToCustomer");
			}




			//Check required custom fields
			var iform = await ct.FormCustom.AsNoTracking().SingleOrDefaultAsync(z => z.FormKey == AyaType.Quote.ToString());
			//If there's an active custom form, validate against it's required settings
			if (iform != null)
			{
				RequiredFieldsValidator.Validate(this, iform, proposedObj);
			}
		}

		private void ExpenseValidateCanDelete(QuoteItemExpense obj)
		{
			//CHECK RESTRICTED OBJECT USER PERMISSIONS
			if (UserIsSubContractorFull || UserIsSubContractorRestricted)
			{
				AddError(ApiErrorCode.NOT_AUTHORIZED, "generalerror");
				return;//BAIL, INVALID
			}

			if (obj == null)
			{
				AddError(ApiErrorCode.NOT_FOUND, "id");
				return;
			}

			if (UserIsTechRestricted && obj.UserId != UserId)
			{
				AddError(ApiErrorCode.NOT_AUTHORIZED, "generalerror");
				return;
			}

			//User must have delete permission for the type of object filespec is for (permission means rights to delete all objects of that type)
			//(not just objects they have rights to edit, they can have other delete rule than full )
			if (!AyaNova.Api.ControllerHelpers.Authorized.HasDeleteRole(CurrentUserRoles, AyaType.QuoteItemExpense))
			{
				AddError(ApiErrorCode.NOT_AUTHORIZED, "generalerror");
				return;
			}

		}


		/// <summary>
		/// Handle event notification
		/// </summary>
		/// <param name="ayaEvent"></param>
		/// <param name="proposedObj"></param>
		/// <param name="currentObj"></param>
		/// <returns></returns>
		public async Task ExpenseHandlePotentialNotificationEvent(AyaEvent ayaEvent, ICoreBizObjectModel proposedObj, ICoreBizObjectModel currentObj = null)
		{
#if AY_OUT // foreign notification API; QuoteBiz.Notification HandlePotentialNotificationEvent serves
			await Notify.ProcessEventForNotifications(ayaEvent, AyaType.QuoteItemExpense, proposedObj, currentObj);
#else
			await HandlePotentialNotificationEvent(ayaEvent, proposedObj, currentObj);
#endif
		}



		//
		//QUOTE LABOR
		//


		//
		//ISearchAbleObject 
		//
		internal async Task<bool> LaborExistsAsync(long id)
		{
			return await ct.QuoteItemLabor.AnyAsync(z => z.Id == id);
		}



		//
		// CORE LABOR COMMANDS
		//

		/// <summary>
		/// CREATE
		/// </summary>
		/// <param name="newObject"></param>
		/// <returns></returns>
		internal async Task<QuoteItemLabor> LaborCreateAsync(QuoteItemLabor newObject)
		{
			await LaborValidateAsync(newObject, null);
			if (HasErrors)
				return null;

			await ct.QuoteItemLabor.AddAsync(newObject);
			await ct.SaveChangesAsync();

			//Event Log
			await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, newObject.Id, newObject.AyaType, AyaEvent.Created), ct);
			//Search index
			await LaborSearchIndexAsync(newObject, true);
			//Viz fields
			await LaborPopulateVizFields(newObject);
			//notification
			await LaborHandlePotentialNotificationEvent(AyaEvent.Created, newObject);
			return newObject;
		}



		/// <summary>
		/// GET
		/// If tech restricted then returns null if they don't own the object.
		/// </summary> 
		/// <returns></returns>
		internal async Task<QuoteItemLabor> LaborGetAsync(long id, bool logTheGetEvent = true)
		{
			var ret = await ct.QuoteItemLabor.AsNoTracking().SingleOrDefaultAsync(z => z.Id == id);
			// Unlike expenses, labor ownership applies to every restricted type, not just
			// tech-restricted, and subcontractors are not refused outright here.
			if (UserIsRestrictedType && ret != null && ret.UserId != UserId)
			{
				AddError(ApiErrorCode.NOT_AUTHORIZED, "generalerror");
				return null;
			}

			if (logTheGetEvent && ret != null)
				await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, id, ret.AyaType, AyaEvent.Retrieved), ct);
			return ret;
		}



		/// <summary>
		/// PUT
		/// 
		/// </summary>
		/// <param name="putObject"></param>
		/// <returns></returns>
		internal async Task<QuoteItemLabor> LaborPutAsync(QuoteItemLabor putObject)
		{
			//Note: as this is within same biz object and code base for full and restricted exact same code works for both
			//there are no deviations like customer service portal which has different side menus that then call the biz methods when acting on work orders

			//LaborGetAsync checks, returns null if not exists or if user is restricted above and this object doesn't belong to them
			var dbObject = await LaborGetAsync(putObject.Id, false);
			if (dbObject == null)
			{
				AddError(ApiErrorCode.NOT_FOUND, "id");
				return null;
			}

			//Check the rowversion/concurrency token matches, if not then this record has been updated since fetched by requestor and must be fetched again before another attempt to update it
			if (dbObject.Concurrency != putObject.Concurrency)
			{
				AddError(ApiErrorCode.CONCURRENCY_CONFLICT, "generalerror");
				return null;
			}

			await LaborValidateAsync(putObject, dbObject);
			if (HasErrors)
				return null;

			//Passes validation, so get and update the db object
			ct.Replace(dbObject, putObject);

			try
			{
				await ct.SaveChangesAsync();
			}
			catch (Microsoft.EntityFrameworkCore.DbUpdateConcurrencyException)
			{
				if (!await LaborExistsAsync(putObject.Id))
				{
					AddError(ApiErrorCode.NOT_FOUND, "generalerror");
				}
				else
				{
					AddError(ApiErrorCode.CONCURRENCY_CONFLICT, "generalerror");
				}
				return null;
			}

			//Event Log
			await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, dbObject.Id, putObject.AyaType, AyaEvent.Modified), ct);
			//Search index
			await LaborSearchIndexAsync(putObject, false);
			//Viz fields
			await LaborPopulateVizFields(putObject);
			//notification
			await LaborHandlePotentialNotificationEvent(AyaEvent.Modified, putObject, dbObject);
			return putObject;
		}


		/// <summary>
		/// Delete, if transaction is null then one is created, otherwise the passed one is used
		/// </summary>
		/// <param name="id">of object to delete</param>
		/// <param name="parentTransaction">When part of another delete operation a transaction is already in progress</param>
		/// <returns>true on success</returns>
		internal async Task<bool> LaborDeleteAsync(long id, IDbContextTransaction parentTransaction = null)
		{
			//this is becomes part of a delete transaction, either it's started there or passed in here as a transaction
			await using var ownTransaction = parentTransaction == null ? await ct.Database.BeginTransactionAsync() : null;
			var transaction = parentTransaction ?? ownTransaction;

			//LaborGetAsync checks, returns null if not exists or if user is restricted above and this object doesn't belong to them
			var dbObject = await LaborGetAsync(id, false);

			LaborValidateCanDelete(dbObject);
			if (HasErrors)
			{
				//No need to rollback transaction its not started yet
				return false;
			}

			//DELETE OBJECT not dependent on anything else
			ct.QuoteItemLabor.Remove(dbObject);
			//SAVE IT ALL TO DB
			await ct.SaveChangesAsync();

			//Event Log
			await EventLogProcessor.DeleteObjectLogAsync(UserId, dbObject.AyaType, dbObject.Id, "quoteitem:" + dbObject.QuoteItemId, ct);
			//search index
			await Search.ProcessDeletedObjectKeywordsAsync(dbObject.Id, dbObject.AyaType, ct);



			//Commit the transaction if we started and we are done with it
			if (parentTransaction == null)
				await transaction.CommitAsync();

			//notification (if warranted)
			await LaborHandlePotentialNotificationEvent(AyaEvent.Deleted, dbObject);
			return true;
		}




	}
}
