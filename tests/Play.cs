using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.Hosting;
using VeilWardens;
using VeilWardens.Core;
using VeilWardens.UI;

namespace Tests
{
    /// <summary>
    /// Plays the game as Boot starts it, through the player's commands, on a save of the test's
    /// own (SaveSystem.PathOverride). A line may also be an Action, run between two commands.
    /// </summary>
    public sealed class Play
    {
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "play-" + Guid.NewGuid().ToString("N"));
        public string SavePath => Path.Combine(Dir, "save.json");
        public string Output { get; private set; }
        public int ExitCode { get; private set; }

        /// <summary>The last screen the player printed.</summary>
        public string Screen => Output.Substring(Output.LastIndexOf("--- screen ---", StringComparison.Ordinal));

        public Play(SaveData start = null)
        {
            Directory.CreateDirectory(Dir);
            SaveSystem.PathOverride = SavePath;
            if (start != null) SaveSystem.Save(start);
        }

        public Play Run(params object[] lines)
        {
            var output = new StringWriter();
            SaveSystem.PathOverride = SavePath;
            ExitCode = Player.Run(typeof(GameManager).Assembly, new Script(lines), output);
            Output = output.ToString();
            return this;
        }

        public SaveData Save
        {
            get { SaveSystem.PathOverride = SavePath; return SaveSystem.Load(); }
        }

        /// <summary>A save whose day has already been counted, so starting adds no mail and resets nothing.</summary>
        public static SaveData Today(Action<SaveData> change = null)
        {
            var s = new SaveData();
            DailyService.EnsureReset(s, DateTime.Now);
            s.Mail.Clear();
            CharacterService.Ensure(s);
            change?.Invoke(s);
            return s;
        }

        sealed class Script : TextReader
        {
            readonly Queue<object> lines;
            public Script(object[] lines) { this.lines = new Queue<object>(lines); }

            public override string ReadLine()
            {
                while (lines.Count > 0)
                {
                    object line = lines.Dequeue();
                    if (line is Action act) act();
                    else return (string)line;
                }
                return null;
            }
        }
    }
}
