using System;
using UnityEngine;
using UnityEngine.EventSystems;

// Builds what the kiosk's scene held, then hands control to the engine stand-in's player loop,
// with standard input as the input device (commands: see README).
public static class Program
{
    public static void BuildScene()
    {
        new GameObject("EventSystem").AddComponent<EventSystem>();
        new GameObject("Application").AddComponent<JalrobexApp>();
    }

    public static void Main()
    {
        BuildScene();
        Player.Run(Console.In);
    }
}
