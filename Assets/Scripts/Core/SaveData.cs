/*
 * The serializable player save: currencies, the Ember clock, story clears, daily counters,
 * missions, mail and character progress. The service classes change it in place, and Level is
 * computed from Xp.
 */
using System;
using System.Collections.Generic;

namespace VeilWardens.Core
{
    [Serializable]
    public class StageClear
    {
        public string Id;
        public int Stars;
    }

    [Serializable]
    public class DailyState
    {
        public string Id;
        public int Entries;
    }

    [Serializable]
    public class MissionState
    {
        public string Id;
        public int Progress;
        public bool Claimed;
    }

    [Serializable]
    public class MailItem
    {
        public string Title;
        public Reward Reward;
        public bool Claimed;
    }

    [Serializable]
    public class SaveData
    {
        public int Version = 1;
        public long EmberTicks;          // DateTime.UtcNow.Ticks da última regeneração
        /// <summary>
        /// A new save starts full with EmberTicks 0, so the first Tick only starts the clock.
        /// </summary>
        public int Embers = 100;
        public int Ashes;
        public int Crystals;
        public int Xp;
        /// <summary>
        /// StoryService.Complete adds one entry per stage id on its first clear. Later clears only
        /// raise Stars.
        /// </summary>
        public List<StageClear> Cleared = new List<StageClear>();
        public int LoginStreak;
        /// <summary>
        /// Compared with DailyService.DateKey strings. The empty default never matches, so the
        /// first EnsureReset always runs the reset and the login gift.
        /// </summary>
        public string LastLoginDate = "";  // yyyy-MM-dd local
        public string DailyDate = "";      // data dos contadores diários
        public List<DailyState> Daily = new List<DailyState>();
        public List<MissionState> Missions = new List<MissionState>();
        public List<MailItem> Mail = new List<MailItem>();
        public List<CharacterState> Characters = new List<CharacterState>();
        public string SelectedCharacter = "riven";

        // Expor como propriedade (nao campo serializado) nao quebra saves antigos.
        public int Level => Economy.LevelForXp(Xp);
    }
}
