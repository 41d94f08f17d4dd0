/*
 * checks NetworkMail's blocking and callback sends against a local SMTP server, then finds each
 * delivered message in the mail directory by its unique subject and checks its recipients, body
 * and base64 attachments. Every attached file must be closed once the send is over. Failure cases
 * expect a false return, or a null client with the error passed to the callback.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace PEOfficeAddIn.Util.Mail.Tests
{
    /// <summary>
    /// sends through the running stand-in (stubs/smtp-server) and reads what arrived in stubs/mail/new
    /// </summary>
    public class NetworkMailTests
    {
        /// <summary>
        /// the path climbs four directories from the build output, so it depends on how deep that
        /// output folder sits.
        /// </summary>
        static readonly string MailDir = Path.Combine(AppContext.BaseDirectory, "../../../../stubs/mail/new");

        //the one arrived message that carries the subject
        static string Arrived(string subject)
        {
            // Single throws when no file or more than one file holds the subject, so each test
            // puts a Guid in its subject to keep it unique across runs; the trailing newline stops
            // a longer subject from matching.
            return Directory.GetFiles(MailDir).Select(File.ReadAllText).Single(m => m.Contains("Subject: " + subject + "\n"));
        }

        static string MakeFile(string text)
        {
            // a Guid name keeps tests from sharing a file.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
            File.WriteAllText(path, text);
            return path;
        }

        //an attached file must be closed once the send is over, so it can be opened for writing alone
        static void AssertReleased(params string[] paths)
        {
            // opening with FileShare.None throws an IOException while any other handle is still
            // open, which fails the test.
            foreach (string path in paths)
                File.Open(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
        }

        [Fact]
        public void SendMailDeliversToAllRecipientsWithAttachments()
        {
            string subject = "Report " + Guid.NewGuid();
            string a = MakeFile("first"), b = MakeFile("second");

            // recipients and attachment paths are each passed as one comma-separated string, here
            // with a space after the comma.
            Assert.True(NetworkMail.SendMail("me@localhost", "secret", "you@localhost, them@localhost", subject, "See attached.", a + ", " + b));
            AssertReleased(a, b);

            string mail = Arrived(subject);
            Assert.Contains("X-RcptTo: you@localhost, them@localhost", mail);
            Assert.Contains("See attached.", mail);
            Assert.Contains("name=" + Path.GetFileName(a), mail);
            // attachment contents are checked in base64, the form they take inside the message.
            Assert.Contains(Convert.ToBase64String("first"u8.ToArray()), mail);
            Assert.Contains("name=" + Path.GetFileName(b), mail);
            Assert.Contains(Convert.ToBase64String("second"u8.ToArray()), mail);
        }

        [Fact]
        public void SendMailSyncReportsSuccessThroughCallback()
        {
            string subject = "Async " + Guid.NewGuid();
            string a = MakeFile("first");
            AsyncCompletedEventArgs result = null;
            ManualResetEventSlim done = new ManualResetEventSlim();

            // the client is checked as soon as the call returns, and the 30-second wait bounds how
            // long a stuck send can hang the test.
            var client = NetworkMail.SendMailSync("me@localhost", "secret", "you@localhost", subject, "Hello.", a, (s, e) => { result = e; done.Set(); });

            Assert.NotNull(client);
            Assert.True(done.Wait(TimeSpan.FromSeconds(30)));
            Assert.Null(result.Error);
            AssertReleased(a);
            Assert.Contains("Hello.", Arrived(subject));
        }

        [Fact]
        public void FailedSendsAreReported()
        {
            string missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt"), a = MakeFile("first");
            // each case fails for a different reason: a sender with no domain part, a missing
            // second attachment, and a host under the reserved .invalid domain.
            Assert.False(NetworkMail.SendMail("nobody", "secret", "you@localhost", "No domain", "Body", null));
            Assert.False(NetworkMail.SendMail("me@localhost", "secret", "you@localhost", "No file", "Body", a + "," + missing));
            Assert.False(NetworkMail.SendMail("me@nowhere.invalid", "secret", "you@localhost", "No server", "Body", a));
            // the existing file must still be closed even though the send that used it failed.
            AssertReleased(a);

            AsyncCompletedEventArgs result = null;
            // result is read without waiting, so the callback must have run before SendMailSync
            // returns null.
            var client = NetworkMail.SendMailSync("me@localhost", "secret", "you@localhost", "No file", "Body", missing, (s, e) => result = e);

            Assert.Null(client);
            Assert.IsType<FileNotFoundException>(result.Error);
            Assert.False(result.Cancelled);
        }
    }
}
