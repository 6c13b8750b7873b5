/*
 * Copies v7 global settings into the v8 server's three settings records: business, backup and SMTP
 * notification. Each record is fetched whole, and chosen fields are overwritten with v7 values or
 * fixed defaults. The same object is then sent back, so fields left untouched keep the server's
 * values. The steps run in order on one progress form, which gets a status line and an action note
 * after each record. Backup and SMTP delivery are left inactive for an administrator to switch on.
 */
using AyaNova.PlugIn;
using GZTW.AyaNova.BLL;
using Newtonsoft.Json;
using System;
using System.Data.Common;
using System.Data.SqlClient;
using System.Dynamic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace AyaNova.PlugIn.V8
{
    internal partial class V8 : IAyaNovaPlugin
    {
        private async Task ExportGlobalSettings(ProgressForm progress)
        {
            // A stopped export sends nothing and writes no progress lines.
            if (!progress.KeepGoing)
            {
                return;
            }
            progress.Op("Start Global settings export");
            progress.Append("Exporting Global business settings");

            var resp = await util.GetAsync("global-biz-setting");
            // The record is edited as a dynamic object so that the PUT below returns every field
            // the server sent, changed or not.
            dynamic data = resp.ObjectResponse["data"];
            data.allowScheduleConflicts = true;
            data.filterCaseSensitive = false;
            // The three v7 tax rate ids are translated to their v8 ids through Getv7v8IdMapNullOk.
            data.taxPartPurchaseId = await Getv7v8IdMapNullOk(AyaBizUtils.GlobalSettings.TaxPartPurchaseID, RootObjectTypes.TaxRate);
            data.taxPartSaleId = await Getv7v8IdMapNullOk(AyaBizUtils.GlobalSettings.TaxPartSaleID, RootObjectTypes.TaxRate);
            data.taxRateSaleId = await Getv7v8IdMapNullOk(AyaBizUtils.GlobalSettings.TaxRateSaleID, RootObjectTypes.TaxRate);
            data.workLaborScheduleDefaultMinutes = AyaBizUtils.GlobalSettings.LaborSchedUserDfltTimeSpan;
            data.workOrderTravelDefaultMinutes = AyaBizUtils.GlobalSettings.TravelDfltTimeSpan;
            // The v7 value is a count of minutes turned into a TimeSpan; for example, 1440 becomes
            // one day.
            data.workOrderCompleteByAge = TimeSpan.FromMinutes(AyaBizUtils.GlobalSettings.WorkorderCloseByAge);
            data.customerAllowCSR = false;
            data.customerAllowViewWO = false;
            data.customerAllowWOWiki = false;
            data.customerAllowUserSettings = false;
            data.customerAllowNotifyServiceImminent = false;
            data.customerAllowNotifyCSRAccepted = false;
            data.customerAllowNotifyCSRRejected = false;
            data.customerAllowNotifyWOCreated = false;
            data.customerAllowNotifyWOCompleted = false;
            await util.PutAsync("global-biz-setting", data);

            progress.Append("ACTION REQUIRED: Confirm 'Administration -> Global settings'");
            progress.Append("Setting default backup settings");

            var resp1 = await util.GetAsync("global-ops-backup-setting");
            dynamic data1 = resp1.ObjectResponse["data"];
            DateTime now = DateTime.UtcNow;
            // The backup time is 23:50 on the current UTC calendar date, read as local time and
            // then converted to UTC.
            data1.backupTime = new DateTime(now.Year, now.Month, now.Day, 23, 50, 0, DateTimeKind.Local).ToUniversalTime();
            data1.backupSetsToKeep = 3;
            // Backups stay off until an administrator turns them on, as the next progress line
            // asks.
            data1.active = false;
            await util.PutAsync("global-ops-backup-setting", data1);

            progress.Append("ACTION REQUIRED: Confirm 'Server operations -> Backup' settings and set to Active");
            progress.Append("Exporting Global SMTP Notification settings");

            var resp2 = await util.GetAsync("global-ops-notification-setting");
            dynamic data2 = resp2.ObjectResponse["data"];
            // Delivery stays off until an administrator activates it, as the closing progress line
            // asks.
            data2.smtpDeliveryActive = false;
            // When the host holds a colon, the part before it is sent as the address and the part
            // after it as the port. For example, "mailhost:25" sends "mailhost" and port 25.
            // Without a colon, the port comes from NotifySMTPPort.
            if (AyaBizUtils.GlobalSettings.NotifySMTPHost.Contains(":"))
            {
                data2.smtpServerAddress = AyaBizUtils.GlobalSettings.NotifySMTPHost.Split(':')[0];
                // int.Parse throws if the text after the colon is not a whole number, which ends
                // the export with an exception.
                data2.smtpServerPort = int.Parse(AyaBizUtils.GlobalSettings.NotifySMTPHost.Split(':')[1]);
            }
            else
            {
                data2.smtpServerAddress = AyaBizUtils.GlobalSettings.NotifySMTPHost;
                data2.smtpServerPort = AyaBizUtils.GlobalSettings.NotifySMTPPort;
            }
            data2.smtpAccount = AyaBizUtils.GlobalSettings.NotifySMTPAccount;
            data2.smtpPassword = AyaBizUtils.GlobalSettings.NotifySMTPPassword;
            data2.notifyFromAddress = AyaBizUtils.GlobalSettings.NotifySMTPFrom;
            // A trailing slash is trimmed, so "server/" is stored as "server".
            data2.ayanovaServerURL = util.GuessClientUrl.TrimEnd('/');
            data2.connectionSecurity = 3;
            await util.PutAsync("global-ops-notification-setting", data2);
            progress.Append("ACTION REQUIRED: Confirm 'Server Operations -> Notification settings' and set SMTP notification to Active");

        }
    }
}
