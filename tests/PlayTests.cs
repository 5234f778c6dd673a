/*
 * Exercises whole screens through Play, which starts the game the way Boot does, feeds it text
 * commands such as "click", "key" and "wait", and checks the printed screens and the save left on
 * disk. Starting saves come from Play.Today or Cleared, so boot mails nothing and resets nothing
 * unless a test sets that up. Action lines run between commands to read or change the live hero
 * during a fight. The last test instead launches Player.dll as its own process in screenshot mode
 * and inspects the files it writes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using UnityEngine;
using VeilWardens;
using VeilWardens.Combat;
using VeilWardens.Core;
using Xunit;

namespace Tests
{
    /// <summary>Each screen's job, played through the player's commands on GameManager as Boot starts it.</summary>
    public class PlayTests
    {
        /// <summary>
        /// Completes every stage before upTo, then upTo itself, all with 3 stars. It then zeroes
        /// the currencies those clears paid, so each test holds only what it sets. An id missing
        /// from StoryData lets TakeWhile walk every stage and the final Complete throw.
        /// </summary>
        static SaveData Cleared(string upTo, string leader = "riven", Action<SaveData> change = null) => Play.Today(s =>
        {
            foreach (var st in StoryData.AllStages.TakeWhile(x => x.Id != upTo)) StoryService.Complete(s, st.Id, 3);
            StoryService.Complete(s, upTo, 3);
            s.Ashes = s.Crystals = s.Xp = 0;
            s.SelectedCharacter = leader;
            change?.Invoke(s);
        });

        /// <summary>
        /// Finds a hero only while a fight is loaded, so it is read inside Action lines.
        /// </summary>
        static PlayerController Hero => UnityEngine.Object.FindAnyObjectByType<PlayerController>();

        [Fact]
        public void MenuShowsTheTopBarTheNextStageTheBadgeTheLeaderAndOpensEveryScreen()
        {
            // A fresh save shows the day 1 login gift as one pending reward.
            var fresh = new Play().Run("quit");
            Assert.Contains("Nv 1   EXP 0     Brasas 100/100     Cinzas 0     Cristais 0", fresh.Screen);
            Assert.Contains("[Continuar  ·  1-1 Rachadura]", fresh.Screen);
            Assert.Contains("[Recompensas   (1)]", fresh.Screen);
            Assert.Contains("Riven Ashgrove  Nv 1", fresh.Screen);

            // EmberTicks set 100 s back makes the countdown read 3:20, or 3:19 if a second passes
            // before drawing. The 1-1 clear's 120 EXP shows as level 2.
            var play = new Play(Play.Today(s =>
            {
                StoryService.Complete(s, "1-1", 2);
                s.Embers = 50; s.EmberTicks = DateTime.UtcNow.AddSeconds(-100).Ticks;
                s.Ashes = 5; s.Crystals = 7;
                s.Missions.First(m => m.Id == "m_any1").Progress = 1;
                s.Mail.Add(new MailItem { Title = "x", Reward = new Reward(1, 0, 0) });
                CharacterService.State(s, "riven").WeaponLevel = 3;
            })).Run("click Missões diárias", "click < Voltar", "click Recompensas", "click < Voltar",
                "click Personagens", "click < Voltar", "click História", "click < Voltar", "click Continuar");
            // Index 1 is the first screen printed, which is the menu before any click.
            string menu = play.Output.Split("--- screen ---")[1];
            Assert.Matches(@"Nv 2   EXP 120     Brasas 50/100 \(\+1 em 3:(20|19)\)     Cinzas 5     Cristais 7", menu);
            Assert.Contains("[Continuar  ·  1-2 Ruas em Chamas]", menu);
            // The count of 2 fits the added mail plus the mission at its goal, since Play.Today
            // removed the login gift.
            Assert.Contains("[Recompensas   (2)]", menu);
            Assert.Contains("O Aprendiz de Brasa  ·  Solenne Nv 3", menu);
            foreach (var screen in new[] { "Missões diárias — resetam à meia-noite", "Caixa de presentes", "Personagens", "Cinzas de Aurelhaven" })
                Assert.Contains(screen, play.Output);
            Assert.DoesNotContain("no enabled button", play.Output);
            // The final Continuar starts 1-2, whose intro dialogue is the last screen.
            Assert.Contains("Riven: Eles vêm de todo lado!", play.Screen);
        }

        [Fact]
        public void StoryListsStagesPlaysTheIntroThenTheFightAndRefusesWithoutEmbers()
        {
            // "Jogar 2" targets the second Jogar button, the locked 1-2, and is refused. Then the
            // chapter tabs switch and 1-1 is played through its intro into the fight.
            var play = new Play().Run("click História", "click Jogar 2", "click Cap. 2", "click Cap. 1", "click Jogar",
                "click Continuar", "click Lutar!");
            Assert.Contains("Custo 10 Brasas  ·  nova  ·  1ª vitória: 380 Cinzas, 10 Cristais, 120 EXP", play.Output);
            Assert.Contains("Custo 10 Brasas  ·  bloqueada  ·  1ª vitória: 500 Cinzas, 10 Cristais, 150 EXP", play.Output);
            Assert.Contains("no enabled button takes the click \"Jogar\" 2", play.Output);
            Assert.Contains("A Estrada Sem Lua", play.Output);
            Assert.Contains("Riven: O Véu... está sangrando sombra.\n[Continuar]\n[Pular]", play.Output);
            Assert.Contains("Mestra: Pegue a Solenne, aprendiz. Agora.\n[Lutar!]", play.Output);
            Assert.Contains("Onda 1/2   Derrotados 0/7", play.Screen);
            Assert.Equal(90, play.Save.Embers);

            // A 2-star clear shows as ** in place of "nova".
            var starred = new Play(Play.Today(s => StoryService.Complete(s, "1-1", 2))).Run("click História");
            Assert.Contains("Custo 10 Brasas  ·  **  ·", starred.Screen);

            // Short of Embers, the stage is refused once the intro is skipped. The player stays on
            // the story screen and nothing is charged.
            var poor = new Play(Play.Today(s => s.Embers = 5)).Run("click História", "click Jogar", "click Pular");
            Assert.Contains("Brasas insuficientes (10 necessárias)", poor.Screen);
            Assert.Contains("Cinzas de Aurelhaven", poor.Screen);
            Assert.Equal(5, poor.Save.Embers);
        }

        [Fact]
        public void FightKeysMoveAttackUseEachHerosSkillAndGiveUp()
        {
            Vector3 at = default, depth = default;
            // "key D 1" holds D for one second, and each Action records the hero's position after
            // a move. Q leaves Riven's skill cooling down, and Escape gives up, which ends in
            // defeat.
            var riven = new Play(Cleared("1-1")).Run("click História", "click Cap. 1", "click Jogar", "key D 1",
                (Action)(() => at = Hero.transform.position), "key W 0.5", (Action)(() => depth = Hero.transform.position),
                "key Q", "key Escape");
            Assert.Equal(0f, at.x, 1);
            Assert.Equal(1.8f, depth.z, 1);
            Assert.Contains("Q: recarregando", riven.Output);
            Assert.Contains("DERROTA", riven.Screen);

            new Play(Cleared("1-5", "maelis")).Run("click História", "click Cap. 1", "click Jogar", "key Q",
                (Action)(() => at = Hero.transform.position));
            Assert.Equal(-3f, at.x, 1);

            // Health is first set to 100 of 200, so Oren's K has room to raise it to 130.
            var oren = new Play(Cleared("2-5", "oren")).Run("click História", "click Cap. 1", "click Jogar",
                (Action)(() => Hero.Health.Current = 100f), "key K");
            Assert.Contains("Oren  130/200", oren.Screen);

            // From the middle, enemies come from 13 away: only a ranged hero can kill one by 4.2 s.
            // With the story done, the first button starting with "História" is "História concluída".
            var isolde = new Play(Cleared("3-5", "isolde")).Run("click História 2", "click Cap. 1", "click Jogar",
                (Action)(() => Hero.transform.position = Vector3.zero), "wait 4.2");
            Assert.Matches(@"Derrotados [1-9]/7", isolde.Screen);
        }

        [Fact]
        public void ResultShowsVictoryOrDefeatRecordsTheClearAndGoesBackToTheStory()
        {
            // At level 30 Riven wins 1-1 with 3 stars. The 380 Ashes are the first-clear plus
            // repeat reward, and the win counts toward m_any1.
            var win = new Play(Play.Today(s => CharacterService.State(s, "riven").Level = 30))
                .Run("click Continuar", "click Pular", "wait 60", "click Continuar");
            Assert.Contains("VITÓRIA\n1-1  Rachadura\nEstrelas: ***\nRecompensa: 380 Cinzas, 10 Cristais, 120 EXP", win.Output);
            Assert.Contains("1-1  Rachadura\nCusto 10 Brasas  ·  ***", win.Screen);
            var save = win.Save;
            Assert.Equal(3, StoryService.GetClear(save, "1-1").Stars);
            Assert.Equal(380, save.Ashes);
            Assert.Equal(1, save.Missions.First(m => m.Id == "m_any1").Progress);

            // With 1-4 cleared, Continuar starts the boss stage 1-5 at 15 Embers. Level 1 Riven
            // loses within 90 s, the stage stays uncleared, the Embers are kept and no mission
            // advances.
            var loss = new Play(Cleared("1-4")).Run("click Continuar", "click Pular", "wait 90");
            Assert.Contains("DERROTA\n1-5  Trono de Ossos\nAs Brasas gastas não voltam.", loss.Screen);
            Assert.False(StoryService.IsCleared(loss.Save, "1-5"));
            Assert.Equal(85, loss.Save.Embers);
            Assert.All(loss.Save.Missions, m => Assert.Equal(0, m.Progress));
        }

        [Fact]
        public void DailyStagesShowEntriesCostAndReasonsAndAWinPaysAndCounts()
        {
            // Entrar 3 is refused even though Riven is level 30, so its requirement is not the
            // hero's level. The plain Entrar then plays Treino de Brasa to a win.
            var play = new Play(Play.Today(s => CharacterService.State(s, "riven").Level = 30))
                .Run("click Missões diárias", "click Entrar 3", "click Entrar", "wait 60", "click Continuar");
            Assert.Contains("Entradas 2/2  ·  Custo 12 Brasas  ·  Nv 3  ·  Requer nível 3\n[Entrar] (disabled)", play.Output);
            Assert.Contains("no enabled button takes the click \"Entrar\" 3", play.Output);
            Assert.Contains("VITÓRIA\nTreino de Brasa", play.Output);
            Assert.Contains("Recompensa: 250 EXP", play.Output);
            // After the win, one entry is used and the save holds the 250 EXP, the 10-Ember cost
            // and progress on both missions.
            Assert.Contains("Treino de Brasa\nEXP em dobro para sua equipe.  Recompensa: 250 EXP\nEntradas 2/3  ·  Custo 10 Brasas\n[Entrar]", play.Screen);
            var save = play.Save;
            Assert.Equal(250, save.Xp);
            Assert.Equal(90, save.Embers);
            Assert.Equal(1, save.Missions.First(m => m.Id == "m_daily1").Progress);
            Assert.Equal(1, save.Missions.First(m => m.Id == "m_any1").Progress);

            var poor = new Play(Play.Today(s => s.Embers = 5)).Run("click Missões diárias");
            Assert.Contains("Entradas 3/3  ·  Custo 10 Brasas  ·  Brasas insuficientes\n[Entrar] (disabled)", poor.Screen);
        }

        [Fact]
        public void RewardsShowTheStreakAndClaimMissionsAndMail()
        {
            // A streak of 7 with yesterday's login makes boot count an 8th day. That wraps to day
            // 1 of the gift cycle and mails 300 Ashes.
            var play = new Play(Play.Today(s =>
            {
                s.LoginStreak = 7;
                s.LastLoginDate = DailyService.DateKey(DateTime.Now.AddDays(-1));
                s.Missions.First(m => m.Id == "m_any1").Progress = 1;
                s.Mail.Add(new MailItem { Title = "Antigo", Reward = new Reward(0, 5, 0) });
            })).Run("click Recompensas", "click Resgatar", "click Pegar", "click Resgatar tudo");
            Assert.Contains("Sequência de login: 8 dia(s)  ·  hoje: dia 1 do ciclo", play.Output);
            Assert.Contains("Vença 1 fase  1/1\n100 Cinzas\n[Resgatar]", play.Output);
            // The gift mailed at boot is listed above the older mail.
            Assert.Contains("Presente de login — dia 1\n300 Cinzas\n[Pegar]\nAntigo", play.Output);
            Assert.Contains("Recebido: 100 Cinzas", play.Output);
            Assert.Contains("Recebido: 300 Cinzas", play.Output);
            Assert.Contains("Recebido: 5 Cristais", play.Screen);
            Assert.Contains("Vença 1 fase  1/1\n100 Cinzas\n[Ok] (disabled)", play.Screen);
            var save = play.Save;
            Assert.Equal(400, save.Ashes);
            Assert.Equal(5, save.Crystals);
            Assert.All(save.Mail, m => Assert.True(m.Claimed));
        }

        [Fact]
        public void CharactersShowCardsAndStatsAndLevelUpgradeAndChooseTheLeader()
        {
            // Clearing 1-5 opens Maelis. The 250 Ashes pay exactly one level (100) and one weapon
            // upgrade (150), after which both buttons show the shortage. Oren stays locked until
            // 2-5.
            var play = new Play(Cleared("1-5", change: s => s.Ashes = 250))
                .Run("click Personagens", "click Evoluir", "click Melhorar arma", "click Oren", "click Maelis", "click Usar como líder");
            Assert.Contains("[Riven Ashgrove   [líder] | O Aprendiz de Brasa   ·   Nv 1]", play.Output);
            Assert.Contains("[Oren Duskwell | Bloqueado — vença a fase 2-5]", play.Output);
            Assert.Contains("Vida  120  (+14)\nAtaque  12  (+1)", play.Output);
            Assert.Contains("[Evoluir  (100 Cinzas)]\n[Melhorar arma  (150 Cinzas)]", play.Output);
            Assert.Contains("Nível 2/30", play.Output);
            Assert.Contains("[Cinzas insuficientes] (disabled)\n[Cinzas insuficientes] (disabled)", play.Output);
            Assert.Contains("[Personagem bloqueado] (disabled)", play.Output);
            Assert.Contains("Maelis Thorne é o novo líder", play.Screen);
            Assert.Contains("[Líder atual] (disabled)", play.Screen);
            var save = play.Save;
            Assert.Equal(0, save.Ashes);
            Assert.Equal(2, CharacterService.State(save, "riven").Level);
            Assert.Equal(2, CharacterService.State(save, "riven").WeaponLevel);
            Assert.Equal("maelis", save.SelectedCharacter);
        }

        [Fact]
        public void ShotsWriteTheNineScreensWithTheirOwnSave()
        {
            // Runs the built player as a separate process that writes its shots into dir.
            // XDG_DATA_HOME points inside dir so its user data stays out of the real home
            // directory.
            string dir = Path.Combine(Path.GetTempPath(), "shots-" + Guid.NewGuid().ToString("N"));
            var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true };
            foreach (var arg in new[] { Path.Combine(AppContext.BaseDirectory, "Player.dll"), "-shots", dir }) start.ArgumentList.Add(arg);
            start.Environment["XDG_DATA_HOME"] = Path.Combine(dir, "user");
            using (var player = Process.Start(start))
            {
                // Closing input gives the player no commands. Reading output to the end before
                // waiting keeps a full pipe from stalling it.
                player.StandardInput.Close();
                player.StandardOutput.ReadToEnd();
                player.WaitForExit();
                Assert.Equal(0, player.ExitCode);
            }
            Assert.Equal(9, Directory.GetFiles(dir, "*.png").Length);
            // The .png files are read as text because the assertions look for screen text in them.
            string Shot(string name) => File.ReadAllText(Path.Combine(dir, name + ".png"));
            Assert.Contains("[Continuar  ·  2-1 Portão Leste]", Shot("1_menu"));
            Assert.Contains("Ex-capitão da guarda.", Shot("3_char_oren"));
            Assert.Contains("1-5  Trono de Ossos   [CHEFE]\nCusto 15 Brasas  ·  ***", Shot("5_story"));
            Assert.Contains("Onda 1/2", Shot("8_fight_a"));
            // The screenshot run leaves its own save beside the images, with five stages cleared.
            SaveSystem.PathOverride = Path.Combine(dir, "shots_save.json");
            Assert.Equal(5, SaveSystem.Load().Cleared.Count);
        }
    }
}
