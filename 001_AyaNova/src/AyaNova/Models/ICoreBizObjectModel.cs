using System.Collections.Generic;
using AyaNova.Biz;

namespace AyaNova.Models
{
    /// <summary>
    /// What every core business object model has in common, so event, notification and search code
    /// can handle any of them through one type.
    /// </summary>
    public interface ICoreBizObjectModel
    {
        long Id { get; set; }
        uint Concurrency { get; set; }
        string Name { get; set; }
        List<string> Tags { get; set; }
        AyaType AyaType { get; }

        /// <summary>
        /// Objects without custom fields read null here; a write is discarded.
        /// </summary>
        string CustomFields { get => null; set { } }
    }
}
