// Stand-in for the app's remote services: one exe, the first argument picks the server.
using System;

public static class Program
{
    public static int Main(string[] args)
    {
        string[] rest = args.Length > 0 ? args[1..] : args;
        switch (args.Length > 0 ? args[0] : "")
        {
            case "app": AppServer.Run(rest); return 0;
            case "modules": ModuleServer.Run(rest); return 0;
            case "slm": SoundLevelMeterDevice.Run(rest); return 0;
            default:
                Console.Error.WriteLine("usage: Servers app|modules|slm [options]");
                Console.Error.WriteLine("  app     [--port 8701] [--folder uploads] [--accepted 1.0,1.1|*]");
                Console.Error.WriteLine("  modules [--port 8702] [--folder modules]");
                Console.Error.WriteLine("  slm     [--port 8703] (see SoundLevelMeterDevice.cs)");
                return 1;
        }
    }

    /// <summary>The value after "--name" in args, or defaultValue.</summary>
    public static string Option(string[] args, string name, string defaultValue)
    {
        int index = Array.IndexOf(args, "--" + name);
        return index >= 0 && index + 1 < args.Length ? args[index + 1] : defaultValue;
    }
}
