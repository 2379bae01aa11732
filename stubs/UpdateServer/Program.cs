// Stand-in for the maker's update server (not to be had here): answers every GET under
// http://localhost:PORT/ with the latest version as plain text.
// Usage: UpdateServer.exe [--port 8490] [--version 1.0.0]
using System;
using System.Net;
using System.Text;

namespace UpdateServer
{
    static class Program
    {
        static void Main(string[] args)
        {
            string port = "8490", version = "1.0.0";
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port") port = args[i + 1];
                else if (args[i] == "--version") version = args[i + 1];
            }
            var listener = new HttpListener();
            listener.Prefixes.Add("http://localhost:" + port + "/");
            listener.Start();
            Console.WriteLine("Serving version " + version + " on port " + port);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                byte[] body = Encoding.UTF8.GetBytes(version);
                context.Response.ContentType = "text/plain";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }
    }
}
