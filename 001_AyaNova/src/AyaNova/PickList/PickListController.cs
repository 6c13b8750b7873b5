using System.Collections.Generic;
using AyaNova.Biz;
using static AyaNova.Core.License;
using AyaNova.Util;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.EntityFrameworkCore;
using System;
using Newtonsoft.Json.Linq;

namespace AyaNova.PickList
{
    /// <summary>
    /// Request body for a pick list search; every property defaults to an empty or neutral value,
    /// so a missing field means no filter.
    /// </summary>
    public sealed class PickListOptions
    {
        /// <summary>
        /// NoType is the default, so a request that leaves out the type selects no real list type.
        /// </summary>
        [FromBody]
        public AyaType AyaType { get; set; } = AyaType.NoType;

        //input query
        [FromBody]
        public string Query { get; set; } = string.Empty;

        //include inactive
        [FromBody]
        public bool Inactive { get; set; } = false;

        //preselected is a helper for restoring the display of a selected item when we don't want to see the whole pick list (long lists, intended usage mostly for UI AyaDbObjectPicker etc)        
        //This should be the ids of all preselected items in the UI include up to 250 presel items, otherwise it would be a rare obscenely overly huge selected list for a field that is SINGLE so more than that probably indicates a bad UI spec or lazy coder
        //NOTE: improved and simplified by newtonsoft serialization support so long is now recognized as such, leaving
        //comment here as note to regression test string input if this is an issue
        [FromBody]
        public List<long> PreselectedIds { get; set; } = new List<long>();

        //leave blank to get the full picklist for this type, again intended mostly for autocompleter and UI pickers
        //or add a variant keyword or object eg: report for status drop vs management print report
        [FromBody]
        public string ListVariant { get; set; } = string.Empty;

        //overrides the default template (this is for the picklist admin tool to test an active draft custom template)
        [FromBody]
        public string Template { get; set; } = string.Empty;


    }

    //Single item lookup version of the pick list lookup (supports html text field value lookups)
    public sealed class PickListSingleOptions
    {
        /// <summary>
        /// Request body for looking up a single item by id rather than by typed text.
        /// </summary>
        [FromBody]
        public AyaType AyaType { get; set; } = AyaType.NoType;

        //input query, note that signle value lookup must be a LONG
        [FromBody]
        public long Id { get; set; } = 0;

        //leave blank to get the full picklist for this type, again intended mostly for autocompleter and UI pickers
        //or add a variant keyword or object eg: report for status drop vs management print report
        [FromBody]
        public string ListVariant { get; set; } = string.Empty;

        //overrides the default template (this is for the picklist admin tool to test an active draft custom template)
        [FromBody]
        public string Template { get; set; } = string.Empty;
    }

}
