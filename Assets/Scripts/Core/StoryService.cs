/*
 * Tracks story progress against StoryData. It looks up clears, unlocks stages one at a time in
 * order across chapters, finds the next uncleared stage, and records a completion with clamped
 * stars and rewards.
 */
using System;
using System.Linq;

namespace VeilWardens.Core
{
    public static class StoryService
    {
        public static StageClear GetClear(SaveData s, string id) =>
            s.Cleared.FirstOrDefault(c => c.Id == id);

        public static bool IsCleared(SaveData s, string id) => GetClear(s, id) != null;

        // Fase 1-1 é livre; as demais exigem a anterior já vencida.
        public static bool IsUnlocked(SaveData s, string id)
        {
            // Unlocking crosses chapter borders in order: 2-1 needs 1-5 cleared.
            var all = StoryData.AllStages.ToList();
            int i = all.FindIndex(x => x.Id == id);
            if (i < 0) return false;
            return i == 0 || IsCleared(s, all[i - 1].Id);
        }

        /// <summary>
        /// Returns null once every stage is cleared.
        /// </summary>
        public static StageDef NextStage(SaveData s) =>
            StoryData.AllStages.FirstOrDefault(x => !IsCleared(s, x.Id));

        public static Reward Complete(SaveData s, string id, int stars)
        {
            var def = StoryData.Find(id);
            if (def == null) throw new ArgumentException("Fase inexistente: " + id);
            // Stars are clamped to 1–3, so 0 is recorded as 1 and 5 as 3.
            stars = Math.Max(1, Math.Min(3, stars));

            var clear = GetClear(s, id);
            Reward r;
            if (clear == null)
            {
                s.Cleared.Add(new StageClear { Id = id, Stars = stars });
                r = def.FirstClear + def.Repeat;
            }
            else
            {
                // A replay can raise the stored stars but never lower them.
                clear.Stars = Math.Max(clear.Stars, stars);
                r = def.Repeat;
            }
            Economy.Apply(s, r);
            return r;
        }
    }
}
