// Stand-in for the game's own classes that the mod calls, patches or inherits: plain fields and the one small
// effect of each method. The player, camera, input, weapons and levels are played by the host's part.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MonoSingleton<T> : MonoBehaviour where T : Component
{
    private static T instance;

    public static T Instance
    {
        get
        {
            if (!instance)
                instance = Resources.FindObjectsOfTypeAll<T>().FirstOrDefault();
            return instance;
        }
    }
}

internal static class GameStart
{
    [ModuleInitializer]
    internal static void Init() => SceneManager.sceneLoaded += SceneHelper.OnSceneLoaded;
}

public static class SceneHelper
{
    public static string CurrentScene;
    public static string PendingScene;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
    }

    public static void LoadScene(string sceneName, bool noBlocker = false)
    {
        PendingScene = sceneName;
        CurrentScene = sceneName;
        try
        {
            SceneManager.LoadScene(sceneName);
        }
        finally
        {
            PendingScene = null;
        }
    }
}

public class PrefsManager : MonoSingleton<PrefsManager>
{
    private static readonly Dictionary<string, int> ints = new Dictionary<string, int>();

    public int GetInt(string key, int fallback = 0) => ints.TryGetValue(key, out int v) ? v : fallback;

    public void SetInt(string key, int value) => ints[key] = value;
}

[Serializable]
public class RankData
{
}

[Serializable]
public class CyberRankData
{
}

[Serializable]
public class RankScoreData
{
}

[Serializable]
public class GameProgressData
{
}

[Serializable]
public class GameProgressMoneyAndGear
{
    public int money;
}

public class RestrictedSerializationBinder : SerializationBinder
{
    public List<Type> AllowedTypes { get; } = new List<Type>();

    public override Type BindToType(string assemblyName, string typeName)
    {
        Type type = AllowedTypes.FirstOrDefault(t => t.FullName == typeName);
        if (type == null)
            throw new SerializationException("Type " + typeName + " is not allowed");
        return type;
    }
}

public static class GameProgressSaver
{
    /// <summary>
    /// The folder that holds the slot folders; the host's part sets it.
    /// </summary>
    public static string BaseFolder = Path.Combine(Path.GetTempPath(), "saves");
    public static int currentSlot;

    public static string SavePath => Path.Combine(BaseFolder, "Slot" + (currentSlot + 1));

    public static string generalProgressPath => Path.Combine(SavePath, "generalprogress.bepis");

    public static void PrepareFs() => Directory.CreateDirectory(SavePath);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static object ReadFile(string path)
    {
        if (!File.Exists(path))
            return null;
        using FileStream stream = new FileStream(path, FileMode.Open);
        RestrictedSerializationBinder binder = new RestrictedSerializationBinder();
        binder.AllowedTypes.AddRange(new[] { typeof(RankData), typeof(CyberRankData), typeof(RankScoreData), typeof(GameProgressData), typeof(GameProgressMoneyAndGear) });
        return new BinaryFormatter { Binder = binder }.Deserialize(stream);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void WriteFile(string path, object data)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        using FileStream stream = new FileStream(path, FileMode.Create);
        new BinaryFormatter().Serialize(stream, data);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void SetSlot(int slot)
    {
        currentSlot = slot;
        MonoSingleton<PrefsManager>.Instance?.SetInt("selectedSaveSlot", slot);
    }

    public static SaveSlotMenu.SlotData GetDirectorySlotData(string path) => new SaveSlotMenu.SlotData { exists = Directory.Exists(path) };
}

public class SlotRowPanel : MonoBehaviour
{
    public int slotIndex;
    public Button selectButton;
    public Button deleteButton;
    public TextMeshProUGUI slotNumberLabel;
}

public class SaveSlotMenu : MonoBehaviour
{
    public SlotRowPanel templateRow;
    public SlotRowPanel[] slots = new SlotRowPanel[0];

    public class SlotData
    {
        public bool exists;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnEnable()
    {
    }

    public void UpdateSlotState(SlotRowPanel panel, SlotData data)
    {
    }

    public void SelectSlot(int slot) => GameProgressSaver.SetSlot(slot);

    public void ClearSlot(int slot)
    {
        int before = GameProgressSaver.currentSlot;
        GameProgressSaver.currentSlot = slot;
        if (Directory.Exists(GameProgressSaver.SavePath))
            Directory.Delete(GameProgressSaver.SavePath, true);
        GameProgressSaver.currentSlot = before;
    }
}

public class FinalRank : MonoBehaviour
{
    public bool cheated;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetInfo(int restarts, bool damage, bool majorUsed, bool cheatsUsed) => cheated = cheatsUsed;
}

public class GameStateManager : MonoSingleton<GameStateManager>
{
    public List<string> states = new List<string>();

    public void PopState(string stateKey) => states.Remove(stateKey);
}

public class OptionsManager : MonoSingleton<OptionsManager>
{
    public bool inIntro;

    public void QuitMission() => SceneHelper.LoadScene("Main Menu");
}

public class OptionsMenuToManager : MonoSingleton<OptionsMenuToManager>
{
    public OptionsManager opm;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start()
    {
    }
}

public class GroundCheck : MonoBehaviour
{
    public bool onGround;
}

public class NewMovement : MonoSingleton<NewMovement>
{
    public Rigidbody rb;
    public GroundCheck gc;
    public bool activated = true;
    public int hp = 100;
    public float antiHp;
    public bool modNoJump;
    public bool modNoDashSlide;

    public void ForceAddAntiHP(float amount, bool silent = false, bool dontOverwriteHp = false, bool addToCooldown = true) => antiHp = Mathf.Clamp(antiHp + amount, 0, 99);

    public void ForceAntiHP(float amount, bool silent = false, bool dontOverwriteHp = false, bool addToCooldown = true) => antiHp = Mathf.Clamp(amount, 0, 99);

    public void StopSlide()
    {
    }

    public void StopMovement() => rb.velocity = Vector3.zero;

    public void LockMovementAxes() => rb.constraints |= RigidbodyConstraints.FreezePosition;
}

public class CameraController : MonoSingleton<CameraController>
{
    public Camera cam;

    public Vector3 GetDefaultPos() => transform.position;

    public void CameraShake(float shakeAmount)
    {
    }

    public void StopZoom()
    {
    }
}

public class ForcedLoadout
{
}

public class GunSetter : MonoSingleton<GunSetter>
{
    public ForcedLoadout forcedLoadout;

    public void ResetWeapons(bool firstTime = false) => MonoSingleton<GunControl>.Instance.slot1.Clear();
}

public class GunControl : MonoSingleton<GunControl>
{
    public bool activated = true;
    public GameObject currentWeapon;
    public List<GameObject> slot1 = new List<GameObject>();
}

public class InputActionState
{
    public bool IsPressed;
    public bool WasPerformedThisFrame;
    public bool WasCanceledThisFrame;
}

public class PlayerInput
{
    public InputActionState Fire1 = new InputActionState();
    public InputActionState Fire2 = new InputActionState();
    public InputActionState Jump = new InputActionState();
    public InputActionState Slide = new InputActionState();
    public InputActionState Dodge = new InputActionState();
}

public class InputManager : MonoSingleton<InputManager>
{
    public PlayerInput InputSource = new PlayerInput();
}

public class WeaponIdentifier : MonoBehaviour
{
    public float delay;
}

public class WeaponPos : MonoBehaviour
{
    public Vector3 currentDefault;
}

public class WeaponIcon : MonoBehaviour
{
}

public class WeaponCharges : MonoSingleton<WeaponCharges>
{
    private void Update() => Charge(Time.deltaTime);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Charge(float amount)
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void MaxCharge()
    {
    }
}

public class CameraFrustumTargeter : MonoSingleton<CameraFrustumTargeter>
{
    public Collider CurrentTarget;
    public bool IsAutoAimed;
}

public class StyleHUD : MonoSingleton<StyleHUD>
{
    public int totalPoints;
    public List<string> ids = new List<string>();
    public Dictionary<string, string> displayNames = new Dictionary<string, string>();
    public Dictionary<string, float> freshnessValues = new Dictionary<string, float>();
    public List<string> shownNames = new List<string>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start()
    {
    }

    public void AddPoints(int points, string pointID, GameObject sourceWeapon = null, EnemyIdentifier eid = null, int count = -1, string prefix = "", string postfix = "")
    {
        totalPoints += points;
        ids.Add(pointID);
        shownNames.Add(displayNames.TryGetValue(pointID, out string name) ? name : pointID);
    }
}

public class ColorBlindSettings : MonoSingleton<ColorBlindSettings>
{
    public Color[] variationColors = { Color.blue, Color.green, Color.red };
}

public class TimeController : MonoSingleton<TimeController>
{

    public void HitStop(float length)
    {
    }

    public void ParryFlash()
    {
    }
}

public enum EnemyType
{
    Cerberus,
    Drone,
    Filth,
    Mindflayer,
    MinosPrime,
    Stray,
    Swordsmachine,
    Virtue
}

public class EnemyTarget
{
    public Transform targetTransform;

    public EnemyTarget(Transform target)
    {
        targetTransform = target;
    }
}

public class Machine : MonoBehaviour
{
    public bool specialDeath;
}

public class EnemyIdentifier : MonoBehaviour
{
    public EnemyType enemyType;
    public float health = 10f;
    public bool dead;
    public bool bigEnemy;
    public bool blessed;
    public bool hooked;
    public bool harpooned;
    public string hitter;
    public List<string> hitterWeapons = new List<string>();
    public GameObject weakPoint;
    public Machine machine;
    public List<Harpoon> drillers = new List<Harpoon>();

    public static bool CheckHurtException(EnemyType attacker, EnemyType receiver, EnemyTarget attackTarget = null) => false;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DeliverDamage(GameObject target, Vector3 force, Vector3 hitPoint, float multiplier, bool tryForExplode = false, float critMultiplier = 0f, GameObject sourceWeapon = null, bool ignoreTotalDamageTakenMultiplier = false)
    {
        health -= multiplier;
        if (health <= 0)
            dead = true;
    }

    public void Explode() => dead = true;
}

public class EnemyIdentifierIdentifier : MonoBehaviour
{
    public EnemyIdentifier eid;
}

public class Coin : MonoBehaviour
{
    public bool doubled;
    public bool shot;
    public bool punched;

    public void DelayedPunchflection() => punched = true;

    public void DelayedEnemyReflect() => shot = true;

    public void DelayedReflectRevolver(Vector3 hitPoint, GameObject beam = null) => shot = true;
}

public class Explosion : MonoBehaviour
{
    public GameObject sourceWeapon;
    public string hitterWeapon;
}

public class Glass : MonoBehaviour
{
    public bool broken;

    public void Shatter() => broken = true;
}

public class Breakable : MonoBehaviour
{
    public bool weak;
    public bool precisionOnly;
    public GameObject[] activateOnBreak = new GameObject[0];

    public void Break() => Destroy(gameObject);
}

[Serializable]
public class UltrakillEvent
{
    public GameObject[] toActivateObjects = new GameObject[0];
    public GameObject[] toDisActivateObjects = new GameObject[0];
    public UnityEvent onActivate = new UnityEvent();

    public void Invoke()
    {
        foreach (GameObject go in toActivateObjects)
        {
            if (go)
                go.SetActive(true);
        }
        foreach (GameObject go in toDisActivateObjects)
        {
            if (go)
                go.SetActive(false);
        }
        onActivate.Invoke();
    }
}

public class ObjectActivator : MonoBehaviour
{
    public UltrakillEvent events = new UltrakillEvent();

    public void Activate() => events.Invoke();
}

public class WeaponPickUp : MonoBehaviour
{
    [SerializeField]
    private AssetReference weapon;
}

public class GoreZone : MonoBehaviour
{
    public Transform goreZone;

    private void Awake()
    {
        if (goreZone == null)
            goreZone = transform;
    }

    public static GoreZone ResolveGoreZone(Transform transform) => transform.GetComponentInParent<GoreZone>() ?? FindObjectOfType<GoreZone>();
}

public class HudMessage : MonoBehaviour
{
    public string message;
    public string message2;
}

public class ShopZone : MonoBehaviour
{
    public AudioSource music;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start()
    {
    }
}

public class IntroText : MonoBehaviour
{
    public string fullString;
}

public class Door : MonoBehaviour
{
    public UnityEvent onFullyOpened = new UnityEvent();

    public void LockClose()
    {
    }

    public void Lock()
    {
    }
}

public class FinalDoor : MonoBehaviour
{
    public Door[] doors = new Door[0];
}

public class ActivateArena : MonoBehaviour
{
}

public class ActivateNextWave : MonoBehaviour
{

    public void EndWaves()
    {
    }
}

public enum PlayerType
{
    FPS,
    Platformer
}

public class PlayerTracker : MonoSingleton<PlayerTracker>
{
    public PlayerType playerType;
    public Transform target;

    public Transform GetTarget() => target;
}

public class PlatformerMovement : MonoSingleton<PlatformerMovement>
{
    public bool dead;

    public void Explode(bool ignoreInvincible = false) => dead = true;
}

public class ProjectileSpread : MonoBehaviour
{
    public bool parried;
    public List<EnemyIdentifier> hitEnemies = new List<EnemyIdentifier>();
}

public enum LMD
{
    Environment,
    Enemies,
    EnemiesAndEnvironment
}

public static class LayerMaskDefaults
{
    public static LayerMask Get(LMD mask) => mask switch
    {
        LMD.Environment => LayerMask.GetMask("Environment", "Outdoors"),
        LMD.Enemies => LayerMask.GetMask("Limb", "BigCorpse", "EnemyTrigger"),
        _ => LayerMask.GetMask("Environment", "Outdoors", "Limb", "BigCorpse", "EnemyTrigger")
    };
}

public class DefaultReferenceManager : MonoSingleton<DefaultReferenceManager>
{
    public GameObject ineffectiveSound;
}

public enum HomingType
{
    None,
    Gradual,
    Loose,
    Instant,
    HorizontalOnly
}

public class Punch : MonoBehaviour
{
    public Animator anim;
    public GameObject parriedProjectileHitObject;
}

public class FistControl : MonoSingleton<FistControl>
{
    public Punch currentPunch;
}

public class Flammable : MonoBehaviour
{
    public bool burning;
    public bool enemyOnly;
    public bool playerOnly;

    public void Burn(float newHeat, bool noInstaDamage = false) => burning = true;
}

public class TimeBomb : MonoBehaviour
{

    public void StartCountdown()
    {
    }
}

public class ComponentsDatabase : MonoSingleton<ComponentsDatabase>
{
    public List<Transform> scrollers = new List<Transform>();
}

public class WaterDryTracker
{
    public Transform transform;
    public Vector3 closestPosition;

    public WaterDryTracker(Transform transform, Vector3 closestPosition)
    {
        this.transform = transform;
        this.closestPosition = closestPosition;
    }
}

public class ScrollingTexture : MonoBehaviour
{
    public List<Transform> attachedObjects = new List<Transform>();
    public List<WaterDryTracker> specialScrollers = new List<WaterDryTracker>();
}

public class PhysicalShockwave : MonoBehaviour
{
    public float force;
}

public class Spin : MonoBehaviour
{
}

public class ScaleTransform : MonoBehaviour
{
}

public class ParryReceiver : MonoBehaviour
{
    public UnityEvent onParry;
}

public class Sisyphus : MonoBehaviour
{
    public bool swinging = true;

    public void SwingStop() => swinging = false;

    public void GotParried()
    {
    }
}

public class GunColorPreset
{
    public Color color1;
    public Color color2;
    public Color color3;

    public GunColorPreset(Color a, Color b, Color c)
    {
        color1 = a;
        color2 = b;
        color3 = c;
    }
}

public class GunColorController : MonoSingleton<GunColorController>
{
    public GunColorPreset[] revolverColors;
    public GunColorPreset[] shotgunColors;
    public GunColorPreset[] nailgunColors;
    public GunColorPreset[] railcannonColors;
    public GunColorPreset[] rocketLauncherColors;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start()
    {
    }
}

public class GunColorGetter : MonoBehaviour
{
}

public class GunColorTypeGetter : MonoBehaviour
{
    public GunColorGetter[] previewModel;
}

public class ShopGearChecker : MonoBehaviour
{
}

public class VariationInfo : MonoBehaviour
{
    public int cost;
}

public class ShopButton : MonoBehaviour
{
}

public class Projectile : MonoBehaviour
{
    public Rigidbody rb;
    public bool active = true;
    public bool friendly;
    public bool playerBullet;
    public bool hittingPlayer;
    public bool explosive;
    public bool keepTrail;
    public bool spreaded;
    public bool canHitCoin;
    public bool boosted;
    public bool strong;
    public bool ignoreExplosions;
    public float damage;
    public float speed;
    public float turnSpeed;
    public float enemyDamageMultiplier = 1f;
    public float predictiveHomingMultiplier;
    public string bulletType;
    public string weaponType;
    public GameObject sourceWeapon;
    public GameObject explosionEffect;
    public EnemyType safeEnemyType;
    public HomingType homingType;
    public EnemyTarget target;
    public NewMovement nmov;
    public List<Collider> alreadyDeflectedBy = new List<Collider>();

    private void Awake() => rb = GetComponent<Rigidbody>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnTriggerEnter(Collider other)
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
    }

    public void Explode()
    {
        active = false;
        if (explosionEffect)
            Instantiate(explosionEffect, transform.position, Quaternion.identity);
        Destroy(gameObject);
    }

    public void KeepTrail()
    {
    }

    public void CreateExplosionEffect()
    {
        if (explosionEffect)
            Instantiate(explosionEffect, transform.position, Quaternion.identity);
    }

    public void RecheckPlayerHit()
    {
        hittingPlayer = false;
        Destroy(gameObject);
    }
}

public class Nail : MonoBehaviour
{
    public Rigidbody rb;
    public AudioSource aud;
    public AudioClip environmentHitSound;
    public AudioClip enemyHitSound;
    public float damage;
    public bool heated;
    public bool hit;
    public bool punched;
    public bool sawblade;
    public bool enemy;
    public bool fodderDamageBoost;
    public string weaponType;
    public GameObject sourceWeapon;
    public EnemyType safeEnemyType;
    public List<Transform> hitLimbs = new List<Transform>();

    private void Awake()
    {
        rb = GetComponent<Rigidbody>();
        aud = GetComponent<AudioSource>();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void FixedUpdate()
    {
    }

    public float GetFodderDamageMultiplier(EnemyType type) => type == EnemyType.Filth || type == EnemyType.Stray ? 2f : 1f;

    public void RemoveTime() => Destroy(gameObject);
}

public class Harpoon : MonoBehaviour
{
    public Rigidbody rb;
    public TrailRenderer tr;
    public AudioSource aud;
    public AudioClip enemyHitSound;
    public AudioClip environmentHitSound;
    public FixedJoint fj;
    public EnemyIdentifierIdentifier target;
    public float damage;
    public float damageLeft;
    public bool drill;
    public int drillHits;
    public int drillHitsLeft;
    public float drillCooldown;
    public bool hit;
    public bool stopped;
    public bool punched;
    public bool drilling;
    public Vector3 startPosition;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Punched() => punched = true;
}

public class Cannonball : MonoBehaviour
{
    public Rigidbody rb;
    public Collider col;
    public Sisyphus sisy;
    public GameObject groundHitShockwave;
    public GameObject breakEffect;
    public GameObject sourceWeapon;
    public float damage;
    public float speed;
    public bool launched;
    public bool launchable = true;
    public bool physicsCannonball;
    public bool checkingForBreak;
    public bool broken;
    public bool ghostCollider;
    public int currentBounces;
    public List<EnemyIdentifier> hitEnemies = new List<EnemyIdentifier>();

    private void Awake()
    {
        rb = GetComponent<Rigidbody>();
        col = GetComponent<Collider>();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Launch() => launched = true;

    public void InstaBreakDefenceCancel()
    {
    }
}
