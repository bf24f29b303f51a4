// Stand-in for the Biostar API server, which commands the attendance devices and can't be had here.
// POST .../login gives out a new bs-session-id for the login id and password it was started with;
// POST .../devices/sync accepts a body under a session id it gave out and writes that body to its log
// (standard output); anything else is refused. Usage: mono BiostarApi.exe <port> <login id> <password>
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Web.Script.Serialization;

class BiostarApi
{
    static void Main(string[] args)
    {
        var sessions = new HashSet<string>();
        var listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
        listener.Start();
        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            HttpListenerRequest request = context.Request;
            string body = new StreamReader(request.InputStream).ReadToEnd();
            string path = request.Url.AbsolutePath;
            int status = 404;
            if (request.HttpMethod == "POST" && path.EndsWith("/login"))
            {
                status = 401;
                try
                {
                    var user = new JavaScriptSerializer().Deserialize<Dictionary<string, Dictionary<string, string>>>(body)["User"];
                    if (user["login_id"] == args[1] && user["password"] == args[2])
                    {
                        string session = Guid.NewGuid().ToString("N");
                        sessions.Add(session);
                        context.Response.AddHeader("bs-session-id", session);
                        status = 200;
                    }
                }
                catch (Exception) { }
            }
            else if (request.HttpMethod == "POST" && path.EndsWith("/devices/sync"))
            {
                status = sessions.Contains(request.Headers["bs-session-id"] ?? "") ? 200 : 401;
                if (status == 200)
                {
                    Console.WriteLine(body);
                }
            }
            context.Response.StatusCode = status;
            context.Response.Close();
        }
    }
}
