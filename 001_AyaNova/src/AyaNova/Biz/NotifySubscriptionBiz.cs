/*
 * Creates, reads, updates and deletes a user's notification subscriptions. Create and update
 * normalize tags and then validate, and any recorded error makes them return null with nothing
 * saved. After a save, each write logs an event and updates the shared tag repository. Update and
 * delete load the stored row without logging a read. Delete runs inside a transaction, so attached
 * reviews and the subscription are removed together or not at all.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using AyaNova.Models;
using AyaNova.Util;
using Microsoft.AspNetCore.Http;
using AyaNova.Api.ControllerHelpers;

namespace AyaNova.Biz
{
	/// <summary>
	/// A user's subscription to a kind of notification event (delivered in app or by e-mail).
	/// Pending notify events and in-app notifications of a subscription cascade with it in the database.
	/// </summary>
	internal class NotifySubscriptionBiz : BizObject
	{
		internal NotifySubscriptionBiz(AyContext dbcontext, long currentUserId, long userTranslationId, AuthorizationRoles UserRoles)
		{
			ct = dbcontext;
			UserId = currentUserId;
			UserTranslationId = userTranslationId;
			CurrentUserRoles = UserRoles;
			BizType = AyaType.NotifySubscription;
		}

		/// <summary>
		/// Without an HTTP request, as for server-side work, the object acts as user 1 with the
		/// BizAdmin role and the server's default translation.
		/// </summary>
		internal static NotifySubscriptionBiz GetBiz(AyContext ct, HttpContext httpContext = null)
		{
			if (httpContext is not null)
				return new NotifySubscriptionBiz(ct, UserIdFromContext.Id(httpContext.Items),
												UserTranslationIdFromContext.Id(httpContext.Items),
												UserRolesFromContext.Roles(httpContext.Items));
			else
				return new NotifySubscriptionBiz(ct, 1, ServerBootConfig.AYANOVA_DEFAULT_TRANSLATION_ID, AuthorizationRoles.BizAdmin);
		}

		internal async Task<bool> ExistsAsync(long id)
		{
			return await ct.NotifySubscription.AnyAsync(z => z.Id == id);
		}

		internal async Task<NotifySubscription> CreateAsync(NotifySubscription newObject)
		{
			//a subscription belongs to the user making it unless another user is named
			if (newObject.UserId == 0)
				newObject.UserId = UserId;
			// Tags are normalized before validation and saving, so the stored row and the tag
			// repository both receive the same normalized list.
			newObject.Tags = TagBiz.NormalizeTags(newObject.Tags);
			await ValidateAsync(newObject);
			if (HasErrors)
				return null;
			await ct.NotifySubscription.AddAsync(newObject);
			await ct.SaveChangesAsync();
			await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, newObject.Id, BizType, AyaEvent.Created), ct);
			await TagBiz.ProcessUpdateTagsInRepositoryAsync(ct, newObject.Tags, null);
			return newObject;
		}

		internal async Task<NotifySubscription> GetAsync(long id, bool logTheGetEvent = true)
		{
			var ret = await ct.NotifySubscription.AsNoTracking().SingleOrDefaultAsync(z => z.Id == id);
			// A read is logged only when a row was found and the caller asks for it; internal
			// lookups pass false.
			if (logTheGetEvent && ret != null)
				await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, id, BizType, AyaEvent.Retrieved), ct);
			return ret;
		}

		internal async Task<NotifySubscription> PutAsync(NotifySubscription putObject)
		{
			var dbObject = await GetAsync(putObject.Id, false);
			if (dbObject == null)
			{
				AddError(ApiErrorCode.NOT_FOUND, "id");
				return null;
			}
			// The client's concurrency token must match the stored one, so an edit based on an
			// outdated copy is refused before any validation runs.
			if (dbObject.Concurrency != putObject.Concurrency)
			{
				AddError(ApiErrorCode.CONCURRENCY_CONFLICT);
				return null;
			}
			putObject.Tags = TagBiz.NormalizeTags(putObject.Tags);
			await ValidateAsync(putObject);
			if (HasErrors)
				return null;
			ct.Replace(dbObject, putObject);
			try
			{
				await ct.SaveChangesAsync();
			}
			catch (DbUpdateConcurrencyException)
			{
				// A concurrency exception during save is split by checking whether the row still
				// exists: if it is gone the error is NOT_FOUND, otherwise CONCURRENCY_CONFLICT.
				if (!await ExistsAsync(putObject.Id))
					AddError(ApiErrorCode.NOT_FOUND);
				else
					AddError(ApiErrorCode.CONCURRENCY_CONFLICT);
				return null;
			}
			await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, dbObject.Id, BizType, AyaEvent.Modified), ct);
			// Both the new and the stored tags are passed so the repository can account for tags
			// added and tags removed.
			await TagBiz.ProcessUpdateTagsInRepositoryAsync(ct, putObject.Tags, dbObject.Tags);
			return putObject;
		}

		internal async Task<bool> DeleteAsync(long id)
		{
			// Leaving the using block without CommitAsync disposes the transaction uncommitted,
			// which rolls back any reviews already deleted when a later step fails.
			using (IDbContextTransaction transaction = await ct.Database.BeginTransactionAsync())
			{
				var dbObject = await GetAsync(id, false);
				if (dbObject == null)
				{
					AddError(ApiErrorCode.NOT_FOUND);
					return false;
				}
				// Reviews attached to this subscription are deleted first, each through ReviewBiz
				// in the same transaction; the first one that fails stops the delete, and its
				// errors are wrapped in a CHILD_OBJECT_ERROR.
				var lstReview = await ct.Review.AsNoTracking().Where(x => x.AType == AyaType.NotifySubscription && x.ObjectId == id).Select(x => x.Id).ToListAsync();
				if (lstReview.Count > 0)
				{
					var bizReview = new ReviewBiz(ct, UserId, UserTranslationId, CurrentUserRoles);
					foreach (long ItemId in lstReview)
					{
						if (!await bizReview.DeleteAsync(ItemId, transaction))
						{
							AddError(ApiErrorCode.CHILD_OBJECT_ERROR, null, $"Review [{ItemId}]: {bizReview.GetErrorsAsString()}");
							return false;
						}
					}
				}
				ct.NotifySubscription.Remove(dbObject);
				await ct.SaveChangesAsync();
				//no name field: the event type names it in the log
				await EventLogProcessor.DeleteObjectLogAsync(UserId, BizType, dbObject.Id, dbObject.EventType.ToString(), ct);
				await TagBiz.ProcessDeleteTagsInRepositoryAsync(ct, dbObject.Tags);
				await transaction.CommitAsync();
				return true;
			}
		}

		private async Task ValidateAsync(NotifySubscription proposedObj)
		{
			// Each check records its error and carries on, so one call can report several problems
			// at once.
			if (!await ct.User.AnyAsync(z => z.Id == proposedObj.UserId))
				AddError(ApiErrorCode.VALIDATION_REQUIRED, "UserId");
			if (!Enum.IsDefined(proposedObj.EventType))
				AddError(ApiErrorCode.VALIDATION_INVALID_VALUE, "EventType");
			if (!Enum.IsDefined(proposedObj.DeliveryMethod))
				AddError(ApiErrorCode.VALIDATION_INVALID_VALUE, "DeliveryMethod");
			//e-mail delivery needs somewhere to send it
			if (proposedObj.DeliveryMethod == NotifyDeliveryMethod.SMTP && string.IsNullOrWhiteSpace(proposedObj.DeliveryAddress))
				AddError(ApiErrorCode.VALIDATION_REQUIRED, "DeliveryAddress");
		}
	}//eoc
}//eons
