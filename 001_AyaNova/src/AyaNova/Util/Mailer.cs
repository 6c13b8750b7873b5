/*
 * Builds a MIME email from a subject, plain text, optional HTML and an optional PDF file, then
 * sends it over SMTP using the caller's notification settings. With a PDF path, the body is a
 * mixed multipart holding optional text plus the attachment; without one, a BodyBuilder combines
 * the text and HTML. After sending, DisposeStreamsInMimeMessage closes the file stream opened for
 * the attachment. Any failure surfaces as InvalidOperationException.
 */
using System;
using System.Threading.Tasks;
using MimeKit;
using System.IO;
using MailKit.Net.Smtp;
using AyaNova.Models;

namespace AyaNova.Util
{
    public class Mailer : IMailer
    {

        public Mailer()
        {
        }

        /// <summary>
        /// Send email through smtp settings provided by user
        /// </summary>
        /// <param name="email"></param>
        /// <param name="subject"></param>
        /// <param name="body"></param>
        /// <param name="smtpSettings">Smtp settings user supplied</param>
        /// <returns></returns>
        public async Task SendEmailAsync(string email, string subject, string body, GlobalOpsNotificationSettings smtpSettings, string attachPDFPath = null, string forceFileName = null, string htmlBody = null)
        {

            // Every failure, from address parsing through SMTP sending, is rethrown as
            // InvalidOperationException carrying only the original message text.
            try
            {

                var message = new MimeMessage();

                // The configured from address is used as both the display name and the mailbox.
                message.From.Add(new MailboxAddress(smtpSettings.NotifyFromAddress, smtpSettings.NotifyFromAddress));
                // Only one recipient is added, and Parse throws on a malformed address.
                message.To.Add(MailboxAddress.Parse(email));
                message.Subject = subject;

                if (!string.IsNullOrWhiteSpace(attachPDFPath))
                {
                    // The file stream stays open until the message is sent, because MimeKit reads
                    // the content while writing it out.
                    MimePart attachment = new MimePart("application", "pdf")
                    {
                        Content = new MimeContent(File.OpenRead(attachPDFPath), ContentEncoding.Default),
                        ContentDisposition = new ContentDisposition(ContentDisposition.Attachment),
                        ContentTransferEncoding = ContentEncoding.Base64,
                        FileName = Path.GetFileName(attachPDFPath)
                    };
                    // A forced name replaces the file name the recipient sees, without changing
                    // which file is read.
                    if (!string.IsNullOrWhiteSpace(forceFileName))
                    {
                        attachment.FileName = forceFileName;
                    }

                    // This branch ignores htmlBody; a non-blank body goes before the PDF as plain
                    // text.
                    var multipart = new Multipart("mixed");

                    if (!string.IsNullOrWhiteSpace(body))
                    {
                        multipart.Add(new TextPart(MimeKit.Text.TextFormat.Plain)
                        {
                            Text = body
                        });
                    }

                    multipart.Add(attachment);

                    message.Body = multipart;
                }
                else
                {
                    // BodyBuilder produces a multipart/alternative when both text and HTML are
                    // set, or a single part when only one is set.
                    var builder = new BodyBuilder();
                    if (!string.IsNullOrWhiteSpace(body))
                    {
                        builder.TextBody = body;
                    }
                    if (!string.IsNullOrWhiteSpace(htmlBody))
                    {
                        builder.HtmlBody = htmlBody;
                    }

                    message.Body = builder.ToMessageBody();
                }




                using (var client = new SmtpClient())
                {

                    // Any security setting other than None passes true for the connect call's SSL
                    // flag.
                    bool useSSL = smtpSettings.ConnectionSecurity != Biz.NotifyMailSecurity.None;

                    await client.ConnectAsync(smtpSettings.SmtpServerAddress, smtpSettings.SmtpServerPort, useSSL);
                    await client.AuthenticateAsync(smtpSettings.SmtpAccount, smtpSettings.SmtpPassword);
                    await client.SendAsync(message);
                    await client.DisconnectAsync(true);

                    // Runs only after a successful send; it closes the attachment stream opened
                    // above.
                    DisposeStreamsInMimeMessage(message);
                }
            }
            catch (Exception ex)
            {
                //rethrow
                throw new InvalidOperationException(ex.Message);
            }


        }


        /// <summary>
        /// DisposeStreamsInMimeMessage
        /// 
        /// Don't forget to dispose of all the streams that you attached to the mime message
        /// 
        /// </summary>
        /// <param name="msg"></param>
        public static void DisposeStreamsInMimeMessage(MimeMessage msg)
        {
            // BodyBuilder yields leaf parts, so a nested PDF part is still reached.
            foreach (var part in msg.BodyParts)
            {
                (part as MimePart)?.Content?.Stream?.Dispose();
            }
        }

    }//eoc

}//eons
