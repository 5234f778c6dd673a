/*
 * Defines the four playable characters, tracks each one's level and weapon level in the save, and
 * spends Ashes to upgrade them. Ensure adds a progress record for every character in the catalog
 * and resets the selection to "riven" when the selected character is missing or locked. State and
 * Select call Ensure first, so each lookup finds its record. A character with an unlock stage
 * becomes usable once StoryService records that stage as cleared. LevelUp and UpgradeWeapon check
 * the matching Cannot…Reason method before they change anything.
 */
using System.Collections.Generic;
using System.Linq;

namespace VeilWardens.Core
{
    [System.Serializable]
    public class CharacterState
    {
        public string Id;
        public int Level = 1;       // 1–30
        public int WeaponLevel = 1; // 1–10
    }

    public class CharacterDef
    {
        public string Id, Name, Title, Weapon, Lore, SkillName, SkillText;
        public string UnlockStage; // "" = starter; else requires clearing this stage
        public float BaseHp, BaseAtk, Speed, Range, Cooldown;
        public float SkillMult, SkillRadius, SkillCooldown;
        public string BodyColor, AccentColor, HairColor;
    }

    public static class CharacterData
    {
        public const int MaxLevel = 30;
        public const int MaxWeaponLevel = 10;

        /// <summary>
        /// Ensure creates one CharacterState per entry here. Find returns the first entry with a
        /// matching Id.
        /// </summary>
        public static readonly List<CharacterDef> All = new List<CharacterDef>
        {
            new CharacterDef {
                Id = "riven", Name = "Riven Ashgrove", Title = "O Aprendiz de Brasa",
                Weapon = "Solenne", UnlockStage = "",
                Lore = "Herdou a espada-eco Solenne quando o Véu rachou sobre Aurelhaven.",
                SkillName = "Corte Crepuscular", SkillText = "Arco de luz em volta de si: 3,5x de dano.",
                BaseHp = 120, BaseAtk = 12, Speed = 6, Range = 2.2f, Cooldown = 0.45f,
                SkillMult = 3.5f, SkillRadius = 4.5f, SkillCooldown = 6,
                BodyColor = "#2B3040", AccentColor = "#F28C26", HairColor = "#CDD1E0"
            },
            new CharacterDef {
                Id = "maelis", Name = "Maelis Thorne", Title = "A Sombra Veloz",
                Weapon = "Vesper", UnlockStage = "1-5",
                Lore = "Ladra reformada. Suas adagas-eco cantam quando ela corre.",
                SkillName = "Passo Fantasma", SkillText = "Investida para frente e cortes em área: 4x de dano.",
                BaseHp = 90, BaseAtk = 8, Speed = 8, Range = 1.8f, Cooldown = 0.25f,
                SkillMult = 4f, SkillRadius = 3.5f, SkillCooldown = 5,
                BodyColor = "#1F6F6B", AccentColor = "#9B5CF0", HairColor = "#16161F"
            },
            new CharacterDef {
                Id = "oren", Name = "Oren Duskwell", Title = "O Muro de Cinzas",
                Weapon = "Marcha", UnlockStage = "2-5",
                Lore = "Ex-capitão da guarda. Seu martelo-eco guarda a memória de cem cercos.",
                SkillName = "Muralha de Cinzas", SkillText = "Onda grande de 3x de dano e cura 15% da vida.",
                BaseHp = 200, BaseAtk = 16, Speed = 4.5f, Range = 2.4f, Cooldown = 0.8f,
                SkillMult = 3f, SkillRadius = 6f, SkillCooldown = 8,
                BodyColor = "#8A4A22", AccentColor = "#D9822B", HairColor = "#8E8E8E"
            },
            new CharacterDef {
                Id = "isolde", Name = "Isolde Vey", Title = "A Arqueira das Estrelas",
                Weapon = "Lamento", UnlockStage = "3-5",
                Lore = "Viu a lua se partir. Atira de longe para nunca precisar lembrar de perto.",
                SkillName = "Chuva de Estrelas Mortas", SkillText = "Chuva em área enorme: 3x de dano.",
                BaseHp = 100, BaseAtk = 10, Speed = 5.5f, Range = 7.5f, Cooldown = 0.6f,
                SkillMult = 3f, SkillRadius = 8f, SkillCooldown = 7,
                BodyColor = "#1B2A6B", AccentColor = "#C0C8F0", HairColor = "#2A4FC0"
            }
        };

        /// <summary>
        /// Returns null for an id that is not in the catalog.
        /// </summary>
        public static CharacterDef Find(string id) => All.FirstOrDefault(c => c.Id == id);
    }

    public static class CharacterService
    {
        /// <summary>
        /// Keeps state records whose ids are not in the catalog; it only adds missing ones. If the
        /// selected character is unknown or not yet unlocked, the selection falls back to "riven".
        /// </summary>
        public static void Ensure(SaveData s)
        {
            foreach (var d in CharacterData.All)
                if (!s.Characters.Any(c => c.Id == d.Id))
                    s.Characters.Add(new CharacterState { Id = d.Id });
            if (CharacterData.Find(s.SelectedCharacter) == null) s.SelectedCharacter = "riven";
            if (!IsUnlocked(s, s.SelectedCharacter)) s.SelectedCharacter = "riven";
        }

        public static CharacterState State(SaveData s, string id)
        {
            Ensure(s);
            // First throws when the save has no record for this id. Ensure only adds records for
            // catalog ids.
            return s.Characters.First(c => c.Id == id);
        }

        public static bool IsUnlocked(SaveData s, string id)
        {
            var d = CharacterData.Find(id);
            if (d == null) return false;
            if (d.UnlockStage == "") return true;
            return StoryService.IsCleared(s, d.UnlockStage);
        }

        /// <summary>
        /// Returns false and leaves SelectedCharacter unchanged when the character is unknown or
        /// locked.
        /// </summary>
        public static bool Select(SaveData s, string id)
        {
            Ensure(s);
            if (!IsUnlocked(s, id)) return false;
            s.SelectedCharacter = id;
            return true;
        }

        /// <summary>
        /// Each level above 1 adds 12% of base HP. Riven at level 10 has 120 × (1 + 0.12 × 9) =
        /// 249.6.
        /// </summary>
        public static float Hp(CharacterDef d, CharacterState st) =>
            d.BaseHp * (1f + 0.12f * (st.Level - 1));

        /// <summary>
        /// The level bonus (+10% per level) and the weapon bonus (+15% per weapon level) multiply.
        /// Riven at level 10 with weapon level 3 has 12 × 1.9 × 1.3 = 29.64.
        /// </summary>
        public static float Atk(CharacterDef d, CharacterState st) =>
            d.BaseAtk * (1f + 0.10f * (st.Level - 1)) * (1f + 0.15f * (st.WeaponLevel - 1));

        /// <summary>
        /// The cost depends on the current level. Going from 1 to 2 costs 100, from 29 to 30 costs
        /// 2900, and 1 to 30 costs 43,500 in total.
        /// </summary>
        public static int LevelCost(CharacterState st) => 100 * st.Level;
        /// <summary>
        /// Going from weapon level 1 to 2 costs 150, and from 9 to 10 costs 1350.
        /// </summary>
        public static int WeaponCost(CharacterState st) => 150 * st.WeaponLevel;

        /// <summary>
        /// Returns null when levelling is allowed, otherwise a message for the player. Checks run
        /// in order (locked, max level, not enough Ashes), so only the first failure is reported.
        /// </summary>
        public static string CannotLevelReason(SaveData s, string id)
        {
            if (!IsUnlocked(s, id)) return "Personagem bloqueado";
            var st = State(s, id);
            if (st.Level >= CharacterData.MaxLevel) return "Nível máximo";
            if (s.Ashes < LevelCost(st)) return "Cinzas insuficientes";
            return null;
        }

        public static string CannotUpgradeWeaponReason(SaveData s, string id)
        {
            if (!IsUnlocked(s, id)) return "Personagem bloqueado";
            var st = State(s, id);
            if (st.WeaponLevel >= CharacterData.MaxWeaponLevel) return "Arma no máximo";
            if (s.Ashes < WeaponCost(st)) return "Cinzas insuficientes";
            return null;
        }

        public static bool LevelUp(SaveData s, string id)
        {
            // The cost is charged at the level before the increment, so the price matches what
            // CannotLevelReason checked.
            if (CannotLevelReason(s, id) != null) return false;
            var st = State(s, id);
            s.Ashes -= LevelCost(st);
            st.Level++;
            return true;
        }

        public static bool UpgradeWeapon(SaveData s, string id)
        {
            if (CannotUpgradeWeaponReason(s, id) != null) return false;
            var st = State(s, id);
            s.Ashes -= WeaponCost(st);
            st.WeaponLevel++;
            return true;
        }
    }
}
