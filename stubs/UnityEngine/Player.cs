// Stand-in for the engine's host (not the engine itself): starts the game, runs its frames, takes
// a user's clicks and keys as lines of input and prints what each screen draws, as
// ../shared/unity-standin.md describes. stubs/Player and the tests both drive the game through it.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Hosting
{
    public static class Player
    {
        const string Help = "commands: click TEXT [N] | key NAME [SECONDS] | wait SECONDS | quit";

        /// <summary>Plays the game until "quit", the end of the input or Application.Quit; returns the exit code.</summary>
        public static int Run(Assembly game, TextReader input, TextWriter output)
        {
            Engine.Reset(output, game.GetName().Name);
            var boots = game.GetTypes()
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                .Where(m => m.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute)));
            foreach (var boot in boots)
            {
                try { boot.Invoke(null, null); }
                catch (TargetInvocationException e) { Engine.LogException(e.InnerException); }
            }
            Frames();
            while (Engine.QuitCode == null)
            {
                output.WriteLine("--- screen ---");
                output.WriteLine(GUI.Screen(GUI.Frame));
                string line = input.ReadLine();
                if (line == null || !Command(line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries), output)) break;
            }
            Engine.Quit();
            return Engine.QuitCode ?? 0;
        }

        /// <summary>One frame, then more for as long as a coroutine is alive.</summary>
        static void Frames()
        {
            Engine.RunFrame();
            while (Engine.QuitCode == null && Engine.CoroutinesAlive) Engine.RunFrame();
        }

        /// <summary>Frames for that much game time.</summary>
        static void RunFor(float seconds)
        {
            float end = Time.time + seconds - 1e-4f;
            while (Engine.QuitCode == null && Time.time < end) Engine.RunFrame();
        }

        static bool Seconds(string[] words, int at, out float seconds) =>
            float.TryParse(words.Length > at ? words[at] : "", NumberStyles.Float, CultureInfo.InvariantCulture, out seconds);

        /// <summary>Runs one line's frames and one more; false for "quit".</summary>
        static bool Command(string[] words, TextWriter output)
        {
            string verb = words.Length > 0 ? words[0].ToLowerInvariant() : "";
            if (verb == "quit") return false;
            if (verb == "click" && words.Length > 1)
            {
                int n = 1;
                bool counted = words.Length > 2 && int.TryParse(words[words.Length - 1], out n);
                if (!counted) n = 1;
                GUI.ClickPrefix = string.Join(" ", words.Skip(1).Take(words.Length - (counted ? 2 : 1)));
                GUI.ClickIndex = n; GUI.ClickSeen = 0; GUI.ClickTaken = false;
                Engine.RunFrame();
                if (!GUI.ClickTaken) output.WriteLine("no enabled button takes the click \"" + GUI.ClickPrefix + "\"" + (n > 1 ? " " + n : ""));
                GUI.ClickPrefix = null;
            }
            else if (verb == "key" && words.Length > 1 && Enum.TryParse(words[1], true, out KeyCode key) && Enum.IsDefined(key)
                && (words.Length == 2 || Seconds(words, 2, out _)))
            {
                Input.Press(key);
                if (Seconds(words, 2, out float held)) RunFor(held); else Engine.RunFrame();
                Input.Release(key);
            }
            else if (verb == "wait" && Seconds(words, 1, out float seconds)) RunFor(seconds);
            else
            {
                output.WriteLine("unknown line \"" + string.Join(" ", words) + "\"; " + Help);
                return true;
            }
            Frames();
            return true;
        }
    }
}
