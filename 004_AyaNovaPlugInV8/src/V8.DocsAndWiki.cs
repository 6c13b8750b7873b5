/*
 * Migrates two kinds of per-object content to the v8 server: the documents assigned to a record
 * and that record's wiki page. ExportDocs uploads each local assigned file as a multipart
 * attachment to the "attachment" route, linked to the mapped v8 id of its parent record. Anything
 * it cannot upload is returned as text lines for the caller to keep. It shares
 * SmallestFileUploadRejectedAsTooBig across calls so later files skip a doomed upload.
 * GetWikiContent rewrites wiki image tags to point at already mapped attachments and then turns
 * the HTML into GitHub-flavoured markdown.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Security;
using GZTW.AyaNova.BLL;
using Newtonsoft.Json;
using System.Threading.Tasks;
using System.Net.Http;
using MimeTypes;

namespace AyaNova.PlugIn.V8
{
    partial class V8 : IAyaNovaPlugin
    {
        #region Assigned items
        /// <summary>
        /// Returns null when export is turned off, there are no docs, or the user cancels.
        /// Otherwise it returns the accumulated notes, which are empty when every file uploaded.
        /// specificRavenType, when not NONE, overrides the attach-to type derived from the record's
        /// root object type.
        /// </summary>
        private async Task <string>ExportDocs(TypeAndID tid, AssignedDocs docs, ProgressForm progress, util.AyaType specificRavenType)
        {
            if (!ExportAssignedDocs) return null;
            if (docs == null) return null;
            if (docs.Count == 0) return null;
            string sResult = string.Empty;
            foreach (AssignedDoc doc in docs)
            {
                // Cancelling mid-loop returns null, so notes already gathered for earlier docs are
                // dropped.
                if (!progress.KeepGoing) return null;
                FileInfo fi = null;
                try
                {

                    progress.SubOp("Processing assigned doc: \"" + doc.URL + "\"...");
                    // Non-file URIs such as web links are not uploaded and are kept as a text line
                    // instead. A URL that is not a valid absolute URI throws here and lands in the
                    // catch while fi is still null.
                    if (!new Uri(doc.URL).IsFile)
                    {
                        sResult = sResult + doc.Description + "(v8Migrate) " + doc.URL + "\n";
                        continue;
                    }

                    if (!File.Exists(doc.URL))
                    {
                        sResult = sResult + "v8Migrate - Assigned doc. file not found: " + doc.Description + " " + doc.URL + "\n";
                        continue;
                    }

                    fi = new FileInfo(doc.URL);
                    progress.SubOp("Assigned doc: \"" + doc.URL + "\" " + AyaBizUtils.FileSizeDisplay((decimal)fi.Length));
                    //fail early if not smaller than the smallest file already rejected as too big
                    if (fi.Length > SmallestFileUploadRejectedAsTooBig)
                    {
                        progress.Append("Assigned doc. file " + doc.Description + " " + doc.URL + " too large (" + AyaBizUtils.FileSizeDisplay((decimal)fi.Length) + "). " + MaxFileSizeInfo(fi.Length));
                        sResult += "v8Migrate - Assigned doc. file " + doc.Description + " " + doc.URL + " too large (" + AyaBizUtils.FileSizeDisplay((decimal)fi.Length) + ")." + MaxFileSizeInfo(fi.Length) + "\n";
                        continue;
                    }
                    

                    //create a file data dto 
                    dynamic fileData = new Newtonsoft.Json.Linq.JArray();
                    dynamic data = new Newtonsoft.Json.Linq.JObject();

                    data.name = fi.Name;
                    //unix time in milliseconds
                    data.lastModified = ((DateTimeOffset)fi.LastWriteTimeUtc).ToUnixTimeMilliseconds();
                    fileData.Add(data);
                    

                    //do the upload
                    MultipartFormDataContent multiPartFormData = new MultipartFormDataContent();
                    string attachToType = "";
                    // When no v8 id is mapped for the parent, attachToId is 0 and AttachToAType
                    // stays an empty string.
                    long attachToId = await this.Getv7v8IdMap(tid.ID, tid.RootObjectType, false, true);
                    if (attachToId != 0)
                    {
                        if (specificRavenType != util.AyaType.NONE)
                        {
                            attachToType = ((int)specificRavenType).ToString();
                        }
                        else
                        {
                            attachToType = ((int)util.RootObjectToAyaType(tid.RootObjectType)).ToString();
                        }
                    }

                    // The form field names and order must match what the server's attachment route
                    // reads.
                    multiPartFormData.Add(new StringContent(attachToType), "AttachToAType");
                    multiPartFormData.Add(new StringContent(attachToId.ToString()), "AttachToObjectId");
                    multiPartFormData.Add(new StringContent(doc.Description + " (v8Migrate)"), "Notes");
                    multiPartFormData.Add(new StringContent(fileData.ToString()), "FileData");

                    // The file is read as a stream rather than loaded into memory, so large files
                    // are streamed into the request body.
                    var ms = fi.OpenRead();
                    var fileContent = new StreamContent(ms);
                    // The content type is looked up from the file extension through MimeTypeMap.
                    fileContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(MimeTypeMap.GetMimeType(fi.Extension));
                    fileContent.Headers.ContentDisposition = new System.Net.Http.Headers.ContentDispositionHeaderValue("form-data");
                    fileContent.Headers.ContentDisposition.FileName = fi.Name;
                    fileContent.Headers.ContentDisposition.ModificationDate = fi.LastWriteTimeUtc;

                    multiPartFormData.Add(fileContent);


                    await util.PostFormDataAsync("attachment", multiPartFormData);

                }
                catch (Exception ex)
                {
                    //Too big for server: update smallest rejected size and let the user know
                    if (fi != null)
                    {
                        // A 413 is detected only from the exception message text. The threshold is
                        // lowered to this file's size, so later larger files fail early at the
                        // size check.
                        if (ex.Message.Contains("413"))
                        {
                            if (SmallestFileUploadRejectedAsTooBig > fi.Length)
                                SmallestFileUploadRejectedAsTooBig = fi.Length;
                            progress.Append("Assigned doc. file " + doc.Description + " " + doc.URL + " too large (" + AyaBizUtils.FileSizeDisplay((decimal)fi.Length) + "). " + MaxFileSizeInfo(fi.Length));
                            sResult += ("v8Migrate - Assigned doc. file " + doc.Description + " " + doc.URL + " too large (" + AyaBizUtils.FileSizeDisplay((decimal)fi.Length) + ")." + MaxFileSizeInfo(fi.Length) + "\n");
                            continue;
                        }
                        else
                        {
                            // Any other upload failure is rethrown and ends the whole export.
                            // Failures that happen before fi is assigned are not rethrown, and the
                            // loop moves on to the next doc.
                            throw;
                        }
                    }//if fi not null
                }//catch

            } //for each

            progress.SubOp("");
            return sResult;
        } // ExportAssignedDocsAsync

        #endregion //assigned




        /// <summary>
        /// Returns null for a blank page; otherwise it returns markdown with image references
        /// rewritten.
        /// </summary>
        private async Task<string> GetWikiContent(TypeAndID tid)
        {

            //get page content
            WikiPage page = WikiPage.GetItem(tid);
            string wikiMarkDown = page.GetContentAsString;

            if (string.IsNullOrWhiteSpace(wikiMarkDown))
                return null;


            //replace img tags with references to the migrated attachments
            foreach (System.Text.RegularExpressions.Match m in AyaBizUtils.rxAyaImageTags.Matches(wikiMarkDown))
            {
                // Each image tag's guid is looked up as a v7 id with a null-tolerant map. A guid
                // text that is not valid throws here.
                long? attachId = await Getv7v8IdMapNullOk(new System.Guid(m.Groups["guid"].Value), tid.RootObjectType, false, true);
                if (attachId.HasValue)
                {
                    // Replace swaps every copy of the matched tag, so a repeated image is
                    // rewritten once and later matches find nothing left to replace.
                    wikiMarkDown = wikiMarkDown.Replace(m.Value, "<img src=\"[ATTACH:" + attachId + "]\">");
                }
                else
                {
                    wikiMarkDown = wikiMarkDown.Replace(m.Value, "[v8migrate deleted / not found]");
                }
            }



            //convert html to md
            var config = new ReverseMarkdown.Config
            {
                // Leave out unknown tags but convert their content
                UnknownTags = ReverseMarkdown.Config.UnknownTagsOption.Bypass,

                // generate GitHub flavoured markdown
                GithubFlavored = true,

                // will ignore all comments
                RemoveComments = true,

                // will add url as prefix (regardless of whether href and value are equal)
                // when this property is disabled, it will only add the href if the text differs from the href
                SmartHrefHandling = true
            };
            // Unknown tags are dropped but their inner text is kept.
            var md = new ReverseMarkdown.Converter(config);


            var result = md.Convert(wikiMarkDown);

            // Only the first comment span is removed, from the first "<!--" to the first "-->".
            // For example, "a<!--x-->b" gives vsStart 1 and vsEnd 6, so the result is "a" plus
            // Substring(9), which is "ab". Extra comments after the first one stay in the result.
            int vsStart = result.IndexOf("<!--");
            int vsEnd = result.IndexOf("-->");

            if (vsStart != -1 && vsEnd != -1)
            {
                result = result.Substring(0, vsStart) + result.Substring(vsEnd + 3);
            }

            return result;


        }


    }

}
