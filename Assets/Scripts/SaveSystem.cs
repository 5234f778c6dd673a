using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using VeilWardens.Core;

namespace VeilWardens
{
    public static class SaveSystem
    {
        // Permite que testes usem um arquivo separado — sem isso, um SaveSystem.Load()
        // em um teste de PlayMode sobrescreveria o save real do jogador.
        public static string PathOverride;

        /// <summary>
        /// The override is read on every access, so tests can change it between calls.
        /// </summary>
        static string PathFile => PathOverride ?? Path.Combine(Application.persistentDataPath, "save.json");

        public static SaveData Load()
        {
            try
            {
                if (File.Exists(PathFile))
                {
                    SaveData d = JsonUtility.FromJson<SaveData>(File.ReadAllText(PathFile));
                    // A null result falls through to a new SaveData without making a backup.
                    if (d != null) return Fix(d);
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning($"Save corrompido, guardando cópia e começando do zero: {e.Message}");
                // Only read or parse errors reach here. Copying with overwrite replaces any
                // earlier .bak, and a failed copy is ignored so loading still returns a fresh
                // save.
                try { File.Copy(PathFile, PathFile + ".bak", true); } catch { }
            }
            return new SaveData();
        }

        public static void Save(SaveData data)
        {
            try
            {
                // gravar num arquivo temporário e trocar no fim evita salvar meio-escrito
                string tmp = PathFile + ".tmp";
                File.WriteAllText(tmp, JsonUtility.ToJson(data, true));
                // File.Replace swaps the old save for the new one in a single step, so a crash
                // never leaves the player without save.json; the first save has nothing to replace.
                if (File.Exists(PathFile)) File.Replace(tmp, PathFile, null);
                else File.Move(tmp, PathFile);
            }
            catch (Exception e) { Debug.LogError($"Falha ao salvar: {e.Message}"); }
        }

        /// <summary>Garante listas não-nulas mesmo em saves antigos.</summary>
        static SaveData Fix(SaveData d)
        {
            d.Cleared ??= new List<StageClear>();
            d.Daily ??= new List<DailyState>();
            d.Missions ??= new List<MissionState>();
            d.Mail ??= new List<MailItem>();
            d.Characters ??= new List<CharacterState>();
            if (string.IsNullOrEmpty(d.SelectedCharacter)) d.SelectedCharacter = "riven";
            // This runs after the lists above are non-null, so Ensure can rely on Characters
            // existing.
            CharacterService.Ensure(d);
            return d;
        }
    }
}
