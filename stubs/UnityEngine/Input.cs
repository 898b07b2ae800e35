// Stand-in for the Unity engine (not Unity itself): the keyboard behind Unity's default axes. When
// standard input is a terminal, each key pressed there is held during the next fixed step.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float value) ? value : 0f;

        // W/S or Up/Down is "Vertical" +1/-1, A/D or Left/Right is "Horizontal" -1/+1.
        public static void PressKey(ConsoleKey key)
        {
            switch (key)
            {
                case ConsoleKey.W: case ConsoleKey.UpArrow: axes["Vertical"] = 1f; break;
                case ConsoleKey.S: case ConsoleKey.DownArrow: axes["Vertical"] = -1f; break;
                case ConsoleKey.D: case ConsoleKey.RightArrow: axes["Horizontal"] = 1f; break;
                case ConsoleKey.A: case ConsoleKey.LeftArrow: axes["Horizontal"] = -1f; break;
            }
        }

        internal static void ReadKeyboard()
        {
            while (!Console.IsInputRedirected && Console.KeyAvailable)
            {
                PressKey(Console.ReadKey(true).Key);
            }
        }

        internal static void ReleaseKeys() => axes.Clear();
    }
}
