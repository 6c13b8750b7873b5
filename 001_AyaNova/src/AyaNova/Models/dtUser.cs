using System;
using System.Collections.Generic;
using AyaNova.Biz;

namespace AyaNova.Models
{
    /// <summary>
    /// The public shape of a User: the same members without the password, salt, tokens and
    /// two-factor secret. Filled by copying same-named properties from a User.
    /// </summary>
    public class dtUser
    {
        public long Id { get; set; }
        public uint Concurrency { get; set; }
        public bool Active { get; set; }
        public bool AllowLogin { get; set; }
        public string Name { get; set; }
        public DateTime? LastLogin { get; set; }
        public AuthorizationRoles Roles { get; set; }
        public UserType UserType { get; set; }
        public string EmployeeNumber { get; set; }
        public string Notes { get; set; }
        public long? CustomerId { get; set; }
        public long? HeadOfficeId { get; set; }
        public long? VendorId { get; set; }
        public string Wiki { get; set; }
        public string CustomFields { get; set; }
        public List<string> Tags { get; set; } = new List<string>();

        /// <summary>
        /// Customer and head office contacts are outside users.
        /// </summary>
        public bool IsOutsideUser => UserType == UserType.Customer || UserType == UserType.HeadOffice;
    }
}
