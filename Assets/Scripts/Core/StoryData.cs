/*
 * Builds the story catalog once during static initialization: three chapters of five stages each.
 * Chapter fills in names and intro lines, and computes Ember costs, rewards and enemy waves from
 * the chapter number n and stage index i. AllStages flattens the stages in chapter order, then
 * stage order. StoryService.IsUnlocked depends on that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VeilWardens.Core
{
    [Serializable]
    public class WaveDef
    {
        public EnemyKind Kind;
        public int Count;
        public WaveDef(EnemyKind kind, int count) { Kind = kind; Count = count; }
    }

    public class StageDef
    {
        public string Id;          // "1-1"
        public int Chapter, Index;
        public string Name;
        public int EmberCost;
        public bool IsBoss;
        public Reward FirstClear;
        public Reward Repeat;
        public List<WaveDef> Waves = new List<WaveDef>();
        public string[] Intro = new string[0];
    }

    public class ChapterDef
    {
        public int Number;
        public string Title, Summary;
        public List<StageDef> Stages = new List<StageDef>();
    }

    public static class StoryData
    {
        public static readonly List<ChapterDef> Chapters = Build();

        /// <summary>
        /// Re-flattens on every access.
        /// </summary>
        public static IEnumerable<StageDef> AllStages => Chapters.SelectMany(c => c.Stages);

        public static StageDef Find(string id) => AllStages.FirstOrDefault(s => s.Id == id);

        static List<ChapterDef> Build()
        {
            return new List<ChapterDef>
            {
                Chapter(1, "Cinzas de Aurelhaven",
                    "O Véu racha sobre a cidade e Riven herda a lâmina Solenne.",
                    new[] { "Marrow King" },
                    new[] { "Rachadura", "Ruas em Chamas", "Mercado Vazio", "Torre do Sino", "Trono de Ossos" },
                    new[] {
                        new[]{"Riven: O Véu... está sangrando sombra.", "Mestra: Pegue a Solenne, aprendiz. Agora."},
                        new[]{"Riven: Eles vêm de todo lado!"},
                        new[]{"Riven: Ninguém. Nem uma alma viva."},
                        new[]{"Riven: O sino toca sozinho. Algo o chama."},
                        new[]{"Marrow King: Guardião de brasa fraca... vou apagá-lo."}},
                    EnemyKind.Gloamling, EnemyKind.Cinderhound, EnemyKind.MarrowKing),
                Chapter(2, "A Estrada Sem Lua",
                    "Maelis e Oren se juntam ao grupo; as lâminas guardam memórias que o Oco quer devorar.",
                    new[] { "Weeping Choir" },
                    new[] { "Portão Leste", "Campo de Cinzas", "Ponte Quebrada", "Vila do Eco", "Cantata Final" },
                    new[] {
                        new[]{"Maelis: Você anda devagar demais, garoto."},
                        new[]{"Oren: Essa lâmina fala com você, não fala?"},
                        new[]{"Maelis: A ponte não vai aguentar. Corre!"},
                        new[]{"Oren: Cada espada guarda quem a segurou antes."},
                        new[]{"Coro: Lembre... lembre... esqueça..."}},
                    EnemyKind.Cinderhound, EnemyKind.Hollowshell, EnemyKind.WeepingChoir),
                Chapter(3, "O Coro do Véu",
                    "Isolde revela que a lua foi partida por um Warden; o grupo enfrenta o Veilbearer.",
                    new[] { "Veilbearer" },
                    new[] { "Biblioteca Afundada", "Jardim de Vidro", "Escada Sem Fim", "Salão dos Wardens", "O Véu" },
                    new[] {
                        new[]{"Isolde: Eu estava lá quando a lua quebrou."},
                        new[]{"Isolde: Um de nós fez isso. Por piedade."},
                        new[]{"Riven: Sigam a luz da Solenne!"},
                        new[]{"Oren: Chegamos. O fim da estrada."},
                        new[]{"Veilbearer: Eu só queria que ninguém mais esquecesse."}},
                    EnemyKind.Hollowshell, EnemyKind.Gloamling, EnemyKind.Veilbearer)
            };
        }

        /// <summary>
        /// stageNames and intros need at least five entries each, or the indexing below throws.
        /// </summary>
        static ChapterDef Chapter(int n, string title, string summary, string[] _bossNames,
            string[] stageNames, string[][] intros, EnemyKind a, EnemyKind b, EnemyKind boss)
        {
            var ch = new ChapterDef { Number = n, Title = title, Summary = summary };
            for (int i = 1; i <= 5; i++)
            {
                bool isBoss = i == 5;
                // A non-boss stage costs 8 + 2n Embers: 10 in chapter 1, 14 in chapter 3. Every
                // boss stage costs 15. For stage 1-3, FirstClear is (500, 10, 120) and Repeat is
                // (120, 0, 60), so the first win pays 620 Ashes, 10 Crystals and 180 XP.
                var st = new StageDef
                {
                    Id = n + "-" + i,
                    Chapter = n, Index = i,
                    Name = stageNames[i - 1],
                    IsBoss = isBoss,
                    EmberCost = isBoss ? 15 : 8 + n * 2,
                    Intro = intros[i - 1],
                    // primeira vitória paga o mesmo Repeat + bônus de exploração
                    FirstClear = new Reward(200 * n + 100 * i, isBoss ? 30 : 10, 60 * n + 20 * i),
                    Repeat = new Reward(60 * n + 20 * i, 0, 30 * n + 10 * i)
                };
                if (isBoss)
                {
                    // A boss stage has 4 + n regular enemies, then the single boss. In chapter 2
                    // that is 6 Cinderhounds, then the WeepingChoir.
                    st.Waves.Add(new WaveDef(a, 4 + n));
                    st.Waves.Add(new WaveDef(boss, 1));
                }
                else
                {
                    // The first wave has 2 + i + n of kind a. The second has 2 + i of kind a for
                    // stages 1–2 and of kind b from stage 3 on. Stage 1-4 is 7 Gloamlings, then 6
                    // Cinderhounds.
                    st.Waves.Add(new WaveDef(a, 2 + i + n));
                    st.Waves.Add(new WaveDef(i >= 3 ? b : a, 2 + i));
                }
                ch.Stages.Add(st);
            }
            return ch;
        }
    }
}
