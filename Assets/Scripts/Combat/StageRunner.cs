/*
 * Runs one battle: Begin stores the waves and callback, builds the arena and the player, and
 * queues the first wave. Update then spawns queued enemies on a timer, with at most eight alive,
 * and starts the next wave once both the queue and the field are empty. Death events feed back in:
 * an enemy's death removes it from the live list, and the player's death ends the stage as a loss.
 * Finish reports the win flag and a 0–3 star rating at most once, while LateUpdate and OnGUI move
 * the camera after the player and draw the HUD from the same state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using VeilWardens.Core;

namespace VeilWardens.Combat
{
    /// <summary>
    /// The battle for one story stage: a side-scrolling arena, wave spawning, the player, enemies,
    /// and a result (cleared / defeated) back to the caller.
    /// </summary>
    public class StageRunner : MonoBehaviour
    {
        /// <summary>
        /// Half the playable width: spawns are clamped to plus or minus this value, the camera
        /// stops 6 units inside it, and the ground extends 15 units past each side.
        /// </summary>
        public float ArenaHalfWidth = 14f;

        /// <summary>
        /// Holds live enemies only, since dead ones are removed in OnEnemyDied, so its count drives
        /// the eight-enemy cap and the wave-clear check.
        /// </summary>
        readonly List<EnemyAI> enemies = new List<EnemyAI>();
        /// <summary>
        /// Enemy kinds of the current wave that are still waiting to spawn, in spawn order.
        /// </summary>
        readonly Queue<EnemyKind> pending = new Queue<EnemyKind>();
        List<WaveDef> waves;
        /// <summary>
        /// Starts at -1 so the first NextWave call moves it to wave 0.
        /// </summary>
        int waveIndex = -1;
        float spawnTimer;
        float hpScale;
        string title;
        Camera cam;
        Action<bool, int> onFinish;
        int totalEnemies;
        int killed;

        public bool Finished { get; private set; }
        public PlayerController Player { get; private set; }
        /// <summary>
        /// Returns a copy, so callers can iterate over it while enemies are removed from the live
        /// list.
        /// </summary>
        public List<EnemyAI> EnemiesSnapshot() { return new List<EnemyAI>(enemies); }

        /// <summary>Nearest living enemy to a point, within maxDist (or null).</summary>
        public EnemyAI NearestEnemy(Vector3 from, float maxDist)
        {
            EnemyAI best = null;
            // Starting at maxDist makes the limit inclusive and yields null when nothing is that
            // close; distance ignores height, and because of <= the later enemy in the list wins a
            // tie.
            float bestD = maxDist;
            foreach (EnemyAI e in enemies)
            {
                Vector3 d = e.transform.position - from; d.y = 0f;
                if (d.magnitude <= bestD) { bestD = d.magnitude; best = e; }
            }
            return best;
        }

        public void Burst(Vector3 center, float radius, Color color)
        {
            Projectile.Ring(transform, center, radius, color);
        }

        public void Begin(string stageTitle, List<WaveDef> waveDefs, float enemyHpScale, Camera camera, CharacterDef def, CharacterState state, Action<bool, int> finishCallback)
        {
            title = stageTitle;
            waves = waveDefs;
            hpScale = enemyHpScale;
            cam = camera;
            onFinish = finishCallback;
            // Sum across all waves, shown as the denominator of the defeat counter.
            foreach (WaveDef w in waves) totalEnemies += w.Count;
            BuildArena();
            GameObject p = new GameObject("Player"); p.transform.SetParent(transform, false);
            p.transform.position = new Vector3(-6f, 0f, 0f);
            Player = p.AddComponent<PlayerController>();
            Player.Runner = this;
            Player.Build(def, state);
            Player.Health.Died += delegate (Health _) { Finish(false); };
            // With an empty wave list, this call finishes the stage at once as a win.
            NextWave();
        }

        void BuildArena()
        {
            Visuals.Prim(transform, "Ground", PrimitiveType.Cube, new Vector3(0f, -0.5f, 0f), new Vector3(ArenaHalfWidth * 2f + 30f, 1f, 11f), new Color(0.3f, 0.27f, 0.34f), 0f);
            // faint stripe lines on the ground for depth
            for (int i = -9; i <= 9; i++)
            {
                Visuals.Prim(transform, "Stripe", PrimitiveType.Cube, new Vector3(i * 4f, 0.01f, -3.8f), new Vector3(1.5f, 0.02f, 0.2f), new Color(0.95f, 0.55f, 0.15f), 0f);
            }
            // backdrop pillars far behind
            for (int i = -8; i <= 8; i++)
            {
                // C#'s % keeps the sign, so adding 3 and taking %3 again brings negative i into
                // 0..2, giving heights of 4, 6 or 8; for example, i=-8 gives -56%3=-2, plus 3 is
                // 1, %3 is 1, so h=6.
                float h = 4f + ((i * 7) % 3 + 3) % 3 * 2f;
                // Each pillar is centered at half its height so it stands on the ground, and i&1
                // lightens the red channel of every other pillar.
                Visuals.Prim(transform, "Pillar", PrimitiveType.Cube, new Vector3(i * 5.5f, h / 2f, 6.5f), new Vector3(1.6f, h, 1.6f), new Color(0.16f + (i & 1) * 0.04f, 0.14f, 0.24f), 0.03f);
            }
            Light sun = new GameObject("Sun").AddComponent<Light>();
            sun.transform.SetParent(transform, false);
            sun.type = LightType.Directional;
            sun.transform.rotation = Quaternion.Euler(50f, -30f, 0f);
            sun.intensity = 1.1f;
            cam.backgroundColor = new Color(0.12f, 0.1f, 0.22f);
            cam.clearFlags = CameraClearFlags.SolidColor;
        }

        void NextWave()
        {
            waveIndex++;
            // Past the last wave the stage is won; Finish ignores the call if the stage has
            // already ended.
            if (waveIndex >= waves.Count) { Finish(true); return; }
            for (int i = 0; i < waves[waveIndex].Count; i++) pending.Enqueue(waves[waveIndex].Kind);
            // The first enemy of a wave appears half a second after the wave starts.
            spawnTimer = 0.5f;
        }

        void Update()
        {
            // Once the stage is finished, nothing spawns and Escape is ignored.
            if (Finished) return;
            if (Input.GetKeyDown(KeyCode.Escape)) { Finish(false); return; }
            if (pending.Count > 0)
            {
                spawnTimer -= Time.deltaTime;
                // The timer keeps counting down while eight enemies are alive, so the next enemy
                // spawns as soon as one dies; after each spawn the interval is 0.7 seconds.
                if (spawnTimer <= 0f && enemies.Count < 8) { SpawnOne(pending.Dequeue()); spawnTimer = 0.7f; }
            }
            else if (enemies.Count == 0)
            {
                // The next wave starts only when the queue is drained and the field is clear.
                NextWave();
            }
        }

        void SpawnOne(EnemyKind kind)
        {
            GameObject go = new GameObject(kind.ToString()); go.transform.SetParent(transform, false);
            // spawn just off a random side, never on top of the player
            float side = UnityEngine.Random.value < 0.5f ? -1f : 1f;
            // 13 units to one side; when that side runs past the arena edge the other side is used,
            // e.g. player at x=10 with side +1 would give 23, so the spawn is at -3.
            if (Mathf.Abs(Player.transform.position.x + side * 13f) > ArenaHalfWidth) side = -side;
            // The clamp keeps the spawn inside the arena bounds; for example, a player at 0 with
            // side +1 gets an enemy at 13.
            float x = Mathf.Clamp(Player.transform.position.x + side * 13f, -ArenaHalfWidth, ArenaHalfWidth);
            go.transform.position = new Vector3(x, 0f, UnityEngine.Random.Range(-2f, 2f));
            EnemyAI ai = go.AddComponent<EnemyAI>();
            ai.Init(kind, this, Player.transform, hpScale);
            // The lambda captures ai so the shared handler knows which enemy died.
            ai.Health.Died += delegate (Health _) { OnEnemyDied(ai); };
            enemies.Add(ai);
        }

        void OnEnemyDied(EnemyAI ai)
        {
            killed++;
            // Removing it right away stops targeting, the spawn cap and the wave check from
            // counting it, while the object lingers for 0.15 seconds before it is destroyed.
            enemies.Remove(ai);
            UnityEngine.Object.Destroy(ai.gameObject, 0.15f);
        }

        void Finish(bool win)
        {
            // Keeps several end triggers in one stage, such as Escape followed by the player's
            // death, from reporting twice.
            if (Finished) return;
            Finished = true;
            float frac = Player != null && Player.Health != null ? Player.Health.Fraction : 0f;
            // A loss gets 0 stars; a win is rated by remaining health, so 60% or more gives 3, 45%
            // gives 2, and below 30% gives 1.
            int stars = !win ? 0 : frac >= 0.60f ? 3 : frac >= 0.30f ? 2 : 1;
            if (onFinish != null) onFinish(win, stars);
        }

        void LateUpdate()
        {
            if (cam == null || Player == null) return;
            Vector3 p = Player.transform.position;
            // The camera's x stays 6 units inside the arena edges, for example within -8..8 for a
            // half width of 14, at a fixed height and distance.
            Vector3 target = new Vector3(Mathf.Clamp(p.x, -ArenaHalfWidth + 6f, ArenaHalfWidth - 6f), 3.6f, -10.5f);
            // Lerping by 6·deltaTime eases the camera toward the target each frame instead of
            // snapping to it.
            cam.transform.position = Vector3.Lerp(cam.transform.position, target, 6f * Time.deltaTime);
            cam.transform.rotation = Quaternion.Euler(14f, 0f, 0f);
        }

        GUIStyle label;
        GUIStyle big;

        void OnGUI()
        {
            if (Finished || Player == null) return;
            // GUI.skin is only usable inside OnGUI, so the styles are built lazily on the first
            // call.
            if (label == null)
            {
                label = new GUIStyle(GUI.skin.label) { fontSize = 16, fontStyle = FontStyle.Bold }; label.normal.textColor = Color.white;
                big = new GUIStyle(label) { fontSize = 22 };
            }
            // scaled UI
            float s = Screen.height / 720f;
            // The HUD is laid out for a 720-pixel-tall screen and scaled to fit; screen widths are
            // divided by s to get the width in that layout, which keeps centered labels centered.
            GUI.matrix = Matrix4x4.Scale(new Vector3(s, s, 1f));
            // player HP
            Bar(new Rect(20f, 20f, 320f, 22f), Player.Health.Fraction, new Color(0.85f, 0.2f, 0.2f));
            GUI.Label(new Rect(24f, 18f, 320f, 26f), Player.DisplayName + "  " + Mathf.CeilToInt(Player.Health.Current) + "/" + Mathf.CeilToInt(Player.Health.Max), label);
            Bar(new Rect(20f, 50f, 200f, 14f), Player.SkillReady, new Color(0.4f, 0.75f, 0.95f));
            GUI.Label(new Rect(20f, 68f, 420f, 24f), Player.SkillReady >= 1f ? "Q: " + Player.SkillName + " PRONTO" : "Q: recarregando", label);
            GUI.Label(new Rect(Screen.width / s / 2f - 200f, 14f, 400f, 30f), title, big);
            // Min keeps the displayed wave number from exceeding the total.
            GUI.Label(new Rect(Screen.width / s / 2f - 200f, 44f, 400f, 26f), "Onda " + Mathf.Min(waveIndex + 1, waves.Count) + "/" + waves.Count + "   Derrotados " + killed + "/" + totalEnemies, label);
            GUI.Label(new Rect(20f, 690f, 1200f, 24f), "A/D ou setas: mover · Espaço: atacar (automático perto) · Q: habilidade · Esc: desistir", label);
            // enemy bars
            foreach (EnemyAI e in enemies)
            {
                Vector3 sp = cam.WorldToScreenPoint(e.transform.position + Vector3.up * e.HeadHeight);
                // Points behind the camera have a non-positive z and are skipped.
                if (sp.z <= 0f) continue;
                // Screen y grows upward and GUI y grows downward, so y is flipped and then divided
                // by s to match the scaled GUI matrix.
                float x = sp.x / s; float y = (Screen.height - sp.y) / s;
                Bar(new Rect(x - 30f, y, 60f, 6f), e.Health.Fraction, new Color(0.9f, 0.7f, 0.2f));
            }
        }

        /// <summary>
        /// Draws a translucent black frame, then a fill inset by one pixel whose width follows the
        /// clamped fraction (0.5 on a 320-wide bar fills 159), and restores GUI.color afterward.
        /// </summary>
        static void Bar(Rect r, float frac, Color c)
        {
            Color prev = GUI.color; GUI.color = new Color(0f, 0f, 0f, 0.6f);
            GUI.DrawTexture(r, Texture2D.whiteTexture);
            GUI.color = c;
            GUI.DrawTexture(new Rect(r.x + 1f, r.y + 1f, (r.width - 2f) * Mathf.Clamp01(frac), r.height - 2f), Texture2D.whiteTexture);
            GUI.color = prev;
        }
    }
}
