using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

// Builds what the kiosk's scene held, then hands control to the engine stand-in's player loop,
// with standard input as the input device (commands: see README). With the argument
// GenerateImageLandmark it builds the landmark tool's scene instead and runs it until the tool logs "done".
public static class Program
{
    public static void BuildScene()
    {
        // The kiosk's machine runs in French: the code parses and writes some decimals with the
        // current culture (POVModule's saved points of view).
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = new CultureInfo("fr-FR");
        new GameObject("EventSystem").AddComponent<EventSystem>();
        new GameObject("Application").AddComponent<JalrobexApp>();
    }

    // The scene its author ran the editor tool GenerateImageLandmark in.
    public static void BuildLandmarkScene()
    {
        new GameObject("GenerateImageLandmark").AddComponent<GenerateImageLandmark>();
    }

    public static void Main(string[] args)
    {
        if (args.Length > 0 && args[0] == "GenerateImageLandmark")
        {
            // Each frame's log is passed on to standard output and read for the tool's last line.
            TextWriter console = Console.Out;
            StringWriter frameLog = new StringWriter();
            Console.SetOut(frameLog);
            BuildLandmarkScene();
            string lines = "";
            while (!lines.Split(Environment.NewLine).Contains("done"))
            {
                Player.RunFrame();
                lines = frameLog.ToString();
                frameLog.GetStringBuilder().Clear();
                console.Write(lines);
            }
            return;
        }
        BuildScene();
        Player.Run(Console.In);
    }
}
