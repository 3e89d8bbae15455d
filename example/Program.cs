using System;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    //The start: does only the host's part, what BepInEx and the game would do, on the stand-ins of
    //stubs/, and plays a match from the commands on standard input (see README.md).
    internal static class Program
    {
        private static void Main()
        {
            // As BepInEx does: the plug-in is a component on an object of the loader's.
            new GameObject("BepInEx_Manager").AddComponent<PririTec.PririTec>();
            // As the game does: its camera and player manager.
            new GameObject("Main Camera", typeof(Camera), typeof(MainCam));
            var manager = new GameObject("PlayerManager").AddComponent<PlayerManager>();

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0) continue;
                switch (words[0])
                {
                    case "join":
                        // The first to join is this machine's player.
                        manager.Spawn(int.Parse(words[1]), manager.players.Count == 0);
                        break;
                    case "sandbox":
                        new GameObject("GM_Test").AddComponent<GM_Test>();
                        break;
                    case "set":
                        Set(manager.players[int.Parse(words[1])], words[2], words[3]);
                        break;
                    case "hit":
                        var attacker = words[2] == "-" ? null : manager.players[int.Parse(words[2])];
                        manager.players[int.Parse(words[1])].data.healthHandler.DoDamage(
                            new Vector2(0f, Number(words[3])), attacker?.data.weaponHandler.gun.gameObject, attacker);
                        break;
                    case "hold":
                        Input.Held.Add(Enum.Parse<KeyCode>(words[1], true));
                        break;
                    case "release":
                        Input.Held.Remove(Enum.Parse<KeyCode>(words[1], true));
                        break;
                    case "wait":
                        for (int i = 0; i < Math.Round(Number(words[1]) * 60f); i++) Engine.Frame(1f / 60f);
                        break;
                    case "show":
                        Show();
                        break;
                    default:
                        Console.WriteLine("unknown command: " + line);
                        break;
                }
            }
        }

        private static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

        //as a card would: the first of the player's parts with a public field of that name.
        private static void Set(Player player, string field, string value)
        {
            var gun = player.data.weaponHandler.gun;
            var data = player.data;
            foreach (object part in new object[] { data, data.stats, data.block, data.healthHandler, gun, gun.GetComponent<GunAmmo>() })
            {
                var info = part.GetType().GetField(field);
                if (info == null) continue;
                info.SetValue(part, Convert.ChangeType(value, info.FieldType, CultureInfo.InvariantCulture));
                return;
            }
            Console.WriteLine("no field " + field);
        }

        //every active text and icon under the HUD, in tree order, at its place on the screen.
        private static void Show()
        {
            Console.WriteLine("--");
            foreach (var graphic in GameObject.Find("PririTec HUD").GetComponentsInChildren<Graphic>())
            {
                var at = graphic.transform.position;
                var what = graphic is TextMeshProUGUI text ? "text " + text.text
                    : graphic is Image image ? "icon " + image.sprite.rect.width + "x" + image.sprite.rect.height : "";
                Console.WriteLine($"{at.x,5:0} {at.y,5:0}  {what}");
            }
        }
    }
}
