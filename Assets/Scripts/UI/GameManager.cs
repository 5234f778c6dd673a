/*
 * A single persistent MonoBehaviour boots itself after the first scene loads, loads the save, and
 * draws every non-combat screen through an immediate-mode OnGUI switch on the View value. Update
 * runs the ember economy and daily reset once per real second and keeps a spinning character
 * preview on the Menu and Characters screens. Story and daily entries pay their cost, save, and
 * then hand the battle to a new StageRunner; OnFightEnd destroys it, grants the reward on a win,
 * saves and opens the Result screen. While runner is non-null, OnGUI draws nothing and Update
 * hides the preview. The command-line flags -smoke and -shots start scripted coroutines that play
 * fights or capture screenshots and then quit.
 */
using System;
using System.Collections;
using System.Linq;
using VeilWardens.Combat;
using VeilWardens.Core;
using UnityEngine;

namespace VeilWardens.UI
{
    /// <summary>
    /// Peça única: estado global, menu, História, Diárias, Recompensas, evolução e luta. Tudo é criado
    /// por código.
    /// </summary>
    public class GameManager : MonoBehaviour
    {
        /// <summary>
        /// The current value decides which Draw method OnGUI calls; Dialogue and Result are drawn
        /// without the top bar.
        /// </summary>
        private enum View { Menu, Story, Daily, Rewards, Characters, Dialogue, Result }

        /// <summary>
        /// Loaded in Awake and mutated in place by every service call; the code writes it to disk
        /// right after each spend, claim, upgrade or fight result.
        /// </summary>
        private SaveData save;
        private View view = View.Menu;
        /// <summary>Personagem mostrado na tela Personagens (pode ser diferente do líder da batalha).</summary>
        private string viewedCharacter = "riven";
        /// <summary>
        /// Index into StoryData.Chapters for the selected chapter tab; the menu's História button
        /// sets it from the next stage's 1-based Chapter.
        /// </summary>
        private int chapterIdx;
        /// <summary>
        /// Set by OpenStage when a first visit has intro lines, and cleared again just before the
        /// dialogue starts the fight.
        /// </summary>
        private StageDef pendingStage;
        /// <summary>
        /// Index into pendingStage.Intro; DrawDialogue clamps it when drawing, so an overshoot
        /// shows the last line.
        /// </summary>
        private int dialogueLine;
        /// <summary>
        /// Scroll offset of the mail list, kept between OnGUI frames because GUI.BeginScrollView
        /// returns the new value.
        /// </summary>
        private Vector2 mailScroll;

        // Batalha
        private StageRunner runner;
        /// <summary>
        /// Found or created in Awake, lent to the StageRunner during a fight, and put back in place
        /// by ResetCamera afterwards.
        /// </summary>
        private Camera cam;
        /// <summary>
        /// After a fight starts, one of these two is set and the other nulled; OnFightEnd uses them
        /// to pick the reward and DrawResult to pick the screen to return to.
        /// </summary>
        private StageDef fightStory;
        private DailyDef fightDaily;
        // Resultado
        private bool resultWin;
        /// <summary>
        /// Copied from the OnFightEnd arguments for DrawResult.
        /// </summary>
        private int resultStars;
        /// <summary>
        /// Reset to default at the end of every fight, so a loss never shows the previous win's
        /// reward.
        /// </summary>
        private Reward resultReward;
        /// <summary>
        /// Set by TryStartFight to the title the fight was started with.
        /// </summary>
        private string resultTitle = "";
        /// <summary>
        /// Text shown in a box by OnGUI while unscaled time is below toastUntil.
        /// </summary>
        private string toast = "";
        private float toastUntil;
        // Economia ao vivo (brasas + cronômetro) atualizada em segundo plano
        private float nextRefresh;

        /// <summary>
        /// Runs once after the first scene loads and creates the manager only when the scene has
        /// none, so a GameManager placed in a scene is not duplicated.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        private static void Boot()
        {
            // FindAnyObjectByType returns null when no GameManager exists yet; only then is a new
            // one created.
            if (FindAnyObjectByType<GameManager>() == null)
                new GameObject("VeilWardens").AddComponent<GameManager>();
        }

        private void Awake()
        {
            // Keeps the manager, and with it the save and the UI state, alive across scene loads.
            DontDestroyOnLoad(gameObject);

            // With -smoke, saves go to a separate file in the temporary cache, and the Smoke
            // coroutine starts at the end of Awake.
            bool isSmoke = Environment.GetCommandLineArgs().Contains("-smoke");
            if (isSmoke)
            {
                // Teste não pode mexer no save do jogador de verdade.
                SaveSystem.PathOverride = System.IO.Path.Combine(Application.temporaryCachePath, "smoke_save.json");
                // Deleting the old smoke file makes each smoke run start from a new save instead
                // of progress left by the previous run.
                if (System.IO.File.Exists(SaveSystem.PathOverride)) System.IO.File.Delete(SaveSystem.PathOverride);
            }

            // Ensure is applied straight after Load, before anything reads character state such as
            // SelectedCharacter below.
            save = SaveSystem.Load();
            CharacterService.Ensure(save);
            // Abre na aba do personagem líder atual — assim a tela Personagens já sai no modelo certo.
            viewedCharacter = save.SelectedCharacter;

            // When the scene has no main camera, one is built with the MainCamera tag and an
            // AudioListener so later Camera.main lookups and audio still work.
            cam = Camera.main;
            if (cam == null)
            {
                var camGo = new GameObject("Main Camera") { tag = "MainCamera" };
                cam = camGo.AddComponent<Camera>();
                camGo.AddComponent<AudioListener>();
            }
            ResetCamera();

            // Refresh runs before the first save so regenerated embers and a daily reset are
            // written to disk at startup.
            Refresh();
            SaveSystem.Save(save);

            // Both flags can be given; each starts its own coroutine.
            if (isSmoke) StartCoroutine(Smoke());
            if (Environment.GetCommandLineArgs().Contains("-shots")) StartCoroutine(Shots());
        }

        /// <summary>
        /// Photographs every screen so the result can be SEEN, not just argued about. Not a test — it only
        /// runs when asked for, and writes into a directory given after -shots.
        /// </summary>
        private IEnumerator Shots()
        {
            // The directory is the argument right after -shots; when -shots is the last argument,
            // the temporary cache path is used. Example: "-shots out" gives "out".
            string[] args = Environment.GetCommandLineArgs();
            int i = Array.IndexOf(args, "-shots");
            string dir = (i + 1 < args.Length) ? args[i + 1] : Application.temporaryCachePath;
            System.IO.Directory.CreateDirectory(dir);
            // Saves are redirected into the shots directory and the live save is replaced by a new
            // SaveData, so the screenshots never use or overwrite the player's progress.
            SaveSystem.PathOverride = System.IO.Path.Combine(dir, "shots_save.json");
            save = new SaveData();
            CharacterService.Ensure(save);
            // 2000 Ashes and three-star clears of stages 1-1 to 1-5 give the screens content to
            // show.
            save.Ashes = 2000;

            for (int c = 1; c <= 5; c++) StoryService.Complete(save, "1-" + c, 3);
            Refresh();

            // Each shot call returns a ShotRoutine for "<dir>/<name>.png"; yielding it makes this
            // coroutine wait until the capture routine finishes.
            Func<string, IEnumerator> shot = name => ShotRoutine(System.IO.Path.Combine(dir, name + ".png"));

            // Each screen change is followed by a wait so Update can build the preview and OnGUI
            // can draw the new view before the capture.
            view = View.Menu;
            yield return new WaitForSeconds(1.5f);
            yield return shot("1_menu");

            // Switching viewedCharacter while on Characters makes Update rebuild the centered
            // preview for the next model.
            viewedCharacter = "riven"; view = View.Characters;
            yield return new WaitForSeconds(1.2f);
            yield return shot("2_char_riven");

            viewedCharacter = "oren";
            yield return new WaitForSeconds(1.2f);
            yield return shot("3_char_oren");

            viewedCharacter = "isolde";
            yield return new WaitForSeconds(1.2f);
            yield return shot("4_char_isolde");

            view = View.Story;
            yield return new WaitForSeconds(0.5f);
            yield return shot("5_story");

            view = View.Daily;
            yield return new WaitForSeconds(0.5f);
            yield return shot("6_daily");

            view = View.Rewards;
            yield return new WaitForSeconds(0.5f);
            yield return shot("7_rewards");

            // The fight goes through StartStory, so it pays embers like a normal story start, and
            // OnGUI stops drawing once the runner exists.
            save.SelectedCharacter = "riven";
            StartStory(StoryData.Find("1-2"));
            yield return new WaitForSeconds(3.5f);
            yield return shot("8_fight_a");
            yield return new WaitForSeconds(2f);
            yield return shot("9_fight_b");
            // Quits with code 0 after the last capture.
            Application.Quit(0);
        }

        private IEnumerator ShotRoutine(string path)
        {
            // Waiting for the end of the frame lets the capture include everything rendered in it,
            // OnGUI included.
            yield return new WaitForEndOfFrame();
            ScreenCapture.CaptureScreenshot(path);
            // Short pause after the capture request before the caller moves on to the next screen.
            yield return new WaitForSeconds(0.4f);
        }

        private IEnumerator WaitFight(string name, int[] errors)
        {
            // Polls once per frame until OnFightEnd nulls runner or 120 seconds of unscaled time
            // pass; unscaled time keeps the limit in real seconds despite Smoke's 8x timeScale.
            float f = 0f;
            while (runner != null && f < 120f) { f += Time.unscaledDeltaTime; yield return null; }
            // Logs win or loss with stars and reward, or TIMEOUT when the runner is still alive.
            Debug.Log("SMOKE " + name + ": " +
                (runner == null ? (resultWin ? "vitória" : "derrota") + " estrelas=" + resultStars + " recompensa=" + resultReward : "TIMEOUT"));
            // A timeout counts as one error; the runner is left running, so later StartStory and
            // StartDaily calls return early while it exists.
            if (runner != null) errors[0]++;
        }

        /// <summary>
        /// Entra REALMENTE em batalha, de ponta a ponta, com um personagem de cada vez: cria cena, puppet e
        /// UI, roda uma fase inteira em tempo rápido, registra progresso, cobra e volta.
        /// </summary>
        private IEnumerator Smoke()
        {
            // A one-element array lets the log handler, WaitFight and this coroutine all add to
            // the same counter.
            var errors = new int[1];
            // Counts errors and exceptions logged for the rest of the run; the handler stays
            // registered until the application quits.
            Application.logMessageReceived += (msg, stack, type) =>
            {
                if (type != LogType.Exception && type != LogType.Error) return;
                // Lines this code logs itself start with "SMOKE" and are skipped, so its own
                // reports are never counted as errors.
                if (msg.StartsWith("SMOKE")) return;
                // Só conta como erro do jogo o que vem dos scripts do projeto.
                bool isGame = stack != null && stack.Contains("Assets/Scripts");
                // Errors whose stack trace does not mention Assets/Scripts are logged as ignored
                // and not counted.
                if (isGame) errors[0]++;
                Debug.Log("SMOKE " + (isGame ? "erro do jogo" : "erro ignorado (editor)") + ": " + msg.Split('\n')[0]);
            };
            // Game time runs eight times faster so whole stages finish quickly;
            // WaitForSecondsRealtime and unscaled timers are not affected.
            Time.timeScale = 8f;
            yield return new WaitForSecondsRealtime(1f);

            // 1) Todos os puppets
            foreach (var d in CharacterData.All)
            {
                // Builds each character's preview for two frames so creation and animation errors
                // reach the log handler.
                ShowPreview(d.Id, false);
                yield return null; yield return null;
            }
            HidePreview();

            // 2) Vitória em história
            int embers0 = save.Embers;
            // A story win must mark 1-1 as cleared, and the start must have lowered Embers below
            // the value read before it.
            StartStory(StoryData.Find("1-1"));
            yield return WaitFight("historia 1-1", errors);
            if (!StoryService.IsCleared(save, "1-1")) { errors[0]++; Debug.Log("SMOKE 1-1 não foi registrada como vencida"); }
            if (save.Embers >= embers0) { errors[0]++; Debug.Log("SMOKE brasas não foram cobradas"); }

            // 3) Uma diária
            int xp0 = save.Xp;
            // The first daily stage is entered; a win is expected to raise Xp above the value read
            // before the fight.
            StartDaily(DailyData.Stages[0]);
            yield return WaitFight("diaria d_xp", errors);
            if (save.Xp <= xp0) { errors[0]++; Debug.Log("SMOKE diária não deu EXP"); }

            // 4) Luta com CADA personagem
            foreach (var d in CharacterData.All)
            {
                // An empty UnlockStage means the character needs no unlock; otherwise clearing
                // that stage unlocks it before Select is tried.
                if (d.UnlockStage != "") StoryService.Complete(save, d.UnlockStage, 3);
                if (!CharacterService.Select(save, d.Id)) { errors[0]++; Debug.Log("SMOKE não selecionou " + d.Id); continue; }
                // Embers are refilled to the cap before each fight so every character can pay the
                // 1-2 cost.
                save.Embers = Economy.MaxEmbers;
                StartStory(StoryData.Find("1-2"));
                yield return WaitFight("luta com " + d.Id, errors);
            }

            // 5) Evolução + missão + correio
            save.Ashes += 1000;
            int lv0 = CharacterService.State(save, "riven").Level;
            if (!CharacterService.LevelUp(save, "riven") || CharacterService.State(save, "riven").Level != lv0 + 1)
                { errors[0]++; Debug.Log("SMOKE evoluir falhou"); }

            // Claiming mission m_any1 is expected to succeed after the fights above; an empty
            // result counts as an error, while the mail claim is only logged.
            var mission = DailyService.ClaimMission(save, "m_any1");
            var mailGot = DailyService.ClaimAllMail(save);
            Debug.Log("SMOKE missão=" + (mission.HasValue ? mission.Value.ToString() : "nenhuma") + " correio=" + mailGot);
            if (!mission.HasValue) errors[0]++;

            // 6) Save sobrevive a um ciclo
            SaveSystem.Save(save);
            // Saves and reads back the file, then compares the clear count and Ashes as a
            // round-trip check.
            var reload = SaveSystem.Load();
            if (reload.Cleared.Count != save.Cleared.Count || reload.Ashes != save.Ashes)
                { errors[0]++; Debug.Log("SMOKE save/load divergiu"); }

            Debug.Log("SMOKE RESULTADO: " + (errors[0] == 0 ? "OK" : errors[0] + " problema(s)"));
            // Exit code 0 when no error was counted and 1 otherwise.
            Application.Quit(errors[0] == 0 ? 0 : 1);
        }

        // ---- cena ------------------------------------------------------
        private void ResetCamera()
        {
            // Fixed menu camera pose and background; ResetCamera is called again after every
            // fight.
            cam.transform.position = new Vector3(0f, 1.7f, -6.5f);
            cam.transform.rotation = Quaternion.Euler(6f, 0f, 0f);
            cam.clearFlags = CameraClearFlags.SolidColor;
            cam.backgroundColor = new Color(0.10f, 0.08f, 0.20f);
        }

        /// <summary>
        /// Root of the preview objects; null means no preview is shown.
        /// </summary>
        private GameObject previewRoot;
        /// <summary>
        /// Set with previewRoot and animated each frame by Update.
        /// </summary>
        private Puppet previewPuppet;
        /// <summary>
        /// The id and side of the current preview; ShowPreview compares against them to skip
        /// rebuilding.
        /// </summary>
        private string previewId;
        private bool previewOnRight;

        /// <summary>O modelo do personagem em destaque (direita no menu, centro na tela Personagens).</summary>
        private void ShowPreview(string id, bool onRight)
        {
            // Update calls this every frame, so the preview is rebuilt only when the id or side
            // changes.
            if (previewRoot != null && previewId == id && previewOnRight == onRight) return;
            HidePreview();
            previewId = id;
            previewOnRight = onRight;
            var def = CharacterData.Find(id);

            previewRoot = new GameObject("Preview");
            // The root sits 2.4 units to the right on the menu and at the center on the Characters
            // screen.
            previewRoot.transform.position = new Vector3(onRight ? 2.4f : 0f, 0f, 0f);
            // O preview acende a própria luz direcional.
            var sun = new GameObject("Sun").AddComponent<Light>();
            // Parenting the light to the root means HidePreview's Destroy removes it together with
            // the model.
            sun.transform.SetParent(previewRoot.transform, false);
            sun.type = LightType.Directional;
            sun.transform.rotation = Quaternion.Euler(40f, -35f, 0f);
            sun.intensity = 1.15f;
            Color accent = Visuals.Hex(def.AccentColor);
            // Sun, Disc and Ring are added before the puppet; Update spins the last child of the
            // root, which puts Puppet.Create's object at the end of that order.
            Visuals.Prim(previewRoot.transform, "Disc", PrimitiveType.Cylinder, new Vector3(0f, 0.03f, 0f),
                new Vector3(3f, 0.04f, 3f), new Color(0.20f, 0.17f, 0.28f), 0.02f);
            Visuals.Prim(previewRoot.transform, "Ring", PrimitiveType.Cylinder, new Vector3(0f, 0f, 0f),
                new Vector3(3.5f, 0.02f, 3.5f), accent, 0f);
            var spec = new PuppetSpec
            {
                Body = Visuals.Hex(def.BodyColor),
                Accent = accent,
                Hair = Visuals.Hex(def.HairColor),
                Scale = id == "oren" ? 1.12f : 1f,
                Weapon = PlayerController.WeaponKind(id),
                HasHair = true
            };
            // The puppet is built under the root, so destroying the root removes it as well.
            previewPuppet = Puppet.Create(previewRoot.transform, id, spec);
        }

        private void HidePreview()
        {
            // Destroying the root removes the light, the disc, the ring and the puppet; the fields
            // are cleared so ShowPreview will build a new one.
            if (previewRoot != null) Destroy(previewRoot);
            previewRoot = null; previewPuppet = null; previewId = null;
        }

        private void Refresh()
        {
            // The ember economy uses UTC, while the daily reset uses local time, so dailies reset
            // at the device's local midnight.
            Economy.Tick(save, DateTime.UtcNow);
            DailyService.EnsureReset(save, DateTime.Now);
        }

        private void Update()
        {
            // Runs once per second of unscaled time, so the economy keeps ticking at the same rate
            // when timeScale changes.
            if (Time.unscaledTime >= nextRefresh) { nextRefresh = Time.unscaledTime + 1f; Refresh(); }

            // Só mostra o PERSONAGEM em evidência nas telas de menu. Durante a luta os Puppets da fase estão
            // na cena.
            if (runner != null) { HidePreview(); return; }
            // Menu shows the leader on the right, Characters shows the viewed character in the
            // center, and every other view has no preview.
            if (view == View.Menu) ShowPreview(save.SelectedCharacter, true);
            else if (view == View.Characters) ShowPreview(viewedCharacter, false);
            else HidePreview();
            if (previewRoot != null)
            {
                // The last child turns at 35 degrees per second of scaled game time.
                previewRoot.transform.GetChild(previewRoot.transform.childCount - 1)
                    .localRotation = Quaternion.Euler(0f, Time.time * 35f, 0f);
                previewPuppet.Animate(false, 0f, 1f);
            }
        }

        /// <summary>
        /// Saves when the app is paused or quits; the null check skips saving when no save has been
        /// loaded.
        /// </summary>
        private void OnApplicationPause(bool paused) { if (paused && save != null) SaveSystem.Save(save); }
        private void OnApplicationQuit() { if (save != null) SaveSystem.Save(save); }

        // ---- combate ---------------------------------------------------
        private bool TryStartFight(string title, System.Collections.Generic.List<WaveDef> waves, float hpScale)
        {
            // A second fight cannot start while one runner exists.
            if (runner != null) return false;
            HidePreview();
            // The battle uses the current leader's definition and its level and weapon state from
            // the save.
            var def = CharacterData.Find(save.SelectedCharacter);
            var st = CharacterService.State(save, def.Id);
            var stage = new GameObject("Stage");
            runner = stage.AddComponent<StageRunner>();
            // OnFightEnd is passed as the callback the runner calls when the fight ends.
            runner.Begin(title, waves, hpScale, cam, def, st, OnFightEnd);
            resultTitle = title;
            return true;
        }

        private void StartStory(StageDef def)
        {
            // Embers are spent up front. A loss does not refund them, as the result screen tells
            // the player. Nothing is spent while another fight still runs.
            if (runner != null) return;
            // The spend happens before the fight; when it fails, a toast shows the cost and
            // nothing else changes.
            if (!Economy.TrySpendEmbers(save, def.EmberCost, DateTime.UtcNow))
            {
                Toast("Brasas insuficientes (" + def.EmberCost + " necessárias)");
                return;
            }
            fightStory = def;
            fightDaily = null;

            // A vida dos inimigos cresce com o capítulo.
            float hpScale = 1f + 0.25f * (def.Chapter - 1);

            SaveSystem.Save(save);
            // Uses hpScale from the line above: chapter 1 gives 1.0 and chapter 3 gives 1 + 0.25 ×
            // 2 = 1.5. The save just before writes the spent embers to disk before the battle
            // starts.
            TryStartFight(def.Id + "  " + def.Name, def.Waves, hpScale);
        }

        private void StartDaily(DailyDef def)
        {
            // Entry is consumed here, before the fight. The blocked-reason text is only fetched
            // for the toast when entry fails. Nothing is spent while another fight still runs.
            if (runner != null) return;
            // TryEnter checks the requirements and consumes the entry; the reason text is looked
            // up only for the failure toast, with a fallback when it returns null.
            if (!DailyService.TryEnter(save, def.Id, DateTime.UtcNow))
            {
                Toast(DailyService.CannotEnterReason(save, def.Id) ?? "Não foi possível entrar");
                return;
            }
            fightDaily = def;
            fightStory = null;
            SaveSystem.Save(save);
            // A daily fight is one wave of EnemyCount copies of its enemy at normal health.
            TryStartFight(def.Name, new System.Collections.Generic.List<WaveDef>
            {
                new WaveDef(def.Enemy, def.EnemyCount)
            }, 1f);
        }

        private void OnFightEnd(bool win, int stars)
        {
            // Destroys the Stage GameObject created in TryStartFight; clearing runner lets OnGUI
            // draw again and allows the next fight.
            if (runner != null) Destroy(runner.gameObject);
            runner = null;
            ResetCamera();
            resultWin = win;
            resultStars = stars;
            resultReward = default;
            // A loss gives no reward and does not touch fightStory or fightDaily, so DrawResult
            // still knows which screen to return to.
            if (win)
            {
                if (fightStory != null)
                {
                    // A story win stores the stars and its reward and also counts toward the daily
                    // mission progress.
                    resultReward = StoryService.Complete(save, fightStory.Id, stars);
                    DailyService.AddStageWin(save);
                }
                else if (fightDaily != null)
                {
                    resultReward = DailyService.Complete(save, fightDaily.Id);
                }
            }
            // Every fight end, win or loss, is saved before the Result screen opens.
            SaveSystem.Save(save);
            view = View.Result;
        }

        // ---- navegação -------------------------------------------------
        private void Toast(string msg) { toast = msg; toastUntil = Time.unscaledTime + 2.5f; }


        // =====================================================================
        // UI
        // =====================================================================
        private static readonly Color Amber = new Color(0.98f, 0.62f, 0.20f);
        /// <summary>
        /// Panel color with 0.92 alpha, so the scene shows slightly through panels.
        /// </summary>
        private static readonly Color PanelFill = new Color(0.08f, 0.07f, 0.14f, 0.92f);

        /// <summary>
        /// Built lazily in MakeStyles from inside OnGUI, because GUI.skin can only be read during
        /// OnGUI.
        /// </summary>
        private GUIStyle titleStyle, labelStyle, smallStyle, buttonStyle, boxStyle;
        private GUIStyle cardStyle, cardSelStyle, headStyle;

        // Criadas UMA vez (alocar Texture2D todo frame sai caro).
        private Texture2D texPanel, texBtn, texBtnHover, texBtnActive, texCard, texCardSel;

        /// <summary>Textura de cantos arredondados com borda e um leve degradê vertical.</summary>
        private static Texture2D Round(Color fill, Color border, int size = 48, int radius = 12, int bw = 2)
        {
            // Each pixel is measured against the inner rectangle inset by radius. With size 48 and
            // radius 12, pixel (0,0) has dx = dy = 12, dist ≈ 17 > 12 and becomes transparent;
            // pixel (5,24) has dx 7, dy 0, dist 7 and gets the fill shade.
            var tex = new Texture2D(size, size, TextureFormat.RGBA32, false)
            {
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear
            };
            var px = new Color[size * size];
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    // dx is 0 for x between radius and size-1-radius, and grows toward either
                    // side; dy works the same for y.
                    float dx = Mathf.Max(radius - x, 0, x - (size - 1 - radius));
                    float dy = Mathf.Max(radius - y, 0, y - (size - 1 - radius));
                    float dist = Mathf.Sqrt(dx * dx + dy * dy);
                    if (dist > radius)
                    {
                        px[y * size + x] = Color.clear;
                        continue;
                    }
                    // The border is bw pixels thick along the straight sides and along the inner
                    // rim of the rounded corners.
                    bool edge = Mathf.Min(Mathf.Min(x, y), Mathf.Min(size - 1 - x, size - 1 - y)) < bw || dist > radius - bw;
                    // Row 0 gets 1.25 × fill and row 47 of a 48-pixel texture about 0.81 × fill
                    // (1.25 − 0.45 × 47/48).
                    Color shade = Color.Lerp(fill * 1.25f, fill * 0.8f, (float)y / size);
                    // Multiplying a Color also scales its alpha, so the fill's own alpha is put
                    // back.
                    shade.a = fill.a;
                    px[y * size + x] = edge ? border : shade;
                }
            }
            // Apply uploads the pixel array to the GPU; the texture is not updated without it.
            tex.SetPixels(px);
            tex.Apply();
            return tex;
        }

        private void MakeStyles()
        {
            // labelStyle serves as the built flag, so the textures and styles are created once and
            // not on every OnGUI call.
            if (labelStyle != null) return;
            var skin = GUI.skin;
            texPanel      = Round(PanelFill, new Color(0.98f, 0.62f, 0.20f, 0.55f));
            texBtn        = Round(new Color(0.20f, 0.17f, 0.32f, 1f), new Color(0.5f, 0.4f, 0.7f, 1f));
            texBtnHover   = Round(new Color(0.40f, 0.26f, 0.20f, 1f), Amber);
            texBtnActive  = Round(new Color(0.70f, 0.40f, 0.15f, 1f), Color.white);
            texCard       = Round(new Color(0.12f, 0.10f, 0.20f, 0.95f), new Color(0.35f, 0.30f, 0.50f, 1f));
            // The selected card is the only style with a 3-pixel border; the others use the
            // default 2.
            texCardSel    = Round(new Color(0.22f, 0.15f, 0.12f, 0.98f), Amber, 48, 12, 3);

            labelStyle = new GUIStyle(skin.label) { fontSize = 20, richText = true };
            labelStyle.normal.textColor = Color.white;
            smallStyle = new GUIStyle(labelStyle) { fontSize = 15, wordWrap = true };
            smallStyle.normal.textColor = new Color(0.78f, 0.80f, 0.92f);
            headStyle = new GUIStyle(labelStyle) { fontSize = 26, fontStyle = FontStyle.Bold };
            headStyle.normal.textColor = Amber;
            titleStyle = new GUIStyle(labelStyle)
            { fontSize = 64, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleLeft };
            titleStyle.normal.textColor = Amber;

            // The 14-pixel border keeps the 12-pixel rounded corners from being stretched when the
            // 48-pixel texture is scaled to a panel.
            boxStyle = new GUIStyle(skin.box) { border = new RectOffset(14, 14, 14, 14) };
            boxStyle.normal.background = texPanel;

            buttonStyle = new GUIStyle(skin.button) { fontSize = 22, fontStyle = FontStyle.Bold,
                border = new RectOffset(14, 14, 14, 14) };
            buttonStyle.normal.background = texBtn;
            buttonStyle.hover.background = texBtnHover;
            buttonStyle.active.background = texBtnActive;
            buttonStyle.focused.background = texBtn;
            // White text for all four button states so text color does not change on hover or
            // focus.
            foreach (var st in new[] { buttonStyle.normal, buttonStyle.hover, buttonStyle.active, buttonStyle.focused })
                st.textColor = Color.white;

            // Cards inherit the button textures and replace them; hover and press show the
            // selected-card texture.
            cardStyle = new GUIStyle(buttonStyle) { alignment = TextAnchor.UpperLeft, fontSize = 18,
                padding = new RectOffset(16, 8, 10, 8) };
            cardStyle.normal.background = texCard;
            cardStyle.hover.background = texCardSel;
            cardStyle.active.background = texCardSel;
            // Copy of cardStyle whose normal state also uses the selected texture, for the card
            // currently being viewed.
            cardSelStyle = new GUIStyle(cardStyle);
            cardSelStyle.normal.background = texCardSel;
            cardSelStyle.hover.background = texCardSel;
        }

        /// <summary>
        /// Draws the text in translucent black 3 units down-right, then in the style's own color on
        /// top; the color is restored because the style objects are shared.
        /// </summary>
        private void Shadowed(Rect r, string text, GUIStyle style)
        {
            Color c = style.normal.textColor;
            style.normal.textColor = new Color(0, 0, 0, 0.7f);
            GUI.Label(new Rect(r.x + 3, r.y + 3, r.width, r.height), text, style);
            style.normal.textColor = c;
            GUI.Label(r, text, style);
        }

        private void OnGUI()
        {
            if (runner != null) return; // a luta desenha o próprio HUD

            MakeStyles();
            // The UI is laid out for a 720-unit-high screen and scaled to fit. Example: a
            // 1920×1080 screen gives sc = 1.5 and a logical width W = 1280.
            float sc = Screen.height / 720f;
            GUI.matrix = Matrix4x4.Scale(new Vector3(sc, sc, 1f));
            float W = Screen.width / sc;

            // The top bar with level and currencies appears on every view except Dialogue and
            // Result.
            if (view != View.Dialogue && view != View.Result) DrawTopBar(W);

            switch (view)
            {
                case View.Menu: DrawMenu(W, 720); break;
                case View.Story: DrawStory(W, 720); break;
                case View.Daily: DrawDaily(W, 720); break;
                case View.Rewards: DrawRewards(W, 720); break;
                case View.Characters: DrawCharacters(W, 720); break;
                case View.Dialogue: DrawDialogue(W, 720); break;
                case View.Result: DrawResult(W, 720); break;
            }

            // The toast is drawn last, over the current screen, for 2.5 seconds after Toast is
            // called.
            if (Time.unscaledTime < toastUntil)
                GUI.Box(new Rect(W / 2f - 240, 650, 480, 44), toast, boxStyle);
        }

        private string EmberTimer()
        {
            // Empty when embers are at the cap or no tick time is stored; otherwise the next ember
            // is due SecondsPerEmber after EmberTicks. Example: 125.4 seconds left shows "(+1 em
            // 2:05)".
            if (save.Embers >= Economy.MaxEmbers || save.EmberTicks == 0) return "";
            var next = new DateTime(save.EmberTicks, DateTimeKind.Utc).AddSeconds(Economy.SecondsPerEmber);
            double left = Math.Max(0, (next - DateTime.UtcNow).TotalSeconds);
            return " (+1 em " + (int)(left / 60) + ":" + ((int)left % 60).ToString("00") + ")";
        }

        private void DrawTopBar(float W)
        {
            // One panel across the full logical width with a single rich-text line over it.
            GUI.Box(new Rect(10, 8, W - 20, 46), "", boxStyle);
            GUI.Label(new Rect(28, 14, W - 40, 34),
                "<color=#FFB060>Nv " + save.Level + "</color>   EXP " + save.Xp
                + "     <color=#FF7A3C>Brasas</color> " + save.Embers + "/" + Economy.MaxEmbers + EmberTimer()
                + "     <color=#C9B8A8>Cinzas</color> " + save.Ashes
                + "     <color=#7FD6FF>Cristais</color> " + save.Crystals, labelStyle);
        }

        private int ClaimableCount()
        {
            // Count of claimable missions plus unclaimed mail, shown as the badge on the
            // Recompensas button.
            return DailyData.Missions.Count(m => DailyService.CanClaimMission(save, m.Id))
                   + save.Mail.Count(m => !m.Claimed);
        }

        private void DrawMenu(float W, float H)
        {
            // Títulos
            Shadowed(new Rect(50, 80, 700, 80), "VEIL WARDENS", titleStyle);
            GUI.Label(new Rect(54, 156, 600, 28), "Guardiões do Véu", smallStyle);

            float bw = 420, x = 50, y = 215;

            // NextStage returns null once the story is done; the Continue button is then greyed
            // out and labelled as finished.
            StageDef next = StoryService.NextStage(save);
            string contLabel = next == null ? "História concluída" : "Continuar  ·  " + next.Id + " " + next.Name;
            GUI.enabled = next != null;
            if (GUI.Button(new Rect(x, y, bw, 62), contLabel, buttonStyle)) OpenStage(next);
            GUI.enabled = true;

            if (GUI.Button(new Rect(x, y + 74, bw, 56), "História", buttonStyle))
            {
                // Opens the chapter tab of the next stage, or the first tab when there is none.
                chapterIdx = next != null ? next.Chapter - 1 : 0; view = View.Story;
            }
            if (GUI.Button(new Rect(x, y + 140, bw, 56), "Missões diárias", buttonStyle)) view = View.Daily;
            int claimable = ClaimableCount();
            if (GUI.Button(new Rect(x, y + 206, bw, 56),
                "Recompensas" + (claimable > 0 ? "   (" + claimable + ")" : ""), buttonStyle)) view = View.Rewards;
            // The Characters screen opens on the current leader.
            if (GUI.Button(new Rect(x, y + 272, bw, 56), "Personagens", buttonStyle))
            { viewedCharacter = save.SelectedCharacter; view = View.Characters; }

            // Painel do personagem escolhido
            var def = CharacterData.Find(save.SelectedCharacter);
            var st = CharacterService.State(save, def.Id);
            // Bottom-right panel with the leader's level, weapon level and skill.
            GUI.Box(new Rect(W - 470, 560, 440, 110), "", boxStyle);
            GUI.Label(new Rect(W - 450, 570, 400, 30), def.Name + "  <color=#FFB060>Nv " + st.Level + "</color>", labelStyle);
            GUI.Label(new Rect(W - 450, 602, 400, 24), def.Title + "  ·  " + def.Weapon + " Nv " + st.WeaponLevel, smallStyle);
            GUI.Label(new Rect(W - 450, 630, 400, 24), "Habilidade (Q): " + def.SkillName, smallStyle);
        }

        private bool Back()
        {
            // Returns true on the frame the back button is clicked; callers switch view and stop
            // drawing.
            return GUI.Button(new Rect(16, 66, 130, 42), "< Voltar", buttonStyle);
        }

        private void OpenStage(StageDef def)
        {
            if (def == null) return;
            // A locked stage only shows a toast.
            if (!StoryService.IsUnlocked(save, def.Id)) { Toast("Fase bloqueada"); return; }
            // The intro dialogue appears only on a first visit to a stage with intro lines;
            // cleared stages and stages without intro go straight to StartStory.
            if (!StoryService.IsCleared(save, def.Id) && def.Intro.Length > 0)
            {
                // Primeira vez na fase: mostra a introdução antes da luta.
                pendingStage = def;
                dialogueLine = 0;
                view = View.Dialogue;
                return;
            }
            StartStory(def);
        }

        private void DrawStory(float W, float H)
        {
            if (Back()) { view = View.Menu; return; }

            // Abas dos capítulos
            float tabW = 160f;
            for (int i = 0; i < StoryData.Chapters.Count; i++)
            {
                var c = StoryData.Chapters[i];
                // The selected tab is tinted and the previous background color is restored so the
                // other tabs keep theirs.
                Color prev = GUI.backgroundColor;
                if (i == chapterIdx) GUI.backgroundColor = new Color(1f, 0.7f, 0.3f);
                // Tabs start at x = 160 and are 168 units apart, so tab 2 starts at x = 496.
                if (GUI.Button(new Rect(160 + i * (tabW + 8), 66, tabW, 42), "Cap. " + c.Number, buttonStyle)) chapterIdx = i;
                GUI.backgroundColor = prev;
            }

            var ch = StoryData.Chapters[chapterIdx];
            GUI.Label(new Rect(40, 118, W - 80, 36), ch.Title, headStyle);
            GUI.Label(new Rect(40, 152, W - 80, 24), ch.Summary, smallStyle);

            float y = 186f;
            foreach (var d in ch.Stages)
            {
                bool open = StoryService.IsUnlocked(save, d.Id);
                // A null clear record means never won; the status then reads "nova", or
                // "bloqueada" when locked, and otherwise shows one asterisk per star.
                var c = StoryService.GetClear(save, d.Id);
                string stars = c == null ? "" : new string('*', c.Stars);
                string status = !open ? "bloqueada" : c == null ? "nova" : stars;

                GUI.Box(new Rect(40, y, W - 80, 64), "", boxStyle);
                GUI.Label(new Rect(60, y + 6, 640, 28), d.Id + "  " + d.Name + (d.IsBoss ? "   <color=#FF6060>[CHEFE]</color>" : ""), labelStyle);
                // The first-win reward is shown as FirstClear + Repeat.
                GUI.Label(new Rect(60, y + 35, 900, 24), "Custo " + d.EmberCost + " Brasas  ·  " + status + "  ·  1ª vitória: " + (d.FirstClear + d.Repeat), smallStyle);

                // Locked stages get a disabled Jogar button; OpenStage also checks the lock.
                GUI.enabled = open;
                if (GUI.Button(new Rect(W - 200, y + 9, 140, 46), "Jogar", buttonStyle)) OpenStage(d);
                GUI.enabled = true;
                y += 74;
            }
        }

        private void DrawDaily(float W, float H)
        {
            if (Back()) { view = View.Menu; return; }
            GUI.Label(new Rect(170, 70, W - 200, 36), "Missões diárias — resetam à meia-noite", headStyle);
            float y = 124f;
            foreach (var d in DailyData.Stages)
            {
                // A null reason means the stage can be entered; the same text appears in red and
                // disables Entrar.
                string reason = DailyService.CannotEnterReason(save, d.Id);
                GUI.Box(new Rect(40, y, W - 80, 88), "", boxStyle);
                GUI.Label(new Rect(60, y + 6, 700, 28), d.Name, labelStyle);
                GUI.Label(new Rect(60, y + 36, 900, 22), d.Description + "  Recompensa: " + d.PerClear, smallStyle);
                GUI.Label(new Rect(60, y + 59, 900, 22),
                    "Entradas " + DailyService.EntriesLeft(save, d.Id) + "/" + d.MaxEntries + "  ·  Custo " + d.EmberCost + " Brasas"
                    + (d.RequiredLevel > 1 ? "  ·  Nv " + d.RequiredLevel : "")
                    + (reason != null ? "  ·  <color=#FF8080>" + reason + "</color>" : ""), smallStyle);

                GUI.enabled = reason == null;
                if (GUI.Button(new Rect(W - 200, y + 20, 140, 50), "Entrar", buttonStyle)) StartDaily(d);
                GUI.enabled = true;
                y += 98;
            }
        }

        private void DrawRewards(float W, float H)
        {
            if (Back()) { view = View.Menu; return; }

            // Day within the login cycle. Example with a 7-day cycle: streak 9 gives (8 % 7) + 1 =
            // 2; streak 0 gives -1 % 7 = -1, plus 1 = 0, raised to 1 by Math.Max.
            int cycle = Math.Max(1, (save.LoginStreak - 1) % DailyData.LoginCycle.Length + 1);
            GUI.Label(new Rect(170, 70, W - 200, 34), "Sequência de login: " + save.LoginStreak
                + " dia(s)  ·  hoje: dia " + cycle + " do ciclo", labelStyle);

            GUI.Label(new Rect(40, 118, 400, 32), "Missões do dia", headStyle);
            float my = 154f;
            foreach (var m in DailyData.Missions)
            {
                // A mission with no state entry shows 0 progress; progress is capped at the goal
                // for display.
                var st = save.Missions.FirstOrDefault(x => x.Id == m.Id);
                int prog = st == null ? 0 : Math.Min(st.Progress, m.Goal);
                bool claimed = st != null && st.Claimed;
                GUI.Box(new Rect(40, my, W / 2 - 50, 62), "", boxStyle);
                GUI.Label(new Rect(56, my + 6, 360, 26), m.Name + "  " + prog + "/" + m.Goal, smallStyle);
                GUI.Label(new Rect(56, my + 32, 360, 24), m.Reward.ToString(), smallStyle);
                // The button is enabled only when CanClaimMission allows it; a claimed mission
                // shows "Ok" greyed out.
                GUI.enabled = DailyService.CanClaimMission(save, m.Id);
                if (GUI.Button(new Rect(W / 2 - 170, my + 8, 110, 46), claimed ? "Ok" : "Resgatar", buttonStyle))
                {
                    var got = DailyService.ClaimMission(save, m.Id);
                    if (got.HasValue) { Toast("Recebido: " + got.Value); SaveSystem.Save(save); }
                }
                GUI.enabled = true;
                my += 70;
            }

            float mx = W / 2 + 10;
            GUI.Label(new Rect(mx, 118, 400, 32), "Caixa de presentes", headStyle);
            // "Resgatar tudo" is enabled while any mail is still unclaimed.
            GUI.enabled = save.Mail.Any(x => !x.Claimed);
            if (GUI.Button(new Rect(W - 260, 114, 220, 38), "Resgatar tudo", buttonStyle))
            {
                var got = DailyService.ClaimAllMail(save);
                Toast("Recebido: " + got);
                SaveSystem.Save(save);
            }
            GUI.enabled = true;

            // Content height is 70 units per mail, with at least one row so the content area is
            // never zero-height.
            mailScroll = GUI.BeginScrollView(new Rect(mx, 158, W / 2 - 50, H - 180), mailScroll,
                new Rect(0, 0, W / 2 - 70, Math.Max(1, save.Mail.Count) * 70));
            float cy = 0f;
            // The list is walked in reverse, so its last entry is drawn at the top.
            foreach (var m in save.Mail.AsEnumerable().Reverse())
            {
                GUI.Box(new Rect(0, cy, W / 2 - 70, 62), "", boxStyle);
                GUI.Label(new Rect(14, cy + 6, 360, 26), m.Title, smallStyle);
                GUI.Label(new Rect(14, cy + 32, 360, 24), m.Reward.ToString(), smallStyle);
                GUI.enabled = !m.Claimed;
                if (GUI.Button(new Rect(W / 2 - 200, cy + 8, 110, 46), m.Claimed ? "Ok" : "Pegar", buttonStyle))
                {
                    var got = DailyService.ClaimMail(save, m);
                    Toast("Recebido: " + got);
                    SaveSystem.Save(save);
                }
                GUI.enabled = true;
                cy += 70;
            }
            GUI.EndScrollView();
        }

        private void DrawCharacters(float W, float H)
        {
            // Rounds the difference between two stat values for the green bonus. Example: 120.4
            // and 131.6 give "(+11)".
            string Delta(float cur, float nxt) =>
                "  <color=#7CE08A>(+" + Mathf.RoundToInt(nxt - cur) + ")</color>";

            if (Back()) { view = View.Menu; return; }
            GUI.Label(new Rect(170, 70, 500, 34), "Personagens", headStyle);

            // Coluna da esquerda: os cards dos personagens
            float cy = 118f, cw = 380f, ch = 96f, cgap = 10f;
            foreach (var d in CharacterData.All)
            {
                bool unlocked = CharacterService.IsUnlocked(save, d.Id);
                var st = CharacterService.State(save, d.Id);
                bool isView = viewedCharacter == d.Id;
                // Locked characters show the stage that unlocks them instead of their title and
                // level.
                string info = unlocked ? d.Title : "Bloqueado — vença a fase " + d.UnlockStage;
                string tag = save.SelectedCharacter == d.Id ? "   <color=#FFB060>[líder]</color>" : "";
                string label = d.Name + tag + "\n<size=15>" + info + (unlocked ? "   ·   Nv " + st.Level : "") + "</size>";
                // Clicking a card changes only the viewed character; the leader changes through
                // the button at the bottom of the panel.
                if (GUI.Button(new Rect(30, cy, cw, ch), label, isView ? cardSelStyle : cardStyle))
                    viewedCharacter = d.Id;
                cy += ch + cgap;
            }

            // Coluna da direita: o painel do personagem selecionado
            var def = CharacterData.Find(viewedCharacter);
            // State and unlock status of the viewed character, which can be locked or differ from
            // the leader.
            var st2 = CharacterService.State(save, def.Id);
            bool unlocked2 = CharacterService.IsUnlocked(save, def.Id);

            Rect panel = new Rect(W - 470, 118, 440, H - 140);
            GUI.Box(panel, "", boxStyle);
            // px and pw are the panel's inner column; py moves down after each line.
            float px = panel.x + 20, pw = panel.width - 40, py = panel.y + 14;

            GUI.Label(new Rect(px, py, pw, 34), def.Name, headStyle); py += 34;
            GUI.Label(new Rect(px, py, pw, 24), def.Title, smallStyle); py += 26;
            GUI.Label(new Rect(px, py, pw, 60), def.Lore, smallStyle); py += 66;

            // Temporary states one level and one weapon level higher, used only to compute the
            // stat deltas shown; they are never stored.
            var next = new CharacterState
            {
                Id = st2.Id,
                Level = st2.Level + 1,
                WeaponLevel = st2.WeaponLevel
            };
            var weaponNext = new CharacterState
            {
                Id = st2.Id,
                Level = st2.Level,
                WeaponLevel = st2.WeaponLevel + 1
            };
            GUI.Label(new Rect(px, py, pw, 26), "Nível <color=#FFB060>" + st2.Level + "</color>/" + CharacterData.MaxLevel, labelStyle); py += 28;
            GUI.Label(new Rect(px, py, pw, 26), "Vida  " + Mathf.RoundToInt(CharacterService.Hp(def, st2)) + Delta(CharacterService.Hp(def, st2), CharacterService.Hp(def, next)), labelStyle); py += 28;
            GUI.Label(new Rect(px, py, pw, 26), "Ataque  " + Mathf.RoundToInt(CharacterService.Atk(def, st2)) + Delta(CharacterService.Atk(def, st2), CharacterService.Atk(def, next)), labelStyle); py += 28;
            GUI.Label(new Rect(px, py, pw, 26), "Alcance  " + def.Range.ToString("0.0") + "     Velocidade  " + def.Speed.ToString("0.0"), labelStyle); py += 28;
            // The weapon line shows how much attack one more weapon level would add.
            GUI.Label(new Rect(px, py, pw, 26), "Arma: " + def.Weapon + "  Nv <color=#FFB060>" + st2.WeaponLevel + "</color>/" + CharacterData.MaxWeaponLevel
                + Delta(CharacterService.Atk(def, st2), CharacterService.Atk(def, weaponNext)) + " atq", labelStyle); py += 36;
            GUI.Label(new Rect(px, py, pw, 26), "Q: " + def.SkillName, labelStyle); py += 26;
            GUI.Label(new Rect(px, py, pw, 44), def.SkillText + "  Recarga " + def.SkillCooldown + "s", smallStyle);

            // Ações na parte de baixo do painel
            float ay = panel.yMax - 190;
            // A non-null reason disables the button and replaces its label, so the cost is shown
            // only when the level-up is allowed.
            string reason = CharacterService.CannotLevelReason(save, def.Id);
            GUI.enabled = reason == null;
            if (GUI.Button(new Rect(px, ay, pw, 50), reason == null ? "Evoluir  (" + CharacterService.LevelCost(st2) + " Cinzas)" : reason, buttonStyle))
                { CharacterService.LevelUp(save, def.Id); SaveSystem.Save(save); }

            // Same rule for the weapon: the reason text replaces the cost label and disables the
            // button.
            string wReason = CharacterService.CannotUpgradeWeaponReason(save, def.Id);
            GUI.enabled = wReason == null;
            if (GUI.Button(new Rect(px, ay + 58, pw, 50), wReason == null ? "Melhorar arma  (" + CharacterService.WeaponCost(st2) + " Cinzas)" : wReason, buttonStyle))
                { CharacterService.UpgradeWeapon(save, def.Id); SaveSystem.Save(save); }

            bool isLeader = save.SelectedCharacter == def.Id;
            // "Usar como líder" works only for an unlocked character that is not already the
            // leader.
            GUI.enabled = unlocked2 && !isLeader;
            if (GUI.Button(new Rect(px, ay + 116, pw, 50), isLeader ? "Líder atual" : "Usar como líder", buttonStyle))
            {
                CharacterService.Select(save, def.Id);
                SaveSystem.Save(save);
                Toast(def.Name + " é o novo líder");
            }
            GUI.enabled = true;
        }

        private void DrawDialogue(float W, float H)
        {
            // Requires pendingStage, which OpenStage sets before switching to Dialogue.
            string[] lines = pendingStage.Intro;
            GUI.Box(new Rect(0, 0, W, H), "", boxStyle);
            GUI.Label(new Rect(0, 130, W, 50), pendingStage.Id + "  " + pendingStage.Name, new GUIStyle(headStyle) { fontSize = 36, alignment = TextAnchor.MiddleCenter });
            var centered = new GUIStyle(labelStyle) { fontSize = 28, wordWrap = true, alignment = TextAnchor.MiddleCenter };
            // The clamp keeps the index inside the intro lines.
            GUI.Label(new Rect(160, 240, W - 320, 160), lines[Mathf.Clamp(dialogueLine, 0, lines.Length - 1)], centered);

            // On the last line the button reads "Lutar!" and starts the fight instead of moving
            // on.
            bool last = dialogueLine >= lines.Length - 1;
            if (GUI.Button(new Rect(W / 2 - 130, 460, 260, 58),
                last ? "Lutar!" : "Continuar", buttonStyle))
            {
                if (last)
                {
                    // pendingStage is cleared and the view set to Story before StartStory, so a
                    // failed ember spend leaves the player on the story list with its toast.
                    var def = pendingStage; pendingStage = null;
                    view = View.Story;
                    StartStory(def);
                }
                else dialogueLine++;
            }
            if (GUI.Button(new Rect(W / 2 - 130, 530, 260, 44), "Pular", buttonStyle))
            {
                // Pular skips the remaining lines and starts the fight in the same way as the last
                // "Lutar!".
                var def = pendingStage; pendingStage = null; view = View.Story; StartStory(def);
            }
        }

        private void DrawResult(float W, float H)
        {
            // A 600×380 result box centered horizontally on the logical screen.
            Rect box = new Rect(W / 2 - 300, 150, 600, 380);
            GUI.Box(box, "", boxStyle);
            var big = new GUIStyle(titleStyle) { fontSize = 54, alignment = TextAnchor.MiddleCenter };
            big.normal.textColor = resultWin ? new Color(0.5f, 0.9f, 0.5f) : new Color(0.95f, 0.4f, 0.4f);
            GUI.Label(new Rect(box.x, box.y + 20, box.width, 70), resultWin ? "VITÓRIA" : "DERROTA", big);
            var centered = new GUIStyle(labelStyle) { alignment = TextAnchor.MiddleCenter, wordWrap = true };
            GUI.Label(new Rect(box.x, box.y + 95, box.width, 30), resultTitle, centered);

            if (resultWin)
            {
                // Filled stars then dashes up to three. Example: 2 stars give "**-"; resultStars
                // must be between 0 and 3 for the dash count.
                GUI.Label(new Rect(box.x, box.y + 140, box.width, 30), "Estrelas: " + new string('*', resultStars) + new string('-', 3 - resultStars), centered);
                GUI.Label(new Rect(box.x + 20, box.y + 190, box.width - 40, 60), "Recompensa: " + resultReward, centered);
            }
            else
                GUI.Label(new Rect(box.x + 20, box.y + 160, box.width - 40, 60), "As Brasas gastas não voltam. Evolua seu personagem e tente de novo!", centered);

            // Returns to the Daily list after a daily fight and to the story list after a story
            // fight.
            if (GUI.Button(new Rect(box.x + 200, box.y + 300, 200, 56), "Continuar", buttonStyle))
                view = fightDaily != null ? View.Daily : View.Story;
        }
    }
}
