/*
 * Holds the business logo in large, medium and small sizes as byte arrays, each with a string
 * naming its content type.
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
    /// The business logo in three sizes, with their content types.
    /// </summary>
    public class Logo
    {
        public long Id { get; set; }
        public uint Concurrency { get; set; }

        /// <summary>
        /// Each byte array pairs with the *Type string after it; a size that was never set is null.
        /// </summary>
        public byte[] Large { get; set; }

        public string LargeType { get; set; }

        public byte[] Medium { get; set; }

        public string MediumType { get; set; }

        public byte[] Small { get; set; }

        public string SmallType { get; set; }
    }
}
