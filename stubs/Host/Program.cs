// Stand-in for the host game's start: loads the plug-in as the loader does, builds the game's world, starts the host and runs the engine.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using Unity.Netcode;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        float seconds = args.Length > 0 ? float.Parse(args[0], CultureInfo.InvariantCulture) : 30f;
        Paths.ConfigPath = Path.Combine(AppContext.BaseDirectory, "BepInEx", "config");
        string pluginPath = FindPlugin();
        Console.WriteLine("Host: loading " + pluginPath);
        Chainloader.LoadPlugin(pluginPath);
        GameWorld.BuildNetwork();
        Engine.Frame();
        NetworkManager.Singleton.StartHost();
        GameWorld.BuildShip();
        Engine.Step(seconds);
        int errors = BepInEx.Logging.Logger.Lines.Count(line => line.StartsWith("[Error:") || line.StartsWith("[Fatal:"));
        Console.WriteLine("Host: ran " + seconds.ToString(CultureInfo.InvariantCulture) + " s of game time, " + BepInEx.Logging.Logger.Lines.Count + " log lines, " + errors + " errors; config in " + Paths.ConfigPath);
        return 0;
    }

    // The plug-in's build output of the same configuration and framework as this program's own
    // (<root>/stubs/Host/bin/<Configuration>/<framework>/), where its bundle files sit beside it.
    private static string FindPlugin()
    {
        DirectoryInfo output = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
        string framework = output.Name;
        string configuration = output.Parent.Name;
        for (DirectoryInfo folder = output; folder != null; folder = folder.Parent)
        {
            string project = Path.Combine(folder.FullName, "DiversityRemastered");
            if (Directory.Exists(project))
            {
                string dll = Path.Combine(project, "bin", configuration, framework, "DiversityRemastered.dll");
                if (File.Exists(dll))
                {
                    return dll;
                }
                throw new FileNotFoundException("The plug-in is not built for " + configuration + "/" + framework, dll);
            }
        }
        throw new DirectoryNotFoundException("No DiversityRemastered folder above " + output.FullName);
    }
}
