// Stand-in for the game's own classes that PririTec reads, and for its networking view
// (Photon.Pun.PhotonView). A new player's fields hold a bare player's values.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Photon.Pun;
using UnityEngine;
using UnityEngine.UI;

namespace Photon.Pun
{
    public class PhotonView : MonoBehaviour
    {
        /// <summary>
        /// Here anyone can set IsMine; in PUN it has no public setter and follows who owns the
        /// view.
        /// </summary>
        public bool IsMine { get; set; }
    }
}

public class Player : MonoBehaviour
{
    public int playerID, teamID;
    public CharacterData data;
}

public class CharacterData : MonoBehaviour
{
    public float health = 100f, maxHealth = 100f;
    public bool dead;
    public int jumps = 1;
    public Player player;
    public HealthHandler healthHandler;
    public CharacterStatModifiers stats;
    public Block block;
    public WeaponHandler weaponHandler;
    public PhotonView view;
}

public class HealthHandler : MonoBehaviour
{
    public float regeneration;

    //A blow takes its size off the health; at 0 or below the player is dead. Not inlined, so a
    //patch on it always runs.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DoDamage(Vector2 damage, GameObject damagingWeapon = null, Player damagingPlayer = null)
    {
        var data = GetComponent<CharacterData>();
        data.health -= damage.magnitude;
        if (data.health <= 0f) data.dead = true;
    }
}

public class CharacterStatModifiers : MonoBehaviour
{
    public float lifeSteal, secondsToTakeDamageOver, movementSpeed = 1f, sizeMultiplier = 1f;
    public int respawns;
}

public class Block : MonoBehaviour
{
    public float cooldown = 4f;
    public int additionalBlocks;

    public float Cooldown() => cooldown;
}

public class WeaponHandler : MonoBehaviour
{
    public Gun gun;
}

public class Gun : MonoBehaviour
{
    public float damage = 1f, bulletDamageMultiplier = 1f, attackSpeed = 0.3f, attackSpeedMultiplier = 1f;
    public float projectileSpeed = 1f, knockback = 1f;
    public int numberOfProjectiles = 1, bursts, reflects;
}

public class GunAmmo : MonoBehaviour
{
    public int maxAmmo = 3;
    public float reloadTime = 2f, reloadTimeAdd, reloadTimeMultiplier = 1f;
}

public class HealthBar : MonoBehaviour
{
    public Image hp;
}

public class MainCam : MonoBehaviour
{
    public static MainCam instance;
    public Camera cam;

    private void Awake()
    {
        instance = this;
        cam = GetComponent<Camera>();
    }
}

public class GM_Test : MonoBehaviour
{
    public static GM_Test instance;

    private void Awake() => instance = this;
}

public class PlayerManager : MonoBehaviour
{
    public static PlayerManager instance;
    public List<Player> players = new List<Player>();

    private void Awake() => instance = this;

    //Stand-in only: spawns a bare player as the game does, next in playerID, and lists it.
    public Player Spawn(int teamID, bool isMine)
    {
        var root = new GameObject("Player", typeof(Player), typeof(CharacterData), typeof(HealthHandler),
            typeof(CharacterStatModifiers), typeof(Block), typeof(WeaponHandler), typeof(PhotonView));
        var player = root.GetComponent<Player>();
        player.playerID = players.Count;
        player.teamID = teamID;
        root.transform.localPosition = new Vector3(player.playerID * 4f - 4f, 0f, 0f);

        var data = player.data = root.GetComponent<CharacterData>();
        data.player = player;
        data.healthHandler = root.GetComponent<HealthHandler>();
        data.stats = root.GetComponent<CharacterStatModifiers>();
        data.block = root.GetComponent<Block>();
        data.weaponHandler = root.GetComponent<WeaponHandler>();
        data.view = root.GetComponent<PhotonView>();
        data.view.IsMine = isMine;

        // The health bar floats over the player; its hp image is the filled part.
        var bar = new GameObject("Health Bar", typeof(RectTransform), typeof(HealthBar));
        bar.transform.SetParent(root.transform, false);
        bar.transform.localPosition = new Vector3(0f, 1.2f, 0f);
        var hp = new GameObject("Health", typeof(RectTransform), typeof(Image));
        hp.transform.SetParent(bar.transform, false);
        ((RectTransform)hp.transform).sizeDelta = new Vector2(1.6f, 0.2f);
        bar.GetComponent<HealthBar>().hp = hp.GetComponent<Image>();

        var gun = new GameObject("Gun", typeof(Gun), typeof(GunAmmo));
        gun.transform.SetParent(root.transform, false);
        data.weaponHandler.gun = gun.GetComponent<Gun>();

        players.Add(player);
        return player;
    }
}
