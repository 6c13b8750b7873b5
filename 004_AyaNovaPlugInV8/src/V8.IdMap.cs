/*
 * Keeps the lookup tables and counters for migrating records from V7 Guid ids to V8 Int64 ids, and
 * resolves ids through them. Getv7v8IdMap is the central lookup: it can throw on a missing id,
 * return 0, or create a substitute record through CreateSubstitute, depending on its flags.
 * Getv7v8IdMapNullOk and Getv7v8UserIdAlwaysNoFailSubstituteIfNecessary sit on top of it and add
 * handling for empty Guids. TagMap feeds TagFromv7Guid, which gathers tag strings that SetTags
 * then writes onto a dynamic JSON object.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Windows.Forms;
using System.Net.Http;
using System.Net.Http.Headers;
using GZTW.AyaNova.BLL;
using AyaNova.PlugIn;

namespace AyaNova.PlugIn.V8
{
    partial class V8 : IAyaNovaPlugin
    {
        #region V7 to V8 ID match table
        /// <summary>
        /// Maps each V7 record Guid to its V8 id. Every lookup in this class reads this map, so a
        /// record must be added here before later records can reference it.
        /// </summary>
        private Dictionary<Guid, Int64> V7ToV8IdMap = new Dictionary<Guid, Int64>();
        #endregion

        #region WorkOrderItemStatus Ids
        private Dictionary<Guid, Int64> V7ToV8WorkOrderItemStatusIdMap = new Dictionary<Guid, Int64>();
        #endregion

        #region GeneralPurpose
        private string MissingDataNamePrefix = "zV8migrate_substitute";
        private Dictionary<Guid, string> TagMap = new Dictionary<Guid, string>();
        #endregion

        #region Parameters
        private Dictionary<string, Int64>
            LocaleMap = new Dictionary<string, Int64>();
        private string ImportTag = "";
        private bool PartNumberNameCombined = true;

        private List<Int64> Allv8WarehouseIds = new List<Int64>();
        private Int64 SmallestFileUploadRejectedAsTooBig = 10737418241L;
        #endregion

        //UNIQUE NAMES
        private List<String> UsedNames = new List<string>();
        private Int64 LUniqueName = 1;
        //USER NAMES
        private List<String> UsedUserNames = new List<string>();
        private Int64 LUniqueUserName = 1;

        public class poitemtowoitempartrequest
        {
            public Guid v7woitempartrequestid { get; set; }
            public Guid v7poid { get; set; }
        }
        private List<poitemtowoitempartrequest> PoItemPartRequestMap = new List<poitemtowoitempartrequest>();

        private Dictionary<Guid, Int64> TravelRateMap = new Dictionary<Guid, long>();
        private Dictionary<Guid, Int64> ServiceRateMap = new Dictionary<Guid, long>();

        public class TranslationItem
        {
            public Int64 Id { get; set; }
            public UInt32 Concurrency { get; set; }
            public string Key { get; set; }
            public string Display { get; set; }
            public Int64 TranslationId { get; set; }
        }
        public class UpdateTranslationItem
        {
            public Int64 Id { get; set; }
            public UInt32 Concurrency { get; set; }
            public string NewText { get; set; }
        }


        /// <summary>
        /// Throws unless allowPatch or doNotFail is set. With doNotFail alone, a missing id yields
        /// 0. With allowPatch, a missing non-empty id gets a substitute record, and any extraV8Id
        /// is passed along to CreateSubstitute.
        /// </summary>
        private async System.Threading.Tasks.Task<Int64> Getv7v8IdMap(Guid id, RootObjectTypes desiredType, bool allowPatch = false, bool doNotFail = false, Int64? extraV8Id = null)
        {
            if (!V7ToV8IdMap.ContainsKey(id))
            {
                if (!allowPatch && !doNotFail)
                    throw new Exception("Error: Getv7v8IdMap (source id: " + id + " for type: " + desiredType + ") was not found in v7 database and can't be substituted export can not complete until fixed");

                // Example: allowPatch=false, doNotFail=true on an unmapped id returns 0 here, and
                // no substitute is created.
                if (!allowPatch && doNotFail)
                    return 0;

                if (id == Guid.Empty)
                    throw new Exception("Error: Getv7v8IdMap (source id: " + id + " for type: " + desiredType + ") attempt to create substitute record for empty id, this is an unexpected error, please provide full export log to technical support");

                // The indexer on the return line throws KeyNotFoundException unless
                // CreateSubstitute has added an entry for id.
                await CreateSubstitute(id, desiredType, extraV8Id);
            }

            return V7ToV8IdMap[id];
        }
        /// <summary>
        /// Turns both "no id" cases into null. An empty Guid returns null without a lookup, and a 0
        /// result (doNotFail without allowPatch) also becomes null.
        /// </summary>
        private async System.Threading.Tasks.Task<Int64?> Getv7v8IdMapNullOk(Guid id, RootObjectTypes desiredType, bool allowPatch = false, bool doNotFail = false, Int64? extraV8Id = null)
        {
            if (id == Guid.Empty)
                return null;

            Int64 result = await Getv7v8IdMap(id, desiredType, allowPatch, doNotFail, extraV8Id);
            if (result == 0)
                return null;

            return result;

        }



        public async System.Threading.Tasks.Task<Int64> Getv7v8UserIdAlwaysNoFailSubstituteIfNecessary(Guid id)
        {
            if (id == Guid.Empty)
            {

                // An empty Guid maps to one shared substitute user, created on first need and
                // cached. The fresh random Guid is never in the map, so the allowPatch path always
                // creates it.
                if (EventLogSubstituteUserId == 0)
                    EventLogSubstituteUserId = await Getv7v8IdMap(Guid.NewGuid(), RootObjectTypes.User, true, true);
                return EventLogSubstituteUserId;
            }

            // Mapped ids return directly. Unmapped non-empty ids get their own substitute user
            // through allowPatch.
            if (V7ToV8IdMap.ContainsKey(id))
                return V7ToV8IdMap[id];

            return await Getv7v8IdMap(id, RootObjectTypes.User, true, true);
        }


        /// <summary>
        /// Adds a tag only when the Guid is non-empty, present in TagMap and maps to a
        /// non-whitespace string. Otherwise it silently adds nothing.
        /// </summary>
        private void TagFromv7Guid(Guid g, List<string> tags)
        {
            if (g == Guid.Empty) return;
            if (!TagMap.ContainsKey(g)) return;

            string s = TagMap[g];
            if (!string.IsNullOrWhiteSpace(s))
                tags.Add(s);
        }

        /// <summary>
        /// Replaces any existing tags on d with a new JArray built from the list. An empty list
        /// gives an empty array.
        /// </summary>
        private void SetTags(dynamic d, List<string> tags)
        {
            dynamic t = new JArray();
            foreach (string s in tags)
            {
                t.Add(s);
            }
            d.tags = t;
        }



    }//eoc


}//eons
