using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Newtonsoft.Json;
using AyaNova.Biz;

namespace AyaNova.Models
{
    /// <summary>
    /// Outgoing mail (SMTP) settings for notifications; a single row.
    /// </summary>
    public class GlobalOpsNotificationSettings
    {
        public long Id { get; set; }
        public uint Concurrency { get; set; }

        public bool SmtpDeliveryActive { get; set; }

        public string SmtpServerAddress { get; set; }

        public string SmtpAccount { get; set; }

        public string SmtpPassword { get; set; }

        public NotifyMailSecurity ConnectionSecurity { get; set; }

        public int SmtpServerPort { get; set; }

        public string NotifyFromAddress { get; set; }

        /// <summary>
        /// Address of this server, used in links in notification e-mails.
        /// </summary>
        public string AyaNovaServerURL { get; set; }
    }
}
