using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using AyaNova.Models;
using AyaNova.Util;

namespace AyaNova.Biz
{
    /// <summary>
    /// File attachments beyond what the attachment routes do themselves: copying an object's
    /// attachments onto another object (work orders, quotes and PMs made from one another), the
    /// search summary of an attachment and the attachment maintenance job.
    /// </summary>
    internal class AttachmentBiz : BizObject, IJobObject, ISearchAbleObject
    {
        internal AttachmentBiz(AyContext dbcontext, long currentUserId, long userTranslationId, AuthorizationRoles UserRoles)
        {
            ct = dbcontext;
            UserId = currentUserId;
            UserTranslationId = userTranslationId;
            CurrentUserRoles = UserRoles;
            BizType = AyaType.FileAttachment;
        }

        /// <summary>
        /// Copy every attachment of one object onto another. Each copy gets its own stored file so
        /// deleting either object's attachment leaves the other intact; attachments whose file is
        /// missing are skipped.
        /// </summary>
        internal static async Task DuplicateAttachments(AyaTypeId from, AyaTypeId to, long userId, AyContext ct)
        {
            var sourceList = await ct.FileAttachment.AsNoTracking().Where(z => z.AttachToAType == from.AType && z.AttachToObjectId == from.ObjectId).OrderBy(z => z.Id).ToListAsync();
            foreach (var src in sourceList)
            {
                var sourcePath = FileUtil.GetPermanentAttachmentFilePath(src.StoredFileName);
                if (!File.Exists(sourcePath))
                    continue;
                //copy into the upload area, then store it the way an upload is stored
                var tempPath = FileUtil.NewRandomAttachmentFilesFolderFileName;
                File.Copy(sourcePath, tempPath);
                await FileUtil.StoreFileAttachmentAsync(tempPath, src.ContentType, src.DisplayFileName, src.LastModified, to, src.Notes, userId, ct);
            }
        }

        public async Task<Search.SearchIndexProcessObjectParameters> GetSearchResultSummary(long id, AyaType specificType)
        {
            var obj = await ct.FileAttachment.AsNoTracking().SingleOrDefaultAsync(z => z.Id == id);
            var p = new Search.SearchIndexProcessObjectParameters();
            if (obj != null)
                p.AddText(obj.DisplayFileName).AddText(obj.Notes);
            return p;
        }

        public async Task HandleJobAsync(OpsJob job)
        {
            switch (job.JobType)
            {
                case JobType.AttachmentMaintenance:
                    await ProcessMaintenanceJobAsync(job);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("AttachmentBiz.HandleJob-> Invalid job type" + job.JobType.ToString());
            }
        }

        /// <summary>
        /// Attachment maintenance: checks every attachment record against the file store and keeps
        /// its Exists flag true to the disk, so a missing file shows as missing instead of failing
        /// on download. Records whose parent object is gone are reported in the job log.
        /// </summary>
        private async Task ProcessMaintenanceJobAsync(OpsJob job)
        {
            await JobsBiz.UpdateJobStatusAsync(job.GId, JobStatus.Running);
            await JobsBiz.LogJobAsync(job.GId, "LT:StartJob AttachmentMaintenance");
            var idList = await ct.FileAttachment.AsNoTracking().OrderBy(z => z.Id).Select(z => z.Id).ToListAsync();
            long missing = 0, found = 0, orphaned = 0, failed = 0;
            var ProgressAndCancelCheckSpan = new TimeSpan(0, 0, 5);
            var LastProgressCheck = DateTime.UtcNow.Subtract(new TimeSpan(1, 1, 1, 1, 1));
            long CurrentRecord = -1;
            foreach (var id in idList)
            {
                try
                {
                    CurrentRecord++;
                    if (DateUtil.IsAfterDuration(LastProgressCheck, ProgressAndCancelCheckSpan))
                    {
                        await JobsBiz.UpdateJobProgressAsync(job.GId, $"{CurrentRecord}/{idList.Count}");
                        if (await JobsBiz.GetJobStatusAsync(job.GId) == JobStatus.CancelRequested)
                            break;
                        LastProgressCheck = DateTime.UtcNow;
                    }
                    var att = await ct.FileAttachment.SingleOrDefaultAsync(z => z.Id == id);
                    if (att == null)
                        continue;
                    var exists = File.Exists(FileUtil.GetPermanentAttachmentFilePath(att.StoredFileName));
                    if (exists != att.Exists)
                    {
                        att.Exists = exists;
                        await ct.SaveChangesAsync();
                        if (exists) found++; else missing++;
                    }
                    if (!await BizObjectExistsInDatabase.ExistsAsync(att.AttachToAType, att.AttachToObjectId, ct))
                    {
                        orphaned++;
                        await JobsBiz.LogJobAsync(job.GId, $"LT:FileAttachment {att.Id} \"{att.DisplayFileName}\" {att.AttachToAType} {att.AttachToObjectId} - parent object not found");
                    }
                }
                catch (Exception ex)
                {
                    failed++;
                    await JobsBiz.LogJobAsync(job.GId, $"LT:Errors id({id})");
                    await JobsBiz.LogJobAsync(job.GId, ExceptionUtil.ExtractAllExceptionMessages(ex));
                }
            }
            await JobsBiz.UpdateJobProgressAsync(job.GId, $"{++CurrentRecord}/{idList.Count}");
            await JobsBiz.LogJobAsync(job.GId, $"LT:BatchJob AttachmentMaintenance {idList.Count} - missing {missing}, found again {found}, orphaned {orphaned}");
            await JobsBiz.UpdateJobStatusAsync(job.GId, failed == 0 ? JobStatus.Completed : JobStatus.CompletedWithErrors);
        }
    }//eoc
}//eons
