/*
 * sends one mail from the command line, either blocking and printing the returned result, or with
 * --async printing whether a client came back and then waiting for the callback to report the
 * outcome.
 */
using System;
using System.Linq;
using System.Threading;
using PEOfficeAddIn.Util.Mail;

// usage: [--async] FROM PASSWORD TO SUBJECT BODY [FILES]
bool async = args.Length > 0 && args[0] == "--async";
// dropping --async keeps the five positional arguments starting at index zero in both modes.
string[] a = async ? args.Skip(1).ToArray() : args;
string file = a.Length > 5 ? a[5] : null;

if (!async)
{
    Console.WriteLine(NetworkMail.SendMail(a[0], a[1], a[2], a[3], a[4], file));
    return;
}

ManualResetEventSlim done = new ManualResetEventSlim();
var client = NetworkMail.SendMailSync(a[0], a[1], a[2], a[3], a[4], file, (sender, e) =>
{
    Console.WriteLine(e.Error != null ? "Error: " + e.Error.Message : "The mail was sent.");
    done.Set();
});
Console.WriteLine(client != null ? "A client came back." : "No client came back.");
// without this wait the program could exit before the callback runs.
done.Wait();
