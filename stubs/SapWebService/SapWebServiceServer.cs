// Stand-in for the SAP HR web service (an outside server that can't be had here), on 127.0.0.1.
// GET /employees answers the JSON of employees.json in its folder (number, name, email of each employee).
// Run: mono SapWebService.exe http://127.0.0.1:8092/ <folder>
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace SapWebService
{
    /// <summary>
    /// Answers GET paths ending in /employees with employees.json from the folder ([] when absent)
    /// and other requests with 404, on a background thread that stops once the listener is closed.
    /// </summary>
    public class SapWebServiceServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string folder;

        public SapWebServiceServer(string prefix, string folder)
        {
            this.folder = folder;
            listener.Prefixes.Add(prefix);
        }

        public static void Main(string[] args)
        {
            using (SapWebServiceServer server = new SapWebServiceServer(args[0], args[1]))
            {
                server.Start();
                Console.WriteLine("SAP web service stand-in on " + args[0]);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public void Start()
        {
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

                string file = Path.Combine(folder, "employees.json");
                string body = "";
                if (context.Request.HttpMethod == "GET" && context.Request.Url.AbsolutePath.TrimEnd('/').EndsWith("/employees"))
                    body = File.Exists(file) ? File.ReadAllText(file) : "[]";
                else
                    context.Response.StatusCode = 404;

                byte[] bytes = Encoding.UTF8.GetBytes(body);
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
