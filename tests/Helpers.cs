using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.SharePoint.Administration;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Backend.Tests
{
    /// <summary>One mail as the SMTP listener received it.</summary>
    public class Mail
    {
        public List<string> Recipients = new List<string>();
        /// <summary>
        /// Keys are case-insensitive, so ReadData's lookup of Content-Transfer-Encoding matches the
        /// header however the sender cased its name.
        /// </summary>
        public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public string Body;
    }

    /// <summary>
    /// An SMTP listener on localhost:25, where the code sends its mail. Recipients starting with
    /// "reject" are refused with 550.
    /// </summary>
    public sealed class SmtpSink
    {
        /// <summary>
        /// Being static readonly, the instance and its listener are created the first time SmtpSink
        /// is touched; if port 25 can't be bound, that first use throws a
        /// TypeInitializationException.
        /// </summary>
        public static readonly SmtpSink Instance = new SmtpSink();
        private readonly List<Mail> mails = new List<Mail>();

        private SmtpSink()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 25);
            listener.Start();
            new Thread(() => { while (true) { TcpClient client = listener.AcceptTcpClient(); ThreadPool.QueueUserWorkItem(_ => Handle(client)); } }) { IsBackground = true }.Start();
        }

        public void Clear() { lock (mails) mails.Clear(); }

        /// <summary>The mails received so far, waiting up to 10 s for the expected count.</summary>
        public List<Mail> Mails(int expected)
        {
            // Polls every 100 ms, at most 100 times, and stops as soon as the count reaches
            // expected, so expected 0 returns at once. After the timeout it returns whatever has
            // arrived, so callers must still check the count. It returns a copy taken under the
            // lock.
            for (int i = 0; i < 100 && Count() < expected; i++) Thread.Sleep(100);
            lock (mails) return mails.ToList();
        }

        private int Count() { lock (mails) return mails.Count; }

        private void Handle(TcpClient client)
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                StreamReader reader = new StreamReader(stream, Encoding.UTF8);
                StreamWriter writer = new StreamWriter(stream) { AutoFlush = true, NewLine = "\r\n" };
                writer.WriteLine("220 localhost");
                Mail mail = new Mail();
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string command = line.ToUpperInvariant();
                    // The command is matched upper-cased, but the address is cut from the original
                    // line, so its case is kept: "rcpt to:<Reject1@x>" gives "Reject1@x", which
                    // the case-sensitive check below accepts.
                    if (command.StartsWith("RCPT TO:"))
                    {
                        string address = line.Substring(8).Trim().Trim('<', '>');
                        if (address.StartsWith("reject")) { writer.WriteLine("550 mailbox unavailable"); continue; }
                        mail.Recipients.Add(address);
                        writer.WriteLine("250 OK");
                    }
                    else if (command == "DATA")
                    {
                        writer.WriteLine("354 end with .");
                        ReadData(reader, mail);
                        lock (mails) mails.Add(mail);
                        mail = new Mail();
                        writer.WriteLine("250 OK");
                    }
                    else if (command == "QUIT") { writer.WriteLine("221 bye"); break; }
                    else writer.WriteLine("250 OK");
                }
            }
        }

        private static void ReadData(StreamReader reader, Mail mail)
        {
            StringBuilder body = new StringBuilder();
            bool inHeaders = true;
            string line, last = null;
            while ((line = reader.ReadLine()) != "." && line != null)
            {
                // Dot-unstuffing: "..x" arrives as ".x". The lone "." that ends the data is caught
                // by the loop condition first.
                if (line.StartsWith(".")) line = line.Substring(1);
                if (inHeaders && line.Length == 0) inHeaders = false;
                else if (inHeaders && (line.StartsWith(" ") || line.StartsWith("\t"))) mail.Headers[last] += line.Trim();
                else if (inHeaders) { last = line.Substring(0, line.IndexOf(':')); mail.Headers[last] = line.Substring(last.Length + 1).Trim(); }
                else body.Append(line).Append("\r\n");
            }
            string encoding;
            // Body lines keep their CRLFs, and Convert.FromBase64String skips such whitespace, so
            // a line-wrapped base64 body decodes whole. Only the exact value "base64" triggers
            // decoding.
            mail.Body = mail.Headers.TryGetValue("Content-Transfer-Encoding", out encoding) && encoding == "base64"
                ? Encoding.UTF8.GetString(Convert.FromBase64String(body.ToString())) : body.ToString();
        }
    }

    public static class TestFarm
    {
        public static string Root
        {
            get
            {
                // The loop below climbs to the folder holding Backend.csproj. TrimEnd('/') makes
                // GetDirectoryName go up a level: "/p/bin/Debug/" becomes "/p/bin/Debug", whose
                // directory is "/p/bin". With the slash left in, it would return "/p/bin/Debug"
                // again and never move.
                string folder = AppDomain.CurrentDomain.BaseDirectory;
                while (!File.Exists(Path.Combine(folder, "Backend.csproj"))) folder = Path.GetDirectoryName(folder.TrimEnd('/'));
                return folder;
            }
        }

        public static string FarmXml { get { return Path.Combine(Root, "stubs", "SharePointHost", "farm.xml"); } }

        /// <summary>Loads the host's farm afresh and returns its site's id.</summary>
        public static Guid Load() { return SPFarm.Load(FarmXml); }
    }
}
