// Stand-in for the sound level meter device: its HTTP remote API, answering with levels given on the command line.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

/// <summary>
/// slm [--port 8703] [--level DB] [--band HZ=DB[,DB...]]...
/// Each data request gives the next reading of every band (cycling through its values); bands
/// not named, and the broadband level, read --level. Levels are sent in hundredths of a dB.
/// </summary>
public static class SoundLevelMeterDevice
{
    /// <summary>Third-octave bands as the meter labels them.</summary>
    private static readonly string[] bandLabels =
    {
        "12.5 Hz", "16 Hz", "20 Hz", "25 Hz", "31.5 Hz", "40 Hz", "50 Hz", "63 Hz", "80 Hz", "100 Hz",
        "125 Hz", "160 Hz", "200 Hz", "250 Hz", "315 Hz", "400 Hz", "500 Hz", "630 Hz", "800 Hz",
        "1 kHz", "1.25 kHz", "1.6 kHz", "2 kHz", "2.5 kHz", "3.15 kHz", "4 kHz", "5 kHz", "6.3 kHz",
        "8 kHz", "10 kHz", "12.5 kHz", "16 kHz", "20 kHz"
    };

    public static void Run(string[] args)
    {
        int port = 8703;
        double level = 60;
        var bandReadings = new Dictionary<double, double[]>();

        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            string value = args[i + 1];
            switch (args[i])
            {
                case "--port": port = int.Parse(value); break;
                case "--level": level = ParseDouble(value); break;
                case "--band":
                    string[] parts = value.Split('=');
                    bandReadings[ParseDouble(parts[0])] = parts[1].Split(',').Select(ParseDouble).ToArray();
                    break;
                default: Console.Error.WriteLine($"slm: unknown option {args[i]}"); return;
            }
        }

        double[][] readings = bandLabels.Select(label =>
            bandReadings.TryGetValue(ParseLabel(label), out double[] r) ? r : new[] { level }).ToArray();

        string expectedAuth = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("admin:PASSWORD_PLACEHOLDER"));
        int readingIndex = 0;
        bool paused = false;

        HttpListener listener = new HttpListener();
        listener.Prefixes.Add($"http://localhost:{port}/");
        listener.Start();
        Console.WriteLine($"Sound level meter stand-in listening on http://localhost:{port}/");

        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            HttpListenerRequest request = context.Request;
            string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
            string path = request.Url.AbsolutePath;
            Console.WriteLine($"{request.HttpMethod} {path} {body}");

            int status = 200;
            JsonNode reply = new JsonObject();
            if (request.Headers["Authorization"] != expectedAuth)
            {
                status = 401;
            }
            else if (request.HttpMethod == "PUT" && path == "/Remote/Commands/LoadTemplateCommand")
            {
                readingIndex = 0;
            }
            else if (request.HttpMethod == "PUT" && path == "/Remote/Setup")
            {
            }
            else if (request.HttpMethod == "PUT" && path == "/Remote/Commands/PauseContinue")
            {
                paused = !paused;
            }
            else if (request.HttpMethod == "PUT" && path == "/Remote/Commands/Reset")
            {
                // The reset needs its confirmation answered with Yes.
                if (JsonNode.Parse(body)?["QueryUser"]?[0]?["QueryAnswer"]?.GetValue<string>() == "Yes")
                {
                    readingIndex = 0;
                }
                else
                {
                    status = 400;
                }
            }
            else if (request.HttpMethod == "POST" && path == "/Remote/Setup")
            {
                // Value domains of the requested band-limit parameters.
                JsonArray parameters = new JsonArray();
                foreach (JsonNode param in JsonNode.Parse(body)["Parameters"].AsArray())
                {
                    parameters.Add(new JsonObject
                    {
                        ["ValueDomain"] = new JsonArray(bandLabels.Select(l => (JsonNode)JsonValue.Create(l)).ToArray()),
                        ["Name"] = param["Name"].GetValue<string>()
                    });
                }
                reply = new JsonObject { ["Parameters"] = parameters };
            }
            else if (request.HttpMethod == "POST" && path == "/Remote/Data")
            {
                string name = JsonNode.Parse(body)["Parameters"][0]["Name"].GetValue<string>();
                int index = readingIndex;
                if (!paused && name != "CPBBandwidth")
                {
                    readingIndex++;
                }

                JsonObject param = new JsonObject { ["Name"] = name };
                switch (name)
                {
                    case "CPBBandwidth":
                        param["Value"] = "1/3";
                        param["Unit"] = "Oct";
                        break;
                    case "CPBLACZF(100ms)":
                        param["Value"] = new JsonArray(readings.Select(r => (JsonNode)Hundredths(r[index % r.Length])).ToArray());
                        param["Unit"] = "0.01 dB";
                        break;
                    case "LACF(100ms)":
                        param["Value"] = Hundredths(level);
                        param["Unit"] = "0.01 dB";
                        break;
                    default:
                        status = 400;
                        break;
                }
                reply = new JsonObject { ["Parameters"] = new JsonArray(param) };
            }
            else
            {
                status = 404;
            }

            byte[] output = Encoding.UTF8.GetBytes(status == 200 ? reply.ToJsonString() : "{}");
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(output, 0, output.Length);
            context.Response.Close();
        }
    }

    private static int Hundredths(double level) => (int)Math.Round(level * 100);

    private static double ParseDouble(string text) => double.Parse(text, CultureInfo.InvariantCulture);

    private static double ParseLabel(string label) => label.EndsWith(" kHz")
        ? 1000 * ParseDouble(label[..^4])
        : ParseDouble(label[..^3]);
}
