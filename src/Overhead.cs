using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace PririTec
{
    //Two kinds of number, over the players: each one's HP above the health bar, and red damage
    //numbers that jump off a player when a hit lands.
    public class Overhead : MonoBehaviour
    {
        /// <summary>
        /// Optional. When it is null the texts keep TextMeshPro's default font.
        /// </summary>
        public TMP_FontAsset Font;

        /// <summary>
        /// HP labels are keyed by playerID, made once, and only hidden, never destroyed.
        /// </summary>
        private readonly Dictionary<int, TextMeshProUGUI> _hpLabels = new Dictionary<int, TextMeshProUGUI>();
        private readonly Dictionary<int, float> _nextSide = new Dictionary<int, float>();
        private readonly List<Popup> _popups = new List<Popup>();
        /// <summary>
        /// Expired popup texts are kept here for reuse by Add. Only damage texts ever go in.
        /// </summary>
        private readonly Stack<TextMeshProUGUI> _pool = new Stack<TextMeshProUGUI>();

        private static readonly Color DamageRed = new Color(0.72f, 0.15f, 0.16f);
        private static readonly Color32 DamageOutline = new Color32(0x23, 0x06, 0x06, 0xFF);
        private static readonly Color HpTop = new Color(0.85f, 1f, 0.8f);
        private static readonly Color HpBottom = new Color(0.20f, 0.90f, 0.30f);
        private static readonly Color32 HpOutline = new Color32(0x06, 0x2D, 0x0C, 0xFF);

        /// <summary>
        /// Hit is static, so it goes through the instance that ran Awake last.
        /// </summary>
        private static Overhead _instance;

        private const float PopupLife = 1.0f;
        private const float FadeFrom = 0.5f;
        /// <summary>
        /// Checked against LastHit, so a steady stream of hits under 0.2 s apart keeps adding to
        /// one number.
        /// </summary>
        private const float MergeWindow = 0.20f;  //hits this close to the last one on the same guy
        /// <summary>
        /// Pixels per second upward at launch, and downward pull in pixels per second squared, both
        /// at a 1080-pixel-high screen.
        /// </summary>
        private const float LaunchUp = 260f;
        private const float Gravity = 620f;
        private const float SideMin = 60f, SideMax = 120f;

        private void Awake()
        {
            _instance = this;
            _rect = (RectTransform)transform;
        }

        /// <summary>
        /// Falls back to Camera.main when the game's camera is not there yet.
        /// </summary>
        private static Camera Cam => MainCam.instance != null ? MainCam.instance.cam : Camera.main;

        /// <summary>
        /// Shared buffer for GetWorldCorners, to avoid an allocation every frame. It is only used
        /// from the main thread.
        /// </summary>
        private static readonly Vector3[] Corners = new Vector3[4];

        //the middle of the top edge of the player's health bar, or a little above the player when
        //there is no bar.
        private static Vector3 Head(Player p)
        {
            var bar = p.GetComponentInChildren<HealthBar>();
            if (bar != null && bar.hp != null)
            {
                bar.hp.rectTransform.GetWorldCorners(Corners);
                // Corners come as bottom-left, top-left, top-right, bottom-right, so [1] and [2]
                // form the top edge.
                return (Corners[1] + Corners[2]) * 0.5f;
            }
            // Scaled by the player's height, so the fallback point stays above a grown or shrunk
            // player.
            return p.transform.position + Vector3.up * 1.5f * p.transform.localScale.y;
        }

        //entry point of the damage numbers. Shown when you are the one hit, or when the one hit is
        //on another team.
        internal static void Hit(Player victim, float amount)
        {
            // Below half a point the rounded number would read 0.
            if (_instance == null || !PririTec.ShowDamageNumbers.Value
                || victim == null || amount < 0.5f) return;
            var me = StatsHud.LocalPlayer();
            if (me == null) return;
            // Hits on your teammates are never shown.
            if (victim == me || victim.teamID != me.teamID)
                _instance.Add(victim, amount);
        }

        //the second one inside MergeWindow rolls into the number already flying, instead of
        //landing on top of it.
        private void Add(Player victim, float amount)
        {
            float now = Time.unscaledTime;
            // Born stays unchanged, so a merged popup still expires one second after its first
            // hit. For example, 20 and then 15 taken 0.1 s apart shows a single 35.
            foreach (var p in _popups)
                if (p.Victim == victim.playerID && now - p.LastHit < MergeWindow)
                {
                    p.Amount += amount;
                    p.LastHit = now;
                    Show(p, victim);
                    return;
                }

            // The first hit finds 0, so it goes to -1 (left). After that the sides alternate +1,
            // -1.
            _nextSide.TryGetValue(victim.playerID, out float side);
            side = side >= 0f ? -1f : 1f;  //consecutive hits alternate sides
            _nextSide[victim.playerID] = side;

            var text = _pool.Count > 0 ? _pool.Pop() : MakeText(30f);
            // Restyled on every use because the text may come back from the pool.
            StyleDamage(text);
            text.gameObject.SetActive(true);

            var popup = new Popup
            {
                Text = text,
                Anchor = Head(victim),
                Born = now,
                LastHit = now,
                Amount = amount,
                Side = side * Random.Range(SideMin, SideMax),
                Victim = victim.playerID,
            };
            _popups.Add(popup);
            Show(popup, victim);
        }

        private static void Show(Popup popup, Player victim)
        {
            popup.Text.text = Mathf.RoundToInt(popup.Amount).ToString();
            //bigger the heavier the blow, but capped so a full-health wipe can't fill the screen.
            float t = Mathf.Clamp01(popup.Amount / Mathf.Max(1f, victim.data.maxHealth));
            popup.Text.fontSize = Mathf.Lerp(26f, 44f, t);
        }

        /// <summary>
        /// LateUpdate runs after the game has moved the players, so labels use this frame's
        /// positions.
        /// </summary>
        private void LateUpdate()
        {
            var cam = Cam;
            bool inGame = cam != null && StatsHud.LocalPlayer() != null;
            // Kept apart so that a failure in the HP labels still lets the popups move and expire.
            try { UpdateHealthLabels(cam, inGame); }
            catch (Exception e) { PririTec.Log.LogWarning("HP numbers: " + e.Message); }
            UpdatePopups(cam, inGame);
        }

        private void UpdateHealthLabels(Camera cam, bool inGame)
        {
            // Any label not placed this frame is hidden below.
            var used = new HashSet<int>();
            if (inGame && PririTec.ShowHealthNumbers.Value)
            {
                foreach (var player in PlayerManager.instance.players)
                {
                    if (player == null || player.data == null || player.data.dead
                        || !player.gameObject.activeInHierarchy) continue;
                    var bar = player.GetComponentInChildren<HealthBar>();
                    if (bar == null || !bar.gameObject.activeInHierarchy) continue;

                    if (!_hpLabels.TryGetValue(player.playerID, out var text) || text == null)
                    {
                        _hpLabels[player.playerID] = text = MakeText(19f);
                        StyleHealth(text);
                    }

                    text.gameObject.SetActive(true);
                    // Rounds up, so a living player on 0.3 HP shows 1, not 0. Negative health
                    // shows 0.
                    text.text = Mathf.CeilToInt(Mathf.Max(0f, player.data.health)).ToString();
                    // Raised by 1.4% of the screen height, which is about 15 px at 1080.
                    Place(text, cam.WorldToScreenPoint(Head(player))
                               + new Vector3(0f, Screen.height * 0.014f, 0f));
                    used.Add(player.playerID);
                }
            }

            foreach (var kv in _hpLabels)
                if (kv.Value != null && !used.Contains(kv.Key)) kv.Value.gameObject.SetActive(false);
        }

        private void UpdatePopups(Camera cam, bool inGame)
        {
            float now = Time.unscaledTime;
            // All offsets are written for a 1080-pixel-high screen and scaled from there.
            float scale = Screen.height / 1080f;
            // Iterates backwards because entries are removed while looping.
            for (int i = _popups.Count - 1; i >= 0; i--)
            {
                var p = _popups[i];
                float age = now - p.Born;
                // Leaving the game sends every live popup back to the pool.
                if (!inGame || age > PopupLife)
                {
                    p.Text.gameObject.SetActive(false);
                    _pool.Push(p.Text);
                    _popups.RemoveAt(i);
                    continue;
                }

                //up and out and a little back down: a jump and a curve, not a slow straight rise.
                var offset = new Vector3(p.Side * age, 30f + LaunchUp * age - Gravity * 0.5f * age * age, 0f) * scale;
                Place(p.Text, cam.WorldToScreenPoint(p.Anchor) + offset);

                //fully visible for the first half of its life, then fades out over the second half.
                float a = age < FadeFrom ? 1f : 1f - (age - FadeFrom) / (PopupLife - FadeFrom);
                p.Text.color = new Color(DamageRed.r, DamageRed.g, DamageRed.b, a);
                //a hit that is still being added to pops for a tenth of a second, so the number
                //visibly ticks up instead of being replaced.
                float bump = now - p.LastHit;
                // Scale is 1.3 at the moment of a hit, 1.15 at 0.06 s, and back to 1 from 0.12 s.
                p.Text.transform.localScale = Vector3.one * (1f + 0.3f * Mathf.Clamp01(1f - bump / 0.12f));
            }
        }

        private RectTransform _rect;

        private void Place(TextMeshProUGUI text, Vector3 screen)
        {
            // A null camera is Unity's convention for a Screen Space Overlay canvas. If the point
            // cannot be mapped, the text keeps its last position.
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(_rect, screen, null, out var local))
                text.rectTransform.localPosition = local;
        }

        internal TextMeshProUGUI MakeText(float size)
        {
            var go = new GameObject("Number", typeof(RectTransform));
            go.transform.SetParent(transform, false);
            var t = go.AddComponent<TextMeshProUGUI>();
            if (Font != null) t.font = Font;
            t.fontSize = size;
            t.fontStyle = FontStyles.Bold;
            t.alignment = TextAlignmentOptions.Center;
            t.enableWordWrapping = false;
            // The numbers never catch clicks meant for UI underneath them.
            t.raycastTarget = false;
            // A wide box with no wrapping, so long numbers stay on one centred line.
            t.rectTransform.sizeDelta = new Vector2(200f, 50f);
            return t;
        }

        private static void StyleHealth(TextMeshProUGUI text)
        {
            // TextMeshPro multiplies the gradient by this colour, so white leaves the gradient
            // unchanged.
            text.color = Color.white;
            text.enableVertexGradient = true;
            text.colorGradient = new VertexGradient(HpTop, HpTop, HpBottom, HpBottom);
            text.outlineWidth = 0.25f;
            text.outlineColor = HpOutline;
        }

        private static void StyleDamage(TextMeshProUGUI text)
        {
            // Turned off in case the text last carried a gradient. The red alpha is set again
            // every frame in UpdatePopups.
            text.enableVertexGradient = false;
            text.color = DamageRed;
            text.outlineWidth = 0.20f;
            text.outlineColor = DamageOutline;
        }

        private class Popup
        {
            public TextMeshProUGUI Text;
            public Vector3 Anchor;
            /// <summary>
            /// Born fixes the lifetime. LastHit moves with every merge. Side is the signed
            /// horizontal speed.
            /// </summary>
            public float Born, LastHit, Amount, Side;
            public int Victim;
        }
    }
}
