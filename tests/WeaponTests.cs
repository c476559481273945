/*
 * Drives the Railsword, the Crossbow and the static NewWeaponCharges meters frame by frame in a
 * minimal scene built by BuildRange. The constructor starts the game, loads that scene, steps
 * once, and keeps the input source and the player. Each test equips a prefab assembled by Sword or
 * Bow, then fakes input with Press (one frame) or Hold (many frames) and steps the host. Tests
 * check what fired or sounded by counting objects by their "(Clone)" names. The meters are static,
 * so each test sets the values it depends on.
 */
using System;
using System.Linq;
using System.Reflection;
using ProjectProphet.Behaviours;
using ProjectProphet.Example;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Charges = ProjectProphet.Behaviours.NewWeaponCharges;
using Object = UnityEngine.Object;

namespace ProjectProphet.Tests
{
    public class WeaponTests
    {
        private readonly PlayerInput input;
        private readonly NewMovement player;

        /// <summary>
        /// Unity names instantiated copies with a "(Clone)" suffix, which is what Count matches.
        /// </summary>
        private const string ReadySound = "Crossbow1S Charge Sound(Clone)";

        public WeaponTests()
        {
            Game.Start();
            SceneManager.Register("Weapon Range", 30, BuildRange);
            SceneHelper.LoadScene("Weapon Range");
            Host.Step();
            input = MonoSingleton<InputManager>.Instance.InputSource;
            player = MonoSingleton<NewMovement>.Instance;
        }

        [Fact]
        public void NewChargesFollowTheGameMeter()
        {
            // Exactly one charges component is expected, and it lives in the DontDestroyOnLoad
            // scene.
            Assert.Equal("DontDestroyOnLoad", Assert.Single(Object.FindObjectsOfType<Charges>()).gameObject.scene.name);
            Charges.sword1SCharge = Charges.crossbow1Charge = Charges.crossbow0SCharge = Charges.crossbow1SCharge = 0;
            Charges.crossbow0Charge = -0.7f;
            Charges.sword0Exhaust = 4;
            // Five steps raise sword1SCharge from 0 to 0.1 and crossbow0Charge from −0.7 to −0.6.
            // sword0Exhaust stays at 4 while the player is off the ground.
            Host.Step(5);
            Assert.Equal(0.1f, Charges.sword1SCharge, 4);
            Assert.Equal(-0.6f, Charges.crossbow0Charge, 4);
            Assert.Equal(4f, Charges.sword0Exhaust);
            player.gc.onGround = true;
            Host.Step();
            // A single grounded step drops sword0Exhaust to −1.
            Assert.Equal(-1f, Charges.sword0Exhaust);

            // The ready sound plays once per fill, and not while the player is inactive.
            int sounds = Count(ReadySound);
            Charges.crossbow1SCharge = 8.99f;
            // From 8.99 the meter tops out at 9 within three steps, which plays the sound exactly
            // once.
            Host.Step(3);
            Assert.Equal(sounds + 1, Count(ReadySound));
            Charges.crossbow1SCharge = 0;
            Host.Step();
            player.activated = false;
            // While the player is deactivated, the meter still fills to 9 but no sound is added.
            Charges.crossbow1SCharge = 8.99f;
            Host.Step();
            Assert.Equal(9f, Charges.crossbow1SCharge);
            Assert.Equal(sounds + 1, Count(ReadySound));

            // The game's own MaxCharge also fills the new meters, to 5, 0.5, 0.5 and 12.
            MonoSingleton<WeaponCharges>.Instance.MaxCharge();
            Assert.Equal((5f, 0.5f, 0.5f, 12f), (Charges.sword1SCharge, Charges.crossbow0Charge, Charges.crossbow1Charge, Charges.crossbow0SCharge));
        }

        [Fact]
        public void SwordSwingsThreeProjectilesAndLateWithADelay()
        {
            Railsword sword = Equip<Railsword>(Sword(0));
            Press(input.Fire1);
            Projectile[] shots = Object.FindObjectsOfType<Projectile>();
            // Each shot's angle from +z is signed by the x of its forward, which separates the
            // left and right shots. The swing is expected to fan out at −20, 0 and 20 degrees.
            Assert.Equal(new[] { -20f, 0f, 20f }, shots.Select(p => MathF.Round(Vector3.Angle(Vector3.forward, p.transform.forward) * Mathf.Sign(p.transform.forward.x))).OrderBy(a => a));
            // Each shot carries the sword0 type and the prefab's swingDamage of 2.
            Assert.All(shots, p => Assert.Equal(("sword0", 2f), (p.weaponType, p.damage)));

            // The first swing used the charge, so it is refilled. With a delay of 0.1, the swing's
            // three shots come at once and a delayed set of three follows within six steps.
            sword.wid.delay = 0.1f;
            Charges.sword0Charge = Charges.swordMax;
            Press(input.Fire1);
            Assert.Equal(3, Shots());
            Host.Step(6);
            Assert.Equal(6, Shots());
        }

        [Fact]
        public void SwingWaitsForTheSwordChargeToRefill()
        {
            Equip<Railsword>(Sword(0));
            // After the first swing, holding for 14 frames gives nothing more. Four more frames
            // bring the second swing, so the refill ends between the 15th and 18th held frame.
            Hold(input.Fire1, 14);
            Assert.Equal(3, Shots());
            Hold(input.Fire1, 4);
            Assert.Equal(6, Shots());
        }

        [Fact]
        public void SwordDashesAlongTheCameraUntilAJumpSlideOrDodge()
        {
            Equip<Railsword>(Sword(0));
            Charges.sword0Exhaust = 1;
            Camera.main.transform.rotation = Quaternion.Euler(0, 90, 0);
            // With the camera yawed to +x, the dash is expected to push the player along +x at
            // 200.
            Press(input.Fire2);
            Assert.True(Vector3.Distance(new Vector3(200, -12, 0), player.rb.velocity) < 0.01f);
            Host.Step(3);
            // antiHp settles at 25, which is the prefab's chargeAntiLimit.
            Assert.Equal(25f, player.antiHp);
            Assert.True(player.rb.velocity.magnitude > 70f);
            // Sliding cuts the dash back to a speed of 70.
            Press(input.Slide);
            Assert.Equal(70f, player.rb.velocity.magnitude, 3);

            Press(input.Fire2);
            // Starting a second dash sets sword0Exhaust to 4.
            Assert.Equal(4f, Charges.sword0Exhaust);
            input.Jump.IsPressed = input.Dodge.IsPressed = true;
            Host.Step();
            Assert.Equal(70f, player.rb.velocity.magnitude, 3);
        }

        [Fact]
        public void SwordHitsALiveEnemyOnceAndPunchesCoinsAndBreaksStakes()
        {
            Equip<Railsword>(Sword(0));
            // The target sits 3 units ahead along +z. Its EnemyIdentifierIdentifier points at the
            // EnemyIdentifier, which is what lets a hit reach the enemy's health.
            GameObject body = Target("Enemy", 10, typeof(EnemyIdentifier), typeof(EnemyIdentifierIdentifier));
            EnemyIdentifier enemy = body.GetComponent<EnemyIdentifier>();
            body.GetComponent<EnemyIdentifierIdentifier>().eid = enemy;
            Press(input.Fire2);
            Host.Step(3);
            // The dash takes one swingDamage of 2 (health 10 to 8), sets hitter to "slice", plays
            // one hit sound and adds the justice.pierce style.
            Assert.Equal((8f, "slice", 1), (enemy.health, enemy.hitter, Count("Hit Sound(Clone)")));
            Assert.Equal(new[] { "justice.pierce" }, MonoSingleton<StyleHUD>.Instance.ids);
            // Light swings after the dash each hit the same enemy again, with a hit sound each.
            Swing();
            Swing();
            Assert.Equal((4f, 3), (enemy.health, Count("Hit Sound(Clone)")));
            // Once the enemy is marked dead, a swing changes neither its health nor the sound
            // count.
            enemy.dead = true;
            Swing();
            Assert.Equal((4f, 3), (enemy.health, Count("Hit Sound(Clone)")));

            Object.DestroyImmediate(body);
            // A coin is punched only after it is doubled.
            Coin coin = Target("Coin", 14, typeof(Coin)).GetComponent<Coin>();
            Swing();
            Assert.False(coin.punched);
            coin.doubled = true;
            Swing();
            Assert.True(coin.punched);

            Object.DestroyImmediate(coin.gameObject);
            StakeSpinning stake = Target("Untagged", 14, typeof(Rigidbody), typeof(StakeSpinning)).GetComponent<StakeSpinning>();
            stake.groundHitShockwave = GameObject.Prefab("Shockwave");
            Swing();
            // Unity overloads == so a destroyed object compares equal to null. This shows the
            // swing broke the stake.
            Assert.True(stake == null);
        }

        [Fact]
        public void SplendorReleasesAVolleyOrAtTwoPumpsABlast()
        {
            Railsword sword = Equip<Railsword>(Sword(1));
            // One step adds 0.02, matching the 0.1 per five steps seen in the meter test. The
            // meter reaches 2.5, half of the 5 that MaxCharge sets, so the bar shows 0.5.
            Charges.sword1SCharge = 2.48f;
            Host.Step();
            Assert.Equal(0.5f, sword.splendorChargeBar.fillAmount, 4);
            Press(input.Fire2);
            // The volley is expected to hold back for 30 steps and appear within the next 30.
            Host.Step(30);
            Assert.Equal(0, Shots());
            Host.Step(30);
            Assert.Equal(5, Shots());

            Charges.MaxCharge();
            Press(input.Fire2);
            Host.Step(20);
            // After the first pump, two more Fire2 presses and then Fire1 set off the blast
            // instead of a volley. It empties sword1SCharge and adds no projectiles beyond the 5
            // already present.
            Press(input.Fire2);
            Press(input.Fire2);
            Press(input.Fire1);
            Assert.Equal("gabriel.splendorblast", Object.FindObjectOfType<Explosion>().hitterWeapon);
            Assert.Equal(0f, Charges.sword1SCharge);
            Assert.Equal(5, Shots());
        }

        [Fact]
        public void SecondPumpIsRefusedWithoutAFullSecondaryCharge()
        {
            Equip<Railsword>(Sword(1));
            Press(input.Fire2);
            Host.Step(20);
            Press(input.Fire2);
            // Below a full secondary charge the second pump is refused and the out-of-juice sound
            // plays. The pending volley still fires, and 7 projectiles are expected.
            Charges.sword1SCharge = 1;
            Press(input.Fire2);
            Assert.Equal(1, Count("Outta Juice(Clone)"));
            Host.Step(60);
            Assert.Equal(7, Shots());
        }

        [Fact]
        public void CrossbowFiresAStakeAndAChargedStakeAndTurnsItsMatches()
        {
            // Full before the bow is drawn, so no beep is due until the charge passes a step again.
            Charges.MaxCharge();
            Crossbow bow = Equip<Crossbow>(Bow(0));
            Camera.main.transform.rotation = Quaternion.Euler(0, 90, 0);
            // The camera faces +x, so a normal stake flies at 300 along x and spends all of
            // crossbow0Charge.
            bow.ReadyGun();
            Press(input.Fire1);
            Assert.Equal("crossbow0", GameObject.Find("Stake(Clone)").GetComponent<Nail>().weaponType);
            Assert.True(Vector3.Distance(new Vector3(300, 0, 0), Velocity("Stake(Clone)")) < 0.01f);
            Assert.Equal(0f, Charges.crossbow0Charge);

            Charges.crossbow0Charge = 0.5f;
            // The charged stake needs crossbow0Charge to be restored first, and it flies at 200.
            Press(input.Fire2);
            Assert.True(Vector3.Distance(new Vector3(200, 0, 0), Velocity("Charged Stake(Clone)")) < 0.01f);

            // Each match covers one divisor (6) of the charge; a beep sounds as the charge passes 12.
            Charges.crossbow0SCharge = 8.98f;
            Host.Step();
            Assert.Equal(new[] { 0f, 56f }, bow.matches.Select(m => MathF.Round(Quaternion.Angle(Quaternion.identity, m.localRotation))));
            Assert.Equal(0, Count("Beep(Clone)"));
            Charges.crossbow0SCharge = 11.99f;
            Host.Step();
            // The beep is expected to play at pitch 1.
            Assert.Equal(1f, GameObject.Find("Beep(Clone)").GetComponent<AudioSource>().pitch);
        }

        [Fact]
        public void ChargedStakeSpendsOneDivisorAndIsRefusedBelowIt()
        {
            Equip<Crossbow>(Bow(0));
            Press(input.Fire2);
            // A charged shot takes one divisor from 12, leaving 6, and sets crossbow0Charge to
            // −0.7.
            Assert.Equal((6f, -0.7f), (Charges.crossbow0SCharge, Charges.crossbow0Charge));
            Host.Step(30);
            Charges.crossbow0Charge = 0.5f;
            Charges.crossbow0SCharge = 5.9f;
            // With 5.9 left, less than one divisor, the shot is refused: nothing is spent and no
            // new stake appears.
            Press(input.Fire2);
            Assert.Equal(0.5f, Charges.crossbow0Charge);
            Assert.Equal(1, Count("Charged Stake(Clone)"));

            // Under the no-cooldown cheat the shot fires and nothing is spent.
            FieldInfo noCooldown = typeof(GameProgressSaver).Assembly.GetTypes().Single(t => t.Name == "NoWeaponCooldown").GetField("NoCooldown");
            noCooldown.SetValue(null, true);
            try
            {
                Press(input.Fire2);
            }
            finally
            {
                noCooldown.SetValue(null, false);
            }
            Assert.Equal(2, Count("Charged Stake(Clone)"));
            Assert.True(Charges.crossbow0SCharge >= 5.9f);
        }

        [Fact]
        public void IceCrossbowWindsUpAndReleasesAShard()
        {
            Equip<Crossbow>(Bow(1));
            Hold(input.Fire2, 10);
            // Releasing the held button fires the shard forward along +z at 120 and empties
            // crossbow1SCharge.
            input.Fire2.WasCanceledThisFrame = true;
            Host.Step();
            StakeShard shard = Object.FindObjectOfType<StakeShard>();
            Assert.Equal("crossbow1", shard.weaponType);
            Assert.Equal(120f, Velocity("Ice Stake(Clone)").z, 2);
            Assert.Equal(0f, Charges.crossbow1SCharge);
            // The shard is destroyed at once so it does not linger into later frames.
            Object.DestroyImmediate(shard.gameObject);
        }

        private static void BuildRange()
        {
            // The managers share one object; the weapons and the style HUD reach them through
            // MonoSingleton.
            Add(new GameObject("Managers"), typeof(InputManager), typeof(StyleHUD), typeof(TimeController), typeof(ColorBlindSettings), typeof(WeaponCharges));
            // The MainCamera tag is what makes Camera.main find this camera.
            GameObject camera = new GameObject("Main Camera") { tag = "MainCamera" };
            camera.AddComponent<CameraController>().cam = camera.AddComponent<Camera>();
            camera.AddComponent<CameraFrustumTargeter>();
            NewMovement player = new GameObject("Player").AddComponent<NewMovement>();
            player.rb = player.gameObject.AddComponent<Rigidbody>();
            // gc is the ground check that the meter test grounds through onGround.
            player.gc = new GameObject("GroundCheck").AddComponent<GroundCheck>();
            new GameObject("GunControl").AddComponent<GunControl>();
        }

        private static T Equip<T>(GameObject prefab) where T : Component
        {
            GunControl guns = MonoSingleton<GunControl>.Instance;
            // The weapon is spawned under GunControl and made current, so the control drives it.
            guns.currentWeapon = Object.Instantiate(prefab, guns.transform);
            // The weapon comes in with every meter full.
            Charges.MaxCharge();
            return guns.currentWeapon.GetComponent<T>();
        }

        private static GameObject Add(GameObject gameObject, params Type[] components)
        {
            foreach (Type type in components)
                gameObject.AddComponent(type);
            return gameObject;
        }

        /// <summary>
        /// Wraps GameObject.Prefab and adds the given components to it.
        /// </summary>
        private static GameObject Prefab(string name, params Type[] components) => Add(GameObject.Prefab(name), components);

        private static GameObject Sword(int variation)
        {
            GameObject prefab = Prefab("Railsword", typeof(AudioSource), typeof(Animator), typeof(WeaponIdentifier));
            Railsword sword = prefab.AddComponent<Railsword>();
            sword.variation = variation;
            sword.swingDamage = 2;
            // chargeAnti 20, rate 100 and limit 25 give the 25 antiHp the dash test expects.
            sword.chargeAnti = 20;
            sword.chargeAntiRate = 100;
            sword.chargeAntiLimit = 25;
            sword.swingProjectile = Prefab("Swing", typeof(Rigidbody), typeof(Projectile));
            sword.swingSound = Prefab("Swing Sound");
            sword.swingHitSound = Prefab("Hit Sound");
            sword.splendorOuttaJuiceSound = Prefab("Outta Juice");
            sword.splendorBlast = Prefab("Blast");
            // The Explosion sits on a child of the blast, so FindObjectOfType can find it after
            // the blast spawns.
            Host.Child(sword.splendorBlast, "Explosion").AddComponent<Explosion>();
            sword.splendorChargeBar = Host.Child(prefab, "Bar").AddComponent<Image>();
            sword.splendorChargeSprite = Host.Child(prefab, "Glow").AddComponent<SpriteRenderer>();
            return prefab;
        }

        private static GameObject Bow(int variation)
        {
            GameObject prefab = Prefab("Crossbow", typeof(AudioSource), typeof(Animator), typeof(WeaponIdentifier), typeof(WeaponPos));
            Crossbow bow = prefab.AddComponent<Crossbow>();
            bow.variation = variation;
            bow.clipShoot = bow.clipSpecialShoot = bow.flash = Prefab("Shot");
            bow.clipSecondaryCharged = Prefab("Beep", typeof(AudioSource));
            bow.flashPoint = Host.Child(prefab, "Flash Point").transform;
            bow.smoke = Host.Child(prefab, "Smoke").AddComponent<ParticleSystem>();
            bow.frost = Host.Child(prefab, "Frost").AddComponent<MeshRenderer>();
            bow.matches = new[] { Host.Child(prefab, "Match 0").transform, Host.Child(prefab, "Match 1").transform };
            // A linear curve maps the match progress straight to the rotation amount.
            bow.matchCurve = AnimationCurve.Linear(0, 0, 1, 1);
            bow.stakePrefab = Prefab("Stake", typeof(Rigidbody), typeof(Nail));
            // Variation 0 fires a Nail-based charged stake; any other variation fires an ice stake
            // that carries a StakeShard.
            if (variation == 0)
                bow.stakeChargedPrefab = Prefab("Charged Stake", typeof(Rigidbody), typeof(Nail));
            else
            {
                bow.stakeChargedPrefab = Prefab("Ice Stake", typeof(Rigidbody), typeof(SphereCollider));
                StakeShard shard = bow.stakeChargedPrefab.AddComponent<StakeShard>();
                shard.detachSound = shard.breakPrefab = Prefab("Detach");
            }
            return prefab;
        }

        private static GameObject Target(string tag, int layer, params Type[] components)
        {
            // Tag and layer pick how the sword treats the target: "Enemy" on layer 10, or a coin
            // or stake on layer 14.
            GameObject target = new GameObject("Target") { tag = tag, layer = layer };
            target.transform.position = new Vector3(0, 0, 3);
            // A sphere collider goes first on every target so that hits can find it.
            return Add(target, components.Prepend(typeof(SphereCollider)).ToArray());
        }

        private void Swing()
        {
            // Refilling first keeps each swing from waiting on the refill shown in
            // SwingWaitsForTheSwordChargeToRefill.
            Charges.sword0Charge = Charges.swordMax;
            Press(input.Fire1);
        }

        private static void Press(InputActionState button)
        {
            // The button counts as both held and just performed for exactly one step, then clears.
            button.IsPressed = button.WasPerformedThisFrame = true;
            Host.Step();
            button.IsPressed = button.WasPerformedThisFrame = false;
        }

        private static void Hold(InputActionState button, int frames)
        {
            // Only IsPressed is set, so the weapon sees a held button and never a fresh press.
            button.IsPressed = true;
            Host.Step(frames);
            button.IsPressed = false;
        }

        private static Vector3 Velocity(string name) => GameObject.Find(name).GetComponent<Rigidbody>().velocity;

        private static int Shots() => Object.FindObjectsOfType<Projectile>().Length;

        private static int Count(string name) => Object.FindObjectsOfType<GameObject>().Count(g => g.name == name);
    }
}
