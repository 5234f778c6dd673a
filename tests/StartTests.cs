/*
 * Checks what a start of the game leaves in the save, how saves are written, replaced and
 * recovered, and how a single fight ends. Fight drives the engine directly: it builds a one-wave
 * stage with its own camera and runner, lowers the hero's health to a fraction of its maximum, and
 * steps frames until the stage reports an outcome.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using VeilWardens;
using VeilWardens.Combat;
using VeilWardens.Core;
using Xunit;

namespace Tests
{
    public class Start
    {
        [Fact]
        public void BootLeavesASaveWithTheLoginGiftInItsMailAndDrawsTheMenu()
        {
            // With no commands the script ends at once, so boot runs and the player exits. The new
            // save has streak 1, the day 1 gift, four daily stages and an ember start time.
            var play = new Play().Run();
            Assert.Equal(0, play.ExitCode);
            var save = play.Save;
            Assert.Equal(1, save.LoginStreak);
            Assert.Equal("Presente de login — dia 1", Assert.Single(save.Mail).Title);
            Assert.Equal(4, save.Daily.Count);
            Assert.NotEqual(0, save.EmberTicks);
            Assert.Contains("[Recompensas   (1)]", play.Screen);
        }

        [Fact]
        public void SaveComesBackAsWrittenAndABrokenOneIsKeptAsBakWhileTheGameStartsFresh()
        {
            var play = new Play();
            var data = Play.Today(s => { s.Ashes = 77; s.Xp = 450; });
            StoryService.Complete(data, "1-1", 2);
            data.Mail.Add(new MailItem { Title = "t", Reward = new Reward(1, 2, 3, 4), Claimed = true });
            CharacterService.State(data, "riven").WeaponLevel = 4;
            SaveSystem.Save(data);
            // No .tmp file remains. The round trip keeps stars, mail rewards with their claimed
            // flag, weapon level and the daily date.
            Assert.False(File.Exists(play.SavePath + ".tmp"));
            var back = play.Save;
            Assert.Equal(data.Ashes, back.Ashes);
            Assert.Equal(2, StoryService.GetClear(back, "1-1").Stars);
            Assert.Equal(new Reward(1, 2, 3, 4), back.Mail[0].Reward);
            Assert.True(back.Mail[0].Claimed);
            Assert.Equal(4, CharacterService.State(back, "riven").WeaponLevel);
            Assert.Equal(data.DailyDate, back.DailyDate);

            // The next save takes the old one's place in a single step: save.json is never deleted.
            var deleted = new List<string>();
            var replaced = new System.Threading.ManualResetEventSlim();
            // Deleted names are collected, while Renamed signals that the replacement happened.
            // The wait gives up after 5 s.
            using (var watch = new FileSystemWatcher(Path.GetDirectoryName(play.SavePath)) { EnableRaisingEvents = true })
            {
                watch.Deleted += (o, e) => deleted.Add(e.Name);
                watch.Renamed += (o, e) => replaced.Set();
                SaveSystem.Save(data);
                Assert.True(replaced.Wait(5000));
            }
            Assert.DoesNotContain(Path.GetFileName(play.SavePath), deleted);

            // An unreadable save is moved to .bak and a message is printed. A fresh save with only
            // the new login gift takes its place.
            File.WriteAllText(play.SavePath, "{ not json");
            play.Run("quit");
            Assert.Equal("{ not json", File.ReadAllText(play.SavePath + ".bak"));
            Assert.Contains("Save corrompido", play.Output);
            var fresh = play.Save;
            Assert.Equal(0, fresh.Ashes);
            Assert.Single(fresh.Mail);
        }

        /// <summary>
        /// Returns null if neither outcome arrives within 3600 frames.
        /// </summary>
        static (bool win, int stars)? Fight(EnemyKind kind, float heroHealth)
        {
            Engine.Reset(TextWriter.Null, "Tests");
            var cam = new GameObject("Camera").AddComponent<Camera>();
            var runner = new GameObject("Stage").AddComponent<StageRunner>();
            (bool, int)? result = null;
            runner.Begin("t", new List<WaveDef> { new WaveDef(kind, 1) }, 1f, cam,
                CharacterData.Find("riven"), new CharacterState { Id = "riven" }, (win, stars) => result = (win, stars));
            // Health is set after Begin so it applies to the hero the runner created.
            runner.Player.Health.Current = runner.Player.Health.Max * heroHealth;
            for (int i = 0; i < 60 * 60 && result == null; i++) Engine.RunFrame();
            return result;
        }

        [Fact]
        public void StageIsWonWithStarsByTheHealthLeftAndLostWhenTheHeroDies()
        {
            // Stars follow the health left: 70% gives 3, 50% gives 2 and 20% gives 1. A hero at 1%
            // against MarrowKing dies and loses with 0 stars.
            Assert.Equal((true, 3), Fight(EnemyKind.Gloamling, 0.7f));
            Assert.Equal((true, 2), Fight(EnemyKind.Gloamling, 0.5f));
            Assert.Equal((true, 1), Fight(EnemyKind.Gloamling, 0.2f));
            Assert.Equal((false, 0), Fight(EnemyKind.MarrowKing, 0.01f));
        }
    }
}
