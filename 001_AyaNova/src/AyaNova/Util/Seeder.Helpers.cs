/*
 * Seeding helpers: status messages go to the logger and optionally the job log, labels get a
 * counter suffix, tags are picked at random, and local times shift to UTC.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AyaNova.Models;
using AyaNova.Biz;
using Microsoft.Extensions.Logging;
using AyaNova.Api.ControllerHelpers;
using Microsoft.EntityFrameworkCore;
using System.Transactions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Bogus;


namespace AyaNova.Util
{
    public partial class Seeder
    {
        private async Task LogStatusAsync(Guid JobId, bool LogJob, ILogger log, string msg)
        {
            log.LogInformation(msg);
            if (LogJob)
            {
                await JobsBiz.LogJobAsync(JobId, msg);
            }
        }
        //Ensure no birthday twins or other duplicates
        public string Uniquify(string s)
        {
            // Pre-increments the shared RUNNING_COUNT so each call differs, e.g. a count of 4
            // turns "Bob" into "Bob 5".
            return s + " " + (++RUNNING_COUNT).ToString();
        }
        private List<String> RandomTags()
        {
            // One to five tags from TagSet; the e2e tag can make six.
            var t = Fake.PickRandom(TagSet, Fake.Random.Int(1, 5)).ToList();
            if (_e2e)
                t.Add("e2e");
            return t;
        }
        public DateTime DesiredTimeInUtc(DateTime dt)
        {
            // Subtracts the offset: with TimeZoneOffset -5, 09:00 becomes 14:00.
            return dt.AddHours(-(double)TimeZoneOffset);
        }
    }//eoc
}//eons
