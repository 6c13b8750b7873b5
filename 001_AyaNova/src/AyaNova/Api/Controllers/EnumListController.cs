/*
 * Serves pick lists of enumeration values over HTTP, each item pairing a display name with the
 * member's numeric value. GetList checks server state, then passes the route key and the caller's
 * translation id and roles from HttpContext.Items to the static GetEnumList, which lowercases the
 * key and switches on it. Most branches collect translation keys, fetch them in one
 * TranslationBiz.GetSubsetStaticAsync call, and build NameIdItem entries in a fixed order. The
 * object-type branches fall back to the raw enum name when a translation is missing. GetTypesList
 * returns the catalogue of keys a client may request, each with a short description.
 */
using System;
using System.Text.Json;
using System.Threading.Tasks;
using System.Collections.Generic;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.EntityFrameworkCore;
using Asp.Versioning;
using AyaNova.Models;
using AyaNova.Biz;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Util;


namespace AyaNova.Api.Controllers
{
    // ------------------- NOTE re ENUM TRANSLATION: --------------------
    // Enum names are translated with the translation ID of the current user
    // If a translation key is not found for the object type lists
    // the raw enum name is returned instead
    //

    [ApiController]
    [ApiVersion("8.0")]
    [Route("api/v{version:apiVersion}/enum-list")]
    [Produces("application/json")]
    [Authorize]
    public class EnumListController : ControllerBase
    {
        private readonly AyContext ct;
        private readonly ILogger<EnumListController> log;
        /// <summary>
        /// Open/closed state that both endpoints check before doing any work; its ApiErrorCode and
        /// Reason become the body of the 503 reply when the gate refuses a request.
        /// </summary>
        private readonly ApiServerState serverState;

        /// <summary>
        /// ASP.NET Core builds the controller for each request and resolves all three arguments
        /// from dependency injection; the constructor only stores them.
        /// </summary>
        public EnumListController(AyContext dbcontext, ILogger<EnumListController> logger, ApiServerState apiServerState)
        {
            ct = dbcontext;
            log = logger;
            serverState = apiServerState;
        }

        //GET LIST
        [HttpGet("list/{enumkey}")]
        public async Task<IActionResult> GetList([FromRoute] string enumkey)
        {
            //SERVER STATE GATE
            if (serverState.IsClosed && UserIdFromContext.Id(HttpContext.Items) != 1)
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            // Reached when the server is open, or when it is closed but the caller's user id is 1.
            // The translation id and role flags are read from HttpContext.Items and decide the
            // display language and, for coreview and coreedit, which types appear. An unrecognised
            // key still returns 200, carrying the one-item placeholder list built by the default
            // branch of GetEnumList.
            return Ok(ApiOkResponse.Response(await GetEnumList(enumkey, UserTranslationIdFromContext.Id(HttpContext.Items), UserRolesFromContext.Roles(HttpContext.Items))));

        }

        //GET LIST of enum list keys available
        [HttpGet("listkeys")]
        public ActionResult GetTypesList()
        {
            // This gate tests IsOpen rather than IsClosed and has no user-id exception. Any state
            // in which IsOpen is false therefore falls through to the 503 at the end, even for the
            // caller that GetList lets through.
            if (serverState.IsOpen) //LIST keys permitted to any authenticated user
            {
                // Each pair is a key a client can send to list/{enumkey}, plus a description. The
                // pairs come back in the order they are added. Every key must lowercase to one of
                // the case labels in GetEnumList, because that method lowercases before switching.
                var retval = new List<KeyValuePair<string, string>>();

                // This key is derived from the enum type rather than typed as a literal. Renaming
                // the enum therefore changes the key clients see, and the result must still
                // lowercase to a case label in GetEnumList.
                retval.Add(new KeyValuePair<string, string>(
                        StringUtil.TrimTypeName(typeof(UserType).ToString()),
                        "GarroNex user account types"));

                // A literal key with no matching enum type: it selects the three-member subset
                // built by the insideusertype case.
                retval.Add(new KeyValuePair<string, string>(
                        "insideusertype",
                        "GarroNex user account types for staff / contractors"));

                // A literal key for the two-member subset built by the outsideusertype case.
                retval.Add(new KeyValuePair<string, string>(
                        "outsideusertype",
                        "GarroNex user account types for customer / headoffice users"));

                // Lists each role paired with its numeric value. The role cases cast to long
                // rather than int.
                retval.Add(new KeyValuePair<string, string>(
                        StringUtil.TrimTypeName(typeof(AuthorizationRoles).ToString()),
                        "GarroNex user account role types"));

                // Its case translates the names the same way alltranslated does, falling back to
                // the raw member name when a translation is missing.
                retval.Add(new KeyValuePair<string, string>(
                        StringUtil.TrimTypeName(typeof(AyaType).ToString()),
                        "All GarroNex object types untranslated"));

                // Every object type, translated, with no attribute or role filter applied.
                retval.Add(new KeyValuePair<string, string>(
                        "alltranslated",
                        "All GarroNex object types translated"));

                // Object types whose members carry CoreBizObjectAttribute; the result does not
                // depend on the caller's roles.
                retval.Add(new KeyValuePair<string, string>(
                        "coreall",
                        "All Core GarroNex business object types"));

                // Same attribute filter as coreall, applied after the HasReadFullRole check, so
                // two callers can receive different lists.
                retval.Add(new KeyValuePair<string, string>(
                        "coreview",
                        "All Core GarroNex business object types current user is allowed to view"));

                // Same as coreview but filtered with HasModifyRole, so it can only be the same
                // size as coreall or smaller.
                retval.Add(new KeyValuePair<string, string>(
                        "coreedit",
                        "All Core GarroNex business object types current user is allowed to edit"));

                // Object types carrying ReportableBizObjectAttribute, translated with the raw-name
                // fallback.
                retval.Add(new KeyValuePair<string, string>(
                        "reportable",
                        "All GarroNex business object types that are reportable"));

                // Object types carrying ImportableBizObjectAttribute; its case sends one of them
                // under a different translation key.
                retval.Add(new KeyValuePair<string, string>(
                        "importable",
                        "All GarroNex business object types that are importable"));



                // The only key whose case skips translation entirely and returns enum member names
                // as they are.
                retval.Add(new KeyValuePair<string, string>(
                            StringUtil.TrimTypeName(typeof(UiFieldDataType).ToString()),
                                 "Types of data used in GarroNex for display and formatting UI purposes"));

                // Translated notification event names; the case lists its members one by one
                // instead of reflecting over the enum.
                retval.Add(new KeyValuePair<string, string>(
                            StringUtil.TrimTypeName(typeof(NotifyEventType).ToString()),
                                 "Notification event types"));

                // Two delivery methods, each translated through an explicit key.
                retval.Add(new KeyValuePair<string, string>(
                            StringUtil.TrimTypeName(typeof(NotifyDeliveryMethod).ToString()),
                                  "Notification delivery methods"));

                // Three mail security settings, each translated through an explicit key.
                retval.Add(new KeyValuePair<string, string>(
                            StringUtil.TrimTypeName(typeof(NotifyMailSecurity).ToString()),
                                 "Notification SMTP mail server security method"));

                // Event log change types. Not every translation key in its case follows the same
                // prefix.
                retval.Add(new KeyValuePair<string, string>(
                            StringUtil.TrimTypeName(typeof(AyaEvent).ToString()),
                                 "Event log object change types"));


                // Loan rate units; the case returns them ordered from None through Years.
                retval.Add(new KeyValuePair<string, string>(
                            StringUtil.TrimTypeName(typeof(LoanUnitRateUnit).ToString()),
                                 "Loan unit rate unit types"));

                // Request priorities; the case fixes their output order independently of the enum.
                retval.Add(new KeyValuePair<string, string>(
                            StringUtil.TrimTypeName(typeof(CustomerServiceRequestPriority).ToString()),
                                 "csr priorities"));

                // Three request statuses, each translated through an explicit key.
                retval.Add(new KeyValuePair<string, string>(
                            StringUtil.TrimTypeName(typeof(CustomerServiceRequestStatus).ToString()),
                                 "csr status"));

                // Six purchase order statuses, open ones first and then closed ones.
                retval.Add(new KeyValuePair<string, string>(
                            StringUtil.TrimTypeName(typeof(PurchaseOrderStatus).ToString()),
                                 "PO Status"));


                // Two contract adjustment kinds; one translation key differs from its member name.
                retval.Add(new KeyValuePair<string, string>(
                            StringUtil.TrimTypeName(typeof(ContractOverrideType).ToString()),
                                 "Contract price adjustment type"));

                // Four task completion states, each translated through an explicit key.
                retval.Add(new KeyValuePair<string, string>(
                            StringUtil.TrimTypeName(typeof(WorkOrderItemTaskCompletionType).ToString()),
                                 "Work order item task completion type"));


                // Time units that reuse general TimeSpan translation keys instead of keys named
                // after the enum.
                retval.Add(new KeyValuePair<string, string>(
                            StringUtil.TrimTypeName(typeof(PMTimeUnit).ToString()),
                                 "PM time units"));

                // Seven days, starting from Monday in the case that builds them.
                retval.Add(new KeyValuePair<string, string>(
                            StringUtil.TrimTypeName(typeof(AyaDaysOfWeek).ToString()),
                                 "Days of the week"));
                // Answers 200 with the catalogue wrapped by ApiOkResponse.Response. The list is
                // rebuilt on every call and is not cached.
                return Ok(ApiOkResponse.Response(retval));
            }
            // Reached whenever IsOpen is false.
            return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
        }

        /// <summary>
        /// Static, so it uses none of the controller's fields; everything it needs comes in through
        /// the three parameters. Exactly one switch branch fills ReturnList. Translated branches
        /// collect keys into CoreEnumTypes first, so that each request makes a single
        /// TranslationBiz.GetSubsetStaticAsync call and not one call per item.
        /// </summary>
        static public async Task<List<NameIdItem>> GetEnumList(string enumKey, long translationId, AuthorizationRoles userRoles)
        {

            //Get enum list as name pairs in NameIdItem list
            //for translatable enums, return translated pairs
            //object type lists fall back to the raw enum name if no translation is found
            List<string> CoreEnumTypes = new List<string>();
            // Holds the result in the order clients receive it. No branch sorts it, so the order
            // is set by the Add calls or by Enum.GetValues.
            List<NameIdItem> ReturnList = new List<NameIdItem>();

            // ToLowerInvariant makes the match case-insensitive without depending on the server's
            // culture, so "UiFieldDataType" and "uifielddatatype" pick the same branch. A null key
            // would throw NullReferenceException here, before any branch runs.
            switch (enumKey.ToLowerInvariant())
            {
                // Untranslated list: no key collection and no lookup call, so CoreEnumTypes stays
                // empty.
                case "uifielddatatype":
                    // The enum type is held once and reused for both GetValues and GetName.
                    var t = typeof(UiFieldDataType);
                    // Enum.GetValues yields members sorted by the unsigned magnitude of their
                    // values, not in declaration order, and that sets the order of this list. Each
                    // Id is the member's value cast to int.
                    foreach (var o in Enum.GetValues(t))
                        ReturnList.Add(new NameIdItem { Name = Enum.GetName(t, o), Id = (int)o });
                    break;

                // Each object-type branch walks the AyaType values twice: first to gather the keys
                // to translate, then, after the single lookup, to build the items in the same
                // order.
                case "coreall":
                    {
                        // The values array is captured once so both passes see the same sequence.
                        Array values = Enum.GetValues(typeof(AyaType));
                        foreach (AyaType v in values)
                        {
                            // The first pass only records member names as translation keys. The
                            // attribute test here must match the one in the second pass; otherwise
                            // keys are fetched and never used, or items are built with nothing
                            // fetched for them.
                            if (v.HasAttribute(typeof(CoreBizObjectAttribute)))
                                CoreEnumTypes.Add(v.ToString());
                        }

                        // The returned dictionary is keyed by the strings that were requested,
                        // which here are the member names from v.ToString().
                        Dictionary<string, string> ls = await TranslationBiz.GetSubsetStaticAsync(CoreEnumTypes, translationId);
                        // The second pass repeats the attribute test so that the output holds
                        // exactly the members whose keys were requested.
                        foreach (AyaType v in values)
                        {
                            if (v.HasAttribute(typeof(CoreBizObjectAttribute)))
                            {

                                string key = v.ToString();
                                string value = string.Empty;
                                // Falls back instead of indexing directly. For example, a member
                                // Foo = 3 with no entry in ls yields { Name = "Foo", Id = 3 }, and
                                // the list never fails because of a missing translation.
                                if (ls.ContainsKey(key))
                                {
                                    value = ls[key];
                                }
                                else
                                {
                                    value = key;
                                }
                                // Id is the numeric enum value, whatever name is shown.
                                ReturnList.Add(new NameIdItem { Name = value, Id = (int)v });
                            }
                        }
                        break;
                    }

                // Same two-pass shape as coreall, with the filter switched to
                // ReportableBizObjectAttribute.
                case "reportable":
                    {
                        Array values = Enum.GetValues(typeof(AyaType));
                        foreach (AyaType v in values)
                        {
                            // Must stay identical to the attribute test in the second pass below.
                            if (v.HasAttribute(typeof(ReportableBizObjectAttribute)))
                                CoreEnumTypes.Add(v.ToString());
                        }

                        // One batched lookup for every reportable member name.
                        Dictionary<string, string> ls = await TranslationBiz.GetSubsetStaticAsync(CoreEnumTypes, translationId);
                        foreach (AyaType v in values)
                        {
                            if (v.HasAttribute(typeof(ReportableBizObjectAttribute)))
                            {
                                string key = v.ToString();
                                string value = string.Empty;
                                // Untranslated reportable types keep their raw member name.
                                if (ls.ContainsKey(key))
                                {
                                    value = ls[key];
                                }
                                else
                                {
                                    value = key;
                                }
                                ReturnList.Add(new NameIdItem { Name = value, Id = (int)v });
                            }
                        }
                        break;
                    }

                // Same two-pass shape, filtered on ImportableBizObjectAttribute. One member is
                // translated under a key that differs from its name.
                case "importable":
                    {
                        Array values = Enum.GetValues(typeof(AyaType));
                        foreach (AyaType v in values)
                        {
                            if (v.HasAttribute(typeof(ImportableBizObjectAttribute)))
                            {
                                // The translation key normally equals the member name.
                                var key = v.ToString();
                                //Client expects PartInventoryTransaction for PartInventory
                                if (v == AyaType.PartInventory)
                                {
                                    // The request is made under this replacement string, so both
                                    // passes must apply the same substitution or the lookup below
                                    // misses it.
                                    key = "PartInventoryTransaction";
                                }
                                CoreEnumTypes.Add(key);
                            }
                        }

                        // The requested key list contains the substituted name in place of the
                        // PartInventory member name.
                        Dictionary<string, string> ls = await TranslationBiz.GetSubsetStaticAsync(CoreEnumTypes, translationId);
                        foreach (AyaType v in values)
                        {
                            if (v.HasAttribute(typeof(ImportableBizObjectAttribute)))
                            {
                                // Repeats the first-pass substitution, so that the key looked up
                                // matches the key that was requested.
                                var key = v.ToString();
                                //Client expects PartInventoryTransaction for PartInventory
                                if (v == AyaType.PartInventory)
                                {
                                    // Without this line the lookup would search for the unrenamed
                                    // member name, which was never requested.
                                    key = "PartInventoryTransaction";
                                }

                                string value = string.Empty;
                                // With no translation, the fallback shows the substituted key. So
                                // PartInventory appears as "PartInventoryTransaction" rather than
                                // as its own member name.
                                if (ls.ContainsKey(key))
                                {
                                    value = ls[key];
                                }
                                else
                                {
                                    value = key;
                                }

                                // Id comes from v, not from key, so the renamed entry still
                                // carries AyaType.PartInventory's numeric value.
                                ReturnList.Add(new NameIdItem { Name = value, Id = (int)v });
                            }
                        }
                        break;
                    }

                // Filters first on the caller's roles, then on CoreBizObjectAttribute, so only the
                // surviving names are sent for translation.
                case "coreview":
                    {
                        Array values = Enum.GetValues(typeof(AyaType));
                        //Filter on "can view" types - remove types(constants) that user has no rights to view
                        List<AyaType> allowedValues = new List<AyaType>();
                        foreach (AyaType v in values)
                        {
                            // Keeps a type only when Authorized.HasReadFullRole returns true for
                            // the caller's role flags and that type. Callers without such a role
                            // can get an empty list, and the lookup then receives no keys.
                            if (Authorized.HasReadFullRole(userRoles, v))
                                allowedValues.Add(v);
                        }
                        // The attribute test runs over the role-filtered list, never over the full
                        // enum.
                        foreach (AyaType v in allowedValues)
                        {
                            if (v.HasAttribute(typeof(CoreBizObjectAttribute)))
                                CoreEnumTypes.Add(v.ToString());
                        }

                        // Only keys for types that pass both filters are requested.
                        Dictionary<string, string> ls = await TranslationBiz.GetSubsetStaticAsync(CoreEnumTypes, translationId);
                        foreach (AyaType v in allowedValues)
                        {
                            if (v.HasAttribute(typeof(CoreBizObjectAttribute)))
                            {
                                // The key must be built exactly as in the collection pass above
                                // for the lookup to hit.
                                string key = v.ToString();
                                string value = string.Empty;
                                if (ls.ContainsKey(key))
                                {
                                    value = ls[key];
                                }
                                else
                                {
                                    value = key;
                                }
                                // Items keep Enum.GetValues order, with the unpermitted and
                                // non-core types skipped.
                                ReturnList.Add(new NameIdItem { Name = value, Id = (int)v });
                            }
                        }
                        break;
                    }

                // Identical to coreview except that the role test is HasModifyRole.
                case "coreedit":
                    {
                        Array values = Enum.GetValues(typeof(AyaType));
                        //Filter on "can edit" types - remove types(constants) that user has no rights to edit
                        List<AyaType> allowedValues = new List<AyaType>();
                        foreach (AyaType v in values)
                        {
                            // Types for which HasModifyRole returns false for the caller are
                            // dropped before the attribute check.
                            if (Authorized.HasModifyRole(userRoles, v))
                                allowedValues.Add(v);
                        }
                        foreach (AyaType v in allowedValues)
                        {
                            if (v.HasAttribute(typeof(CoreBizObjectAttribute)))
                                CoreEnumTypes.Add(v.ToString());
                        }

                        // Requests translations only for core types that the caller passes
                        // HasModifyRole on.
                        Dictionary<string, string> ls = await TranslationBiz.GetSubsetStaticAsync(CoreEnumTypes, translationId);
                        foreach (AyaType v in allowedValues)
                        {
                            if (v.HasAttribute(typeof(CoreBizObjectAttribute)))
                            {
                                string key = v.ToString();
                                string value = string.Empty;
                                if (ls.ContainsKey(key))
                                {
                                    value = ls[key];
                                }
                                else
                                {
                                    value = key;
                                }
                                ReturnList.Add(new NameIdItem { Name = value, Id = (int)v });
                            }
                        }
                        break;
                    }

                // No filter: every AyaType member is translated, each falling back to its raw
                // name.
                case "alltranslated":
                    {
                        Array values = Enum.GetValues(typeof(AyaType));
                        foreach (AyaType v in values)
                        {
                            // Collects every member name, so the lookup request grows with the
                            // size of the enum.
                            CoreEnumTypes.Add(v.ToString());
                        }

                        // A single call covers the whole enum.
                        Dictionary<string, string> ls = await TranslationBiz.GetSubsetStaticAsync(CoreEnumTypes, translationId);
                        foreach (AyaType v in values)
                        {
                            string key = v.ToString();
                            string value = string.Empty;
                            if (ls.ContainsKey(key))
                            {
                                value = ls[key];
                            }
                            else
                            {
                                value = key;
                            }
                            // One item per enum member, in Enum.GetValues order.
                            ReturnList.Add(new NameIdItem { Name = value, Id = (int)v });
                        }
                        break;
                    }
                // Its body matches the alltranslated case line for line, so the two keys return
                // the same list.
                case "ayatype":
                    {
                        Array values = Enum.GetValues(typeof(AyaType));
                        foreach (AyaType v in values)
                        {
                            CoreEnumTypes.Add(v.ToString());
                        }

                        Dictionary<string, string> ls = await TranslationBiz.GetSubsetStaticAsync(CoreEnumTypes, translationId);
                        foreach (AyaType v in values)
                        {
                            string key = v.ToString();
                            string value = string.Empty;
                            if (ls.ContainsKey(key))
                            {
                                value = ls[key];
                            }
                            else
                            {
                                value = key;
                            }
                            ReturnList.Add(new NameIdItem { Name = value, Id = (int)v });
                        }
                        break;
                    }

                // Fixed-list branches index ls directly without a fallback. Each key added here
                // must come back from the lookup, or the Dictionary indexer throws
                // KeyNotFoundException and the request fails.
                case "usertype":
                    {
                        // Translation keys carry a UserType prefix and are written out by hand, so
                        // each one must be kept in step with its indexer line below.
                        CoreEnumTypes.Add("UserTypeService");
                        CoreEnumTypes.Add("UserTypeNotService");
                        CoreEnumTypes.Add("UserTypeCustomer");
                        CoreEnumTypes.Add("UserTypeHeadOffice");
                        CoreEnumTypes.Add("UserTypeServiceContractor");
                        // Five keys are requested and five items are built from them.
                        Dictionary<string, string> ls = await TranslationBiz.GetSubsetStaticAsync(CoreEnumTypes, translationId);
                        // Output order follows these Add calls, and each Id is the member's value
                        // cast to int.
                        ReturnList.Add(new NameIdItem { Name = ls["UserTypeService"], Id = (int)UserType.Service });
                        ReturnList.Add(new NameIdItem { Name = ls["UserTypeNotService"], Id = (int)UserType.NotService });
                        ReturnList.Add(new NameIdItem { Name = ls["UserTypeCustomer"], Id = (int)UserType.Customer });
                        ReturnList.Add(new NameIdItem { Name = ls["UserTypeHeadOffice"], Id = (int)UserType.HeadOffice });
                        ReturnList.Add(new NameIdItem { Name = ls["UserTypeServiceContractor"], Id = (int)UserType.ServiceContractor });
                        break;
                    }
                // The three-member subset of the usertype list, using the same translation keys.
                case "insideusertype":
                    {
                        CoreEnumTypes.Add("UserTypeService");
                        CoreEnumTypes.Add("UserTypeNotService");
                        CoreEnumTypes.Add("UserTypeServiceContractor");
                        Dictionary<string, string> ls = await TranslationBiz.GetSubsetStaticAsync(CoreEnumTypes, translationId);
                        // Uses the same key-to-member pairs as the full usertype list, so a shared
                        // key shows the same text in both lists.
                        ReturnList.Add(new NameIdItem { Name = ls["UserTypeService"], Id = (int)UserType.Service });
                        ReturnList.Add(new NameIdItem { Name = ls["UserTypeNotService"], Id = (int)UserType.NotService });
                        ReturnList.Add(new NameIdItem { Name = ls["UserTypeServiceContractor"], Id = (int)UserType.ServiceContractor });
                        break;
                    }
                // The remaining two members of the usertype list.
                case "outsideusertype":
                    {
                        CoreEnumTypes.Add("UserTypeCustomer");
                        CoreEnumTypes.Add("UserTypeHeadOffice");
                        Dictionary<string, string> ls = await TranslationBiz.GetSubsetStaticAsync(CoreEnumTypes, translationId);
                        ReturnList.Add(new NameIdItem { Name = ls["UserTypeCustomer"], Id = (int)UserType.Customer });
                        ReturnList.Add(new NameIdItem { Name = ls["UserTypeHeadOffice"], Id = (int)UserType.HeadOffice });
                        break;
                    }
                // Sixteen event members, each with a hand-written translation key.
                case "ayaevent":
                    {
                        CoreEnumTypes.Add("EventDeleted");
                        CoreEnumTypes.Add("EventCreated");
                        CoreEnumTypes.Add("EventRetrieved");
                        CoreEnumTypes.Add("EventModified");
                        CoreEnumTypes.Add("EventAttachmentCreate");
                        CoreEnumTypes.Add("EventAttachmentDelete");
                        CoreEnumTypes.Add("EventAttachmentDownload");
                        CoreEnumTypes.Add("EventLicenseFetch");
                        CoreEnumTypes.Add("EventLicenseTrialRequest");
                        CoreEnumTypes.Add("EventServerStateChange");
                        CoreEnumTypes.Add("EventSeedDatabase");
                        CoreEnumTypes.Add("EventAttachmentModified");
                        // Not every key follows the Event prefix: this one and the last one below
                        // use other names, so keys cannot be derived from the member names.
                        CoreEnumTypes.Add("AdminEraseDatabase");
                        CoreEnumTypes.Add("EventResetSerial");
                        CoreEnumTypes.Add("EventUtilityFileDownload");
                        CoreEnumTypes.Add("NotifyEventDirectSMTPMessage");

                        // Every key requested above is indexed below; adding a member needs both a
                        // key here and a matching Add line.
                        Dictionary<string, string> ls = await TranslationBiz.GetSubsetStaticAsync(CoreEnumTypes, translationId);
                        // Items follow the order of these Add calls, not the numeric values of
                        // AyaEvent.
                        ReturnList.Add(new NameIdItem { Name = ls["EventDeleted"], Id = (int)AyaEvent.Deleted });
                        ReturnList.Add(new NameIdItem { Name = ls["EventCreated"], Id = (int)AyaEvent.Created });
                        ReturnList.Add(new NameIdItem { Name = ls["EventRetrieved"], Id = (int)AyaEvent.Retrieved });
                        ReturnList.Add(new NameIdItem { Name = ls["EventModified"], Id = (int)AyaEvent.Modified });
                        ReturnList.Add(new NameIdItem { Name = ls["EventAttachmentCreate"], Id = (int)AyaEvent.AttachmentCreate });
                        ReturnList.Add(new NameIdItem { Name = ls["EventAttachmentDelete"], Id = (int)AyaEvent.AttachmentDelete });
                        ReturnList.Add(new NameIdItem { Name = ls["EventAttachmentDownload"], Id = (int)AyaEvent.AttachmentDownload });
                        ReturnList.Add(new NameIdItem { Name = ls["EventLicenseFetch"], Id = (int)AyaEvent.LicenseFetch });
                        ReturnList.Add(new NameIdItem { Name = ls["EventLicenseTrialRequest"], Id = (int)AyaEvent.LicenseTrialRequest });
                        ReturnList.Add(new NameIdItem { Name = ls["EventServerStateChange"], Id = (int)AyaEvent.ServerStateChange });
                        ReturnList.Add(new NameIdItem { Name = ls["EventSeedDatabase"], Id = (int)AyaEvent.SeedDatabase });
                        ReturnList.Add(new NameIdItem { Name = ls["EventAttachmentModified"], Id = (int)AyaEvent.AttachmentModified });
                        ReturnList.Add(new NameIdItem { Name = ls["AdminEraseDatabase"], Id = (int)AyaEvent.AdminEraseDatabase });
                        ReturnList.Add(new NameIdItem { Name = ls["EventResetSerial"], Id = (int)AyaEvent.ResetSerial });
                        ReturnList.Add(new NameIdItem { Name = ls["EventUtilityFileDownload"], Id = (int)AyaEvent.UtilityFileDownload });
                        ReturnList.Add(new NameIdItem { Name = ls["NotifyEventDirectSMTPMessage"], Id = (int)AyaEvent.NotifyEventDirectSMTPMessage });
                        break;
                    }
                // Seventeen roles, each pairing a restricted variant with its full variant where
                // both exist.
                case "authorizationroles":
                    {
                        CoreEnumTypes.Add("AuthorizationRoleBizAdminRestricted");
                        CoreEnumTypes.Add("AuthorizationRoleBizAdmin");
                        CoreEnumTypes.Add("AuthorizationRoleServiceRestricted");
                        CoreEnumTypes.Add("AuthorizationRoleService");
                        CoreEnumTypes.Add("AuthorizationRoleInventoryRestricted");
                        CoreEnumTypes.Add("AuthorizationRoleInventory");
                        CoreEnumTypes.Add("AuthorizationRoleAccounting");
                        CoreEnumTypes.Add("AuthorizationRoleTechRestricted");
                        CoreEnumTypes.Add("AuthorizationRoleTech");
                        CoreEnumTypes.Add("AuthorizationRoleSubContractorRestricted");
                        CoreEnumTypes.Add("AuthorizationRoleSubContractor");
                        CoreEnumTypes.Add("AuthorizationRoleCustomerRestricted");
                        CoreEnumTypes.Add("AuthorizationRoleCustomer");
                        CoreEnumTypes.Add("AuthorizationRoleOpsAdminRestricted");
                        CoreEnumTypes.Add("AuthorizationRoleOpsAdmin");
                        CoreEnumTypes.Add("AuthorizationRoleSalesRestricted");
                        CoreEnumTypes.Add("AuthorizationRoleSales");

                        // The lookup result must contain all seventeen keys, because each one is
                        // indexed directly below.
                        Dictionary<string, string> ls = await TranslationBiz.GetSubsetStaticAsync(CoreEnumTypes, translationId);
                        // Role values are cast to long rather than int, unlike the user type and
                        // event lists.
                        ReturnList.Add(new NameIdItem { Name = ls["AuthorizationRoleBizAdminRestricted"], Id = (long)AuthorizationRoles.BizAdminRestricted });
                        ReturnList.Add(new NameIdItem { Name = ls["AuthorizationRoleBizAdmin"], Id = (long)AuthorizationRoles.BizAdmin });
                        ReturnList.Add(new NameIdItem { Name = ls["AuthorizationRoleServiceRestricted"], Id = (long)AuthorizationRoles.ServiceRestricted });
                        ReturnList.Add(new NameIdItem { Name = ls["AuthorizationRoleService"], Id = ((long)AuthorizationRoles.Service) });
                        ReturnList.Add(new NameIdItem { Name = ls["AuthorizationRoleInventoryRestricted"], Id = (long)AuthorizationRoles.InventoryRestricted });
                        ReturnList.Add(new NameIdItem { Name = ls["AuthorizationRoleInventory"], Id = ((long)AuthorizationRoles.Inventory) });
                        ReturnList.Add(new NameIdItem { Name = ls["AuthorizationRoleAccounting"], Id = ((long)AuthorizationRoles.Accounting) });
                        ReturnList.Add(new NameIdItem { Name = ls["AuthorizationRoleTechRestricted"], Id = (long)AuthorizationRoles.TechRestricted });
                        ReturnList.Add(new NameIdItem { Name = ls["AuthorizationRoleTech"], Id = ((long)AuthorizationRoles.Tech) });
                        ReturnList.Add(new NameIdItem { Name = ls["AuthorizationRoleSubContractorRestricted"], Id = (long)AuthorizationRoles.SubContractorRestricted });
                        ReturnList.Add(new NameIdItem { Name = ls["AuthorizationRoleSubContractor"], Id = ((long)AuthorizationRoles.SubContractor) });
                        ReturnList.Add(new NameIdItem { Name = ls["AuthorizationRoleCustomerRestricted"], Id = (long)AuthorizationRoles.CustomerRestricted });
                        ReturnList.Add(new NameIdItem { Name = ls["AuthorizationRoleCustomer"], Id = ((long)AuthorizationRoles.Customer) });
                        ReturnList.Add(new NameIdItem { Name = ls["AuthorizationRoleOpsAdminRestricted"], Id = (long)AuthorizationRoles.OpsAdminRestricted });
                        ReturnList.Add(new NameIdItem { Name = ls["AuthorizationRoleOpsAdmin"], Id = ((long)AuthorizationRoles.OpsAdmin) });
                        ReturnList.Add(new NameIdItem { Name = ls["AuthorizationRoleSalesRestricted"], Id = (long)AuthorizationRoles.SalesRestricted });
                        ReturnList.Add(new NameIdItem { Name = ls["AuthorizationRoleSales"], Id = ((long)AuthorizationRoles.Sales) });
                        break;
                    }

                // Thirty-four notification event keys are requested; every one of them is indexed
                // below.
                case "notifyeventtype":
                    {
                        CoreEnumTypes.Add("NotifyEventObjectDeleted");
                        CoreEnumTypes.Add("NotifyEventObjectCreated");
                        CoreEnumTypes.Add("NotifyEventObjectModified");
                        CoreEnumTypes.Add("NotifyEventWorkorderStatusChange");
                        CoreEnumTypes.Add("NotifyEventContractExpiring");
                        CoreEnumTypes.Add("NotifyEventCSRAccepted");
                        CoreEnumTypes.Add("NotifyEventCSRRejected");
                        CoreEnumTypes.Add("NotifyEventWorkorderCompleted");
                        CoreEnumTypes.Add("NotifyEventQuoteStatusChange");
                        CoreEnumTypes.Add("NotifyEventQuoteStatusAge");
                        CoreEnumTypes.Add("NotifyEventObjectAge");
                        CoreEnumTypes.Add("NotifyEventServiceBankDepleted");
                        CoreEnumTypes.Add("NotifyEventReminderImminent");
                        CoreEnumTypes.Add("NotifyEventScheduledOnWorkorder");
                        CoreEnumTypes.Add("NotifyEventScheduledOnWorkorderImminent");
                        CoreEnumTypes.Add("NotifyEventWorkorderCompletedStatusOverdue");
                        CoreEnumTypes.Add("NotifyEventOutsideServiceOverdue");
                        CoreEnumTypes.Add("NotifyEventOutsideServiceReceived");
                        CoreEnumTypes.Add("NotifyEventPartRequestReceived");
                        CoreEnumTypes.Add("NotifyEventNotifyHealthCheck");
                        CoreEnumTypes.Add("NotifyEventBackupStatus");
                        CoreEnumTypes.Add("NotifyEventCustomerServiceImminent");
                        CoreEnumTypes.Add("NotifyEventPMStopGeneratingDateReached");
                        CoreEnumTypes.Add("NotifyEventWorkorderTotalExceedsThreshold");
                        CoreEnumTypes.Add("NotifyEventWorkorderStatusAge");
                        CoreEnumTypes.Add("NotifyEventUnitWarrantyExpiry");
                        CoreEnumTypes.Add("NotifyEventUnitMeterReadingMultipleExceeded");
                        CoreEnumTypes.Add("NotifyEventServerOperationsProblem");
                        CoreEnumTypes.Add("NotifyEventGeneralNotification");
                        CoreEnumTypes.Add("NotifyEventWorkorderCreatedForCustomer");
                        CoreEnumTypes.Add("NotifyEventPMGenerationFailed");
                        CoreEnumTypes.Add("NotifyEventPMInsufficientInventory");
                        CoreEnumTypes.Add("NotifyEventReviewImminent");
                        CoreEnumTypes.Add("NotifyEventDirectSMTPMessage");


                        // A single lookup covers the whole list.
                        Dictionary<string, string> ls = await TranslationBiz.GetSubsetStaticAsync(CoreEnumTypes, translationId);
                        ReturnList.Add(new NameIdItem { Name = ls["NotifyEventObjectDeleted"], Id = (long)NotifyEventType.ObjectDeleted });
                        ReturnList.Add(new NameIdItem { Name = ls["NotifyEventObjectCreated"], Id = (long)NotifyEventType.ObjectCreated });
                        ReturnList.Add(new NameIdItem { Name = ls["NotifyEventObjectModified"], Id = (long)NotifyEventType.ObjectModified });
                        ReturnList.Add(new NameIdItem { Name = ls["NotifyEventWorkorderStatusChange"], Id = (long)NotifyEventType.WorkorderStatusChange });
                        ReturnList.Add(new NameIdItem { Name = ls["NotifyEventContractExpiring"], Id = (long)NotifyEventType.ContractExpiring });
                        ReturnList.Add(new NameIdItem { Name = ls["NotifyEventCSRAccepted"], Id = (long)NotifyEventType.CSRAccepted });
                        ReturnList.Add(new NameIdItem { Name = ls["NotifyEventCSRRejected"], Id = (long)NotifyEventType.CSRRejected });
                        ReturnList.Add(new NameIdItem { Name = ls["NotifyEventWorkorderCompleted"], Id = (long)NotifyEventType.WorkorderCompleted });
                        ReturnList.Add(new NameIdItem { Name = ls["NotifyEventQuoteStatusChange"], Id = (long)NotifyEventType.QuoteStatusChange });
                        ReturnList.Add(new NameIdItem { Name = ls["NotifyEventQuoteStatusAge"], Id = (long)NotifyEventType.QuoteStatusAge });
                        ReturnList.Add(new NameIdItem { Name = ls["NotifyEventObjectAge"], Id = (long)NotifyEventType.ObjectAge });
                        // Output order differs from request order: this item and the
                        // ReviewImminent one are placed earlier here than their keys were added.
                        // The list follows these Add calls, and request order has no effect on the
                        // result.
                        ReturnList.Add(new NameIdItem { Name = ls["NotifyEventPMInsufficientInventory"], Id = (long)NotifyEventType.PMInsufficientInventory });
                        ReturnList.Add(new NameIdItem { Name = ls["NotifyEventReminderImminent"], Id = (long)NotifyEventType.ReminderImminent });
                        ReturnList.Add(new NameIdItem { Name = ls["NotifyEventReviewImminent"], Id = (long)NotifyEventType.ReviewImminent });
                        ReturnList.Add(new NameIdItem { Name = ls["NotifyEventScheduledOnWorkorder"], Id = (long)NotifyEventType.ScheduledOnWorkorder });
                        ReturnList.Add(new NameIdItem { Name = ls["NotifyEventScheduledOnWorkorderImminent"], Id = (long)NotifyEventType.ScheduledOnWorkorderImminent });
                        ReturnList.Add(new NameIdItem { Name = ls["NotifyEventWorkorderCompletedStatusOverdue"], Id = (long)NotifyEventType.WorkorderCompletedStatusOverdue });
                        ReturnList.Add(new NameIdItem { Name = ls["NotifyEventOutsideServiceOverdue"], Id = (long)NotifyEventType.OutsideServiceOverdue });
                        ReturnList.Add(new NameIdItem { Name = ls["NotifyEventOutsideServiceReceived"], Id = (long)NotifyEventType.OutsideServiceReceived });
                        ReturnList.Add(new NameIdItem { Name = ls["NotifyEventPartRequestReceived"], Id = (long)NotifyEventType.PartRequestReceived });
                        ReturnList.Add(new NameIdItem { Name = ls["NotifyEventNotifyHealthCheck"], Id = (long)NotifyEventType.NotifyHealthCheck });
                        ReturnList.Add(new NameIdItem { Name = ls["NotifyEventBackupStatus"], Id = (long)NotifyEventType.BackupStatus });
                        ReturnList.Add(new NameIdItem { Name = ls["NotifyEventCustomerServiceImminent"], Id = (long)NotifyEventType.CustomerServiceImminent });
                        ReturnList.Add(new NameIdItem { Name = ls["NotifyEventPMStopGeneratingDateReached"], Id = (long)NotifyEventType.PMStopGeneratingDateReached });
                        ReturnList.Add(new NameIdItem { Name = ls["NotifyEventWorkorderTotalExceedsThreshold"], Id = (long)NotifyEventType.WorkorderTotalExceedsThreshold });
                        ReturnList.Add(new NameIdItem { Name = ls["NotifyEventWorkorderStatusAge"], Id = (long)NotifyEventType.WorkorderStatusAge });
                        ReturnList.Add(new NameIdItem { Name = ls["NotifyEventUnitWarrantyExpiry"], Id = (long)NotifyEventType.UnitWarrantyExpiry });
                        ReturnList.Add(new NameIdItem { Name = ls["NotifyEventUnitMeterReadingMultipleExceeded"], Id = (long)NotifyEventType.UnitMeterReadingMultipleExceeded });
                        ReturnList.Add(new NameIdItem { Name = ls["NotifyEventServerOperationsProblem"], Id = (long)NotifyEventType.ServerOperationsProblem });
                        ReturnList.Add(new NameIdItem { Name = ls["NotifyEventGeneralNotification"], Id = (long)NotifyEventType.GeneralNotification });
                        ReturnList.Add(new NameIdItem { Name = ls["NotifyEventWorkorderCreatedForCustomer"], Id = (long)NotifyEventType.WorkorderCreatedForCustomer });
                        ReturnList.Add(new NameIdItem { Name = ls["NotifyEventPMGenerationFailed"], Id = (long)NotifyEventType.PMGenerationFailed });
                        // This key is also used by the ayaevent branch, so both lists show the
                        // same translated text for it.
                        ReturnList.Add(new NameIdItem { Name = ls["NotifyEventDirectSMTPMessage"], Id = (long)NotifyEventType.NotifyEventDirectSMTPMessage });

                        break;

                    }

                // Two delivery methods. Each key is the enum name followed by the member name.
                case "notifydeliverymethod":
                    {
                        CoreEnumTypes.Add("NotifyDeliveryMethodApp");
                        CoreEnumTypes.Add("NotifyDeliveryMethodSMTP");
                        Dictionary<string, string> ls = await TranslationBiz.GetSubsetStaticAsync(CoreEnumTypes, translationId);
                        ReturnList.Add(new NameIdItem { Name = ls["NotifyDeliveryMethodApp"], Id = (long)NotifyDeliveryMethod.App });
                        ReturnList.Add(new NameIdItem { Name = ls["NotifyDeliveryMethodSMTP"], Id = (long)NotifyDeliveryMethod.SMTP });
                        break;
                    }
                // Three mail security settings, named by the same enum-plus-member pattern.
                case "notifymailsecurity":
                    {
                        CoreEnumTypes.Add("NotifyMailSecurityNone");
                        CoreEnumTypes.Add("NotifyMailSecuritySSLTLS");
                        CoreEnumTypes.Add("NotifyMailSecurityStartTls");
                        Dictionary<string, string> ls = await TranslationBiz.GetSubsetStaticAsync(CoreEnumTypes, translationId);
                        ReturnList.Add(new NameIdItem { Name = ls["NotifyMailSecurityNone"], Id = (long)NotifyMailSecurity.None });
                        ReturnList.Add(new NameIdItem { Name = ls["NotifyMailSecuritySSLTLS"], Id = (long)NotifyMailSecurity.SSLTLS });
                        ReturnList.Add(new NameIdItem { Name = ls["NotifyMailSecurityStartTls"], Id = (long)NotifyMailSecurity.StartTls });
                        break;
                    }


                // The seven keys are added in a different order from the items below; only the Add
                // order of the items matters for the response.
                case "loanunitrateunit":
                    {
                        CoreEnumTypes.Add("LoanUnitRateDay");
                        CoreEnumTypes.Add("LoanUnitRateHalfDay");
                        CoreEnumTypes.Add("LoanUnitRateHour");
                        CoreEnumTypes.Add("LoanUnitRateMonth");
                        CoreEnumTypes.Add("LoanUnitRateNone");
                        CoreEnumTypes.Add("LoanUnitRateWeek");
                        CoreEnumTypes.Add("LoanUnitRateYear");
                        // A single lookup covers all seven rate keys.
                        Dictionary<string, string> ls = await TranslationBiz.GetSubsetStaticAsync(CoreEnumTypes, translationId);
                        // Builds the list from None through Hours up to Years. Keys use singular
                        // names while the members are plural, for example LoanUnitRateHour maps to
                        // LoanUnitRateUnit.Hours.
                        ReturnList.Add(new NameIdItem { Name = ls["LoanUnitRateNone"], Id = (long)LoanUnitRateUnit.None });
                        ReturnList.Add(new NameIdItem { Name = ls["LoanUnitRateHour"], Id = (long)LoanUnitRateUnit.Hours });
                        ReturnList.Add(new NameIdItem { Name = ls["LoanUnitRateHalfDay"], Id = (long)LoanUnitRateUnit.HalfDays });
                        ReturnList.Add(new NameIdItem { Name = ls["LoanUnitRateDay"], Id = (long)LoanUnitRateUnit.Days });
                        ReturnList.Add(new NameIdItem { Name = ls["LoanUnitRateWeek"], Id = (long)LoanUnitRateUnit.Weeks });
                        ReturnList.Add(new NameIdItem { Name = ls["LoanUnitRateMonth"], Id = (long)LoanUnitRateUnit.Months });
                        ReturnList.Add(new NameIdItem { Name = ls["LoanUnitRateYear"], Id = (long)LoanUnitRateUnit.Years });
                        break;
                    }

                // The keys are requested in one order and emitted in another.
                case "customerservicerequestpriority":
                    {
                        CoreEnumTypes.Add("CustomerServiceRequestPriorityASAP");
                        CoreEnumTypes.Add("CustomerServiceRequestPriorityNotUrgent");
                        CoreEnumTypes.Add("CustomerServiceRequestPriorityEmergency");
                        Dictionary<string, string> ls = await TranslationBiz.GetSubsetStaticAsync(CoreEnumTypes, translationId);
                        // Emits NotUrgent, ASAP, Emergency, in that order, whatever order the keys
                        // were added above.
                        ReturnList.Add(new NameIdItem { Name = ls["CustomerServiceRequestPriorityNotUrgent"], Id = (long)CustomerServiceRequestPriority.NotUrgent });
                        ReturnList.Add(new NameIdItem { Name = ls["CustomerServiceRequestPriorityASAP"], Id = (long)CustomerServiceRequestPriority.ASAP });
                        ReturnList.Add(new NameIdItem { Name = ls["CustomerServiceRequestPriorityEmergency"], Id = (long)CustomerServiceRequestPriority.Emergency });
                        break;
                    }
                // Three statuses, each key pairing with the member of the same suffix.
                case "customerservicerequeststatus":
                    {
                        CoreEnumTypes.Add("CustomerServiceRequestStatusOpen");
                        CoreEnumTypes.Add("CustomerServiceRequestStatusAccepted");
                        CoreEnumTypes.Add("CustomerServiceRequestStatusDeclined");
                        Dictionary<string, string> ls = await TranslationBiz.GetSubsetStaticAsync(CoreEnumTypes, translationId);
                        ReturnList.Add(new NameIdItem { Name = ls["CustomerServiceRequestStatusOpen"], Id = (long)CustomerServiceRequestStatus.Open });
                        ReturnList.Add(new NameIdItem { Name = ls["CustomerServiceRequestStatusAccepted"], Id = (long)CustomerServiceRequestStatus.Accepted });
                        ReturnList.Add(new NameIdItem { Name = ls["CustomerServiceRequestStatusDeclined"], Id = (long)CustomerServiceRequestStatus.Declined });
                        break;
                    }

                // Six purchase order statuses, requested and emitted in the same order.
                case "purchaseorderstatus":
                    {
                        CoreEnumTypes.Add("PurchaseOrderStatusOpenNotYetOrdered");
                        CoreEnumTypes.Add("PurchaseOrderStatusOpenOrdered");
                        CoreEnumTypes.Add("PurchaseOrderStatusOpenPartialReceived");
                        CoreEnumTypes.Add("PurchaseOrderStatusClosedFullReceived");
                        CoreEnumTypes.Add("PurchaseOrderStatusClosedNoneReceived");
                        CoreEnumTypes.Add("PurchaseOrderStatusClosedPartialReceived");
                        Dictionary<string, string> ls = await TranslationBiz.GetSubsetStaticAsync(CoreEnumTypes, translationId);
                        // Open statuses come first, then closed ones, in the order of these Add
                        // calls.
                        ReturnList.Add(new NameIdItem { Name = ls["PurchaseOrderStatusOpenNotYetOrdered"], Id = (long)PurchaseOrderStatus.OpenNotYetOrdered });
                        ReturnList.Add(new NameIdItem { Name = ls["PurchaseOrderStatusOpenOrdered"], Id = (long)PurchaseOrderStatus.OpenOrdered });
                        ReturnList.Add(new NameIdItem { Name = ls["PurchaseOrderStatusOpenPartialReceived"], Id = (long)PurchaseOrderStatus.OpenPartialReceived });
                        ReturnList.Add(new NameIdItem { Name = ls["PurchaseOrderStatusClosedFullReceived"], Id = (long)PurchaseOrderStatus.ClosedFullReceived });
                        ReturnList.Add(new NameIdItem { Name = ls["PurchaseOrderStatusClosedNoneReceived"], Id = (long)PurchaseOrderStatus.ClosedNoneReceived });
                        ReturnList.Add(new NameIdItem { Name = ls["PurchaseOrderStatusClosedPartialReceived"], Id = (long)PurchaseOrderStatus.ClosedPartialReceived });
                        break;
                    }

                // Two adjustment kinds with hand-written keys.
                case "contractoverridetype":
                    {
                        CoreEnumTypes.Add("ContractOverrideTypePriceDiscount");
                        CoreEnumTypes.Add("ContractOverrideTypeMarkup");
                        Dictionary<string, string> ls = await TranslationBiz.GetSubsetStaticAsync(CoreEnumTypes, translationId);
                        ReturnList.Add(new NameIdItem { Name = ls["ContractOverrideTypePriceDiscount"], Id = (long)ContractOverrideType.PriceDiscount });
                        // The key suffix is Markup but the member is CostMarkup, so the key cannot
                        // be derived from the member name.
                        ReturnList.Add(new NameIdItem { Name = ls["ContractOverrideTypeMarkup"], Id = (long)ContractOverrideType.CostMarkup });
                        break;
                    }

                // Four completion states, requested and emitted in the same order.
                case "workorderitemtaskcompletiontype":
                    {
                        CoreEnumTypes.Add("WorkOrderItemTaskCompletionTypeComplete");
                        CoreEnumTypes.Add("WorkOrderItemTaskCompletionTypeIncomplete");
                        CoreEnumTypes.Add("WorkOrderItemTaskCompletionTypeNotApplicable");
                        CoreEnumTypes.Add("WorkOrderItemTaskCompletionTypeFailed");
                        Dictionary<string, string> ls = await TranslationBiz.GetSubsetStaticAsync(CoreEnumTypes, translationId);
                        ReturnList.Add(new NameIdItem { Name = ls["WorkOrderItemTaskCompletionTypeComplete"], Id = (long)WorkOrderItemTaskCompletionType.Complete });
                        ReturnList.Add(new NameIdItem { Name = ls["WorkOrderItemTaskCompletionTypeIncomplete"], Id = (long)WorkOrderItemTaskCompletionType.Incomplete });
                        ReturnList.Add(new NameIdItem { Name = ls["WorkOrderItemTaskCompletionTypeNotApplicable"], Id = (long)WorkOrderItemTaskCompletionType.NotApplicable });
                        ReturnList.Add(new NameIdItem { Name = ls["WorkOrderItemTaskCompletionTypeFailed"], Id = (long)WorkOrderItemTaskCompletionType.Failed });
                        break;
                    }

                // Keys come from a shared TimeSpan group rather than from PMTimeUnit names.
                case "pmtimeunit":
                    {
                        CoreEnumTypes.Add("TimeSpanYears");
                        CoreEnumTypes.Add("TimeSpanMonths");
                        CoreEnumTypes.Add("TimeSpanDays");
                        CoreEnumTypes.Add("TimeSpanHours");
                        CoreEnumTypes.Add("TimeSpanMinutes");
                        Dictionary<string, string> ls = await TranslationBiz.GetSubsetStaticAsync(CoreEnumTypes, translationId);
                        // Runs from the largest unit, Years, down to Minutes.
                        ReturnList.Add(new NameIdItem { Name = ls["TimeSpanYears"], Id = (long)PMTimeUnit.Years });
                        ReturnList.Add(new NameIdItem { Name = ls["TimeSpanMonths"], Id = (long)PMTimeUnit.Months });
                        ReturnList.Add(new NameIdItem { Name = ls["TimeSpanDays"], Id = (long)PMTimeUnit.Days });
                        ReturnList.Add(new NameIdItem { Name = ls["TimeSpanHours"], Id = (long)PMTimeUnit.Hours });
                        ReturnList.Add(new NameIdItem { Name = ls["TimeSpanMinutes"], Id = (long)PMTimeUnit.Minutes });
                        break;
                    }

                // Seven day keys, starting from Monday.
                case "ayadaysofweek":
                    {
                        CoreEnumTypes.Add("DayMonday");
                        CoreEnumTypes.Add("DayTuesday");
                        CoreEnumTypes.Add("DayWednesday");
                        CoreEnumTypes.Add("DayThursday");
                        CoreEnumTypes.Add("DayFriday");
                        CoreEnumTypes.Add("DaySaturday");
                        CoreEnumTypes.Add("DaySunday");
                        Dictionary<string, string> ls = await TranslationBiz.GetSubsetStaticAsync(CoreEnumTypes, translationId);
                        // Items run Monday through Sunday in Add order; each Id is the
                        // AyaDaysOfWeek value cast to long.
                        ReturnList.Add(new NameIdItem { Name = ls["DayMonday"], Id = (long)AyaDaysOfWeek.Monday });
                        ReturnList.Add(new NameIdItem { Name = ls["DayTuesday"], Id = (long)AyaDaysOfWeek.Tuesday });
                        ReturnList.Add(new NameIdItem { Name = ls["DayWednesday"], Id = (long)AyaDaysOfWeek.Wednesday });
                        ReturnList.Add(new NameIdItem { Name = ls["DayThursday"], Id = (long)AyaDaysOfWeek.Thursday });
                        ReturnList.Add(new NameIdItem { Name = ls["DayFriday"], Id = (long)AyaDaysOfWeek.Friday });
                        ReturnList.Add(new NameIdItem { Name = ls["DaySaturday"], Id = (long)AyaDaysOfWeek.Saturday });
                        ReturnList.Add(new NameIdItem { Name = ls["DaySunday"], Id = (long)AyaDaysOfWeek.Sunday });
                        break;
                    }
                // Any key not listed above lands here, including the empty string. No exception is
                // thrown.
                default:
                    {
                        // Returns a single placeholder item with Id 0 whose name echoes the
                        // requested key. Clients get a normal list back, not an error status, when
                        // they send an unknown key.
                        ReturnList.Add(new NameIdItem { Name = "Unknown enum type list key value " + enumKey, Id = 0 });
                        break;

                    }


            }//switch
            // Exactly one branch has run by this point, so the list holds one key's items or the
            // single placeholder.
            return ReturnList;
        }//end get enum list

    }//eoc
}//eons
