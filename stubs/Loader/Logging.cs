// Stand-in for BepInEx logging: log sources that print "[Level:Source] message" and keep every line.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BepInEx.Logging
{
    public static class Logger
    {
        public static readonly List<string> Lines = new List<string>();

        static Logger()
        {
            Engine.OnReset += () => Lines.Clear();
        }

        public static ManualLogSource CreateLogSource(string sourceName)
        {
            // Unlike BepInEx, the new source is not added to Logger.Sources; its lines go only to
            // the console and Lines.
            return new ManualLogSource(sourceName);
        }
    }

    public class ManualLogSource
    {
        public string SourceName { get; }

        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public void LogDebug(object data) => Log("Debug", data);

        public void LogInfo(object data) => Log("Info", data);

        public void LogMessage(object data) => Log("Message", data);

        public void LogWarning(object data) => Log("Warning", data);

        public void LogError(object data) => Log("Error", data);

        private void Log(string level, object data)
        {
            string line = "[" + level + ":" + SourceName + "] " + data;
            Console.WriteLine(line);
            lock (Logger.Lines)
            {
                Logger.Lines.Add(line);
            }
        }
    }
}
