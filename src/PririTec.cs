/*
 * Plugin entry point and damage hook. Awake binds the config entries that the HUD code reads,
 * patches with Harmony and builds the HUD object. DamagePatch wraps HealthHandler.DoDamage: the
 * prefix saves health before the call, and the postfix works out the loss and hands it to both
 * Overhead.Hit and DamageLog.Note.
 */
using System;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PririTec
{
    [BepInDependency("com.willis.rounds.unbound")]
    [BepInPlugin("com.teltelin.rounds.stats", "PririTec", "1.0.0")]
    [BepInProcess("Rounds.exe")]
    public class PririTec : BaseUnityPlugin
    {
        /// <summary>
        /// Same string as the plugin GUID, and also used as the Harmony instance id.
        /// </summary>
        public const string ModId = "com.teltelin.rounds.stats";
        public const string ModName = "PririTec";
        public const string Version = "1.0.0";

        internal static ManualLogSource Log { get; private set; }

        internal static ConfigEntry<KeyCode> SheetKey;
        internal static ConfigEntry<bool> ShowCorner;
        internal static ConfigEntry<Corner> CornerPosition;
        internal static ConfigEntry<float> CornerScale;
        internal static ConfigEntry<Language> Lang;
        internal static ConfigEntry<bool> ShowHealthNumbers;
        internal static ConfigEntry<bool> ShowDamageNumbers;

        private void Awake()
        {
            // Set Log before patching or creating the HUD, because both of those write through
            // PririTec.Log.
            Log = Logger;

            SheetKey = Config.Bind("General", "SheetKey", KeyCode.Tab, "Hold this key to see every player's stats.");
            ShowCorner = Config.Bind("General", "ShowCorner", true, "Show your main stats in a corner during the game.");
            CornerPosition = Config.Bind("General", "Corner", Corner.BottomLeft, "Where the small stats panel goes.");
            CornerScale = Config.Bind("General", "CornerScale", 1f, "Size of the small stats panel (1 = normal).");
            Lang = Config.Bind("General", "Language", Language.EN, "EN or FR.");
            ShowHealthNumbers = Config.Bind("General", "ShowHealthNumbers", true,
                "Show each player's HP above their health bar.");
            ShowDamageNumbers = Config.Bind("General", "ShowDamageNumbers", true,
                "Show red damage numbers on hits you deal or take.");

            // Applies every [HarmonyPatch] class in this assembly, DamagePatch included.
            new Harmony(ModId).PatchAll();

            var hud = new GameObject("PririTec HUD");
            // Keeps the HUD, and the StatsHud on it, alive across scene loads.
            UnityEngine.Object.DontDestroyOnLoad(hud);
            hud.AddComponent<StatsHud>();
        }
    }

    //Measures how much HP each hit actually took, for the damage numbers and the sandbox log.
    [HarmonyPatch(typeof(HealthHandler), nameof(HealthHandler.DoDamage))]
    internal static class DamagePatch
    {
        private static void Prefix(HealthHandler __instance, out float __state)
        {
            var data = __instance.GetComponent<CharacterData>();
            // With no CharacterData the state is 0, and the postfix's __state > 0 check then skips
            // the hit. A victim already at 0 HP is skipped the same way.
            __state = data != null ? data.health : 0f;
        }

        private static void Postfix(HealthHandler __instance, Vector2 damage, Player damagingPlayer,
            GameObject damagingWeapon, float __state)
        {
            // Any exception is logged as a warning rather than escaping from the patched DoDamage
            // call.
            try
            {
                var data = __instance.GetComponent<CharacterData>();
                if (data != null && data.player != null && __state > 0f)
                {
                    // Health after the hit is floored at 0. From 30 HP down to -20, lost is 30,
                    // not 50.
                    var lost = __state - Mathf.Max(0f, data.health);
                    // On a kill the popup shows the larger of the HP lost and the hit's size. From
                    // 30 HP, a hit with damage magnitude 55 shows 55, while DamageLog still gets
                    // 30.
                    var amount = data.health <= 0f && lost > 0f ? Mathf.Max(lost, damage.magnitude) : lost;
                    Overhead.Hit(data.player, amount);
                    DamageLog.Note(data.player, damagingPlayer, damagingWeapon, lost);
                }
            }
            catch (Exception e)
            {
                PririTec.Log.LogWarning("Damage number: " + e.Message);
            }
        }
    }
}
