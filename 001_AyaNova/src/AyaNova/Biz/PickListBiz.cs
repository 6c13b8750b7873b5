using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Models;
using AyaNova.Util;
using AyaNova.PickList;
using System.Diagnostics.CodeAnalysis;
namespace AyaNova.Biz
{
    internal class PickListBiz : BizObject
    {
        internal PickListBiz(AyContext dbcontext, long currentUserId, long userTranslationId, AuthorizationRoles UserRoles)
        {
            ct = dbcontext;
            UserId = currentUserId;
            UserTranslationId = userTranslationId;
            CurrentUserRoles = UserRoles;
            BizType = AyaType.PickListTemplate;   //NOTE: "similar" to widget but not attatchable etc so all supporting methods are unique and do not use key known in Enums.cs
        }

        internal static PickListBiz GetBiz(AyContext ct, HttpContext httpContext = null)
        {
            if (httpContext != null)
                return new PickListBiz(ct, httpContext.Items.UserIdFromContext(), httpContext.Items.UserTranslationIdFromContext(), httpContext.Items.UserRolesFromContext());

            // Without a request context the call runs as user 1 with the server default
            // translation and BizAdmin roles.
            return new PickListBiz(ct, 1, ServerBootConfig.AYANOVA_DEFAULT_TRANSLATION_ID, AuthorizationRoles.BizAdmin);
        }

        //GET PICKLISTTEMPLATE FOR KEY
        internal async Task<Models.PickListTemplate?> GetAsync(AyaType ayaType, bool logTheGetEvent = true)
        {
            // Templates are keyed by the numeric value of the AyaType, one row per type.
            long lTypeId = ((int)ayaType);
            var ret = await ct.PickListTemplate.SingleOrDefaultAsync(z => z.Id == lTypeId);

            // Only a stored template that is actually read gets a Retrieved event; defaults are
            // never logged.
            if (logTheGetEvent && ret != null)
            {
                //Log the GET
                await EventLogProcessor.LogEventToDatabaseAsync(new Models.Event(UserId, lTypeId, BizType, AyaEvent.Retrieved), ct);
            }
            else
            {
                // A stored template found with logging off is returned unchanged; only when
                // nothing is stored is a default built, with Id equal to the type number, and it
                // is never saved.
                if (ret == null)
                {
                    var pl = PickListFactory.GetAyaPickList(ayaType);
                    if (pl != null)
                    {
                        ret = new Models.PickListTemplate();
                        ret.Id = lTypeId;
                        ret.Template = pl.DefaultTemplate;
                    }
                }
            }
            return ret;
        }
        #region Pick lists        
        //get picklist
        internal async Task<List<Models.NameIdActiveItem>?> GetPickListAsync(IAyaPickList PickList, string? query, bool inactive, long[]? preIds, string? variant, ILogger log, string? template)
        {
            string? tagsParent = null;
            string? tagsLeaf = null;

            if (!String.IsNullOrWhiteSpace(query))
            {
                //the query param coming in is whole or partial name of admin specified displayfield
                //BUT this query is also a reserved single query term for querying tags in picklist queries
                //what's happening here is we are checking for tags or tag..partialtag in the single query search term
                //this was very tricky to figure out and is a BIT sketchy as the core of this system does not support multi search fields on the display
                tagsLeaf = query;
                //handle possible space to split for T..T partial taa query to allop space in front or behind parent or leaf but not both
                if (tagsLeaf.Contains(' '))
                {
                    var parts = tagsLeaf.Split(' ');
                    // More than one space, including doubled spaces that leave empty parts, is
                    // rejected instead of guessing which parts form the tag pair.
                    if (parts.Length > 2)
                    {
                        var tmp = await Translate("ErrorPickListQueryInvalid");
                        AddError(ApiErrorCode.VALIDATION_INVALID_VALUE, "query", tmp);
                        return null;
                    }
                    // With one space the query splits into exactly two parts; whichever part holds
                    // ".." becomes the parent tag with the dots removed, the other the leaf, so
                    // "site.. north" gives parent "site", leaf "north".
                    if (parts[0].Contains(".."))
                    {
                        tagsParent = parts[0].Replace("..", "");
                        tagsLeaf = parts[1];
                    }
                    else if (parts[1].Contains(".."))
                    {
                        tagsParent = parts[1].Replace("..", "");
                        tagsLeaf = parts[0];
                    }
                    else
                    {
                        var tmp = await Translate("ErrorPickListQueryInvalid");
                        AddError(ApiErrorCode.VALIDATION_INVALID_VALUE, "query", tmp);
                        return null;
                    }

                }
                else if (tagsLeaf.Contains(".."))
                {
                    tagsParent = tagsLeaf.Replace("..", "");
                    tagsLeaf = null;
                }
            }
            //in case no tags in the request type, ok if query is null
            //check here to null it out since there are many callers of above
            if (PickList.ColumnDefinitions.FirstOrDefault(z => z.ColumnDataType == UiFieldDataType.Tags) == null)
            {
                tagsParent = null;
            }

            return await PickListFetcher.GetResponseAsync(PickList, tagsLeaf, tagsParent, inactive, preIds, variant, ct, log, template);
        }
        //Get the templated name
        internal async Task<string> GetTemplatedNameAsync(AyaType ayaType, long id, string? variant, ILogger? log, string? template)
        {
            //if no id specified in Id return empty string
            if (id == 0)
                return string.Empty;
            long[] ids = { id };
            var pl = PickListFactory.GetAyaPickList(ayaType);
            if (log == null)
                log = ApplicationLogging.CreateLogger("PickListBiz::GetTemplatedNameAsync");

            // Inactive items are included so a record that has since been deactivated still
            // resolves to its name.
            var ret = await PickListFetcher.GetResponseAsync(pl, null, null, true, ids, variant, ct, log, template);
            if (ret.Count == 0)
                return string.Empty;
            return ret[0].Name;
        }
        //get list of pick list types
        internal List<Models.NameIdItem> GetListOfAllPickListTypes(long translationId)
        {
            return PickListFactory.GetListOfAllPickListTypes(translationId);
        }
        #endregion
        #region replace/delete
        //REPLACE AN EXISTING ITEM
        internal async Task<bool> ReplaceAsync(Models.PickListTemplate template)
        {
            //get exist
            var existing = await ct.PickListTemplate.FirstOrDefaultAsync(z => z.Id == template.Id);
            // Replace is an upsert: a missing row is created with the same type-number Id rather
            // than rejected.
            bool bCreate = false;
            if (existing == null)
            {
                existing = new Models.PickListTemplate();
                bCreate = true;
            }

            existing.Id = template.Id;
            existing.Template = template.Template;

            // Validation runs before the entity is added to the context, so a failed template is
            // neither tracked as new nor saved.
            Validate(existing);
            if (HasErrors)
                return false;

            if (bCreate)
                await ct.PickListTemplate.AddAsync(existing);

            await ct.SaveChangesAsync();

            //Add a global event
            await EventLogProcessor.LogEventToDatabaseAsync(new Models.Event(UserId, existing.Id, BizType, AyaEvent.Modified), ct);

            return true;
        }
        //DELETE AN EXISTING ITEM (This resets to default)
        internal async Task<bool> DeleteAsync(AyaType ayaType)
        {
            long lTypeId = ((int)ayaType);

            // Deleting resets the type to its default, since GetAsync builds the default template
            // whenever no row exists.
            var target = await ct.PickListTemplate.FirstOrDefaultAsync(z => z.Id == lTypeId);
            if (target != null)
            {
                ct.PickListTemplate.Remove(target);
                await ct.SaveChangesAsync();

                //Log deletion
                await EventLogProcessor.DeleteObjectLogAsync(UserId, BizType, lTypeId, ayaType.ToString(), ct);
            }
            // Returns true even when no row existed, so resetting an already default template is
            // not an error.
            return true;
        }


        #endregion // replace
        #region validate
        //validate before insert/replace
        private void Validate(Models.PickListTemplate inObj)
        {
            // The Id is read back as an AyaType; only core business types may hold templates, and
            // the remaining checks are skipped for any other.
            AyaType ayaType = (AyaType)inObj.Id;
            //VALIDATE VALUE AS CORRECT AyaType
            if (!ayaType.HasAttribute(typeof(CoreBizObjectAttribute)))
            {
                AddError(ApiErrorCode.VALIDATION_INVALID_VALUE, "ayaType", $"AyaType specified is not a Core object type and doesn't support pick list templates");
                return;
            }

            //VALIDATE default template required
            if (String.IsNullOrWhiteSpace(inObj.Template))
            {
                AddError(ApiErrorCode.VALIDATION_REQUIRED, "Template");
            }

            // A null pick list skips the field-key check, leaving only the JSON shape checks.
            var pl = PickListFactory.GetAyaPickList(ayaType);
            //because this is header a JSON array, need to validate it is valid that way
            if (!String.IsNullOrWhiteSpace(inObj.Template))
                try
                {
                    // The template must be a JSON array of objects; parse failures, including a
                    // top-level object, become one validation error from the catch below.
                    JArray pla = JArray.Parse(inObj.Template);
                    for (int i = 0; i < pla.Count; i++)
                    {
                        var x = pla[i];
                        //FLD required and exists
                        if (x["fld"] == null)
                        {
                            AddError(ApiErrorCode.VALIDATION_REQUIRED, "Template", $"Template array item {i}, object is missing required \"fld\" property ");
                            continue;
                        }
                        // A "fld" that is present but not a string, such as an object, makes this
                        // cast throw an exception other than JsonReaderException, which the catch
                        // below does not handle.
                        string fld = (string)x["fld"]!;
                        if (String.IsNullOrWhiteSpace(fld))
                        {
                            AddError(ApiErrorCode.VALIDATION_REQUIRED, "Template", $"Template array item {i}, \"fld\" property is empty and required");
                            if (fld == null)
                                continue;
                        }
                        if (pl != null)
                        {
                            //valid fldkey for ayaType
                            var colDef = pl.ColumnDefinitions.SingleOrDefault(z => z.FieldKey.ToLowerInvariant() == fld.ToLowerInvariant());
                            if (colDef == null)
                            {
                                AddError(ApiErrorCode.VALIDATION_INVALID_VALUE, "Template", $"Template array item {i}, fld property value \"{fld}\" is not a valid value for AyaType specified");
                                continue;
                            }
                        }
                    }
                }
                catch (JsonReaderException ex)
                {
                    AddError(ApiErrorCode.VALIDATION_INVALID_VALUE, "Template", "Template is not valid JSON string: " + ex.Message);
                }
        }

        #endregion //VALIDATE

    }//eoc
}//eons
