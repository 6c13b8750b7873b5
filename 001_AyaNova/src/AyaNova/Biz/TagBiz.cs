using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AyaNova.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;

namespace AyaNova.Biz
{
	internal class TagBiz : BizObject
	{
		#region constructor
		internal TagBiz(AyContext dbcontext, long currentUserId, long userTranslationId, AuthorizationRoles UserRoles)
		{
			ct = dbcontext;
			UserId = currentUserId;
			UserTranslationId = userTranslationId;
			CurrentUserRoles = UserRoles;
			BizType = AyaType.NoType;
		}
		#endregion

		internal static TagBiz GetBiz(AyContext ct, Microsoft.AspNetCore.Http.HttpContext httpContext = null)
		{
			if (httpContext != null)
			{
				return new TagBiz(ct,
					  Api.ControllerHelpers.UserIdFromContext.Id(httpContext.Items),
					  Api.ControllerHelpers.UserTranslationIdFromContext.Id(httpContext.Items),
					  Api.ControllerHelpers.UserRolesFromContext.Roles(httpContext.Items));
			}
			// Without a request, work runs as user id 1 with the BizAdmin role and the default
			// translation.
			return new TagBiz(ct, 1,
			 Util.ServerBootConfig.AYANOVA_DEFAULT_TRANSLATION_ID,
			  AuthorizationRoles.BizAdmin);
		}

		#region static utilities

		//normalize a list of tags
		public static List<string> NormalizeTags(List<string> inTags)
		{
			if (inTags == null || inTags.Count == 0)
				return inTags;
			List<string> NormalizedTags = new List<string>();
			foreach (string t in inTags)
			{
				string nt = NormalizeTag(t);
				if (!string.IsNullOrEmpty(nt))
					NormalizedTags.Add(nt);
			}
			NormalizedTags.Sort();
			// Sorting before Distinct makes the result ordered and free of duplicates, so labels
			// that differ only in case or spacing collapse to one, e.g. "Big  Truck" and "big
			// truck" both become "big-truck".
			return NormalizedTags.Distinct().ToList();
		}

		//normalize a single tag
		public static string NormalizeTag(string inObj)
		{
			if (string.IsNullOrWhiteSpace(inObj)) return null;
			// Lowercasing uses the current culture, so the same input can normalize differently
			// under different server cultures.
			inObj = inObj.ToLower(System.Globalization.CultureInfo.CurrentCulture);
			// Example: " Red  Van " becomes "-red--van-", then the dash run collapses to
			// "-red-van-", and the trim leaves "red-van".
			inObj = inObj.Replace(" ", "-");
			inObj = System.Text.RegularExpressions.Regex.Replace(inObj, "-+", "-");
			inObj = inObj.Trim('-');
			inObj = Util.StringUtil.MaxLength(inObj, 255);
			return inObj;
		}

		//Process deletion of tags from actual repository 
		public static async Task ProcessDeleteTagsInRepositoryAsync(AyContext ct, List<string> deleteTags)
		{
			//Are there removed tags to process?
			if (deleteTags.Count == 0)
				return;

			//Dereference tags (remove or lower refcount)
			var currentTags = await ct.Tag.Where(x => deleteTags.Contains(x.Name)).ToListAsync();
			foreach (var tag in deleteTags)
			{
				var TagRecord = currentTags.FirstOrDefault(x => x.Name == tag);
				if (TagRecord != null)
				{
					// A count of 1 or less means this record held the last reference, so the row
					// is removed rather than left at zero.
					if (TagRecord.RefCount < 2)
					{
						ct.Remove(TagRecord);
					}
					else
					{
						TagRecord.RefCount--;
					}
				}
			}
			await ct.SaveChangesAsync();
		}//eo process

		//Process tags in a new List that have been edited in a form, deleting orphaned tags from repository if required
		//and adding new tags if required
		//NOTE: Original Tag list is optional because the incoming tags during a CREATE operation are new tags only(no original)
		public static async Task ProcessUpdateTagsInRepositoryAsync(AyContext ct, List<string> newTags, List<string> originalTags = null)
		{
			if (newTags == null)
				newTags = new List<string>(); //can have only original tags and no new tags                         

			if (originalTags == null)
				originalTags = new List<string>();

			if (newTags.Count == 0 && originalTags.Count == 0)
				return;

			//deleted tags are those that are in the original list but not the saved list
			List<string> deleteTags = new List<string>();
			List<string> addTags = new List<string>();

			// Both lists come from Except, so each is distinct. A label present in both lists
			// keeps its count unchanged. For example, original [a,b] and new [b,c] give delete [a]
			// and add [c].
			deleteTags = originalTags.Except(newTags).ToList();
			//are there tags to be added to the repository?
			addTags = newTags.Except(originalTags).ToList();

			//Process adding tags in the list that do not already exist in repository
			var currentTags = await ct.Tag.Where(x => addTags.Contains(x.Name)).ToListAsync();
			// Adding runs and is saved before deleting, so a removal pass never sees counts that
			// are missing this edit's increments.
			foreach (var tag in addTags)
			{
				var TagRecord = currentTags.FirstOrDefault(x => x.Name == tag);
				if (TagRecord != null)
				{
					TagRecord.RefCount++;
				}
				else
				{
					// A label not yet in the store starts at a count of 1, for the record being
					// saved.
					ct.Tag.Add(new Tag { Name = tag, RefCount = 1 });
				}
			}

			await ct.SaveChangesAsync();

			//Process tag deletions
			await ProcessDeleteTagsInRepositoryAsync(ct, deleteTags);
		}//eof process

		// usage:
		// List<string> tags = await TagBiz.TagListFilteredAsync(ct, "tagsto");
		// tags will be a list of tags that contain "tagsto" somewhere in the tag names
		// first 25 matches are returned when a query is given, all tags when there is none.
		public static async Task<List<string>> TagListFilteredAsync(AyContext ct, string q)
		{
			//NOTE: Try to let the database do the work, or it might end up doing a table scan
			if (string.IsNullOrWhiteSpace(q)) //no search criteria give all tags in list
				return await ct.Tag.OrderBy(z => z.Name).Select(z => z.Name).AsNoTracking().ToListAsync();

			//normalize for "search"
			q = NormalizeTag(q);
			// The search text is normalized first, so it matches the stored form. Results are
			// capped at 25, unlike the unfiltered list.
			return await ct.Tag.Where(z => z.Name.Contains(q)).OrderBy(z => z.Name).Select(z => z.Name).Take(25).AsNoTracking().ToListAsync();

		}


		public class TagCloudItem
		{
			public long RefCount { get; set; }
			public string Name { get; set; }
		}

		public static async Task<List<TagCloudItem>> CloudListFilteredAsync(AyContext ct, string q)
		{
			//NOTE: Try to let the database do the work, or it might end up doing a table scan
			if (string.IsNullOrWhiteSpace(q)) //no search criteria give all tags in list
				return await ct.Tag.OrderByDescending(z => z.RefCount).Select(z => new TagCloudItem { Name = z.Name, RefCount = z.RefCount }).AsNoTracking().ToListAsync();

			//normalize for "search"
			q = NormalizeTag(q);
			// The cloud list has no cap and is ordered by usage count, highest first.
			return await ct.Tag.Where(z => z.Name.Contains(q)).OrderByDescending(z => z.RefCount).Select(z => new TagCloudItem { Name = z.Name, RefCount = z.RefCount }).AsNoTracking().ToListAsync();

		}
		#endregion statics        

		/// <summary>
		/// Returns true only when the collection changed, so the caller can tell which records need
		/// saving.
		/// </summary>
		internal static bool ProcessBatchTagOperation(List<String> tagCollection, string tag, string toTag, JobSubType subType)
		{
			switch (subType)
			{
				case JobSubType.TagAdd:
				case JobSubType.TagAddAny:
					if (!tagCollection.Contains(tag))
					{
						tagCollection.Add(tag);
						return true;
					}
					return false;
				case JobSubType.TagRemove:
				case JobSubType.TagRemoveAny:
					// Removes only the first matching entry.
					return tagCollection.Remove(tag);
				case JobSubType.TagReplace:
				case JobSubType.TagReplaceAny:
					int i = tagCollection.IndexOf(tag);
					if (i != -1)
					{
						// Replacing keeps the label's position in the list.
						tagCollection[i] = toTag; //new tag
						return true;
					}
					return false;
				default:
					throw new ArgumentOutOfRangeException($"ProcessBatchTagOperation -> Invalid job Subtype{subType}");
			}
		}
	}//eoc
}//eons
