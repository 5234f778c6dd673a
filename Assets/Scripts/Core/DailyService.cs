/*
 * Runs the daily loop on top of SaveData. EnsureReset rebuilds the entry and mission counters when
 * the local date changes, and mails a login gift. TryEnter regenerates Embers, checks eligibility,
 * spends the cost and counts the entry. Complete pays the stage reward and advances the missions.
 * Claims for missions and mail each pay once, guarded by their Claimed flag. Day boundaries use
 * local date strings, while Ember regeneration works in UTC.
 */
using System;
using System.Linq;

namespace VeilWardens.Core
{
    public static class DailyService
    {
        public static string DateKey(DateTime local) => local.ToString("yyyy-MM-dd");

        // Reinicia contadores no rollover de data local e registra login/streak.
        public static void EnsureReset(SaveData s, DateTime nowLocal)
        {
            var today = DateKey(nowLocal);
            // The lists are replaced wholesale, so unclaimed mission progress from the previous
            // day is dropped. Mail is not touched.
            if (s.DailyDate != today)
            {
                s.DailyDate = today;
                s.Daily = DailyData.Stages.Select(d => new DailyState { Id = d.Id, Entries = 0 }).ToList();
                s.Missions = DailyData.Missions.Select(m => new MissionState { Id = m.Id }).ToList();
            }
            if (s.LastLoginDate != today)
            {
                var yesterday = DateKey(nowLocal.AddDays(-1));
                // The streak grows only when the last login was exactly the previous local day; a
                // gap or a first login restarts it at 1. For a fresh save, LastLoginDate is "", so
                // streak 1 selects LoginCycle[0].
                s.LoginStreak = s.LastLoginDate == yesterday ? s.LoginStreak + 1 : 1;
                s.LastLoginDate = today;
                // With streak 9: (9 − 1) mod 7 = 1, so the mail is titled day 2 and carries
                // LoginCycle[1].
                int day = (s.LoginStreak - 1) % DailyData.LoginCycle.Length;
                s.Mail.Add(new MailItem
                {
                    Title = "Presente de login — dia " + (day + 1),
                    Reward = DailyData.LoginCycle[day]
                });
            }
        }

        /// <summary>
        /// Creates and stores a missing record on lookup, so a stage id absent from the save still
        /// gets a counter. Mission does the same for missions.
        /// </summary>
        static DailyState State(SaveData s, string id)
        {
            var d = s.Daily.FirstOrDefault(x => x.Id == id);
            if (d == null) { d = new DailyState { Id = id }; s.Daily.Add(d); }
            return d;
        }

        static MissionState Mission(SaveData s, string id)
        {
            var m = s.Missions.FirstOrDefault(x => x.Id == id);
            if (m == null) { m = new MissionState { Id = id }; s.Missions.Add(m); }
            return m;
        }

        /// <summary>
        /// First throws for an id that is not in Stages. CannotEnterReason returns early for
        /// unknown ids before it gets here.
        /// </summary>
        public static int EntriesLeft(SaveData s, string id) =>
            DailyData.Stages.First(d => d.Id == id).MaxEntries - State(s, id).Entries;

        /// <summary>
        /// Checks run in order: stage exists, player level, entries left, Embers. Only the first
        /// failure is returned.
        /// </summary>
        public static string CannotEnterReason(SaveData s, string id)
        {
            var def = DailyData.Stages.FirstOrDefault(d => d.Id == id);
            if (def == null) return "Fase inexistente";
            if (s.Level < def.RequiredLevel) return "Requer nível " + def.RequiredLevel;
            if (EntriesLeft(s, id) <= 0) return "Entradas de hoje esgotadas";
            if (s.Embers < def.EmberCost) return "Brasas insuficientes";
            return null;
        }

        /// <summary>
        /// Regeneration is ticked first, so eligibility sees the embers earned since the last tick.
        /// </summary>
        public static bool TryEnter(SaveData s, string id, DateTime nowUtc)
        {
            Economy.Tick(s, nowUtc);
            if (CannotEnterReason(s, id) != null) return false;
            var def = DailyData.Stages.First(d => d.Id == id);
            // TrySpendEmbers ticks again and can still refuse. The entry is counted only after the
            // spend succeeds.
            if (!Economy.TrySpendEmbers(s, def.EmberCost, nowUtc)) return false;
            State(s, id).Entries++;
            return true;
        }

        // Conclui: soma o prêmio diário e progride as missões diárias.
        public static Reward Complete(SaveData s, string id)
        {
            // Pays the reward on each call. Entry counting and Ember spending happen in TryEnter.
            var def = DailyData.Stages.First(d => d.Id == id);
            Economy.Apply(s, def.PerClear);
            Mission(s, "m_daily1").Progress++;
            Mission(s, "m_daily3").Progress++;
            // Also counts as a generic stage win, so one daily clear advances all four missions.
            AddStageWin(s);
            return def.PerClear;
        }

        // Chamado por qualquer vitória de fase (story ou diária).
        public static void AddStageWin(SaveData s)
        {
            // Progress keeps rising past the goal. CanClaimMission compares with >=, so extra wins
            // do no harm.
            Mission(s, "m_any1").Progress++;
            Mission(s, "m_any3").Progress++;
        }

        public static bool CanClaimMission(SaveData s, string id)
        {
            var def = DailyData.Missions.First(m => m.Id == id);
            var st = Mission(s, id);
            return !st.Claimed && st.Progress >= def.Goal;
        }

        /// <summary>
        /// Returns null when the mission is unfinished or already claimed, and pays nothing.
        /// </summary>
        public static Reward? ClaimMission(SaveData s, string id)
        {
            if (!CanClaimMission(s, id)) return null;
            var def = DailyData.Missions.First(m => m.Id == id);
            Mission(s, id).Claimed = true;
            Economy.Apply(s, def.Reward);
            return def.Reward;
        }

        public static Reward ClaimMail(SaveData s, MailItem item)
        {
            // An already-claimed item returns the all-zero Reward.
            if (item.Claimed) return default;
            item.Claimed = true;
            Economy.Apply(s, item.Reward);
            return item.Reward;
        }

        public static Reward ClaimAllMail(SaveData s)
        {
            Reward total = default;
            // ClaimMail only flips Claimed and does not change the Mail list, so the deferred
            // Where stays valid while the loop runs. The returned total is the sum of everything
            // paid.
            foreach (var m in s.Mail.Where(x => !x.Claimed)) total += ClaimMail(s, m);
            return total;
        }
    }
}
