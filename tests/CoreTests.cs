/*
 * Unit tests for the core rule services, each on an in-memory SaveData with no files or engine.
 * StoryRules covers stage unlocking, rewards and star records. HeroRules covers hero unlocks,
 * leader choice, upgrade costs and the order of refusal reasons. DailyRules covers daily stage
 * entry, the day reset with its login streak, ember regeneration, and claiming missions and mail.
 * Times are passed in explicitly, so each test decides what "now" and "today" are.
 */
using System;
using System.Linq;
using VeilWardens.Core;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class StoryRules
    {
        [Fact]
        public void EachStageUnlocksWhenThePreviousOneIsCleared()
        {
            var s = new SaveData();
            // On a fresh save only 1-1 is open. An unknown id such as 9-9 counts as locked rather
            // than throwing.
            Assert.True(StoryService.IsUnlocked(s, "1-1"));
            Assert.False(StoryService.IsUnlocked(s, "1-2"));
            Assert.False(StoryService.IsUnlocked(s, "9-9"));
            // Clearing 1-1 to 1-4 leaves chapter 2 shut, because 2-1 waits for 1-5.
            for (int i = 1; i <= 4; i++) StoryService.Complete(s, "1-" + i, 1);
            Assert.False(StoryService.IsUnlocked(s, "2-1"));
            Assert.Equal("1-5", StoryService.NextStage(s).Id);
            StoryService.Complete(s, "1-5", 1);
            Assert.True(StoryService.IsUnlocked(s, "2-1"));
            Assert.Equal("2-1", StoryService.NextStage(s).Id);
        }

        [Fact]
        public void FirstClearPaysBothRewardsThenRepeatsPayRepeatAndKeepTheBestStars()
        {
            var s = new SaveData();
            var def = StoryData.Find("1-1");
            // A first clear pays FirstClear plus Repeat, and the returned Reward equals what was
            // credited to the save.
            var first = StoryService.Complete(s, "1-1", 2);
            Assert.Equal(def.FirstClear + def.Repeat, first);
            Assert.Equal(first.Ashes, s.Ashes);
            Assert.Equal(first.Xp, s.Xp);

            // Later clears pay Repeat only and keep one Cleared entry holding the best stars, so
            // the 3 survives the later clear with 1.
            Assert.Equal(def.Repeat, StoryService.Complete(s, "1-1", 3));
            StoryService.Complete(s, "1-1", 1);
            Assert.Equal(3, StoryService.GetClear(s, "1-1").Stars);
            Assert.Single(s.Cleared);
            Assert.Equal(first.Ashes + 2 * def.Repeat.Ashes, s.Ashes);

            // Stars are clamped into 1..3, so 9 is stored as 3 and 0 as 1. An unknown id throws
            // ArgumentException instead of being recorded.
            StoryService.Complete(s, "1-2", 9);
            StoryService.Complete(s, "1-3", 0);
            Assert.Equal(3, StoryService.GetClear(s, "1-2").Stars);
            Assert.Equal(1, StoryService.GetClear(s, "1-3").Stars);
            Assert.Throws<ArgumentException>(() => StoryService.Complete(s, "0-0", 3));
        }
    }

    public class HeroRules
    {
        [Fact]
        public void HeroesUnlockByTheirStageAndOnlyUnlockedOnesCanLead()
        {
            var s = new SaveData();
            Assert.True(CharacterService.IsUnlocked(s, "riven"));
            Assert.False(CharacterService.IsUnlocked(s, "maelis"));
            Assert.False(CharacterService.IsUnlocked(s, "nobody"));
            // A refused Select leaves the current leader in place.
            Assert.False(CharacterService.Select(s, "maelis"));
            Assert.Equal("riven", s.SelectedCharacter);

            // Complete records 1-5 even though it was never unlocked here, which opens Maelis
            // without clearing 1-1 to 1-4.
            StoryService.Complete(s, "1-5", 3);
            Assert.True(CharacterService.Select(s, "maelis"));
            Assert.Equal("maelis", s.SelectedCharacter);

            // Ensure replaces a still-locked leader with Riven and fills Characters in
            // CharacterData.All order.
            var locked = new SaveData { SelectedCharacter = "oren" };
            CharacterService.Ensure(locked);
            Assert.Equal("riven", locked.SelectedCharacter);
            Assert.Equal(CharacterData.All.Select(d => d.Id), locked.Characters.Select(c => c.Id));
        }

        [Fact]
        public void LevelAndWeaponAreChargedAtTheCurrentLevel()
        {
            var s = new SaveData { Ashes = 1000 };
            // Each cost follows the level held at purchase: 100 Ashes for level 1 to 2, then 200
            // for 2 to 3, then 150 for weapon 1 to 2. That leaves 1000 − 300 − 150 = 550.
            Assert.True(CharacterService.LevelUp(s, "riven"));
            Assert.True(CharacterService.LevelUp(s, "riven"));
            Assert.Equal(1000 - 100 - 200, s.Ashes);
            Assert.True(CharacterService.UpgradeWeapon(s, "riven"));
            Assert.Equal(700 - 150, s.Ashes);
            var st = CharacterService.State(s, "riven");
            Assert.Equal(3, st.Level);
            Assert.Equal(2, st.WeaponLevel);

            var def = CharacterData.Find("riven");
            var lv10 = new CharacterState { Id = "riven", Level = 10, WeaponLevel = 5 };
            // The third argument is the decimal precision of the float comparison.
            Assert.Equal(249.6f, CharacterService.Hp(def, lv10), 3);
            Assert.Equal(36.48f, CharacterService.Atk(def, lv10), 3);
        }

        [Fact]
        public void RefusalsComeInOrderLockedThenMaximumThenAshes()
        {
            var s = new SaveData { Ashes = 0 };
            Assert.Equal("Personagem bloqueado", CharacterService.CannotLevelReason(s, "oren"));
            Assert.Equal("Personagem bloqueado", CharacterService.CannotUpgradeWeaponReason(s, "oren"));
            Assert.Equal("Cinzas insuficientes", CharacterService.CannotLevelReason(s, "riven"));
            Assert.False(CharacterService.LevelUp(s, "riven"));

            // State returns the entry inside the save, so setting its levels changes what the
            // service sees next.
            var st = CharacterService.State(s, "riven");
            st.Level = CharacterData.MaxLevel;
            st.WeaponLevel = CharacterData.MaxWeaponLevel;
            // At maximum levels with 0 Ashes, the maximum reason wins. With plenty of Ashes the
            // level-up is still refused and nothing is charged.
            Assert.Equal("Nível máximo", CharacterService.CannotLevelReason(s, "riven"));
            Assert.Equal("Arma no máximo", CharacterService.CannotUpgradeWeaponReason(s, "riven"));
            s.Ashes = 100000;
            Assert.False(CharacterService.LevelUp(s, "riven"));
            Assert.Equal(100000, s.Ashes);
        }
    }

    public class DailyRules
    {
        static readonly DateTime Noon = new DateTime(2026, 1, 10, 12, 0, 0);

        [Fact]
        public void EntryIsRefusedForTheFirstReasonInOrderAndChargesEmbersWhenAllowed()
        {
            var s = new SaveData();
            Assert.Equal("Fase inexistente", DailyService.CannotEnterReason(s, "d_none"));
            Assert.Equal("Requer nível 3", DailyService.CannotEnterReason(s, "d_crystal"));

            // Entering takes 10 Embers, so 100 becomes 90, and leaves 2 of 3 entries.
            Assert.True(DailyService.TryEnter(s, "d_xp", Noon));
            Assert.Equal(90, s.Embers);
            Assert.Equal(2, DailyService.EntriesLeft(s, "d_xp"));

            s.Embers = 5;
            Assert.Equal("Brasas insuficientes", DailyService.CannotEnterReason(s, "d_xp"));
            Assert.False(DailyService.TryEnter(s, "d_xp", Noon));
            Assert.Equal(5, s.Embers);

            // With entries used up and no Embers, the entries reason is reported, so it is checked
            // before the Embers one.
            s.Embers = 0;
            s.Daily.First(d => d.Id == "d_xp").Entries = 3;
            Assert.Equal("Entradas de hoje esgotadas", DailyService.CannotEnterReason(s, "d_xp"));
        }

        [Fact]
        public void ANewDayResetsCountersAndTheStreakFollowsTheSevenDayGiftCycle()
        {
            var s = new SaveData();
            DailyService.EnsureReset(s, Noon);
            DailyService.TryEnter(s, "d_xp", Noon);
            DailyService.AddStageWin(s);
            // Six hours later is the same day, so no second gift is mailed and the entry count
            // stays at 1.
            DailyService.EnsureReset(s, Noon.AddHours(6));
            Assert.Single(s.Mail);
            Assert.Equal(1, s.Daily.First(d => d.Id == "d_xp").Entries);

            // Seven consecutive days raise the streak from 1 to 8 and mail one gift each day. The
            // 8th day wraps to the first gift of the seven-day cycle, so Mail[6] is the day 7 gift
            // and Mail[7] is day 1 again.
            for (int day = 1; day <= 7; day++) DailyService.EnsureReset(s, Noon.AddDays(day));
            Assert.Equal(8, s.LoginStreak);
            Assert.Equal(0, s.Daily.First(d => d.Id == "d_xp").Entries);
            Assert.All(s.Missions, m => Assert.Equal(0, m.Progress));
            Assert.Equal("Presente de login — dia 7", s.Mail[6].Title);
            Assert.Equal(DailyData.LoginCycle[6], s.Mail[6].Reward);
            Assert.Equal("Presente de login — dia 1", s.Mail[7].Title);
            Assert.Equal(DailyData.LoginCycle[0], s.Mail[7].Reward);

            // Jumping from day 7 to day 10 skips days, so the streak restarts at 1.
            DailyService.EnsureReset(s, Noon.AddDays(10));
            Assert.Equal(1, s.LoginStreak);
        }

        [Fact]
        public void EmbersRegenerateByWholeIntervalsUpToTheCap()
        {
            var t0 = new DateTime(2026, 1, 10, 12, 0, 0, DateTimeKind.Utc);
            var s = new SaveData { Embers = 50 };
            // The first tick only sets the reference time. After 700 s two whole intervals have
            // passed; 900 s completes a third.
            Economy.Tick(s, t0);
            Assert.Equal(50, s.Embers);
            Economy.Tick(s, t0.AddSeconds(700));
            Assert.Equal(52, s.Embers);
            Economy.Tick(s, t0.AddSeconds(900));
            Assert.Equal(53, s.Embers);

            // A clock moved back grants nothing and moves the reference earlier. 240 s past that
            // is under one interval, so the reference stays at t0 − 60 s.
            Economy.Tick(s, t0.AddSeconds(-60));
            Economy.Tick(s, t0.AddSeconds(180));
            Assert.Equal(53, s.Embers);
            Assert.Equal(t0.AddSeconds(-60).Ticks, s.EmberTicks);

            // A full day refills only to MaxEmbers. Spending restarts the reference, and spending
            // more than is held fails.
            Economy.Tick(s, t0.AddDays(1));
            Assert.Equal(Economy.MaxEmbers, s.Embers);
            Assert.True(Economy.TrySpendEmbers(s, 10, t0.AddDays(2)));
            Assert.Equal(90, s.Embers);
            Assert.Equal(t0.AddDays(2).Ticks, s.EmberTicks);
            Assert.False(Economy.TrySpendEmbers(s, 91, t0.AddDays(2)));
        }

        [Fact]
        public void MissionsAndMailAreClaimedOnce()
        {
            var s = new SaveData();
            DailyService.EnsureReset(s, Noon);
            Assert.Null(DailyService.ClaimMission(s, "m_daily1"));
            // A daily-stage win pays its 250 EXP and advances the any-stage mission as well as the
            // daily one.
            DailyService.Complete(s, "d_xp");
            Assert.Equal(1, s.Missions.First(m => m.Id == "m_any1").Progress);
            Assert.Equal(new Reward(0, 0, 100, 10), DailyService.ClaimMission(s, "m_daily1"));
            Assert.Null(DailyService.ClaimMission(s, "m_daily1"));
            Assert.Equal(250 + 100, s.Xp);

            s.Mail.Add(new MailItem { Title = "b", Reward = new Reward(0, 5, 0) });
            // Mail[0] is the login gift from EnsureReset. Claimed twice, it returns the default
            // Reward. ClaimAllMail then pays only the still-unclaimed item, ending at 300 Ashes
            // and 5 Crystals.
            Assert.Equal(DailyData.LoginCycle[0], DailyService.ClaimMail(s, s.Mail[0]));
            Assert.Equal(default(Reward), DailyService.ClaimMail(s, s.Mail[0]));
            Assert.Equal(new Reward(0, 5, 0), DailyService.ClaimAllMail(s));
            Assert.Equal(300, s.Ashes);
            Assert.Equal(5, s.Crystals);
        }
    }
}
