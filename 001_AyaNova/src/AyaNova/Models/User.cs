/*
 * Holds one user account: login details, roles, user type, optional links to a customer, head
 * office or vendor, and the UserOptions row. IsOutsideCustomerContactTypeUser derives from
 * UserType alone, so changing UserType changes it. It is computed on each read and is neither
 * stored nor sent in JSON. The *Viz strings are display values that are filled in memory and never
 * stored.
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
    /// A user account, inside (staff) or outside (customer and head office contacts).
    /// </summary>
    public class User : ICoreBizObjectModel
    {
        [NotMapped]
        [JsonIgnore]
        public AyaType AyaType { get { return AyaType.User; } }

        public long Id { get; set; }
        public uint Concurrency { get; set; }

        public bool Active { get; set; }

        [Required]
        public string Name { get; set; }

        /// <summary>
        /// Null means no login time is recorded.
        /// </summary>
        public DateTime? LastLogin { get; set; }

        public string Login { get; set; }

        public string Password { get; set; }

        public string Salt { get; set; }

        public AuthorizationRoles Roles { get; set; }

        public string CurrentAuthToken { get; set; }

        public string DlKey { get; set; }

        /// <summary>
        /// Nullable and kept in its own column beside DlKey, so null means no expiry is set.
        /// </summary>
        public DateTime? DlKeyExpire { get; set; }

        public string TotpSecret { get; set; }

        public string TempToken { get; set; }

        public bool TwoFactorEnabled { get; set; }

        public string PasswordResetCode { get; set; }

        /// <summary>
        /// Nullable and kept beside PasswordResetCode as a separate column; null means no expiry is
        /// set.
        /// </summary>
        public DateTime? PasswordResetCodeExpire { get; set; }

        public UserType UserType { get; set; }

        public string EmployeeNumber { get; set; }

        public string Notes { get; set; }

        /// <summary>
        /// Nullable: null means the user is not linked to a customer; HeadOfficeId and VendorId
        /// below follow the same rule.
        /// </summary>
        public long? CustomerId { get; set; }

        public long? HeadOfficeId { get; set; }

        public long? VendorId { get; set; }

        public string Wiki { get; set; }

        public string CustomFields { get; set; }

        public List<string> Tags { get; set; } = new List<string>();

        /// <summary>
        /// Stored separately from Active, so a record can be active while AllowLogin is false.
        /// </summary>
        public bool AllowLogin { get; set; }

        [NotMapped]
        public string CustomerViz { get; set; }

        [NotMapped]
        public string HeadOfficeViz { get; set; }

        [NotMapped]
        public string UserTypeViz { get; set; }

        [NotMapped]
        public string VendorViz { get; set; }

        /// <summary>
        /// One to one; the options row is removed with the user.
        /// </summary>
        public UserOptions UserOptions { get; set; }

        /// <summary>
        /// Customer and head office contacts log in from outside.
        /// </summary>
        [NotMapped]
        [JsonIgnore]
        public bool IsOutsideCustomerContactTypeUser => UserType == UserType.Customer || UserType == UserType.HeadOffice;
    }
}
