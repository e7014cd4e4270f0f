// The start: does the host's part and no more. It loads the title scene, reads one line of input
// at a time, runs the frames it asks for through the stand-in's frame driver, and prints what the
// GUI drew, where the player stands, and what the scripts asked of the host (scene loads, quit).
//
// A line holds the inputs for one frame, or words that run several:
//   up, down, left, right   the move axes (menus: selection and values)
//   fire, jump, cancel, reset   the Fire1, Jump, Cancel and Fire3 buttons
//   walk N      hold forward for N frames
//   turn D      turn D degrees (at the default mouse speed; negative turns left)
//   wait N      run N frames with nothing held
// After each line one more frame runs with nothing held, so two lines are two presses.
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    public static void Main()
    {
        Scenes.Load(0);
        if (Frame()) return;
        Print();
        for (string line; (line = Console.ReadLine()) != null;)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            int frames = 1;
            float turn = 0;
            Input.ReleaseAll();
            for (int i = 0; i < words.Length; i++)
            {
                float value = i + 1 < words.Length && float.TryParse(words[i + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out float v) ? v : 1;
                switch (words[i])
                {
                    case "up": Input.SetAxis("Vertical", 1); break;
                    case "down": Input.SetAxis("Vertical", -1); break;
                    case "left": Input.SetAxis("Horizontal", -1); break;
                    case "right": Input.SetAxis("Horizontal", 1); break;
                    case "fire": Input.SetButton("Fire1", true); break;
                    case "jump": Input.SetButton("Jump", true); break;
                    case "cancel": Input.SetButton("Cancel", true); break;
                    case "reset": Input.SetButton("Fire3", true); break;
                    case "walk": Input.SetAxis("Vertical", 1); frames = (int)value; i++; break;
                    case "wait": frames = (int)value; i++; break;
                    case "turn": turn = value; i++; break;
                    default: Console.WriteLine("unknown input: " + words[i]); break;
                }
            }
            for (int f = 0; f < frames; f++)
            {
                // The mouse moves once; the default mouse speed turns 2 degrees per unit.
                Input.SetAxis("Mouse X", f == 0 ? turn / 2 : 0);
                if (Frame()) return;
            }
            Input.ReleaseAll();
            bool quit = Frame();
            Print();
            if (quit) return;
        }
    }

    // Runs one frame and acts on what was asked of the host; true once quitting was asked.
    static bool Frame()
    {
        FrameDriver.Frame();
        foreach ((int index, LoadSceneMode mode) in SceneManager.Requests.ToArray())
        {
            Console.WriteLine("asked: load scene " + index + (mode == LoadSceneMode.Additive ? " (additive)" : ""));
            if (index <= 1 && mode == LoadSceneMode.Single) Scenes.Load(index);
        }
        SceneManager.Requests.Clear();
        if (Application.QuitRequests == 0) return false;
        Console.WriteLine("asked: quit");
        return true;
    }

    static void Print()
    {
        foreach ((string kind, Rect rect, string text) in GUI.Drawn)
            Console.WriteLine("  " + kind + " \"" + text + "\"");
        if (Scenes.Game != null)
            Console.WriteLine("  player at " + Scenes.Game.Player.transform.position);
        Console.WriteLine();
    }
}
