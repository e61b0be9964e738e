// Stand-in for the module file server: serves the files of a folder over HTTP GET.
using System;
using System.IO;
using System.Net;

public static class ModuleServer
{
    /// <summary>GET /a/b.zip answers the file folder/a/b.zip, 404 when there is none.</summary>
    public static void Run(string[] args)
    {
        int port = int.Parse(Program.Option(args, "port", "8702"));
        string folder = Path.GetFullPath(Program.Option(args, "folder", "modules"));

        HttpListener listener = new HttpListener();
        listener.Prefixes.Add($"http://localhost:{port}/");
        listener.Start();
        Console.WriteLine($"Module server listening on http://localhost:{port}/ serving {folder}");

        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            string path = Path.GetFullPath(Path.Combine(folder, Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/')));
            bool found = context.Request.HttpMethod == "GET" && path.StartsWith(folder + Path.DirectorySeparatorChar) && File.Exists(path);
            Console.WriteLine($"{context.Request.HttpMethod} {context.Request.Url.AbsolutePath}: {(found ? "200" : "404")}");
            try
            {
                if (found)
                {
                    context.Response.ContentType = "application/octet-stream";
                    using (FileStream file = File.OpenRead(path))
                    {
                        context.Response.ContentLength64 = file.Length;
                        file.CopyTo(context.Response.OutputStream);
                    }
                }
                else
                {
                    context.Response.StatusCode = 404;
                }
                context.Response.Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Failed: {ex.Message}");
                context.Response.Abort();
            }
        }
    }
}
