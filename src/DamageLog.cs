/*
 * Logs each sizeable HP loss in the sandbox, with the victim, the attacker, the weapon and a
 * trimmed call chain. DamagePatch's Postfix passes in the HP actually lost. Note drops small
 * losses and anything outside the sandbox, throttles per player id through NextLog, and then reads
 * the stack to build the "via" part of the line.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;

namespace PririTec
{
    //Logs who actually lost how much HP, from whom and through which calls. Sandbox only, and
    //throttled: one line per player every couple of seconds at most.
    internal static class DamageLog
    {
        private const float Every = 2f;

        /// <summary>
        /// Maps a player id to the earliest unscaled time at which that player may be logged again.
        /// </summary>
        private static readonly Dictionary<int, float> NextLog = new Dictionary<int, float>();

        private static bool InSandbox =>
            GM_Test.instance != null && GM_Test.instance.gameObject.activeInHierarchy;

        public static void Note(Player victim, Player attacker, GameObject weapon, float lost)
        {
            if (lost < 0.5f) return;
            if (!InSandbox) return;
            float now = Time.unscaledTime;
            // Only hits that get logged set the next time, so dropped hits never stretch the wait:
            // a log at 10s blocks 11s, and 12s goes through.
            if (NextLog.TryGetValue(victim.playerID, out float next) && now < next) return;
            NextLog[victim.playerID] = now + Every;

            // The first three frames are skipped. Names with the listed prefixes are dropped, and
            // up to ten frames remain, innermost first. GetFrames can return null, and then the
            // line ends in an empty "via".
            IEnumerable<string> via = new StackTrace(3, false).GetFrames() is StackFrame[] frames
                ? frames.Select(f => f.GetMethod())
                    .Where(m => m != null && m.DeclaringType != null)
                    .Select(m => m.DeclaringType.Name + "." + m.Name)
                    .Where(n => !n.StartsWith("DamagePatch") && !n.Contains("DMD<")
                             && !n.StartsWith("Mono") && !n.StartsWith("MethodBase")
                             && !n.StartsWith("PhotonNetwork") && !n.StartsWith("SetupCoroutine")
                             && !n.StartsWith("HealthHandler.TakeDamage")).Take(10)
                : null;

            PririTec.Log.LogInfo(
                $"Damage: player {victim.playerID} lost {lost:F1} HP"
                + " from " + (attacker != null ? "player " + attacker.playerID : "nobody")
                + (weapon != null ? " (" + weapon.name + ")" : "")
                + " via " + string.Join(" < ", via ?? Enumerable.Empty<string>()));
        }
    }
}
