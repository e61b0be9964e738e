// Host: registers every scene, loads the main scene and runs the player's command loop on the console.
using System;
using UnityEngine;

internal static class Program
{
    public static int Main()
    {
        Scenes.RegisterAll();
        Player.LoadMainScene(Scenes.MainScene);
        return Player.Run(Console.In, Console.Out);
    }
}
