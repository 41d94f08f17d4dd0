using System;
using System.Net;
using System.Text;
using System.Net.Mail;
using System.ComponentModel;

namespace PEOfficeAddIn.Util.Mail
{
    class NetworkMail
    {
        /// <summary>
        /// send mail with attachment file asynchronously
        /// </summary>
        /// <param name="fromAddr">from address</param>
        /// <param name="fromPwd">from address's password</param>
        /// <param name="toAddr">to address</param>
        /// <param name="subject">the mail subject</param>
        /// <param name="body">the mail body content</param>
        /// <param name="file">the file you try to attach on the email</param>
        /// <param name="smtpSendCompleted">the callback function invoked when the sending process complete</param>
        /// <returns>"null" if failed to send email or the sender if send mail success, caller can use the sender to check the send progress</returns>
        public static SmtpClient SendMailSync(string fromAddr, string fromPwd, string toAddr, string subject, string body, string file, SendCompletedEventHandler smtpSendCompleted)
        {
            SmtpClient smtpClient = null;
            try
            {
                MailMessage msg = CreateMailMessage(fromAddr, toAddr, subject, body, file);

                //Create the client, the SMTP server is smtp.<sender's domain>
                smtpClient = CreateSmtpClient(fromAddr, fromPwd);
                //close the message and its attachment files before the caller's handler runs
                smtpClient.SendCompleted += (sender, e) => msg.Dispose();
                smtpClient.SendCompleted += smtpSendCompleted;
                // Returns before delivery. Success or failure arrives only through SendCompleted;
                // the client and the attachment files stay in use until then.
                smtpClient.SendAsync(msg, null);
            }
            catch(Exception e)
            {
                // A null return tells the caller the send never started.
                smtpClient = null;

                //trigger the completed event
                smtpSendCompleted(null, new AsyncCompletedEventArgs(e, false, null));
            }

            return smtpClient;
        }//SendMailSync

        /// <summary>
        /// send mail with attachment file
        /// </summary>
        /// <param name="fromAddr">from address</param>
        /// <param name="fromPwd">from address's password</param>
        /// <param name="toAddr">to address</param>
        /// <param name="subject">the mail subject</param>
        /// <param name="body">the mail body content</param>
        /// <param name="file">the file you try to attach on the email</param>
        /// <returns>true if the mail was sent, otherwise false</returns>
        public static bool SendMail(string fromAddr, string fromPwd, string toAddr, string subject, string body, string file)
        {
            bool bRet = false;
            try
            {
                using MailMessage msg = CreateMailMessage(fromAddr, toAddr, subject, body, file);

                //Create the client, the SMTP server is smtp.<sender's domain>
                using SmtpClient smtpClient = CreateSmtpClient(fromAddr, fromPwd);

                //Now send the email
                //
                smtpClient.Send(msg);
                bRet = true;
            }
            catch
            {
                bRet = false;
            }

            return bRet;

        }//SendMail

        /// <summary>
        /// create a smtp client
        /// </summary>
        private static SmtpClient CreateSmtpClient(string fromAddr, string fromPwd)
        {
            string[] part = fromAddr.Split('@');
            SmtpClient smtpClient = new SmtpClient(string.Format("smtp.{0}", part[1]));
            smtpClient.UseDefaultCredentials = false;
            smtpClient.DeliveryMethod = SmtpDeliveryMethod.Network;
            smtpClient.EnableSsl = true;
            smtpClient.Credentials = new NetworkCredential(part[0], fromPwd);

            return smtpClient;
        }//CreateSmtpClient

        /// <summary>
        /// create the mail message with its attachments
        /// </summary>
        private static MailMessage CreateMailMessage(string fromAddr, string toAddr, string subject, string body, string file)
        {
            //From - To, Sub, and body
            MailMessage msg = new MailMessage(fromAddr, toAddr, subject, body);
            // Encoding.Default is UTF-8 on .NET (not the ANSI code page of .NET Framework), so
            // subject and body go out as UTF-8 whatever the sender's system locale.
            msg.SubjectEncoding = Encoding.Default;
            msg.BodyEncoding = Encoding.Default;
            msg.Priority = MailPriority.High;

            //add one or more attachment
            if (!string.IsNullOrEmpty(file))
            {
                // Each name must be an existing file, or the Attachment constructor throws.
                string[] files = file.Split(',');

                try
                {
                    foreach (string f in files)
                    {
                        msg.Attachments.Add(new Attachment(f.Trim()));
                    }
                }
                catch
                {
                    //close the files attached so far, the caller never gets the message
                    msg.Dispose();
                    throw;
                }
            }

            return msg;
        }//CreateMailMessage
    }
}
