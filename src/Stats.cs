using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace PririTec
{
    //One row of the sheet. `Read` is a getter, not a value, so the numbers are always the player's
    //living ones at the moment the sheet is shown, never a snapshot from the start of the round.
    internal class Stat
    {
        public string En;                     //English label
        public string Fr;                     //French label
        public Color Color;                   //label + value tint, per category
        public Func<Player, float> Read;
        public float Base;                    //the value of a bare player; the value turns green/red when it differs
        public string Format;
        public string Unit = "";              //appended as-is, after the number
        public int Better = 1;                //1: higher is better, -1: lower is better, 0: neutral
        public bool InCorner;                 //goes in the small panel as well as the sheet
        public string Icon;                   //name of a PNG in Icons/, drawn next to the label

        /// <summary>
        /// Read on every draw, so a language change shows on the next draw.
        /// </summary>
        public string Label =>
            PririTec.Lang.Value == Language.FR ? Fr : En;

        public string Value(Player player)
        {
            float v = Read(player);
            string text = v.ToString(Format) + Unit;
            // The sign flips for lower-is-better rows. A reload of 1.5 s against 2 s gives (1.5 -
            // 2) * -1 = 0.5, which shows green.
            float better = (v - Base) * Better;
            // Within 0.005 of Base counts as unchanged, so float noise such as 99.999 is not
            // tinted.
            if (Better == 0 || Mathf.Abs(v - Base) < 0.005f) return text;
            return (better > 0f ? "<color=#7CF08A>" : "<color=#FF7A7A>") + text + "</color>";
        }
    }

    //Every row of the sheet, grouped by category.
    internal static class Stats
    {
        //the vanilla machine gun bullet, the one every multiplier in Gun is relative to.
        public const float BaseBulletDamage = 55f;
        public const float BaseReload = 2f;
        public const float BaseDps = 56.89655f;  //3 round mag at 0.3s a shot, 2s reload: 3*55 / (3*0.3 + 2)

        /// <summary>
        /// The colours must be assigned before All is built. Otherwise every row would capture
        /// default (clear) colours.
        /// </summary>
        static Stats()
        {
            Health = new Color(1f, .42f, .45f);
            Attack = new Color(1f, .66f, .3f);
            Bullet = new Color(1f, .88f, .4f);
            Defense = new Color(.45f, .8f, 1f);
            Move = new Color(.65f, .95f, .65f);

            //Icon names point at PNGs shipped in the mod's Icons/ folder.
            All = new List<Stat>
            {
                new Stat{En="Max HP",            Fr="PV max",             Color=Health, Read=p=>p.data.maxHealth,                Base=100,        Format="0",   InCorner=true, Icon="hp"},
                new Stat{En="Regen",             Fr="Régén.",             Color=Health, Read=p=>p.data.healthHandler.regeneration,Base=0,        Format="0.#",  Unit="/s", Icon="regen"},
                new Stat{En="Lifesteal",         Fr="Vol de vie",         Color=Health, Read=p=>p.data.stats.lifeSteal*100f,      Base=0,        Format="0",    Unit="%",  Icon="lifesteal"},
                new Stat{En="Revives",           Fr="Résurrections",      Color=Health, Read=p=>p.data.stats.respawns,            Base=0,        Format="0",    Icon="revives"},

                new Stat{En="Damage",            Fr="Dégâts",             Color=Attack, Read=Damage,                              Base=BaseBulletDamage,  Format="0",     InCorner=true, Icon="damage"},
                new Stat{En="DPS",               Fr="DPS",                Color=Attack, Read=Dps,                                 Base=BaseDps,           Format="0",     InCorner=true, Icon="dps"},
                new Stat{En="Fire rate",         Fr="Cadence",            Color=Attack, Read=FireRate,                            Base=2f/0.6f,  Format="0.0",   Unit="/s", InCorner=true, Icon="firerate"},
                new Stat{En="Ammo",              Fr="Munitions",          Color=Attack, Read=p=>MaxAmmo(p),                       Base=3,         Format="0",     InCorner=true, Icon="ammo"},
                new Stat{En="Reload",            Fr="Recharge",           Color=Attack, Read=Reload,                              Base=BaseReload,       Format="0.0#", Unit="s", Better=-1, InCorner=true, Icon="reload"},

                new Stat{En="Bullets/shot",      Fr="Balles/tir",         Color=Bullet, Read=p=>Mathf.Max(1,Gun(p).numberOfProjectiles), Base=1,    Format="0",   Icon="bullets"},
                new Stat{En="Bursts",            Fr="Rafales",            Color=Bullet, Read=p=>Mathf.Max(1,Gun(p).bursts),       Base=1,        Format="0",    Icon="bursts"},
                new Stat{En="Bounces",           Fr="Rebonds",            Color=Bullet, Read=p=>Gun(p).reflects,                  Base=0,        Format="0",    Icon="bounces"},
                new Stat{En="Bullet speed",      Fr="Vit. balles",        Color=Bullet, Read=p=>Gun(p).projectileSpeed*100f,      Base=100,      Format="0",    Unit="%",  Icon="bulletspeed"},
                new Stat{En="Knockback",         Fr="Recul",              Color=Bullet, Read=p=>Gun(p).knockback*100f,            Base=100,      Format="0",    Unit="%",  Icon="knockback"},

                new Stat{En="Block CD",          Fr="Recharge blocage",   Color=Defense, Read=p=>p.data.block.Cooldown(),         Base=4,        Format="0.0#", Unit="s", Better=-1, InCorner=true, Icon="block"},
                new Stat{En="Blocks",            Fr="Blocages",           Color=Defense, Read=p=>1+p.data.block.additionalBlocks,Base=1,        Format="0",    Icon="blocks"},
                new Stat{En="Damage over",       Fr="Dégâts étalés",      Color=Defense, Read=p=>p.data.stats.secondsToTakeDamageOver, Base=0,  Format="0.#",  Unit="s", Icon="dot"},

                new Stat{En="Move speed",        Fr="Vitesse",            Color=Move,   Read=p=>p.data.stats.movementSpeed*100f,  Base=100,      Format="0",    Unit="%",  InCorner=true, Icon="speed"},
                new Stat{En="Jumps",             Fr="Sauts",              Color=Move,   Read=p=>p.data.jumps,                     Base=1,        Format="0",    Icon="jumps"},
                new Stat{En="Size",              Fr="Taille",             Color=Move,   Read=p=>p.data.stats.sizeMultiplier*100f, Base=100,      Format="0",    Unit="%",  Better=0, Icon="size"},
            };
        }

        private static readonly Color Health, Attack, Bullet, Defense, Move;

        public static readonly List<Stat> All;

        /// <summary>
        /// Every gun row goes through this, so each needs data.weaponHandler.gun to be set.
        /// </summary>
        private static Gun Gun(Player p) => p.data.weaponHandler.gun;

        /// <summary>
        /// May be null. Reload and MaxAmmo then fall back to 2 s and 3 rounds, the bare values.
        /// </summary>
        private static GunAmmo Ammo(Player p) =>
            Gun(p).GetComponentInChildren<GunAmmo>();

        /// <summary>
        /// Example: a gun damage of 1.5 with a multiplier of 1 gives 82.5.
        /// </summary>
        private static float Damage(Player p) =>
            BaseBulletDamage * Gun(p).damage * Gun(p).bulletDamageMultiplier;

        /// <summary>
        /// The 0.01 floor guards against a zero multiplier. Example: 0.3 / 2 = 0.15 s between
        /// shots.
        /// </summary>
        private static float Cooldown(Player p) =>
            Gun(p).attackSpeed / Mathf.Max(0.01f, Gun(p).attackSpeedMultiplier);

        /// <summary>
        /// A 0.3 s cooldown gives 3.33 shots/s, which is the 2f/0.6f base of the Fire rate row. The
        /// floor caps the rate at 100/s.
        /// </summary>
        private static float FireRate(Player p) => 1f / Mathf.Max(0.01f, Cooldown(p));

        private static float Reload(Player p)
        {
            GunAmmo a = Ammo(p);
            // Example: (2 + 0.5) * 0.8 = 2 s, the same as BaseReload.
            return a == null ? BaseReload : (a.reloadTime + a.reloadTimeAdd) * a.reloadTimeMultiplier;
        }

        //DPS over one full magazine, reload included: the honest steady state number, and it
        //moves with every damage / fire rate / reload / ammo / projectile change at once.
        private static float Dps(Player p)
        {
            Gun g = Gun(p);
            // Damage per trigger pull. Projectiles and bursts count as at least 1.
            float dmg = Damage(p) * Mathf.Max(1, g.numberOfProjectiles) * Mathf.Max(1, g.bursts);
            int mag = Mathf.Max(1, MaxAmmo(p));
            // A bare gun gives 3 * 0.3 + 2 = 2.9 s, and 3 * 55 / 2.9 = 56.9, which is BaseDps. The
            // 0.05 floor prevents dividing by zero.
            float cycle = Mathf.Max(.05f, mag * Cooldown(p) + Reload(p));
            // Clamped so that negative damage multipliers never show a negative DPS.
            return Mathf.Max(0f, mag * dmg / cycle);
        }

        //a revolver card from another mod reports its own mag size. Looked up by name so this
        //mod does not need that assembly: when it is absent, maxAmmo is the whole story.
        private static MethodInfo _revolverMaxAmmo;
        /// <summary>
        /// The lookup runs once per session. Both fields are static.
        /// </summary>
        private static bool _revolverLooked;

        private static int MaxAmmo(Player p)
        {
            GunAmmo ammo = Ammo(p);
            // 3 is also the Base of the Ammo row.
            if (ammo == null) return 3;
            if (!_revolverLooked)
            {
                _revolverLooked = true;
                // With an assembly-qualified name this returns null, without throwing, when that
                // assembly is not loaded.
                Type t = Type.GetType("TeltelinChaos.Cards.Revolver, TeltelinChaos");
                _revolverMaxAmmo = t?.GetMethod("MaxAmmo", BindingFlags.Public | BindingFlags.Static);
            }
            if (_revolverMaxAmmo != null)
            {
                // Any failure, including a return value that is not an int, drops the method for
                // good, and maxAmmo is used from then on.
                try { return (int)_revolverMaxAmmo.Invoke(null, new object[] { ammo }); }
                catch (Exception) { _revolverMaxAmmo = null; }
            }
            return ammo.maxAmmo;
        }
    }
}
