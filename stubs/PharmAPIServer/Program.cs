// Stand-in for the PharmAPI server, which can't be had here. A console program on HttpListener:
//   mono PharmAPIServer.exe http://127.0.0.1:PORT/api/ STOREID=PHARMACYLOCATIONKEY ...
// ValidateCredentials answers true only for a listed pair. Prescription and Patient answer
// Status "FAIL" for an unlisted pair, else "SUCCESS", and print one line per request received:
// the endpoint, the store ID and the JSON body. It runs until stopped.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace PharmAPIServer
{
    internal static class Program
    {
        static void Main(string[] args)
        {
            var keys = new Dictionary<string, string>();
            foreach (string pair in args.Skip(1))
            {
                string[] parts = pair.Split(new[] { '=' }, 2);
                keys[parts[0]] = parts[1];
            }

            var listener = new HttpListener();
            listener.Prefixes.Add(args[0]);
            listener.Start();
            Console.WriteLine($"Listening on {args[0]}");

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                HttpListenerRequest request = context.Request;
                string endpoint = request.Url.Segments.Last();
                string storeID = request.QueryString["storeID"];
                string body = new StreamReader(request.InputStream).ReadToEnd();
                bool listed = storeID != null && keys.TryGetValue(storeID, out string key) && key == request.QueryString["pharmacyLocationKey"];

                string answer = string.Empty;
                if (endpoint == "ValidateCredentials")
                {
                    answer = listed ? "true" : "false";
                }
                else if (endpoint == "Prescription" || endpoint == "Patient")
                {
                    Console.WriteLine($"{endpoint} {storeID} {body}");
                    answer = "{\"Status\":\"" + (listed ? "SUCCESS" : "FAIL") + "\"}";
                }
                else
                {
                    context.Response.StatusCode = 404;
                }

                byte[] bytes = Encoding.UTF8.GetBytes(answer);
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }
    }
}
