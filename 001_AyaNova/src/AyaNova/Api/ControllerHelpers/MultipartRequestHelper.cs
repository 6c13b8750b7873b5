using System;
using System.IO;
using Microsoft.AspNetCore.Http;
using Microsoft.Net.Http.Headers;

namespace AyaNova.Api.ControllerHelpers
{
		/// <summary>
		/// FROM: https://github.com/aspnet/Entropy/blob/master/samples/Mvc.FileUpload/MultipartRequestHelper.cs
		/// Modified from the source to support .NET Core 2.1
		/// 
		/// Takes care of reading the multipart sections
		/// </summary>
		public static class MultipartRequestHelper
		{
				// Content-Type: multipart/form-data; boundary="----WebKitFormBoundarymx2fSWqWSd0OxQqq"
				// The spec at https://tools.ietf.org/html/rfc2046#section-5.1 states that 70 characters is a reasonable limit.
				public static string GetBoundary(MediaTypeHeaderValue contentType, int lengthLimit)
				{
						//NOTE NOTE: THIS IS WHERE THE ERROR HAPPENS ON BAD CONTENT TYPE - i.e. when the boundary is missing!
						var boundary = HeaderUtilities.RemoveQuotes(contentType.Boundary).Value;


						// A missing or blank boundary fails with InvalidDataException rather than
						// BadHttpRequestException.
						if (string.IsNullOrWhiteSpace(boundary))
						{
								throw new InvalidDataException("Missing content-type boundary.");
						}

						// For example, with a limit of 70, a 71 character boundary is refused.
						if (boundary.Length > lengthLimit)
						{
								throw new InvalidDataException(
										$"Multipart boundary length limit {lengthLimit} exceeded.");
						}

						return boundary;
				}

				public static bool IsMultipartContentType(string contentType)
				{
						// Matches "multipart/" anywhere in the header, ignoring case.
						return !string.IsNullOrEmpty(contentType)
									 && contentType.IndexOf("multipart/", StringComparison.OrdinalIgnoreCase) >= 0;
				}

				/// <summary>
				/// A form-data section counts as a plain field only when neither filename nor
				/// filename* is present.
				/// </summary>
				public static bool HasFormDataContentDisposition(ContentDispositionHeaderValue contentDisposition)
				{
						// Content-Disposition: form-data; name="key";
						//added NEW: contentDisposition.FileNameStar.Value -- Javascript/swagger edits adding this as well
						return contentDisposition != null
									 && contentDisposition.DispositionType.Equals("form-data")
									 && string.IsNullOrEmpty(contentDisposition.FileName.Value)
									 && string.IsNullOrEmpty(contentDisposition.FileNameStar.Value);
				}

				/// <summary>
				/// A form-data section counts as a file when either filename or filename* is
				/// present.
				/// </summary>
				public static bool HasFileContentDisposition(ContentDispositionHeaderValue contentDisposition)
				{
						// Content-Disposition: form-data; name="file1"; filename="Misc 003.jpg"
						//added NEW: contentDisposition.FileNameStar.Value -- Javascript/swagger edits adding this as well
						return contentDisposition != null
									 && contentDisposition.DispositionType.Equals("form-data")
									 && (!string.IsNullOrEmpty(contentDisposition.FileName.Value)
											 || !string.IsNullOrEmpty(contentDisposition.FileNameStar.Value));
				}
		}


}//eons
