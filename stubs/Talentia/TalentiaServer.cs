// Stand-in for the Talentia HR web API (an outside server that can't be had here), on 127.0.0.1.
// Basic authentication with the login it is started with; GET /employees answers the JSON of employees.json in its folder;
// POST /movements keeps each body it is sent as movements_<time>.json in its folder.
// Run: mono Talentia.exe http://127.0.0.1:8091/ <folder> <login> <password>
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace Talentia
{
    public class TalentiaServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string folder;
        private readonly string authorization;

        public TalentiaServer(string prefix, string folder, string login, string password)
        {
            this.folder = folder;
            authorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(login + ":" + password));
            listener.Prefixes.Add(prefix);
        }

        public static void Main(string[] args)
        {
            using (TalentiaServer server = new TalentiaServer(args[0], args[1], args[2], args[3]))
            {
                server.Start();
                Console.WriteLine("Talentia stand-in on " + args[0]);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public void Start()
        {
            Directory.CreateDirectory(folder);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                Answer(context);
            }
        }

        private void Answer(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string path = request.Url.AbsolutePath.TrimEnd('/');
            string body = "";
            // The header must equal this exact string, so a lower-case "basic" scheme, which HTTP
            // accepts, is refused. The 401 carries no WWW-Authenticate challenge, so only a client
            // that sends its credentials up front gets in.
            if (request.Headers["Authorization"] != authorization)
                context.Response.StatusCode = 401;
            else if (request.HttpMethod == "GET" && path.EndsWith("/employees"))
                body = File.Exists(Path.Combine(folder, "employees.json")) ? File.ReadAllText(Path.Combine(folder, "employees.json")) : "[]";
            else if (request.HttpMethod == "POST" && path.EndsWith("/movements"))
            {
                using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
                    File.WriteAllText(Path.Combine(folder, "movements_" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".json"), reader.ReadToEnd());
            }
            else
                context.Response.StatusCode = 404;

            byte[] bytes = Encoding.UTF8.GetBytes(body);
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
