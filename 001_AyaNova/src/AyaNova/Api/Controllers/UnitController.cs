/*
 * Serves the versioned REST endpoints for units: create, read, update and delete, plus the map
 * address, a tag-based bulk selection list, warranty and recent work-order history, active
 * contract status, and meter readings. Every action runs the same gatekeeper first: a closed
 * server state gives 503, then a role or rights check gives 403, then model validation gives 400.
 * The main CRUD actions hand the work to UnitBiz or UnitMeterReadingBiz and turn a null or false
 * result into an error response built from that biz object's Errors. The lookup endpoints instead
 * query the shared AyContext directly, either through LINQ with no tracking or through raw SQL
 * commands run on the context's own database connection.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Text;
using System.Linq;
using System.Data;
using System.Data.Common;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.EntityFrameworkCore;
using AyaNova.Util;
using AyaNova.Biz;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Models;
using Asp.Versioning;

namespace AyaNova.Api.Controllers
{
    /// <summary>
    /// Client side API Unit endpoints
    /// </summary>
    [ApiController]
    [ApiVersion("8.0")]
    [Route("api/v{version:apiVersion}/unit")]
    [Produces("application/json")]
    [Authorize]
    public class UnitController : ControllerBase
    {
        /// <summary>
        /// Request-scoped database context shared by the biz objects and by the raw SQL commands
        /// below, which borrow its connection.
        /// </summary>
        private readonly AyContext ct;
        private readonly ILogger<UnitController> log;
        /// <summary>
        /// Global server state; its IsOpen, ApiErrorCode and Reason drive the 503 response that
        /// opens every action.
        /// </summary>
        private readonly ApiServerState serverState;

        /// <summary>
        /// All three dependencies are injected per request and kept unchanged for the life of the
        /// controller instance.
        /// </summary>
        public UnitController(AyContext dbcontext, ILogger<UnitController> logger, ApiServerState apiServerState)
        {
            ct = dbcontext;
            log = logger;
            serverState = apiServerState;
        }

        /// <summary>
        /// Create Unit
        /// </summary>
        /// <param name="newObject"></param>
        /// <param name="apiVersion"></param>
        [HttpPost]
        public async Task<IActionResult> PostUnit([FromBody] Unit newObject, ApiVersion apiVersion)
        {
            //GATEKEEPER///////////////////////////////////
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));//503 Service Unavailable
            // The biz object is created before the role check because its BizType is the type that
            // check tests.
            UnitBiz biz = UnitBiz.GetBiz(ct, HttpContext);
            // Creation needs a create role on the biz type; a caller without it gets 403 before
            // the body is validated or used.
            if (!Authorized.HasCreateRole(HttpContext.Items, biz.BizType)) return StatusCode(403, new ApiNotAuthorizedResponse());//403
            if (!ModelState.IsValid) return BadRequest(new ApiErrorResponse(ModelState));//400
            //////////////////////////////////////////////

            var dbObject = await biz.CreateAsync(newObject);
            // CreateAsync signals failure with null, and the reasons are then read from biz.Errors
            // for the 400 body.
            if (dbObject == null) return BadRequest(new ApiErrorResponse(biz.Errors));//400
            // Returns 201 with a Location pointing at GetUnit for the new id and the caller's API
            // version, plus the created object in the body.
            return CreatedAtAction(nameof(GetUnit), new { id = dbObject.Id, version = apiVersion.ToString() }, new ApiCreatedResponse(dbObject));//201
        }

        /// <summary>
        /// Customer Create Unit
        /// </summary>
        /// <param name="newObject"></param>
        /// <param name="apiVersion"></param>
        [HttpPost("customerunit")]
        public async Task<IActionResult> CustomerPostUnit([FromBody] CustomerPostUnit newObject, ApiVersion apiVersion)
        {
            //GATEKEEPER///////////////////////////////////
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));//503 Service Unavailable
            // Customer creation does not use the role check; permission comes from the customer
            // user's effective rights, looked up by the biz object's UserId.
            var biz = UnitBiz.GetBiz(ct, HttpContext);
            // Passing null as the second argument lets UserBiz work out the rights from the user
            // alone; CreateUnit must be true to continue.
            var userRights = await UserBiz.CustomerUserEffectiveRightsAsync(biz.UserId, null);
            if (!userRights.CreateUnit) return StatusCode(403, new ApiNotAuthorizedResponse());//403
            if (!ModelState.IsValid) return BadRequest(new ApiErrorResponse(ModelState));//400
            //////////////////////////////////////////////

            var created = await biz.CustomerCreateAsync(newObject);
            //NOTE: id returned is all that's needed here
            if (created == null) return BadRequest(new ApiErrorResponse(biz.Errors));//400
            // Answers 200 with whatever CustomerCreateAsync returned, not 201 with a location as
            // PostUnit does.
            return Ok(ApiOkResponse.Response(created));
        }


        /// <summary>
        /// Get Unit
        /// </summary>
        /// <param name="id"></param>
        [HttpGet("{id}")]
        public async Task<IActionResult> GetUnit([FromRoute] long id)
        {
            //GATEKEEPER///////////////////////////////////
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));//503 Service Unavailable
            UnitBiz biz = UnitBiz.GetBiz(ct, HttpContext);
            // Reading a single unit needs the full read role on the biz type.
            if (!Authorized.HasReadFullRole(HttpContext.Items, biz.BizType)) return StatusCode(403, new ApiNotAuthorizedResponse());//403   
            if (!ModelState.IsValid) return BadRequest(new ApiErrorResponse(ModelState));//400
            //////////////////////////////////////////////

            var dbObject = await biz.GetAsync(id, true);
            // GetAsync returns null for an id with no unit, which maps to 404 NOT_FOUND.
            if (dbObject == null) return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));
            return Ok(ApiOkResponse.Response(dbObject));//200
        }

        /// <summary>
        /// Update Unit
        /// </summary>
        /// <param name="updatedObject"></param>
        [HttpPut]
        public async Task<IActionResult> PutUnit([FromBody] Unit updatedObject)
        {
            //GATEKEEPER///////////////////////////////////
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));//503 Service Unavailable
            // Here the model state is checked before the biz object is built, unlike PostUnit; the
            // response codes are the same either way.
            if (!ModelState.IsValid) return BadRequest(new ApiErrorResponse(ModelState));//400
            var biz = UnitBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasModifyRole(HttpContext.Items, biz.BizType)) return StatusCode(403, new ApiNotAuthorizedResponse());//403
            //////////////////////////////////////////////

            var dbObject = await biz.PutAsync(updatedObject);
            // A null from PutAsync means the update was refused, and biz.Errors holds the reason.
            if (dbObject == null)
            {
                //Determine cause: either validation or concurrency
                if (biz.Errors.Exists(z => z.Code == ApiErrorCode.CONCURRENCY_CONFLICT))
                    return StatusCode(409, new ApiErrorResponse(biz.Errors));//409
                // Any refusal without a CONCURRENCY_CONFLICT code, such as a validation failure,
                // comes back as 400.
                return BadRequest(new ApiErrorResponse(biz.Errors));//400
            }
            // Only the new concurrency token is returned; the client must send it with its next
            // update or that update will hit the 409 path.
            return Ok(ApiOkResponse.Response(new { concurrency = dbObject.Concurrency }));
        }

        /// <summary>
        /// Delete unit
        /// </summary>
        /// <param name="id"></param>
        [HttpDelete("{id}")]
        public async Task<IActionResult> DeleteUnit([FromRoute] long id)
        {
            //GATEKEEPER///////////////////////////////////
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));//503 Service Unavailable
            if (!ModelState.IsValid) return BadRequest(new ApiErrorResponse(ModelState));//400
            var biz = UnitBiz.GetBiz(ct, HttpContext);
            if (!Authorized.HasDeleteRole(HttpContext.Items, biz.BizType)) return StatusCode(403, new ApiNotAuthorizedResponse());//403
            //////////////////////////////////////////////

            //Delete and return result
            var ok = await biz.DeleteAsync(id);
            // A false result means the delete was refused, and biz.Errors explains why in the 400
            // body.
            if (!ok) return BadRequest(new ApiErrorResponse(biz.Errors));
            return NoContent();//204            
        }


        /// <summary>
        /// Get location for map based on id
        /// </summary>
        /// <param name="id"></param>
        [HttpGet("address/{id}")]
        public async Task<IActionResult> GetUnitServiceAddress([FromRoute] long id)
        {
            //GATEKEEPER///////////////////////////////////
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));//503 Service Unavailable
            // No biz object here, so the role is checked directly against AyaType.Unit and the
            // unit row is read straight from the context.
            if (!Authorized.HasReadFullRole(HttpContext.Items, AyaType.Unit)) return StatusCode(403, new ApiNotAuthorizedResponse());//403   
            if (!ModelState.IsValid) return BadRequest(new ApiErrorResponse(ModelState));//400
            //////////////////////////////////////////////
            var dbObject = await ct.Unit.AsNoTracking().Where(x => x.Id == id).FirstOrDefaultAsync();
            if (dbObject == null) return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));
            // Packs the unit's serial, postal address parts and coordinates into one AddressRecord
            // under an "address" key for the map client.
            return Ok(ApiOkResponse.Response(new { address = new AddressRecord(dbObject.Serial, dbObject.Address, dbObject.City, dbObject.Region, dbObject.Country, dbObject.AddressPostal, dbObject.Latitude, dbObject.Longitude) }));//200        
        }
        /// <summary>
        /// Holds one row of the bulk list so it can be sorted in memory; its field order differs
        /// from the SQL column order.
        /// </summary>
        record InternalUnitListForSorting(string CustomerName, string UnitSerial, long UnitId);

        /// <summary>
        /// Request body for the bulk list: the tags every unit must carry, and an optional customer
        /// id used as a filter.
        /// </summary>
        public record UnitListByTagParams(List<string> tags, long? restrictToCustomerId);

        /// <summary>
        /// Uses POST so the tag list can travel in the body, even though the action only reads
        /// data.
        /// </summary>
        [HttpPost]
        [Route("bulk-add-selection-list")]
        public async Task<IActionResult> GetBulkAddList([FromBody] UnitListByTagParams searchParam)
        {
            //GATEKEEPER///////////////////////////////////
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));//503 Service Unavailable
            if (!Authorized.HasReadFullRole(HttpContext.Items, AyaType.Unit)) return StatusCode(403, new ApiNotAuthorizedResponse());//403   
            if (!ModelState.IsValid) return BadRequest(new ApiErrorResponse(ModelState));//400
            //////////////////////////////////////////////
            if (searchParam.tags.Count == 0) return BadRequest(new ApiErrorResponse(ApiErrorCode.INVALID_OPERATION, "tags", "tags are required"));
            //list of units sorted by customer, uses tags to find them
            var sbQuery = new StringBuilder();
            // Left join, so a unit with no customer still matches the tag filter.
            sbQuery.Append("select aunit.id,aunit.serial, acustomer.name from aunit left join acustomer on aunit.customerid=acustomer.id where aunit.tags ");
            //Create a postgres array style string of parameters to insert
            //ie: "@> array[@tag0::varchar(255),@tag1::varchar(255)]";
            var sb = new StringBuilder();
            // The PostgreSQL @> operator means the unit's tags array contains every element of the
            // array on the right.
            sb.Append(@"@> array[");
            int tagIndex = 0;
            foreach (var s in searchParam.tags)
            {
                // For tags ["a","b"] the loop builds "@tag0::varchar(255),@tag1::varchar(255),",
                // and the index matches the parameter names bound later.
                sb.Append($"@tag{tagIndex++}::varchar(255),");
            }
            // Removes the trailing comma so the result reads "@>
            // array[@tag0::varchar(255),@tag1::varchar(255)]" once the closing bracket is added.
            sbQuery.Append(sb.ToString().TrimEnd(','));
            sbQuery.Append("]");
            // A null or zero customer id means no customer filter; for 42 the clause becomes " and
            // customerid=42".
            if (searchParam.restrictToCustomerId is not null && searchParam.restrictToCustomerId != 0)
            {
                // The id is a long, so it is written into the SQL text as digits.
                sbQuery.Append($" and customerid={searchParam.restrictToCustomerId}");
            }
            var slist = new List<InternalUnitListForSorting>();
            // The command is built on the context's own connection, so it runs against the same
            // database as EF Core.
            using (var cmd = ct.Database.GetDbConnection().CreateCommand())
            {
                // The connection has to be open before ExecuteReaderAsync; OpenConnectionAsync
                // opens the one the context manages.
                await ct.Database.OpenConnectionAsync();

                cmd.CommandText = sbQuery.ToString();
                // Adds one parameter per tag with the same index used in the SQL text, tag0 to
                // tag0, tag1 to tag1, and so on.
                for (int i = 0; i < searchParam.tags.Count; i++)
                {
                    var p = cmd.CreateParameter();
                    p.ParameterName = $"tag{i}";
                    // A null tag is sent as an empty string, so it can only match units that carry
                    // an empty tag.
                    p.Value = searchParam.tags[i] ?? string.Empty;
                    cmd.Parameters.Add(p);
                }
                // The reader and the command are disposed when their using scopes end, the reader
                // first.
                using var dr = await cmd.ExecuteReaderAsync();
                while (dr.Read())
                {
                    // Column 0 is the id, 1 the serial and 2 the customer name, passed in the
                    // record's order: name, serial, id.
                    slist.Add(new InternalUnitListForSorting(dr.GetString(2), dr.GetString(1), dr.GetInt64(0)));
                }
            }
            // Sorting happens in memory after the read, by customer name and then by unit serial,
            // so the SQL has no ORDER BY.
            var ret = slist.OrderBy(z => z.CustomerName).ThenBy(z => z.UnitSerial);
            return Ok(ApiOkResponse.Response(ret));//200
        }
        //GET SERVICE WARRANTY

        //DS MODAL INITIAL WARRANTY AND CONTRACT DATA CHECK
        public class UnitServiceWarrantyInfo
        {
            /// <summary>
            /// The list starts empty instead of null, so a unit with no work orders serializes as
            /// an empty array.
            /// </summary>
            public UnitServiceWarrantyInfo()
            {
                RecentWorkOrders = new List<RecentWorkOrder>();
            }
            public List<RecentWorkOrder> RecentWorkOrders { get; set; }
            public DateTime? PurchaseDate { get; set; }
            public string PurchasedFromVendor { get; set; }
            public long? PurchaseFromVendorId { get; set; }
            public string PurchaseReceiptNumber { get; set; }
            /// <summary>
            /// When true, WarrantyExpiryDate is left null, because a lifetime warranty has no end
            /// date.
            /// </summary>
            public bool LifeTimeWarranty { get; set; }
            /// <summary>
            /// Stays null when there is no purchase date, no warranty length, or the warranty is
            /// lifetime.
            /// </summary>
            public DateTime? WarrantyExpiryDate { get; set; }
            public string WarrantyTerms { get; set; }

        }
        /// <summary>
        /// Every part is nullable, but the reader below fills Serial and Id every time and leaves
        /// only ServiceDate null.
        /// </summary>
        public record RecentWorkOrder(long? Serial, long? Id, DateTime? ServiceDate);

        [HttpGet("service-warranty-info/{id}")]
        public async Task<IActionResult> GetUnitServiceWarrantyInfo([FromRoute] long id)
        {
            //GATEKEEPER///////////////////////////////////
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));//503 Service Unavailable
            if (!Authorized.HasReadFullRole(HttpContext.Items, AyaType.Unit)) return StatusCode(403, new ApiNotAuthorizedResponse());//403   
            if (!ModelState.IsValid) return BadRequest(new ApiErrorResponse(ModelState));//400
            //////////////////////////////////////////////

            var u = await ct.Unit.AsNoTracking().Where(x => x.Id == id).FirstOrDefaultAsync();
            if (u == null) return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));

            // Purchase details are copied straight from the unit; the vendor name is looked up
            // only when a vendor id is set.
            UnitServiceWarrantyInfo ret = new UnitServiceWarrantyInfo();

            //DS MODAL  Warranty & Contract Data Check
            ret.PurchaseReceiptNumber = u.Receipt;
            ret.PurchaseDate = u.PurchasedDate;
            ret.PurchaseFromVendorId = u.PurchasedFromVendorId;
            // If the vendor id points to no row, FirstOrDefaultAsync gives null and
            // PurchasedFromVendor stays null.
            if (u.PurchasedFromVendorId != null)
            {
                ret.PurchasedFromVendor = await ct.Vendor.AsNoTracking().Where(x => x.Id == u.PurchasedFromVendorId).Select(x => x.Name).FirstOrDefaultAsync();
            }

            //Does unit have warranty or use model warranty?
            UnitModel model = null;
            // The model is loaded only when the unit names one, and stays null if that id has no
            // row.
            if (u.UnitModelId != null)
                model = await ct.UnitModel.AsNoTracking().Where(x => x.Id == u.UnitModelId).FirstOrDefaultAsync();

            //Get effective warranty time values
            if (u.OverrideModelWarranty || model == null)
            {
                //Unit
                ret.LifeTimeWarranty = u.LifeTimeWarranty;
                ret.WarrantyTerms = u.WarrantyTerms;
                // The unit's own warranty is used when it overrides its model or has no model at
                // all.
                if (!u.LifeTimeWarranty && u.WarrantyLength != null && u.PurchasedDate != null)
                {
                    // AddMonths clamps to the end of the month: a purchase on January 31 with a
                    // length of 1 expires February 28, or 29 in a leap year.
                    ret.WarrantyExpiryDate = u.PurchasedDate.Value.AddMonths((int)u.WarrantyLength);
                }
            }
            else
            {
                //Model
                ret.LifeTimeWarranty = model.LifeTimeWarranty;
                ret.WarrantyTerms = model.WarrantyTerms;
                // Same rule using the model's lifetime flag and length, but still counted from the
                // unit's own purchase date.
                if (!model.LifeTimeWarranty && model.WarrantyLength != null && u.PurchasedDate != null)
                {
                    ret.WarrantyExpiryDate = u.PurchasedDate.Value.AddMonths((int)model.WarrantyLength);
                }
            }

            //Get work orders history for this unit
            string q = @"select distinct(aworkorder.serial), aworkorder.id, aworkorder.servicedate from aworkorder left join aworkorderitem on aworkorder.id=aworkorderitem.workorderid left join aworkorderitemunit on aworkorderitemunit.workorderitemid=aworkorderitem.id " +
                             $"where aworkorderitemunit.unitid={id} " +
                              "order by aworkorder.serial DESC limit 3";

            // The query finds work orders whose items refer to this unit, newest serial first, and
            // keeps at most three.
            using (var cmd = ct.Database.GetDbConnection().CreateCommand())
            {
                await ct.Database.OpenConnectionAsync();

                cmd.CommandText = q;
                using var dr = await cmd.ExecuteReaderAsync();
                // Each row becomes one RecentWorkOrder, in the query's descending serial order.
                while (dr.Read())
                {
                    // Service date is the only column checked for DB null; GetDateTime would throw
                    // on a null value.
                    bool n = await dr.IsDBNullAsync(2);
                    if (n == false)
                        ret.RecentWorkOrders.Add(new RecentWorkOrder(dr.GetInt64(0), dr.GetInt64(1), dr.GetDateTime(2)));
                    else
                        ret.RecentWorkOrders.Add(new RecentWorkOrder(dr.GetInt64(0), dr.GetInt64(1), null));
                }
            }


            return Ok(ApiOkResponse.Response(ret));//200
        }

        //DS MODAL service check // returns active contract info and metered status
        [HttpGet("work-order-info/{id}")]
        public async Task<IActionResult> GetUnitActiveContract([FromRoute] long id)
        {
            //GATEKEEPER///////////////////////////////////
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));//503 Service Unavailable
            // Reports whether the unit has a usable contract and whether it is metered; both
            // answers are built below as 200 responses.
            if (!Authorized.HasReadFullRole(HttpContext.Items, AyaType.Unit)) return StatusCode(403, new ApiNotAuthorizedResponse());//403   
            if (!ModelState.IsValid) return BadRequest(new ApiErrorResponse(ModelState));//400
            //////////////////////////////////////////////

            //Get Unit's contract if one is active
            var UnitInfo = await
                ct.Unit.AsNoTracking()
                    .Where(x => x.Id == id)
                    .Select(x => new { ContractId = x.ContractId, ContractExpires = x.ContractExpires, Metered = x.Metered })
                    .FirstOrDefaultAsync();

            //Not found is of course nonsense, this is someone screwing around or a bug/race etc.. since we KNOW the unit at this point
            //NotFound refers to data requested not found, not the unit in this case as that would obviously also give a 404 due to the gatekeeper
            if (UnitInfo == null || UnitInfo.ContractExpires >= DateTime.UtcNow == false)
            {
                //null contract or not active 
                return Ok(ApiOkResponse.Response(ret: new { ContractDetails = new NameIdItem() { Name = string.Empty, Id = 0 }, Metered = UnitInfo?.Metered ?? false }));//200
            }

            //Get the the name of the related contract if there is one
            var u = await ct.Contract.AsNoTracking().Where(x => x.Id == UnitInfo.ContractId).FirstOrDefaultAsync();
            // A contract row that is missing or marked inactive gets the same empty NameIdItem
            // (empty name, id 0) as an expired one.
            if (u == null || u.Active == false)
            {
                //null contract or not active
                return Ok(ApiOkResponse.Response(ret: new { ContractDetails = new NameIdItem() { Name = string.Empty, Id = 0 }, Metered = UnitInfo.Metered }));//200
            }
            else
            {
                // Only an unexpired, active contract returns its real name and id, together with
                // the unit's Metered flag.
                return Ok(ApiOkResponse.Response(ret: new { ContractDetails = new NameIdItem() { Name = u.Name, Id = u.Id }, Metered = UnitInfo.Metered }));//200
            }

        }

        /// <summary>
        /// Create UnitMeterReading
        /// </summary>
        /// <param name="newObject"></param>
        /// <param name="apiVersion"></param>
        //CREATE
        [HttpPost("meter-reading")]
        public async Task<IActionResult> PostUnitMeterReading([FromBody] UnitMeterReading newObject, ApiVersion apiVersion)
        {
            //GATEKEEPER///////////////////////////////////
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));//503 Service Unavailable
            // Meter readings have their own biz object, but the role checks below use AyaType.Unit
            // rather than that object's type.
            UnitMeterReadingBiz biz = UnitMeterReadingBiz.GetBiz(ct, HttpContext);
            // Recording a meter reading needs the create role on units, not a separate
            // meter-reading role.
            if (!Authorized.HasCreateRole(HttpContext.Items, AyaType.Unit)) return StatusCode(403, new ApiNotAuthorizedResponse());//403
            if (!ModelState.IsValid) return BadRequest(new ApiErrorResponse(ModelState));//400
            //////////////////////////////////////////////

            var dbObject = await biz.CreateAsync(newObject);
            if (dbObject == null) return BadRequest(new ApiErrorResponse(biz.Errors));//400
            // The Location header points at GetUnitMeterReading, the meter-reading read route, not
            // at GetUnit.
            return CreatedAtAction(nameof(GetUnitMeterReading), new { id = dbObject.Id, version = apiVersion.ToString() }, new ApiCreatedResponse(dbObject));//201
        }


        //READ
        [HttpGet("meter-reading/{id}")]
        public async Task<IActionResult> GetUnitMeterReading([FromRoute] long id)
        {
            //GATEKEEPER///////////////////////////////////
            if (!serverState.IsOpen) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));//503 Service Unavailable
            UnitMeterReadingBiz biz = UnitMeterReadingBiz.GetBiz(ct, HttpContext);
            // Reading a meter reading needs the full read role on units, the same as reading the
            // unit itself.
            if (!Authorized.HasReadFullRole(HttpContext.Items, AyaType.Unit)) return StatusCode(403, new ApiNotAuthorizedResponse());//403   
            if (!ModelState.IsValid) return BadRequest(new ApiErrorResponse(ModelState));//400
            //////////////////////////////////////////////

            var dbObject = await biz.GetAsync(id, true);
            if (dbObject == null) return NotFound(new ApiErrorResponse(ApiErrorCode.NOT_FOUND));
            return Ok(ApiOkResponse.Response(dbObject));//200
        }

    }//eoc
}//eons
