// Stand-in for an SMTP server (none can be had here; the one a registry serves, netDumbster, drops
// mails with attachments under Mono). It listens on 127.0.0.1, takes every mail whatever its
// sender and recipients, and keeps each one as a file <n>.eml in a folder: the envelope (X-Sink-From,
// X-Sink-To lines) followed by the message as sent.
// Run alone: mono SmtpSink.exe [port (default 25)] [folder (default "Mails" beside the program)].
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SmtpSink
{
    public class Sink
    {
        private readonly TcpListener listener;
        private readonly object sync = new object();
        private int count;

        public string Folder { get; private set; }

        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        public Sink(int port, string folder)
        {
            Folder = folder;
            Directory.CreateDirectory(folder);
            count = Directory.GetFiles(folder, "*.eml").Length;
            listener = new TcpListener(IPAddress.Loopback, port);
        }

        public void Start()
        {
            listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Stop();
        }

        /// <summary>
        /// The files of the mails taken, in the order they came.
        /// </summary>
        public List<string> Mails()
        {
            return Directory.GetFiles(Folder, "*.eml").OrderBy(f => int.Parse(Path.GetFileNameWithoutExtension(f))).ToList();
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
                // Stop() closes the listener.
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                StreamWriter writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
                writer.WriteLine("220 127.0.0.1 SmtpSink ready");

                string from = "";
                List<string> to = new List<string>();
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string command = line.Length >= 4 ? line.Substring(0, 4).ToUpperInvariant() : line.ToUpperInvariant();
                    // Commands are taken in any order: RCPT before MAIL, or DATA with no
                    // recipient, gets 250. The envelope also stays set after DATA, so a second
                    // DATA saves another mail with it. An SMTP server answers 503 to such a
                    // sequence.
                    switch (command)
                    {
                        case "EHLO":
                        case "HELO":
                            writer.WriteLine("250 127.0.0.1");
                            break;
                        case "MAIL":
                            from = Address(line);
                            to.Clear();
                            writer.WriteLine("250 OK");
                            break;
                        case "RCPT":
                            to.Add(Address(line));
                            writer.WriteLine("250 OK");
                            break;
                        case "DATA":
                            writer.WriteLine("354 End data with <CR><LF>.<CR><LF>");
                            StringBuilder data = new StringBuilder();
                            while ((line = reader.ReadLine()) != null && line != ".")
                                data.Append(line.StartsWith("..") ? line.Substring(1) : line).Append("\r\n");
                            // This also runs when the connection closed before the ending dot, so
                            // partial data is kept as a mail, where an SMTP server drops an
                            // unfinished message.
                            Save(from, to, data.ToString());
                            writer.WriteLine("250 OK");
                            break;
                        case "QUIT":
                            writer.WriteLine("221 Bye");
                            return;
                        case "RSET":
                            from = "";
                            to.Clear();
                            writer.WriteLine("250 OK");
                            break;
                        case "NOOP":
                            writer.WriteLine("250 OK");
                            break;
                        default:
                            writer.WriteLine("502 Command not implemented");
                            break;
                    }
                }
            }
        }

        private static string Address(string line)
        {
            int colon = line.IndexOf(':');
            return colon < 0 ? "" : line.Substring(colon + 1).Trim().Trim('<', '>');
        }

        private void Save(string from, List<string> to, string data)
        {
            lock (sync)
            {
                count++;
                File.WriteAllText(Path.Combine(Folder, count + ".eml"),
                    "X-Sink-From: " + from + "\r\nX-Sink-To: " + string.Join(";", to) + "\r\n" + data, Encoding.ASCII);
            }
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 25;
            string folder = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Mails");
            Sink sink = new Sink(port, folder);
            sink.Start();
            Console.WriteLine("SmtpSink on 127.0.0.1:" + sink.Port + ", mails kept in " + folder);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
