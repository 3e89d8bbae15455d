using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PririTec
{
    public enum Corner
    {
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight,
    }

    public enum Language
    {
        EN,
        FR,
    }

    //The HUD: one overlay canvas with the overhead numbers, the corner panel and the stats sheet.
    //Fixed positions, in pixels from each panel's top-left corner.
    public class StatsHud : MonoBehaviour
    {
        private const float RowHeight = 26f, IconSize = 22f, LabelX = 30f, LabelWidth = 200f;
        private const float ValueX = 260f, ColumnWidth = 80f, Margin = 20f;

        private static readonly List<Stat> CornerRows = Stats.All.FindAll(s => s.InCorner);

        private Overhead _overhead;
        private RectTransform _corner, _sheet;
        private List<TextMeshProUGUI> _cornerLabels, _sheetLabels;
        private TextMeshProUGUI[] _cornerValues;
        /// <summary>
        /// One column of the sheet per player, made when first needed: its header (the player's
        /// number) and a value per row of Stats.All.
        /// </summary>
        private readonly List<TextMeshProUGUI> _headers = new List<TextMeshProUGUI>();
        private readonly List<TextMeshProUGUI[]> _columns = new List<TextMeshProUGUI[]>();

        /// <summary>
        /// The player this machine controls, or null outside a game.
        /// </summary>
        internal static Player LocalPlayer() =>
            PlayerManager.instance == null ? null
                : PlayerManager.instance.players.Find(p => p != null && p.data.view.IsMine);

        private void Awake()
        {
            var canvas = Child(transform, "Canvas");
            canvas.gameObject.AddComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;

            // Full screen, so that Overhead maps screen points across the whole canvas.
            var numbers = Child(canvas, "Numbers");
            numbers.anchorMin = Vector2.zero;
            numbers.anchorMax = Vector2.one;
            numbers.sizeDelta = Vector2.zero;
            _overhead = numbers.gameObject.AddComponent<Overhead>();

            _corner = Child(canvas, "Corner");
            _cornerLabels = Rows(_corner, CornerRows, 0f);
            _cornerValues = Values(_corner, CornerRows, ValueX, 0f);

            // Labels left of the screen's centre, values right of it, the players' numbers above the first row.
            _sheet = Child(canvas, "Sheet");
            _sheet.localPosition = new Vector3(-ValueX, Stats.All.Count * RowHeight / 2f, 0f);
            _sheetLabels = Rows(_sheet, Stats.All, -RowHeight);
            _sheet.gameObject.SetActive(false);
        }

        private void Update()
        {
            var me = LocalPlayer();
            _sheet.gameObject.SetActive(me != null && Input.GetKey(PririTec.SheetKey.Value));
            _corner.gameObject.SetActive(me != null && PririTec.ShowCorner.Value);

            if (_sheet.gameObject.activeSelf)
            {
                SetLabels(_sheetLabels, Stats.All);
                var players = PlayerManager.instance.players;
                for (int c = 0; c < players.Count; c++)
                {
                    if (c == _columns.Count)
                    {
                        var column = Child(_sheet, "Column");
                        column.localPosition = new Vector3(ValueX + c * ColumnWidth, 0f, 0f);
                        _headers.Add(Text(column, 0f, -RowHeight / 2f, Color.white));
                        _columns.Add(Values(column, Stats.All, 0f, -RowHeight));
                    }
                    _headers[c].text = (players[c].playerID + 1).ToString();
                    for (int i = 0; i < Stats.All.Count; i++)
                        _columns[c][i].text = Stats.All[i].Value(players[c]);
                }
                // Columns of players who have left stay hidden.
                for (int c = 0; c < _columns.Count; c++)
                    _headers[c].transform.parent.gameObject.SetActive(c < players.Count);
            }

            if (_corner.gameObject.activeSelf)
            {
                SetLabels(_cornerLabels, CornerRows);
                for (int i = 0; i < CornerRows.Count; i++)
                    _cornerValues[i].text = CornerRows[i].Value(me);
                PlaceCorner();
            }
        }

        private void PlaceCorner()
        {
            var corner = PririTec.CornerPosition.Value;
            float scale = PririTec.CornerScale.Value;
            float width = (ValueX + ColumnWidth / 2f) * scale, height = CornerRows.Count * RowHeight * scale;
            bool left = corner == Corner.TopLeft || corner == Corner.BottomLeft;
            bool top = corner == Corner.TopLeft || corner == Corner.TopRight;
            _corner.localScale = Vector3.one * scale;
            _corner.localPosition = new Vector3(
                left ? Margin - Screen.width / 2f : Screen.width / 2f - Margin - width,
                top ? Screen.height / 2f - Margin : height + Margin - Screen.height / 2f, 0f);
        }

        /// <summary>
        /// Read on every draw, so a language change shows on the next one.
        /// </summary>
        private static void SetLabels(List<TextMeshProUGUI> labels, List<Stat> stats)
        {
            for (int i = 0; i < stats.Count; i++) labels[i].text = stats[i].Label;
        }

        //the icon and label of each row, top down from `top`. A row whose icon is missing has none.
        private List<TextMeshProUGUI> Rows(RectTransform panel, List<Stat> stats, float top)
        {
            var labels = new List<TextMeshProUGUI>();
            for (int i = 0; i < stats.Count; i++)
            {
                float y = top - (i + 0.5f) * RowHeight;
                var icon = Child(panel, "Icon").gameObject.AddComponent<Image>();
                icon.sprite = Icons.Get(stats[i].Icon);
                icon.raycastTarget = false;
                icon.rectTransform.sizeDelta = new Vector2(IconSize, IconSize);
                icon.rectTransform.localPosition = new Vector3(IconSize / 2f, y, 0f);
                icon.gameObject.SetActive(icon.sprite != null);

                var label = Text(panel, LabelX + LabelWidth / 2f, y, stats[i].Color);
                label.alignment = TextAlignmentOptions.Left;
                labels.Add(label);
            }
            return labels;
        }

        //a value per row at x, top down from `top`.
        private TextMeshProUGUI[] Values(RectTransform panel, List<Stat> stats, float x, float top)
        {
            var texts = new TextMeshProUGUI[stats.Count];
            for (int i = 0; i < stats.Count; i++)
                texts[i] = Text(panel, x, top - (i + 0.5f) * RowHeight, stats[i].Color);
            return texts;
        }

        private TextMeshProUGUI Text(RectTransform panel, float x, float y, Color color)
        {
            var text = _overhead.MakeText(18f);
            text.transform.SetParent(panel, false);
            text.rectTransform.localPosition = new Vector3(x, y, 0f);
            text.color = color;
            return text;
        }

        private static RectTransform Child(Transform parent, string name)
        {
            var rect = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
            rect.SetParent(parent, false);
            return rect;
        }
    }
}
