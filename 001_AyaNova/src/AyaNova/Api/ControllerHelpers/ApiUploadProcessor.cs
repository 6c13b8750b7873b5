/*
 * Streams a multipart/form-data request body one section at a time instead of binding it as a
 * form. Each file part is copied to a new generated file in the attachment folder and recorded
 * with its client file name and content type. Each plain field is decoded and collected by key.
 * The caller gets files and fields together, or an Error string when the request is rejected as
 * bad. The written files belong to the caller; DeleteTempUploadFile deletes every file listed in a
 * result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Primitives;
using Microsoft.Net.Http.Headers;
using AyaNova.Models;
using AyaNova.Util;

namespace AyaNova.Api.ControllerHelpers
{
    internal static class ApiUploadProcessor
    {

        internal static async Task<ApiUploadedFilesResult> ProcessUploadAsync(HttpContext httpContext)
        {

            var result = new ApiUploadedFilesResult();
            // A fresh default FormOptions supplies the boundary length and field count limits, so
            // any form options configured for the application are not applied here.
            FormOptions _defaultFormOptions = new FormOptions();

            // Only BadHttpRequestException becomes result.Error; InvalidDataException from a
            // missing or overlong boundary, or from too many fields, leaves the method as an
            // exception.
            try
            {
                // Collects field values by key; a key sent more than once keeps every value, and
                // GetResults returns them together as one multi-value StringValues.
                var formAccumulator = new KeyValueAccumulator();
                //---------------------------------
                //updated for .net core 2.1 below
                var boundary = MultipartRequestHelper.GetBoundary(
                    MediaTypeHeaderValue.Parse(httpContext.Request.ContentType),
                    _defaultFormOptions.MultipartBoundaryLengthLimit);
                // Reads straight from the request body stream, so nothing may have consumed the
                // body before this call.
                var reader = new MultipartReader(boundary, httpContext.Request.Body);

                // ReadNextSectionAsync returns null after the closing boundary, which ends the
                // loop; a body with no sections gives an empty result.
                var section = await reader.ReadNextSectionAsync();
                while (section != null)
                {
                    // A section whose Content-Disposition header is missing or unparsable is
                    // skipped rather than treated as an error.
                    var hasContentDispositionHeader = ContentDispositionHeaderValue.TryParse(section.ContentDisposition, out ContentDispositionHeaderValue contentDisposition);

                    if (hasContentDispositionHeader)
                    {
                        // A section counts as a file when it carries a filename or filename*
                        // parameter; a form-data section with neither is a plain field.
                        if (MultipartRequestHelper.HasFileContentDisposition(contentDisposition))
                        {
                            // The client file name is kept only as metadata, with every double
                            // quote removed, so "report.pdf" in quotes becomes report.pdf; the
                            // file on disk gets a generated name, and the client name plays no
                            // part in the storage path.
                            var filePathAndName = string.Empty;
                            //NEW:  2017-07-07 trap for fact that sometimes client can post a double quote as a file name and requires cleaning
                            string CleanedUploadFileName = contentDisposition.FileName.Value.Replace("\"", "");
                            //NEW: 2017-07-07 Standardize random file name with new routine 
                            filePathAndName = FileUtil.NewRandomAttachmentFilesFolderFileName;

                            // FileMode.Create replaces any existing file at that path, and the
                            // using block closes the file before it is added to the result.
                            using (var stream = new FileStream(filePathAndName, FileMode.Create))
                            {
                                await section.Body.CopyToAsync(stream);
                            }
                            // MimeType is the Content-Type the client sent for this part, and it
                            // is null when the part carried none.
                            result.UploadedFiles.Add(new UploadedFileInfo
                            {
                                InitialUploadedPathName = filePathAndName,
                                OriginalFileName = CleanedUploadFileName,
                                MimeType = section.ContentType
                            });
                        }
                        else if (MultipartRequestHelper.HasFormDataContentDisposition(contentDisposition))
                        {
                            // Content-Disposition: form-data; name="key"
                            //
                            // value
                            var key = HeaderUtilities.RemoveQuotes(contentDisposition.Name);
                            // The field text is decoded with the charset the part declares, or
                            // with UTF-8 when the part has no parsable Content-Type.
                            var encoding = GetEncoding(section);

                            // leaveOpen keeps section.Body open so the reader can drain it before
                            // moving on; a byte order mark in the value overrides the chosen
                            // encoding.
                            using (var streamReader = new StreamReader(
                                section.Body,
                                encoding,
                                detectEncodingFromByteOrderMarks: true,
                                bufferSize: 1024,
                                leaveOpen: true))
                            {
                                // The value length limit is enforced by MultipartBodyLengthLimit

                                var value = await streamReader.ReadToEndAsync();
                                //Trap for join array which votes "undefined" as a value normally used to signify searching ALL in Search
                                //on that front end screen vs SOMETHING. but need to not type this as a value otherwise.
                                if (String.Equals(value, "undefined", StringComparison.OrdinalIgnoreCase))
                                    value = string.Empty;

                                formAccumulator.Append(key.Value, value);

                                // ValueCount counts every appended value, including repeats of one
                                // key; going over the limit throws an InvalidDataException, which
                                // the catch below does not turn into result.Error.
                                if (formAccumulator.ValueCount > _defaultFormOptions.ValueCountLimit)
                                {
                                    throw new InvalidDataException($"Form key count limit {_defaultFormOptions.ValueCountLimit} exceeded.");
                                }
                            }
                        }
                    }

                    // Drains any remaining section body that has not been consumed and
                    // reads the headers for the next section.
                    section = await reader.ReadNextSectionAsync();
                }//eow

                // Bind form data to a model
                result.FormFieldData = formAccumulator.GetResults();
                // Error stays null on success, which is how callers tell the two outcomes apart.
                return result;
            }
            catch (BadHttpRequestException e)
            {
                // Files written before the failure remain listed in UploadedFiles, so
                // DeleteTempUploadFile can still remove them.
                result.Error = $"Code:{e.StatusCode}, Error: {e.Message}";
                return result;
            }
        }//eof


        /// <summary>
        /// Delete a temporary upload file
        /// </summary>
        /// <param name="uploadFormData"></param>
        public static void DeleteTempUploadFile(ApiUploadedFilesResult uploadFormData)
        {
            // An empty list deletes nothing; File.Delete does not throw when a listed file is
            // already gone.
            if (uploadFormData.UploadedFiles.Count > 0)
            {
                foreach (UploadedFileInfo inf in uploadFormData.UploadedFiles)
                {
                    File.Delete(inf.InitialUploadedPathName);
                }
            }
        }

        /// <summary>
        /// Returns UTF-8 when the part has no parsable Content-Type; otherwise it returns the
        /// encoding named by the charset parameter, so charset=iso-8859-1 gives Latin-1.
        /// </summary>
        private static Encoding GetEncoding(MultipartSection section)
        {
            var hasMediaTypeHeader = MediaTypeHeaderValue.TryParse(section.ContentType, out MediaTypeHeaderValue mediaType);
            if (!hasMediaTypeHeader || Encoding.UTF8.Equals(mediaType.Encoding))
            {
                return Encoding.UTF8;
            }
            return mediaType.Encoding;
        }












        #region upload result class
        //upload result class
        public class ApiUploadedFilesResult
        {
            /// <summary>
            /// Constructor
            /// </summary>
            public ApiUploadedFilesResult()
            {
                // Starting with empty collections lets callers read Count or enumerate without
                // null checks, even after an error.
                this.FormFieldData = new Dictionary<string, StringValues>();
                this.UploadedFiles = new List<UploadedFileInfo>();
                this.Error = null;
            }

            public Dictionary<string, StringValues> FormFieldData { get; set; }
            public List<UploadedFileInfo> UploadedFiles { get; set; }
            /// <summary>
            /// A null value means success. It is set only when a BadHttpRequestException ends
            /// processing, in the form Code:&lt;status&gt;, Error: &lt;message&gt;.
            /// </summary>
            public string Error { get; set; }
        }
        #endregion
    }//eoc
}//eons
