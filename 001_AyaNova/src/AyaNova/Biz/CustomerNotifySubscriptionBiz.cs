/*
 * Manages customer notification subscriptions: validated create, read, update and delete, keeping
 * two tag sets, Tags and CustomerTags, in step with the tag repository. Create and update
 * normalize both tag sets, validate, save, log the event and then update the repository. Delete
 * runs in a transaction and first removes any Review rows attached to the subscription through
 * ReviewBiz, so that a failed child delete leaves nothing committed.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using AyaNova.Models;
using AyaNova.Util;
using Microsoft.AspNetCore.Http;
using AyaNova.Api.ControllerHelpers;

namespace AyaNova.Biz
{
	/// <summary>
	/// Errors build up on the inherited error list; a null or false return means the caller should
	/// read them.
	/// </summary>
	internal class CustomerNotifySubscriptionBiz : BizObject
	{
		internal CustomerNotifySubscriptionBiz(AyContext dbcontext, long currentUserId, long userTranslationId, AuthorizationRoles UserRoles)
		{
			ct = dbcontext;
			UserId = currentUserId;
			UserTranslationId = userTranslationId;
			CurrentUserRoles = UserRoles;
			BizType = AyaType.CustomerNotifySubscription;
		}

		/// <summary>
		/// Without an HttpContext, falls back to user id 1, the default translation and BizAdmin
		/// roles.
		/// </summary>
		internal static CustomerNotifySubscriptionBiz GetBiz(AyContext ct, HttpContext httpContext = null)
		{
			if (httpContext is not null)
				return new CustomerNotifySubscriptionBiz(ct, UserIdFromContext.Id(httpContext.Items),
												UserTranslationIdFromContext.Id(httpContext.Items),
												UserRolesFromContext.Roles(httpContext.Items));
			else
				return new CustomerNotifySubscriptionBiz(ct, 1, ServerBootConfig.AYANOVA_DEFAULT_TRANSLATION_ID, AuthorizationRoles.BizAdmin);
		}

		internal async Task<bool> ExistsAsync(long id)
		{
			return await ct.CustomerNotifySubscription.AnyAsync(z => z.Id == id);
		}
		/// <summary>
		/// Validation runs before anything is written; any recorded error returns null without
		/// saving.
		/// </summary>
		internal async Task<CustomerNotifySubscription> CreateAsync(CustomerNotifySubscription newObject)
		{
			ValidateAsync(newObject);
			if (HasErrors)
				return null;
			//TAGS
			newObject.Tags = TagBiz.NormalizeTags(newObject.Tags);
			newObject.CustomerTags = TagBiz.NormalizeTags(newObject.CustomerTags);
			await ct.CustomerNotifySubscription.AddAsync(newObject);
			await ct.SaveChangesAsync();
			await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, newObject.Id, BizType, AyaEvent.Created), ct);

			await TagBiz.ProcessUpdateTagsInRepositoryAsync(ct, newObject.Tags, null); //TAGS
			// Each tag set is registered separately, with no old tags since the subscription is
			// new.
			await TagBiz.ProcessUpdateTagsInRepositoryAsync(ct, newObject.CustomerTags, null); //TAGS
			return newObject;
		}

		internal async Task<CustomerNotifySubscription> GetAsync(long id, bool logTheGetEvent = true)
		{
			var ret = await ct.CustomerNotifySubscription.AsNoTracking().SingleOrDefaultAsync(m => m.Id == id);

			if (logTheGetEvent && ret != null)
				await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, id, BizType, AyaEvent.Retrieved), ct);
			return ret;
		}
		/// <summary>
		/// Returns null with NOT_FOUND, CONCURRENCY_CONFLICT or validation errors recorded. The
		/// caller must supply the Concurrency token it last read.
		/// </summary>
		internal async Task<CustomerNotifySubscription> PutAsync(CustomerNotifySubscription putObject)
		{
			var dbObject = await GetAsync(putObject.Id, false);
			if (dbObject == null)
			{
				AddError(ApiErrorCode.NOT_FOUND, "id");
				return null;
			}
			//check passed concurrency token against token from database
			if (dbObject.Concurrency != putObject.Concurrency)
			{
				AddError(ApiErrorCode.CONCURRENCY_CONFLICT);
				return null;
			}

			//TAGS
			putObject.CustomerTags = TagBiz.NormalizeTags(putObject.CustomerTags);
			// Both tag sets are normalized before validation and saving.
			putObject.Tags = TagBiz.NormalizeTags(putObject.Tags);

			//VALIDATION
			ValidateAsync(putObject);
			if (HasErrors)
				return null;

			//Everything ok, proceed
			ct.Replace(dbObject, putObject);

			if (HasErrors)
				return null;
			try
			{
				await ct.SaveChangesAsync();
			}
			catch (DbUpdateConcurrencyException)
			{
				//Someone else beat us to it
				var exists = await ExistsAsync(putObject.Id);
				// Re-checks existence after a save-time conflict so that a deleted row reports
				// NOT_FOUND.
				if (!exists)
					AddError(ApiErrorCode.NOT_FOUND);
				else
					AddError(ApiErrorCode.CONCURRENCY_CONFLICT);
				return null;
			}
			//handle event log
			await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, dbObject.Id, BizType, AyaEvent.Modified), ct);

			await TagBiz.ProcessUpdateTagsInRepositoryAsync(ct, putObject.Tags, dbObject.Tags); //TAGS
			// Old and new values are passed for each tag set so the repository can track both
			// additions and removals.
			await TagBiz.ProcessUpdateTagsInRepositoryAsync(ct, putObject.CustomerTags, dbObject.CustomerTags); //TAGS
			return putObject;
		}//eo update
		/// <summary>
		/// Any early return leaves the transaction uncommitted, so it is rolled back when the using
		/// block disposes it.
		/// </summary>
		internal async Task<bool> DeleteAsync(long id)
		{
			using (IDbContextTransaction transaction = await ct.Database.BeginTransactionAsync())
			{
				var dbObject = await GetAsync(id, false); //Not using logging because later log delete
				if (dbObject == null)
				{
					AddError(ApiErrorCode.NOT_FOUND);
					return false;
				}

				//VALIDATION
				//check for use in parent biz
				if (HasErrors) return false;

				//DELETE CHILD OBJECTS - NOTE: self referencing tables won't cascade, need to do them manually

				//DELETE REVIEW OBJECTS FOR THIS TYPE
				var lstReview = await ct.Review.AsNoTracking().Where(x => x.AType == AyaType.CustomerNotifySubscription && x.ObjectId == id).Select(x => x.Id).ToListAsync();
				if (lstReview.Count() > 0)
				{
					ReviewBiz bizReview = new ReviewBiz(ct, UserId, UserTranslationId, CurrentUserRoles);
					foreach (long ItemId in lstReview)
					{
						// Reviews are deleted inside this method's transaction; the first failure
						// records a CHILD_OBJECT_ERROR naming the review id and stops the delete.
						var bizResult = await bizReview.DeleteAsync(ItemId, transaction);
						if (!bizResult)
						{
							AddError(ApiErrorCode.CHILD_OBJECT_ERROR, null, $"Review [{ItemId}]: {bizReview.GetErrorsAsString()}");
							return false;
						}
					}
				}


				ct.CustomerNotifySubscription.Remove(dbObject);
				await ct.SaveChangesAsync();
				// The event log entry is named by the subscription's EventType.
				await EventLogProcessor.DeleteObjectLogAsync(UserId, BizType, dbObject.Id, dbObject.EventType.ToString(), ct);
				await TagBiz.ProcessDeleteTagsInRepositoryAsync(ct, dbObject.Tags); //TAGS
				await TagBiz.ProcessDeleteTagsInRepositoryAsync(ct, dbObject.CustomerTags); //TAGS
				await transaction.CommitAsync();
				return true;
			}
		}
		//eo delete


		private void ValidateAsync(CustomerNotifySubscription proposedObj)
		{
			//HANDLE REQUIRED FIELDS
			if (String.IsNullOrWhiteSpace(proposedObj.CurrencyName))
				AddError(ApiErrorCode.VALIDATION_REQUIRED, "CurrencyName");
			// Every check runs, so all missing fields are reported together. Whitespace-only text
			// counts as missing, and a TranslationId of 0 counts as unset.
			if (String.IsNullOrWhiteSpace(proposedObj.LanguageOverride))
				AddError(ApiErrorCode.VALIDATION_REQUIRED, "LanguageOverride");
			if (String.IsNullOrWhiteSpace(proposedObj.TimeZoneOverride))
				AddError(ApiErrorCode.VALIDATION_REQUIRED, "TimeZoneOverride");
			if (proposedObj.TranslationId == 0)
				AddError(ApiErrorCode.VALIDATION_REQUIRED, "TranslationId");
		}//eof validate
	}//eoc
}//eons
