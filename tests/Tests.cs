using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HarmonyLib;
using TMPro;
using UnityEngine;
using Xunit;

namespace PririTec.Tests
{
    //The plug-in is loaded once for the run, as BepInEx loads it, in a game of stand-ins: its patch
    //and statics last for the whole process.
    public class Game
    {
        /// <summary>
        /// Each AddComponent runs Awake at once, so the plug-in starts before the camera and the
        /// player manager exist. Camera is listed before MainCam, so Camera.main is set and
        /// MainCam's GetComponent&lt;Camera&gt; finds the camera when MainCam wakes.
        /// </summary>
        public Game()
        {
            new GameObject("BepInEx_Manager").AddComponent<PririTec>();
            new GameObject("Main Camera", typeof(Camera), typeof(MainCam));
            new GameObject("PlayerManager").AddComponent<PlayerManager>();
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<Game>
    {
    }

    /// <summary>
    /// xUnit gives every test in this collection the same Game and runs them one after another, so
    /// no two tests touch the shared statics at the same time.
    /// </summary>
    [Collection("Game")]
    public class HudTests
    {
        /// <summary>
        /// A new match: the earlier players leave and their numbers expire, then these teams join;
        /// the first to join is this machine's player.
        /// </summary>
        private static List<Player> Match(params int[] teams)
        {
            var manager = PlayerManager.instance;
            // Frame and Find skip inactive objects, so the old players no longer update or show,
            // though they are never removed from the scene.
            manager.players.ForEach(p => p.gameObject.SetActive(false));
            manager.players.Clear();
            Input.Held.Clear();
            // 2.5 s is longer than the 1.1 s after which damage numbers are gone and longer than
            // the two-second log interval, so nothing from an earlier test carries over.
            Engine.Frame(2.5f);
            // The list was just cleared, so playerIDs restart at 0 and only the first spawn has
            // IsMine set.
            foreach (var team in teams) manager.Spawn(team, manager.players.Count == 0);
            // One short frame lets the HUD pick up the new players before the test reads it.
            Engine.Frame(0.02f);
            return manager.players;
        }

        /// <summary>
        /// The blow points straight up, so its magnitude is exactly amount. The weapon is the
        /// attacker's Gun object; with no attacker, both weapon and player are null.
        /// </summary>
        private static void Hit(Player victim, Player attacker, float amount) =>
            victim.data.healthHandler.DoDamage(new Vector2(0f, amount), attacker?.data.weaponHandler.gun.gameObject, attacker);

        //the active texts under a part of the HUD, in tree order.
        private static string[] Texts(string part) =>
            GameObject.Find(part)?.GetComponentsInChildren<TextMeshProUGUI>().Select(t => t.text).ToArray() ?? new string[0];

        //HP labels carry a gradient, damage numbers do not.
        private static string[] Numbers(bool health) =>
            GameObject.Find("Numbers").GetComponentsInChildren<TextMeshProUGUI>()
                .Where(t => t.enableVertexGradient == health).Select(t => t.text).ToArray();

        private static string Logged(Action act)
        {
            var console = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            // Console.Out is put back even if act throws, so one failing test can't swallow the
            // output of later tests.
            try { act(); }
            finally { Console.SetOut(console); }
            return log.ToString();
        }

        private static string LoggedInSandbox(Action act)
        {
            // The object is deactivated afterwards, and the tests expect no damage lines once it
            // is gone.
            var sandbox = new GameObject("GM_Test").AddComponent<GM_Test>();
            try { return Logged(act); }
            finally { sandbox.gameObject.SetActive(false); }
        }

        /// <summary>
        /// Gives null when no row has that English label.
        /// </summary>
        private static Stat Row(string en) => Stats.All.Find(s => s.En == en);

        [Fact]
        public void LoadingBindsSettingsPatchesDamageAndMakesTheHud()
        {
            // The fixture has already loaded the plug-in, so this only checks what loading left
            // behind: the HUD, the Harmony patch on DoDamage, and the Tab and bottom-left
            // defaults.
            var hud = GameObject.Find("PririTec HUD");
            Assert.NotNull(hud.GetComponent<StatsHud>());
            Assert.NotNull(hud.GetComponentInChildren<Overhead>());
            Assert.Contains(PririTec.ModId, Harmony.GetPatchInfo(typeof(HealthHandler).GetMethod("DoDamage")).Owners);
            Assert.Equal(KeyCode.Tab, PririTec.SheetKey.Value);
            Assert.Equal(Corner.BottomLeft, PririTec.CornerPosition.Value);
        }

        [Fact]
        public void SheetShowsEveryPlayersValuesWhileTheKeyIsHeld()
        {
            var players = Match(0, 1);
            players[1].data.weaponHandler.gun.damage = 2f;
            Engine.Frame(0.02f);
            // With the key up the sheet's texts are inactive, and Texts lists only active ones.
            Assert.Empty(Texts("Sheet"));

            Input.Held.Add(KeyCode.Tab);
            Engine.Frame(0.02f);
            var sheet = Texts("Sheet");
            // The first 20 texts are the label column. After them each player has 21 texts: its
            // number, then its 20 values. Player 0 takes indices 20 to 40 and player 1 takes 41 to
            // 61.
            Assert.Equal(Stats.All.Select(s => s.En), sheet.Take(20));
            // Then a column a player: its number and its values.
            for (int c = 0; c < 2; c++)
            {
                Assert.Equal((c + 1).ToString(), sheet[20 + 21 * c]);
                Assert.Equal(Stats.All.Select(s => s.Value(players[c])), sheet.Skip(21 + 21 * c).Take(20));
            }
            // Row five reads 55 at gun damage 1. Player 1's doubled damage makes it 110, tinted
            // green.
            Assert.Equal("55", sheet[21 + 4]);
            Assert.Equal("<color=#7CF08A>110</color>", sheet[42 + 4]);
            Input.Held.Clear();
        }

        [Fact]
        public void CornerPanelShowsTheLocalPlayersRowsInTheChosenCorner()
        {
            var players = Match(0, 1);
            players[0].data.maxHealth = 150f;
            PririTec.CornerPosition.Value = Corner.TopRight;
            try
            {
                Engine.Frame(0.02f);
                var rows = Stats.All.Where(s => s.InCorner).ToList();
                var texts = GameObject.Find("Corner").GetComponentsInChildren<TextMeshProUGUI>();
                Assert.Equal(rows.Select(s => s.En), texts.Take(rows.Count).Select(t => t.text));
                // The first text after the labels is the local player's max HP, 150 raised from
                // 100, tinted green.
                Assert.Equal("<color=#7CF08A>150</color>", texts[rows.Count].text);
                // Screen y grows upwards, so right of and above the centre (960, 540) is the
                // top-right quadrant.
                Assert.All(texts, t => Assert.True(t.transform.position.x > Screen.width / 2f
                                                   && t.transform.position.y > Screen.height / 2f));

                PririTec.ShowCorner.Value = false;
                Engine.Frame(0.02f);
                Assert.Empty(Texts("Corner"));
            }
            finally
            {
                PririTec.CornerPosition.Value = Corner.BottomLeft;
                PririTec.ShowCorner.Value = true;
            }
        }

        [Fact]
        public void FrenchLabelsShowOnTheNextFrame()
        {
            Match(0);
            Input.Held.Add(KeyCode.Tab);
            PririTec.Lang.Value = Language.FR;
            try
            {
                Engine.Frame(0.02f);
                // The language change shows after a single frame; the corner's first label is max
                // HP.
                Assert.Equal("PV max", Texts("Corner")[0]);
                Assert.Equal(Stats.All.Select(s => s.Fr), Texts("Sheet").Take(20));
            }
            finally { PririTec.Lang.Value = Language.EN; }
        }

        [Fact]
        public void HealthNumbersShowTheHpLeftRoundedUpAndNoneForTheDead()
        {
            var players = Match(0, 1);
            Hit(players[0], null, 30.7f);
            Hit(players[1], null, 200f);
            Engine.Frame(0.02f);
            // 100 − 30.7 leaves 69.3, shown as 70. Player 1 took 200 and is dead, so it gets no
            // label.
            Assert.Equal(new[] { "70" }, Numbers(health: true));
        }

        [Fact]
        public void DamageNumbersMergeHitsOnEnemiesSkipTeammatesAndExpire()
        {
            var players = Match(0, 1, 0);
            Hit(players[2], players[1], 25f);
            Engine.Frame(0.02f);
            // Players 0 and 2 share team 0, so a hit on this machine's teammate shows no number.
            Assert.Empty(Numbers(health: false));

            Hit(players[1], players[0], 20f);
            Hit(players[1], players[0], 15f);
            Engine.Frame(0.25f);
            Hit(players[1], players[0], 10f);
            Engine.Frame(0.02f);
            // The 20 and 15 hits land in the same instant and merge into 35. The 10 comes 0.25 s
            // later and shows on its own.
            Assert.Equal(new[] { "35", "10" }, Numbers(health: false));

            // 1.1 s later both numbers have run out.
            Engine.Frame(1.1f);
            Assert.Empty(Numbers(health: false));
        }

        [Fact]
        public void SandboxLogsOneLineAPlayerEveryTwoSeconds()
        {
            var players = Match(0, 1);
            // With no GM_Test object active, a hit writes nothing.
            Assert.Equal("", Logged(() => Hit(players[1], players[0], 10f)));

            var log = LoggedInSandbox(() =>
            {
                Hit(players[1], players[0], 10f);
                Hit(players[1], players[0], 10f);
            });
            Assert.StartsWith("[Info   :PririTec] Damage: player 1 lost 10.0 HP from player 0 (Gun) via ", log);
            // The second hit comes at the same moment for the same player, inside two seconds, so
            // only one line appears.
            Assert.Single(log.Split('\n', StringSplitOptions.RemoveEmptyEntries));
        }

        [Fact]
        public void IconsLoadOnceAndWarnOnceForAMissingOne()
        {
            // The hp icon's PNG header gives a 32-pixel width, and a second Get returns the same
            // sprite.
            Assert.Equal(32f, Icons.Get("hp").rect.width);
            Assert.Same(Icons.Get("hp"), Icons.Get("hp"));
            var log = Logged(() =>
            {
                Assert.Null(Icons.Get("nothing"));
                Assert.Null(Icons.Get("nothing"));
            });
            // Two lookups of a missing icon give one warning, and null both times.
            Assert.Equal("[Warning:PririTec] Missing icon nothing" + Environment.NewLine, log);
        }

        [Fact]
        public void ValuesTintByWhichWayIsBetter()
        {
            var player = Match(0)[0];
            player.data.weaponHandler.gun.GetComponent<GunAmmo>().reloadTimeMultiplier = 0.5f;
            player.data.block.cooldown = 5f;
            player.data.stats.sizeMultiplier = 2f;
            player.data.maxHealth = 100.004f;
            // The reload of 2 s × 0.5 = 1.0 s is shorter than the default, so it is green. A block
            // cooldown of 5 s against the default 4 s is worse, so it is red.
            Assert.Equal("<color=#7CF08A>1.0s</color>", Row("Reload").Value(player));
            Assert.Equal("<color=#FF7A7A>5.0s</color>", Row("Block CD").Value(player));
            // A doubled size reads 200% with no tint.
            Assert.Equal("200%", Row("Size").Value(player));
            // 100.004 shows as 100, untinted, like the default.
            Assert.Equal("100", Row("Max HP").Value(player));
        }

        [Fact]
        public void GunRowsFollowTheirWorkedExamples()
        {
            var player = Match(0)[0];
            var gun = player.data.weaponHandler.gun;
            var ammo = gun.GetComponent<GunAmmo>();
            gun.damage = 1.5f;
            gun.attackSpeedMultiplier = 2f;
            ammo.maxAmmo = 5;
            ammo.reloadTimeAdd = 0.5f;
            ammo.reloadTimeMultiplier = 0.8f;
            // 0.3 s ÷ 2 gives 0.15 s a shot, so about 6.67 shots a second. Reload is (2 + 0.5) ×
            // 0.8 = 2 s.
            Assert.Equal(1f / 0.15f, Row("Fire rate").Read(player), 3);
            Assert.Equal(2f, Row("Reload").Read(player), 3);
            // No Revolver card is loaded, so the magazine is maxAmmo.
            Assert.Equal(5f, Row("Ammo").Read(player));
            // Five rounds of 82.5 over 5 * 0.15 + 2 s.
            Assert.Equal(5 * 82.5f / 2.75f, Row("DPS").Read(player), 3);
        }

        [Fact]
        public void KillingBlowShowsInFullButLogsTheHpThatWasThere()
        {
            var players = Match(0, 1);
            players[1].data.health = 30f;
            // Player 1 has 30 HP left when a 55 hit kills it.
            var log = LoggedInSandbox(() => Hit(players[1], players[0], 55f));
            Engine.Frame(0.02f);
            Assert.Equal(new[] { "55" }, Numbers(health: false));
            // The number shows the full 55, but the log counts only the 30 that was lost.
            Assert.Contains("lost 30.0 HP", log);

            // Once the 55 has run out, a further hit on the dead player shows no number and logs
            // nothing.
            Engine.Frame(2.5f);
            log = LoggedInSandbox(() => Hit(players[1], players[0], 10f));
            Engine.Frame(0.02f);
            Assert.Empty(Numbers(health: false));
            Assert.Equal("", log);
        }

        [Fact]
        public void NumbersStayHiddenWhenTheirSettingsAreOff()
        {
            var players = Match(0, 1);
            // Both settings are set back to on in finally, so a failed assert can't leave the
            // numbers hidden for the tests that follow.
            PririTec.ShowDamageNumbers.Value = PririTec.ShowHealthNumbers.Value = false;
            try
            {
                Hit(players[1], players[0], 20f);
                Engine.Frame(0.02f);
                Assert.Empty(Texts("Numbers"));
            }
            finally { PririTec.ShowDamageNumbers.Value = PririTec.ShowHealthNumbers.Value = true; }
        }
    }
}
