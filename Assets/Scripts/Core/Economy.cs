/*
 * Reward bundles the four currencies and adds them field by field. Economy turns XP into a level,
 * regenerates Embers from the wall clock stored in SaveData.EmberTicks, spends them, and adds
 * rewards to the save.
 */
using System;

namespace VeilWardens.Core
{
    [Serializable]
    public struct Reward
    {
        public int Ashes, Crystals, Xp, Embers;
        public Reward(int ashes, int crystals, int xp, int embers = 0)
        { Ashes = ashes; Crystals = crystals; Xp = xp; Embers = embers; }

        public static Reward operator +(Reward a, Reward b) =>
            new Reward(a.Ashes + b.Ashes, a.Crystals + b.Crystals, a.Xp + b.Xp, a.Embers + b.Embers);

        public override string ToString()
        {
            var parts = new System.Collections.Generic.List<string>();
            if (Ashes > 0) parts.Add(Ashes + " Cinzas");
            if (Crystals > 0) parts.Add(Crystals + " Cristais");
            if (Xp > 0) parts.Add(Xp + " EXP");
            if (Embers > 0) parts.Add(Embers + " Brasas");
            return parts.Count == 0 ? "-" : string.Join(", ", parts);
        }
    }

    public static class Economy
    {
        public const int MaxEmbers = 100;
        public const int SecondsPerEmber = 300; // 1 Brasa a cada 5 minutos

        // Level = 1 + maior N tal que Xp >= 50*N*(N+1)
        public static int LevelForXp(int xp)
        {
            // The level rises while XP reaches 50·L·(L+1): 99 XP is level 1, 100 is level 2, and
            // 300 is level 3.
            int level = 1;
            while (xp >= 50 * level * (level + 1)) level++;
            return level;
        }

        // Regenera Brasas pelo relógio real. Mantém o relógio parado no teto.
        public static void Tick(SaveData s, DateTime nowUtc)
        {
            // Zero means the clock has never started. It is started now and nothing is granted.
            if (s.EmberTicks == 0) { s.EmberTicks = nowUtc.Ticks; return; }
            if (s.Embers >= MaxEmbers) { s.EmberTicks = nowUtc.Ticks; return; }

            double elapsed = (nowUtc - new DateTime(s.EmberTicks, DateTimeKind.Utc)).TotalSeconds;
            if (elapsed < 0) { s.EmberTicks = nowUtc.Ticks; return; } // relógio retrocedeu

            // Only whole 300-second periods count. With 700 s elapsed, 2 Embers are granted and
            // the clock moves forward 600 s, so the remaining 100 s carry over to the next tick.
            int gained = (int)(elapsed / SecondsPerEmber);
            if (gained <= 0) return;

            s.Embers = Math.Min(MaxEmbers, s.Embers + gained);
            // Reaching the cap resets the clock to now, so time spent at the cap is never credited
            // later.
            s.EmberTicks = s.Embers >= MaxEmbers
                ? nowUtc.Ticks
                : s.EmberTicks + gained * (long)SecondsPerEmber * TimeSpan.TicksPerSecond;
        }

        public static bool TrySpendEmbers(SaveData s, int amount, DateTime nowUtc)
        {
            Tick(s, nowUtc);
            if (amount < 0 || s.Embers < amount) return false;
            // Spending from a full pool starts the regeneration clock now rather than from an
            // older stamp.
            if (s.Embers >= MaxEmbers) s.EmberTicks = nowUtc.Ticks;
            s.Embers -= amount;
            return true;
        }

        /// <summary>
        /// Embers here are not capped at MaxEmbers. A reward can push the pool above the cap, and
        /// Tick then grants nothing until it drops below.
        /// </summary>
        public static void Apply(SaveData s, Reward r)
        {
            s.Ashes += r.Ashes;
            s.Crystals += r.Crystals;
            s.Xp += r.Xp;
            s.Embers += r.Embers;
        }
    }
}
