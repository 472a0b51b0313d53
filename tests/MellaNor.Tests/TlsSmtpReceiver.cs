/*
 * Plays a one-connection SMTP server on loopback port 25 that refuses login and mail until
 * STARTTLS, and records the decoded AUTH LOGIN password, each RCPT address and the DATA lines for
 * a test to check. The constructor makes a self-signed certificate with openssl, makes
 * process-wide certificate validation accept just that certificate, starts listening and runs
 * Serve on a background task. WaitForQuit joins that task, and Dispose restores validation and
 * stops listening. The recorded properties are filled by the session task, so they are read after
 * WaitForQuit returns.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace MellaNor.Tests
{
    /// <summary>
    /// Receives one mail on 127.0.0.1:25 as a mail host that keeps logins private does: it offers STARTTLS, and takes
    /// AUTH LOGIN and the mail only inside TLS, with a self-signed certificate that openssl makes, which this process trusts.
    /// </summary>
    public sealed class TlsSmtpReceiver : IDisposable
    {
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 25);
        private readonly X509Certificate2 certificate = MakeCertificate();
        private readonly Task session;

        public TlsSmtpReceiver()
        {
            // This callback is global to the process, so every TLS client in it accepts only a
            // certificate whose hash equals this one's.
            ServicePointManager.ServerCertificateValidationCallback = (sender, cert, chain, errors) => cert.GetCertHashString() == certificate.GetCertHashString();
            listener.Start();
            // Serve handles a single client and then ends.
            session = Task.Run(() => Serve());
        }

        /// <summary>The password that AUTH LOGIN gave, inside TLS.</summary>
        public string Password { get; private set; }
        public List<string> Recipients { get; } = new List<string>();
        /// <summary>The lines of the mail: its headers, a blank line, its body.</summary>
        public List<string> Data { get; } = new List<string>();

        /// <summary>Waits for the client's QUIT; a fault of the session is thrown here.</summary>
        public void WaitForQuit()
        {
            // Wait rethrows a fault from Serve, wrapped in an AggregateException; a timeout after
            // 30 seconds fails the test.
            Assert.True(session.Wait(TimeSpan.FromSeconds(30)), "no QUIT");
        }

        private void Serve()
        {
            using (TcpClient client = listener.AcceptTcpClient())
            {
                Stream stream = client.GetStream();
                bool tls = false;
                StreamReader reader = new StreamReader(stream);
                // SMTP replies end in CRLF, and AutoFlush sends each reply as soon as it is
                // written.
                StreamWriter writer = new StreamWriter(stream) { AutoFlush = true, NewLine = "\r\n" };
                writer.WriteLine("220 mail.mailhost.example");
                for (string line = reader.ReadLine(); line != null; line = reader.ReadLine())
                {
                    // The command is the text before the first space or colon, so "RCPT TO:<x>"
                    // gives RCPT.
                    string command = line.Split(' ', ':')[0].ToUpperInvariant();
                    if (command == "EHLO")
                        writer.WriteLine(tls ? "250-mail.mailhost.example\r\n250 AUTH LOGIN" : "250-mail.mailhost.example\r\n250 STARTTLS");
                    else if (command == "STARTTLS")
                    {
                        writer.WriteLine("220 Go ahead");
                        // The 220 reply has already gone out in plain text; the reader and writer
                        // are then rebuilt because the old ones wrap the raw stream.
                        SslStream ssl = new SslStream(stream);
                        ssl.AuthenticateAsServer(certificate);
                        stream = ssl;
                        tls = true;
                        reader = new StreamReader(stream);
                        writer = new StreamWriter(stream) { AutoFlush = true, NewLine = "\r\n" };
                    }
                    else if (command == "QUIT")
                    {
                        writer.WriteLine("221 Bye");
                        return;
                    }
                    else if (!tls)
                        writer.WriteLine("530 Must issue a STARTTLS command first");
                    else if (command == "AUTH")
                    {
                        // Two 334 challenges are sent; the first answer is read and dropped, the
                        // second is base64-decoded as UTF-8 into Password.
                        writer.WriteLine("334 VXNlcm5hbWU6");
                        reader.ReadLine();
                        writer.WriteLine("334 UGFzc3dvcmQ6");
                        Password = Encoding.UTF8.GetString(Convert.FromBase64String(reader.ReadLine()));
                        writer.WriteLine("235 Authenticated");
                    }
                    else if (command == "DATA")
                    {
                        writer.WriteLine("354 End with <CRLF>.<CRLF>");
                        // Lines are stored as received until a line holding only a dot.
                        for (line = reader.ReadLine(); line != "."; line = reader.ReadLine())
                            Data.Add(line);
                        writer.WriteLine("250 OK");
                    }
                    else
                    {
                        if (command == "RCPT")
                            Recipients.Add(line.Substring(line.IndexOf('<') + 1).TrimEnd('>'));
                        // Every other command, such as MAIL, is accepted with 250.
                        writer.WriteLine("250 OK");
                    }
                }
            }
        }

        /// <summary>A self-signed certificate with its key, in a PKCS#12 form that Mono reads.</summary>
        private static X509Certificate2 MakeCertificate()
        {
            // A fixed folder under the temp path; each run overwrites the files there.
            string folder = Path.Combine(Path.GetTempPath(), "MellaNor.Tests.smtp");
            Directory.CreateDirectory(folder);
            // The first run makes an unencrypted key and a one-day self-signed certificate; the
            // second packs both into cert.pfx with an empty password and SHA1/3DES algorithms.
            foreach (string arguments in new[] { "req -x509 -newkey rsa:2048 -nodes -subj /CN=mail.mailhost.example -days 1 -keyout key.pem -out cert.pem",
                                                 "pkcs12 -export -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1 -passout pass: -inkey key.pem -in cert.pem -out cert.pfx" })
            {
                Process openssl = Process.Start(new ProcessStartInfo("openssl", arguments) { WorkingDirectory = folder, UseShellExecute = false, RedirectStandardError = true });
                // Standard error is read to its end before waiting, so a full pipe cannot stall
                // openssl.
                string errors = openssl.StandardError.ReadToEnd();
                openssl.WaitForExit();
                if (openssl.ExitCode != 0)
                    throw new InvalidOperationException("openssl " + arguments + ": " + errors);
            }
            // The empty password matches the "-passout pass:" given when packing.
            return new X509Certificate2(Path.Combine(folder, "cert.pfx"), "");
        }

        public void Dispose()
        {
            // Clearing the global callback stops later TLS clients in this process from accepting
            // this certificate.
            ServicePointManager.ServerCertificateValidationCallback = null;
            listener.Stop();
        }
    }
}
