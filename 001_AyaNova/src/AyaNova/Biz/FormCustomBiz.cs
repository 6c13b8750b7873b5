using System.Threading.Tasks;
using System.Linq;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using AyaNova.Util;
using AyaNova.Models;
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace AyaNova.Biz
{


    internal class FormCustomBiz : BizObject
    {
        internal FormCustomBiz(AyContext dbcontext, long currentUserId, long userTranslationId, AuthorizationRoles UserRoles)
        {
            ct = dbcontext;
            UserId = currentUserId;
            UserTranslationId = userTranslationId;
            CurrentUserRoles = UserRoles;
            BizType = AyaType.FormCustom;
        }


        #region Biz object methods

        /// <summary>
        /// Get a biz object instance for the current user or the default admin
        /// </summary>
        /// <param name="ct"></param>
        /// <param name="httpContext"></param>
        /// <returns></returns>
        internal static FormCustomBiz GetBiz(AyContext ct, Microsoft.AspNetCore.Http.HttpContext httpContext = null)
        {
            if (httpContext != null)
            {
                long UserIdFromContext = AyaNova.Api.ControllerHelpers.UserIdFromContext.Id(httpContext.Items);
                long UserTranslationId = AyaNova.Api.ControllerHelpers.UserTranslationIdFromContext.Id(httpContext.Items);
                AuthorizationRoles UserRoles = AyaNova.Api.ControllerHelpers.UserRolesFromContext.Roles(httpContext.Items);
                return new FormCustomBiz(ct, UserIdFromContext, UserTranslationId, UserRoles);
            }
            else
                return new FormCustomBiz(ct, 1, ServerBootConfig.AYANOVA_DEFAULT_TRANSLATION_ID, AuthorizationRoles.BizAdmin);
        }


        /// <summary>
        /// Matches on the form key, not the id. The key is the lookup value used throughout this
        /// class.
        /// </summary>
        internal async Task<bool> ExistsAsync(string formKey) { return (await ct.FormCustom.AnyAsync(z => z.FormKey == formKey)); }


        /// <summary>
        /// Create
        /// </summary>
        /// <param name="newObject"></param>
        /// <returns>Created object or null if there was a problem</returns>
        internal async Task<FormCustom> CreateAsync(FormCustom inObj)
        {
            //Validate
            await ValidateAsync(inObj, true);
            // When validation fails, nothing is stored and the errors stay on this instance for
            // the caller.
            if (HasErrors)
                return null;


            var outObj = inObj;

            //Store compacted json...quite possibly not a real saving as it's likely to be just the odd space here and there would be capitalization
            outObj.Template = JsonUtil.CompactJson(outObj.Template);

            //Create the object
            await ct.FormCustom.AddAsync(outObj);
            // Saved first so the generated Id exists before the Created event refers to it.
            await ct.SaveChangesAsync();

            //Event log
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, outObj.Id, BizType, AyaEvent.Created), ct);

            //return the created object
            return outObj;
        }


        //Currently all create-if-not-exists calls are on formfield lists which don't exist in _put_create_delete roles so we're just
        //going to check for admin explicitly on that
        //idea is that they shouldn't be able to get the list if they don't have the rights to modify it
        /// <param name="formKey"></param>
        /// <returns></returns>
        internal async Task<FormCustom> GetAsync(string formKey)
        {
            // An existing template is returned as is. A missing one is created only for keys in
            // the customizable form field list; any other key returns null.
            if (await ExistsAsync(formKey))
                return await ct.FormCustom.SingleOrDefaultAsync(z => z.FormKey == formKey);
            //would be nice to be generic to all collections but we don't have a requirement yet
            if (FormFieldOptionalCustomizableReference.FormFieldKeys.Contains(formKey))
            {
                // A new template starts as an empty JSON array, which passes template validation
                // because it has no items to check.
                var newObject = new FormCustom() { FormKey = formKey, Template="[]" };
                return await CreateAsync(newObject);
            }
            return null;
        }


        /// <summary>
        /// update
        /// </summary>
        /// <param name="putObject"></param>
        /// <returns></returns>
        internal async Task<FormCustom> PutAsync(FormCustom putObject)
        {
            //for now just do this until we decide if we allow concurrency stuff here since impossible to display it via the UI easily
            var dbObject = await ct.FormCustom.AsNoTracking().SingleOrDefaultAsync(m => m.FormKey == putObject.FormKey);
            // The lookup is by form key, so an Id sent in the body is ignored and overwritten with
            // the stored one below.
            if (dbObject == null) { AddError(ApiErrorCode.NOT_FOUND, "formKey", null); return null; }
            // The client must send back the concurrency value it read. A stale value is rejected
            // before anything is written.
            if (dbObject.Concurrency != putObject.Concurrency)
            {
                AddError(ApiErrorCode.CONCURRENCY_CONFLICT, "generalerror", null);
                return null;
            }

            //Store compacted json...quite possibly not a real saving as it's likely to be just the odd space here and there would be capitalization
            dbObject.Template = JsonUtil.CompactJson(putObject.Template);

            //Update properties that can change
            putObject.Id = dbObject.Id;
            //Validate 
            await ValidateAsync(putObject, false);
            if (HasErrors)
                return null;

            // Replace swaps the stored entity for the incoming one, so the saved template is
            // putObject.Template as sent. The compacted value set on dbObject above is not what
            // gets written.
            ct.Replace(dbObject, putObject);
            try
            {
                await ct.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                // A concurrency failure at save time means either the row was removed meanwhile or
                // someone else changed it. Checking for existence tells the caller which of the
                // two happened.
                if (!(await ExistsAsync(putObject.FormKey)))
                    AddError(ApiErrorCode.NOT_FOUND, "generalerror", null);
                else
                    AddError(ApiErrorCode.CONCURRENCY_CONFLICT, "generalerror", null);
                return null;
            }

            //ok update event log
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, dbObject.Id, BizType, AyaEvent.Modified), ct);

            return putObject;
        }


        /// <summary>
        /// Errors accumulate rather than stopping at the first, so one call reports every bad
        /// template item at once.
        /// </summary>
        private async Task ValidateAsync(FormCustom inObj, bool isNew)
        {
            //FormKey is required
            if (String.IsNullOrWhiteSpace(inObj.FormKey))
                AddError(ApiErrorCode.VALIDATION_REQUIRED, nameof(inObj.FormKey));
            else if (!FormFieldOptionalCustomizableReference.IsValidFormFieldKey(inObj.FormKey))
            {
                //unknown/not allowed form key
                AddError(ApiErrorCode.VALIDATION_INVALID_VALUE, nameof(inObj.FormKey));
            }


            // A null FormKey has already been reported above, but this line still reads its
            // Length.
            if (inObj.FormKey.Length > 255)
                AddError(ApiErrorCode.VALIDATION_LENGTH_EXCEEDED, nameof(inObj.FormKey), "255 max");


            //unique in db
            if (!PropertyHasErrors(nameof(inObj.FormKey)) && isNew)
                if (await ct.FormCustom.AnyAsync(z => z.FormKey == inObj.FormKey && z.Id != inObj.Id))
                    AddError(ApiErrorCode.VALIDATION_NOT_UNIQUE, nameof(inObj.FormKey));


            //TEMPLATE SCHEMA VALIDATION HERE PER FORM KEY
            if (!PropertyHasErrors(nameof(inObj.FormKey)))
            {
                // An empty or blank template skips schema checks entirely and is accepted.
                if (!String.IsNullOrWhiteSpace(inObj.Template))
                {
                    List<int> validCustomFieldTypes = CustomFieldType.ValidCustomFieldTypes;
                    // When this returns null for the key, field names are not checked against any
                    // list. Type checks are then skipped too, because no field is resolved.
                    var refList = FormFieldOptionalCustomizableReference.FormFieldReferenceList(inObj.FormKey);

                    try
                    {
                        // The template must be a JSON array of objects. Anything else, including a
                        // single object, fails to parse and is reported as invalid JSON.
                        JArray arr = JArray.Parse(inObj.Template);
                        for (int x = 0; x < arr.Count; x++)
                        {
                            FormField field = null;
                            JToken o = arr[x];
                            // Every item needs fld and required, and custom fields also need type.
                            // Example: {"fld":"X","required":false} passes only if X is a
                            // non-custom field for this form.
                            if (o["fld"] == null)
                            {
                                AddError(ApiErrorCode.VALIDATION_REQUIRED, nameof(inObj.Template), $"Template array item {x}, object is missing required \"fld\" property ");
                            }
                            else
                            {
                                string fldKey = o["fld"].Value<string>();
                                if (String.IsNullOrWhiteSpace(fldKey))
                                    AddError(ApiErrorCode.VALIDATION_REQUIRED, nameof(inObj.Template), $"Template array item {x}, \"fld\" property exists but is empty, a value is required");

                                //field SHOULD exist in ref list now
                                if (refList != null)
                                {
                                    if (!refList.Exists(z => z.FieldKey == fldKey))
                                        AddError(ApiErrorCode.VALIDATION_INVALID_VALUE, nameof(inObj.Template), $"Template array item {x}, fld property value \"{fldKey}\" is not a valid form field value for formKey specified");
                                    else
                                    {
                                        //cache it for next stage of validation
                                        field = refList.FirstOrDefault(z => z.FieldKey == fldKey);
                                    }
                                }
                            }
                            //field type is only valid for custom fields
                            if (field != null)
                            {
                                //custom fields MUST have a type assigned since they are only allowed on custom type fields
                                if (field.IsCustomField && o["type"] == null)
                                {
                                    AddError(ApiErrorCode.VALIDATION_INVALID_VALUE, nameof(inObj.Template), $"Template array item {x} (\"{field.FieldKey}\"), \"type\" property value is MISSING for custom field, Custom fields MUST have types specified");
                                }
                                // A type may appear only on custom fields, and its value must be
                                // one of the valid custom field type numbers.
                                if(o["type"]!=null)
                                {
                                    //only custom fields can have a type
                                    if (!field.IsCustomField)
                                    {
                                        AddError(ApiErrorCode.VALIDATION_INVALID_VALUE, nameof(inObj.Template), $"Template array item {x} (\"{field.FieldKey}\"), \"type\" property value is not valid, only Custom fields can have types specified");
                                    }
                                    else
                                    {
                                        //check for valid type value
                                        int type = o["type"].Value<int>();
                                        if (!validCustomFieldTypes.Contains(type))
                                            AddError(ApiErrorCode.VALIDATION_INVALID_VALUE, nameof(inObj.Template), $"Template array item {x} (\"{field.FieldKey}\"), \"type\" property value of \"{type}\" is not a valid custom field type");
                                        
                                    }
                                }

                            }
                            // The required check runs even when fld was missing or unknown, so one
                            // item can report several errors.
                            if (o["required"] == null)
                            {
                                AddError(ApiErrorCode.VALIDATION_REQUIRED, nameof(inObj.Template), $"Template array item {x}, object is missing \"required\" property.  All items must contain this property. ");
                            }
                        }
                    }
                    catch (JsonReaderException e)
                    {
                        AddError(ApiErrorCode.VALIDATION_INVALID_VALUE, nameof(inObj.Template), "Template is not valid JSON string: " + e.Message);
                    }
                }
            }




        }//eo validate       


        #endregion //biz object methods
    }//eoc
}//eons
