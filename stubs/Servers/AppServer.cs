// Stand-in for the app server: answers the version check and stores uploaded log files in a folder.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

public static class AppServer
{
    /// <summary>
    /// GET /version?app=A&amp;version=V answers {"Accepted": bool}; versions come from --accepted
    /// (comma separated, "*" for any). PUT /upload?app=&amp;organization=&amp;study=&amp;user=&amp;file=
    /// stores the body as folder/app/organization/study/user/file (empty parts left out).
    /// </summary>
    public static void Run(string[] args)
    {
        int port = int.Parse(Program.Option(args, "port", "8701"));
        string folder = Path.GetFullPath(Program.Option(args, "folder", "uploads"));
        string[] accepted = Program.Option(args, "accepted", "*").Split(',', StringSplitOptions.TrimEntries);

        HttpListener listener = new HttpListener();
        listener.Prefixes.Add($"http://localhost:{port}/");
        listener.Start();
        Console.WriteLine($"App server listening on http://localhost:{port}/ accepting {string.Join(",", accepted)}, uploads to {folder}");

        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            HttpListenerRequest request = context.Request;
            string reply;
            int status = 200;
            try
            {
                switch (request.HttpMethod + " " + request.Url.AbsolutePath)
                {
                    case "GET /version":
                        string version = request.QueryString["version"] ?? "";
                        bool ok = accepted.Contains("*") || accepted.Contains(version);
                        Console.WriteLine($"Version check {request.QueryString["app"]} {version}: {(ok ? "accepted" : "not accepted")}");
                        reply = $"{{\"Accepted\":{(ok ? "true" : "false")}}}";
                        break;
                    case "PUT /upload":
                        string[] parts = new[] { "app", "organization", "study", "user" }
                            .Select(key => request.QueryString[key])
                            .Where(part => !string.IsNullOrEmpty(part))
                            .Select(Path.GetFileName)
                            .ToArray();
                        string directory = Path.Combine(new[] { folder }.Concat(parts).ToArray());
                        Directory.CreateDirectory(directory);
                        string path = Path.Combine(directory, Path.GetFileName(request.QueryString["file"] ?? "upload.json"));
                        using (FileStream file = File.Create(path))
                        {
                            request.InputStream.CopyTo(file);
                        }
                        Console.WriteLine($"Stored {path}");
                        reply = "{\"Stored\":true}";
                        break;
                    default:
                        status = 404;
                        reply = "{\"Error\":\"Not found\"}";
                        break;
                }
            }
            catch (Exception ex)
            {
                status = 500;
                reply = $"{{\"Error\":\"{ex.Message.Replace("\"", "'")}\"}}";
            }
            byte[] body = Encoding.UTF8.GetBytes(reply);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }
}
