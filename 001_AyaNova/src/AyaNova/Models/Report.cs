/*
 * Holds everything needed to render one report: the markup template with its style and script
 * parts, the roles and object type it is tied to, and page settings for the header, footer, paper,
 * orientation, margins, ranges and scale. The class only carries values and has no rendering logic
 * of its own. Its Tags are neither stored nor serialized.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Newtonsoft.Json;
using AyaNova.Biz;

namespace AyaNova.Models
{
    /// <summary>
    /// A report template rendered to PDF.
    /// </summary>
    public class Report : ICoreBizObjectModel
    {
        [NotMapped]
        [JsonIgnore]
        public AyaType AyaType { get { return AyaType.Report; } }

        public long Id { get; set; }
        public uint Concurrency { get; set; }

        [Required]
        public string Name { get; set; }

        public bool Active { get; set; }

        public string Notes { get; set; }

        public AuthorizationRoles Roles { get; set; }

        /// <summary>
        /// Stored and settable, unlike the constant AyaType above, which always returns Report.
        /// </summary>
        public AyaType AType { get; set; }

        public bool IncludeWoItemDescendants { get; set; }

        public string Template { get; set; }

        public string Style { get; set; }

        public string JsPrerender { get; set; }

        public string JsHelpers { get; set; }

        /// <summary>
        /// A plain int, so any integer is accepted here.
        /// </summary>
        public int RenderType { get; set; }

        public string HeaderTemplate { get; set; }

        public string FooterTemplate { get; set; }

        public bool DisplayHeaderFooter { get; set; }

        public ReportPaperFormat PaperFormat { get; set; }

        public bool Landscape { get; set; }

        /// <summary>
        /// The margins and PageRanges are free text, and this class checks no format.
        /// </summary>
        public string MarginOptionsBottom { get; set; }

        public string MarginOptionsLeft { get; set; }

        public string MarginOptionsRight { get; set; }

        public string MarginOptionsTop { get; set; }

        public string PageRanges { get; set; }

        public bool PreferCSSPageSize { get; set; }

        public bool PrintBackground { get; set; }

        /// <summary>
        /// Non-nullable, so an omitted scale is 0. No range is enforced here.
        /// </summary>
        public decimal Scale { get; set; }

        /// <summary>
        /// The empty list keeps the member non-null even though it is neither stored nor
        /// serialized.
        /// </summary>
        [NotMapped]
        [JsonIgnore]
        public List<string> Tags { get; set; } = new List<string>();
    }
}
