/*
 * Records one meter reading for a unit: the date, a whole-number meter value and notes. It is
 * linked by UnitId and optionally by WorkOrderItemUnitId.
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
    /// A meter reading taken on a metered unit.
    /// </summary>
    public class UnitMeterReading : ICoreBizObjectModel
    {
        [NotMapped]
        [JsonIgnore]
        public AyaType AyaType { get { return AyaType.UnitMeterReading; } }

        public long Id { get; set; }
        public uint Concurrency { get; set; }

        public DateTime MeterDate { get; set; }

        public string Notes { get; set; }

        public long Meter { get; set; }

        public long UnitId { get; set; }

        /// <summary>
        /// Null when the reading is not tied to a work order item unit.
        /// </summary>
        public long? WorkOrderItemUnitId { get; set; }

        [NotMapped]
        [JsonIgnore]
        public string Name { get; set; }

        /// <summary>
        /// Neither stored nor serialized; it starts as an empty list, so code reading Tags on a new
        /// object never sees null.
        /// </summary>
        [NotMapped]
        [JsonIgnore]
        public List<string> Tags { get; set; } = new List<string>();

        [NotMapped]
        public string UnitViz { get; set; }

        [NotMapped]
        public string WorkOrderViz { get; set; }
    }
}
