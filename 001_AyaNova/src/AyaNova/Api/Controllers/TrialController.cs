/*
 * Queues a background job that fills an empty database with generated sample data of a chosen
 * size, allowed only while the active license is a trial. The single endpoint validates the
 * request options, checks the license and whether the database counts as empty, and parses the
 * size name into a seed level. It then stores the options as JSON on an exclusive OpsJob handed to
 * JobsBiz and logs a creation event. It returns 202 with the job id without waiting for seeding to
 * run.
 */
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Biz;
using AyaNova.Models;
using Asp.Versioning;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
namespace AyaNova.Api.Controllers
{

    [ApiController]
    [ApiVersion("8.0")]
    [Route("api/v{version:apiVersion}/trial")]
    [Produces("application/json")]
    [Authorize]
    public class TrialController : ControllerBase
    {

        private readonly AyContext ct;
        private readonly ILogger<TrialController> log;
        private readonly ApiServerState serverState;



        public TrialController(AyContext dbcontext, ILogger<TrialController> logger, ApiServerState apiServerState)
        {
            this.ct = dbcontext;
            this.log = logger;
            this.serverState = apiServerState;
        }


        /// <summary>
        /// Request body for seeding. SeedLevel and TimeZoneOffset are required, ForceEmail must be
        /// a valid email address when supplied, and every field is copied into the job's JSON
        /// payload.
        /// </summary>
        public class SeedOptions
        {
            [Required]
            public string SeedLevel { get; set; }
            [Required]
            public decimal TimeZoneOffset { get; set; }
            public bool E2e { get; set; }

            [EmailAddress]
            public string ForceEmail { get; set; }
            public string AppendPassword { get; set; }
        }


        [HttpPost("seed")]
        public async Task<IActionResult> SeedTrialDatabase([FromBody] SeedOptions seedOptions)
        {

            // Seeding is refused with 503 when the server state reports closed; this action tests
            // IsClosed rather than the !IsOpen check used in the other controller.
            if (serverState.IsClosed) { return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason)); }

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            //Must be a trial 
            if (!AyaNova.Core.License.ActiveKey.TrialLicense)
            {
                // The check uses the license key currently active in the server. A non-trial key
                // gets a 400 with INVALID_OPERATION before the database is examined.
                return BadRequest(new ApiErrorResponse(ApiErrorCode.INVALID_OPERATION, null, "Current license is not a trial license key.  Only a trial can be seeded."));
            }

            //Is DB empty?
            bool dbIsConsideredEmpty = await AyaNova.Util.DbUtil.DBIsEmptyAsync(ct, log);
            if (!dbIsConsideredEmpty)
            {
                // Emptiness is decided by DbUtil. Any database it does not count as empty is
                // refused with a 400, so seeding never runs over existing data.
                return BadRequest(new ApiErrorResponse(ApiErrorCode.INVALID_OPERATION, null, "Current database is not empty.  Only an empty database can be seeded."));
            }

            //create seed level 
            var level = AyaNova.Util.Seeder.Level.StringToSeedLevel(seedOptions.SeedLevel);
            // An unrecognised size name parses to Invalid and returns the list of allowed names.
            // The error's field is labelled size, although the request property is SeedLevel.
            if (level == AyaNova.Util.Seeder.Level.SeedLevel.Invalid)
                return BadRequest(new ApiErrorResponse(ApiErrorCode.NOT_FOUND, "size", @"Valid values are ""small"", ""medium"", ""large"", ""huge"""));

            //Queue up seeding job
            var jobInfo = Newtonsoft.Json.Linq.JObject.FromObject(new { seedLevel = level, timezone = seedOptions.TimeZoneOffset, e2e = seedOptions.E2e, forceEmail = seedOptions.ForceEmail, appendPassword = seedOptions.AppendPassword });

            // The job name embeds the raw SeedLevel text. JobInfo carries the parsed level,
            // timezone offset, e2e flag, ForceEmail and AppendPassword values as one JSON string.
            var job = new OpsJob
            {
                Name = "Seed test data (size=" + seedOptions.SeedLevel + ")",
                JobType = JobType.SeedTestData,
                Exclusive = true,
                JobInfo = jobInfo.ToString()
            };

            // The job is queued before the event is logged. The 202 response is sent once both are
            // stored, not when seeding finishes, and the client tracks progress through the
            // returned GId.
            await JobsBiz.AddJobAsync(job);

            //Add event log entry for the creation of this huge job
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserIdFromContext.Id(HttpContext.Items), 0, AyaType.TrialSeeder, AyaEvent.Created, seedOptions.SeedLevel), ct);

            //Tell client job has started
            return Accepted(new
            {
                jobId = job.GId
            });

        }




    }//eoc

}//eons
