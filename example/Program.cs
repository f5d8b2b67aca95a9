using System;
using System.Globalization;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Starts the game and feeds it the player's input, one step a line of standard input:
/// "N name=value ..." holds those axes, buttons or keys for N frames of 1/60 s (pressed on the first),
/// "click NAME" clicks the active button of that name. Prints what the engine shows of the game.
/// </summary>
public static class Program
{
    public static void Main()
    {
        Host.Start();
        SceneManager.sceneLoaded += (scene, mode) => Console.WriteLine("scene " + scene.name);
        Engine.ClipPlayed += source => Console.WriteLine("sound " + source.clip.name);
        GameManager.GameState? state = null;
        Host.AfterFrame = () =>
        {
            GameManager[] managers = UnityEngine.Object.FindObjectsOfType<GameManager>();
            if (managers.Length == 1 && managers[0].State != state)
            {
                state = managers[0].State;
                Console.WriteLine("state " + state);
            }
        };
        Engine.LoadFirstScene();
        string line;
        while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#")) continue;
            if (words[0] == "click")
            {
                if (!Host.Click(words[1])) Console.WriteLine("no active button " + words[1]);
                continue;
            }
            List<(string, float)> input = new List<(string, float)>();
            for (int i = 1; i < words.Length; i++)
            {
                string[] pair = words[i].Split('=');
                input.Add((pair[0], pair.Length > 1 ? float.Parse(pair[1], CultureInfo.InvariantCulture) : 1f));
            }
            Host.Frames(int.Parse(words[0]), input.ToArray());
        }
        if (Engine.QuitRequested) Console.WriteLine("quit");
        Console.WriteLine("menus: " + string.Join(", ", Host.ActiveMenus()));
        foreach (string text in Host.Texts()) Console.WriteLine("text " + text);
    }
}
