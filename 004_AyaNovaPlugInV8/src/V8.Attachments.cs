/*
 * Moves a record's attached files to the v8 server as part of the plug-in's V8 class. Each file's
 * size is first compared with the smallest upload the server has refused so far. The file is then
 * posted as a multipart form naming the target type and id, and its new id is recorded in the
 * v7-to-v8 map. A 413 refusal lowers that size limit, so later files larger than it are skipped
 * without sending a request.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using GZTW.AyaNova.BLL;
using MimeTypes;
using Newtonsoft.Json.Linq;

namespace AyaNova.PlugIn.V8
{
    partial class V8 : IAyaNovaPlugin
    {
        /// <summary>
        /// Uploads the files attached to a record (already migrated) to the server's attachment route and maps each
        /// file's id to its new attachment id, so wiki image tags can point at it. A file the server refuses as too
        /// large is listed in the log and skipped.
        /// </summary>
        private async Task ExportAttachments(TypeAndID tid, ProgressForm progress, util.AyaType specificRavenType)
        {
            AttachedFiles files = AttachedFiles.GetItems(tid.ID);
            if (files.Count == 0) return;
            // The v8 id of the owning record is looked up once, before the loop.
            long attachToId = await Getv7v8IdMap(tid.ID, tid.RootObjectType);
            // A caller-supplied type overrides the one derived from the root object type; NONE
            // means derive it.
            util.AyaType attachToType = specificRavenType != util.AyaType.NONE ? specificRavenType : util.RootObjectToAyaType(tid.RootObjectType);
            foreach (AttachedFile file in files)
            {
                byte[] content = file.GetContent();
                progress.SubOp("Attachment: \"" + file.Name + "\" " + AyaBizUtils.FileSizeDisplay(content.Length));
                // The limit is shared across calls. If a 30 MB file has been refused, a later 31
                // MB file is skipped here, while another 30 MB file is still sent.
                if (content.Length > SmallestFileUploadRejectedAsTooBig)
                {
                    progress.Append("Attachment " + file.Name + " too large (" + AyaBizUtils.FileSizeDisplay(content.Length) + "). " + MaxFileSizeInfo(content.Length));
                    continue;
                }
                // A blank modified date falls back to now. Otherwise the text is parsed in the
                // current culture and converted to UTC, and DateTime.Parse throws on text it can't
                // read.
                DateTime modified = string.IsNullOrWhiteSpace(file.Modified) ? DateTime.UtcNow : DateTime.Parse(file.Modified).ToUniversalTime();
                // FileData is a JSON array with one entry per uploaded file, giving its name and
                // its modified time in Unix milliseconds.
                var fileData = new JArray(new JObject { ["name"] = file.Name, ["lastModified"] = ((DateTimeOffset)modified).ToUnixTimeMilliseconds() });

                var form = new MultipartFormDataContent();
                form.Add(new StringContent(((int)attachToType).ToString()), "AttachToAType");
                form.Add(new StringContent(attachToId.ToString()), "AttachToObjectId");
                form.Add(new StringContent("(v8Migrate)"), "Notes");
                form.Add(new StringContent(fileData.ToString()), "FileData");
                var fileContent = new ByteArrayContent(content);
                // The MIME type is chosen from the file name's extension.
                fileContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(MimeTypeMap.GetMimeType(Path.GetExtension(file.Name)));
                fileContent.Headers.ContentDisposition = new System.Net.Http.Headers.ContentDispositionHeaderValue("form-data") { Name = "\"file\"", FileName = "\"" + file.Name + "\"", ModificationDate = modified };
                form.Add(fileContent);

                util.ApiResponse r;
                try
                {
                    r = await util.PostFormDataAsync("attachment", form);
                }
                catch (Exception ex)
                {
                    // Only an exception whose message contains 413 is handled here; any other
                    // failure propagates to the caller.
                    if (!ex.Message.Contains("413")) throw;
                    // The limit only ever goes down, so it keeps the smallest refused size:
                    // refusals at 40 MB and then 25 MB leave it at 25 MB.
                    if (SmallestFileUploadRejectedAsTooBig > content.Length)
                        SmallestFileUploadRejectedAsTooBig = content.Length;
                    progress.Append("Attachment " + file.Name + " too large (" + AyaBizUtils.FileSizeDisplay(content.Length) + "). " + MaxFileSizeInfo(content.Length));
                    continue;
                }

                //the reply lists the record's attachments; the newest is this one
                long newId = 0;
                // The loop keeps the largest id in data. If data is empty, newId stays 0 and no
                // mapping is added.
                foreach (JToken a in r.ObjectResponse["data"])
                    newId = Math.Max(newId, (long)a["id"]);
                // A file id that is already mapped keeps its earlier mapping.
                if (newId != 0 && !V7ToV8IdMap.ContainsKey(file.ID))
                    Addv7v8IdMap(file.ID, newId);
            }
            // Clearing the label leaves LastSubOp at the last file shown.
            progress.SubOp("");
        }
    }
}
