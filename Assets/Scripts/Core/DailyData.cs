/*
 * Static tables for the repeatable daily stages, the daily missions and the seven-step login gift
 * cycle. DailyService rebuilds its per-day counters from Stages and Missions when the local date
 * changes. It also picks a LoginCycle entry from the login streak.
 */
using System.Collections.Generic;

namespace VeilWardens.Core
{
    public class DailyDef
    {
        public string Id, Name, Description;
        public int MaxEntries, EmberCost, RequiredLevel;
        public EnemyKind Enemy;
        public int EnemyCount;
        /// <summary>
        /// DailyService.Complete applies and returns this reward on every clear.
        /// </summary>
        public Reward PerClear;
    }

    public class MissionDef
    {
        public string Id, Name;
        public int Goal;
        public Reward Reward;
    }

    public static class DailyData
    {
        public static readonly List<DailyDef> Stages = new List<DailyDef>
        {
            new DailyDef { Id = "d_xp", Name = "Treino de Brasa", Description = "EXP em dobro para sua equipe.", MaxEntries = 3,
                EmberCost = 10, RequiredLevel = 1, Enemy = EnemyKind.Gloamling, EnemyCount = 12,
                PerClear = new Reward(0, 0, 250) },
            new DailyDef { Id = "d_ashes", Name = "Cofre de Cinzas", Description = "Cinzas para fortalecer lâminas.", MaxEntries = 3,
                EmberCost = 10, RequiredLevel = 1, Enemy = EnemyKind.Cinderhound, EnemyCount = 10,
                PerClear = new Reward(600, 0, 40) },
            new DailyDef { Id = "d_crystal", Name = "Fenda de Cristal", Description = "Cristais do Véu para invocações.", MaxEntries = 2,
                EmberCost = 12, RequiredLevel = 3, Enemy = EnemyKind.Hollowshell, EnemyCount = 8,
                PerClear = new Reward(100, 15, 40) },
            new DailyDef { Id = "d_boss", Name = "Desafio do Rei", Description = "Enfrente o Marrow King de novo.", MaxEntries = 1,
                EmberCost = 20, RequiredLevel = 5, Enemy = EnemyKind.MarrowKing, EnemyCount = 1,
                PerClear = new Reward(400, 40, 150) }
        };

        /// <summary>
        /// DailyService refers to these mission ids by string literal, so renaming one breaks its
        /// progress updates.
        /// </summary>
        public static readonly List<MissionDef> Missions = new List<MissionDef>
        {
            new MissionDef { Id = "m_any1", Name = "Vença 1 fase", Goal = 1, Reward = new Reward(100, 0, 0) },
            new MissionDef { Id = "m_any3", Name = "Vença 3 fases", Goal = 3, Reward = new Reward(0, 10, 0) },
            new MissionDef { Id = "m_daily1", Name = "Vença 1 fase diária", Goal = 1, Reward = new Reward(0, 0, 100, 10) },
            new MissionDef { Id = "m_daily3", Name = "Vença 3 fases diárias", Goal = 3, Reward = new Reward(300, 20, 0) }
        };

        /// <summary>
        /// Entries are indexed by (streak − 1) mod 7, so day 8 of a streak gets the first gift
        /// again. The fourth Reward argument is Embers.
        /// </summary>
        public static readonly Reward[] LoginCycle =
        {
            new Reward(300,0,0), new Reward(0,0,0,20), new Reward(0,10,0), new Reward(500,0,0),
            new Reward(0,0,200), new Reward(0,0,0,40), new Reward(1000,30,0)
        };
    }
}
