using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.EventSystems;

// Builds what the kiosk's scene held, then hands control to the engine stand-in's player loop,
// with standard input as the input device (commands: see README).
public static class Program
{
    public static void BuildScene()
    {
        // The kiosk's machine runs in French: the code parses decimals with the current culture
        // (ConfigurationManager.GetFarPlane swaps '.' for ',').
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = new CultureInfo("fr-FR");
        new GameObject("EventSystem").AddComponent<EventSystem>();
        new GameObject("Application").AddComponent<JalrobexApp>();
    }

    public static void Main()
    {
        BuildScene();
        Player.Run(Console.In);
    }
}
