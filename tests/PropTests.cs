/*
 * Drives the plugin's prop behaviours (stakes, ice shards, spinning stakes, ice spikes, thrown
 * axes, sword beams, a drone type found by name and a UI fader) inside a small "Props" scene. The
 * tests call their trigger, collision and punch handlers directly and advance time with Host.Step.
 * Each test gets a fresh instance whose constructor runs Game.Start, so it begins from the blank
 * scene; Level then loads "Props" with one player-like object carrying the managers the props look
 * up. The builders give enemies 100 health, so results read as health lost, flags set, and how
 * many "(Clone)" copies of a named prefab exist.
 */
using System;
using System.Linq;
using System.Reflection;
using ProjectProphet.Behaviours;
using ProjectProphet.Behaviours.Props;
using ProjectProphet.Example;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace ProjectProphet.Tests
{
    public class PropTests
    {
        /// <summary>
        /// Resolved by full name from the assembly that holds Stake; if the name is not found,
        /// Assembly.GetType returns null and every Drone, Play and reflection call below fails.
        /// </summary>
        private static readonly Type DroneType = typeof(Stake).Assembly.GetType("ProjectProphet.Behaviours.MaliciousDrone");

        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts after a blank-scene
        /// load.
        /// </summary>
        public PropTests()
        {
            Game.Start();
        }

        [Fact]
        public void StakePiercesEmbedsBurnsAndStopsAtAWall()
        {
            Level();
            Stake light = MakeStake(V(0, 50, 0));
            light.piercesLight = true;
            light.heated = true;
            // Eight enemies 3 units apart along x at z 20 (x = 0, 3, …, 21), each with a body part
            // on layer 10; only the last one can burn.
            EnemyIdentifier[] eids = Enumerable.Range(0, 8).Select(i => Enemy(V(i * 3, 0, 20))).ToArray();
            Collider[] parts = eids.Select(e => Part(e)).ToArray();
            eids[7].gameObject.AddComponent<Flammable>();
            light.OnTriggerEnter(parts[0]);
            // A second part of the first enemy, on layer 11; the check below that all eight read
            // 99 shows each enemy loses the stake's damage of 1 only once, even the one touched
            // twice.
            light.OnTriggerEnter(Part(eids[0], 11));
            foreach (Collider part in parts.Skip(1))
                light.OnTriggerEnter(part);
            Assert.All(eids, e => Assert.Equal(99f, e.health));
            // After passing all eight, the stake is expected to end as a child of the last part it
            // entered, with its collider off.
            Assert.True(light.transform.parent == parts[7].transform && !light.myCol.enabled);
            Assert.True(eids[7].GetComponent<Flammable>().burning);

            Stake heavy = MakeStake(V(0, 60, 0));
            heavy.piercesHeavy = true;
            // With piercesHeavy set, a big enemy leaves hit false, while the ordinary enemy after
            // it sets hit.
            heavy.OnTriggerEnter(Part(Enemy(V(0, 0, 40), big: true)));
            Assert.False(heavy.hit);
            heavy.OnTriggerEnter(Part(Enemy(V(5, 0, 40))));
            Assert.True(heavy.hit);

            Stake walled = MakeStake(V(0, 0, -50));
            walled.rb.velocity = Vector3.forward * 100f;
            // A layer-8 wall centred 1.5 units ahead of a stake moving at 100 units per second,
            // which the stake reaches within the single step below.
            Add<BoxCollider>(V(0, 0, -48.5f), 8);
            // Interval 10 s and maxSpawns 0; the test still expects exactly one Axe clone once the
            // wall stops the stake, with the spawner disabled.
            SmokeSpawner smoke = Smoke(walled, 10f, 0);
            Host.Step();
            Assert.True(walled.hit && walled.rb.isKinematic && walled.rb.velocity == Vector3.zero);
            Assert.True(!smoke.enabled && Count("Axe") == 1);
        }

        [Fact]
        public void SmokeSpawnsAxesUpToItsLimitAndAParryDisablesTheStake()
        {
            Level();
            Stake stake = MakeStake(default);
            // Spawns every 0.1 s up to 2: two 0.06 s steps (0.12 s) give one Axe, and six more
            // (0.36 s) bring the total only to the limit of 2.
            SmokeSpawner smoke = Smoke(stake, 0.1f, 2);
            Host.Step(2, 0.06f);
            Assert.Equal(1, Count("Axe"));
            smoke.Hit();
            Host.Step(6, 0.06f);
            Assert.Equal(2, Count("Axe"));
            // Invoking the parry event directly deactivates the stake and leaves one copy of the
            // spawner's hitExplosion prefab.
            stake.GetComponent<ParryReceiver>().onParry.Invoke();
            Assert.True(!stake.gameObject.activeSelf && Count("Hit") == 1);
        }

        [Fact]
        public void ShardDrainsBreaksIntoAReturningStakeAndIsPunchedOn()
        {
            Level();
            // Three enemies, the middle one a Stray, with a shard 5 units in front of each, set by
            // Shard to damage 4 and drilling.
            EnemyIdentifier filth = Enemy(V(0, 0, 10)), stray = Enemy(V(10, 0, 10), EnemyType.Stray), other = Enemy(V(20, 0, 10));
            StakeShard drained = Shard(V(0, 0, 5)), halved = Shard(V(10, 0, 5)), punched = Shard(V(20, 0, 5));
            Host.Step(1, 0.05f);
            drained.OnTriggerEnter(Part(filth, 11));
            halved.OnTriggerEnter(Part(stray, 11));
            punched.OnTriggerEnter(Part(other, 11));
            // The first touch takes 4 from each Filth but only 2 from the Stray: 96, 98, 96.
            Assert.Equal(new[] { 96f, 98f, 96f }, new[] { filth.health, stray.health, other.health });
            Host.Step(1, 0.05f);
            // One more 0.05 s step drains another 2 from the enemy the shard sits in: 96 → 94.
            Assert.Equal(94f, filth.health);
            // Punching takes a further 4 from that shard's enemy (96 → 92) and sends the shard on
            // at 150 along its forward.
            punched.Punched();
            Assert.Equal(92f, other.health);
            Assert.True(!punched.stopped && punched.rb.velocity == punched.transform.forward * 150f);
            // Over the next 0.2 s the drained enemy drops to 92, and over the 0.2 s after that to
            // 90, by which point the shard is gone.
            Host.Step(4, 0.05f);
            Assert.Equal(92f, filth.health);
            Host.Step(4, 0.05f);
            Assert.True(filth.health == 90f && drained == null);
            // The broken shard leaves a spinning stake at its exact position with damage 5, thrown
            // back (−z) and upward.
            StakeSpinning back = SpinningAt(V(0, 0, 5));
            Assert.Equal(5f, back.damage);
            Assert.True(back.rb.velocity.z < 0 && back.rb.velocity.y > 0);
            // 102 steps of 0.05 s (5.1 s) until the punched shard is replaced as well; its
            // spinning stake carries damage 9.
            Host.Step(102, 0.05f);
            Assert.True(punched == null);
            Assert.Equal(9f, SpinningAt(V(20, 0, 5)).damage);
        }

        [Fact]
        public void SpinningStakeLaunchesBreaksIntoSpikesAndBounces()
        {
            Level();
            // One spikes prefab with dps 1, shared as the ground-hit shockwave of every spinning
            // stake below; spawned copies are told apart by position.
            GameObject spikes = Spikes(Prefab("Spikes", typeof(IceSpikes)).GetComponent<IceSpikes>(), 1f).gameObject;
            StakeSpinning broken = Spinning(V(0, 50, 0), spikes);
            // Spinning set damage to 5; four launches leave it at 8.
            for (int i = 0; i < 4; i++)
                broken.Launch();
            Assert.Equal(8f, broken.damage);
            broken.NewBreak();
            // Starts 1.2 units above a layer-8 floor, launched downward at speed 50; the wall case
            // starts 1.5 units left of a layer-8 wall, launched to the right.
            StakeSpinning floor = Spinning(V(30, 1.2f, 0), spikes, Vector3.down);
            Add<BoxCollider>(V(30), 8);
            StakeSpinning wall = Spinning(V(60), spikes, Vector3.right);
            wall.reboundFX = GameObject.Prefab("Rebound");
            Add<BoxCollider>(V(61.5f), 8);
            StakeSpinning held = Spinning(V(90), spikes);
            // With a Sisyphus attached, Launch and NewBreak take no effect: the stake stays
            // unlaunched and unbroken, moves straight up at 25, and Sisyphus is not swinging.
            held.sisy = new GameObject("Sisy").AddComponent<Sisyphus>();
            held.Launch();
            held.NewBreak();
            Assert.True(held.rb.velocity == Vector3.up * 25f && !held.launched && !held.broken);
            Assert.False(held.sisy.swinging);
            Host.Step();
            IceSpikes[] spawned = Object.FindObjectsOfType<IceSpikes>();
            // Spikes from the broken stake at y 50 get dps 1.3 and those from the floor hit 1.1,
            // against the prefab's 1; compared to four decimals.
            Assert.Equal(1.3f, spawned.Single(s => s.transform.position.y == 50).dps, 4);
            Assert.Equal(1.1f, spawned.Single(s => s.transform.position.x == 30).dps, 4);
            Assert.True(broken == null && floor == null && wall && held);
            // The wall hit rebounds instead of breaking: launch cleared, velocity (−8, 25, 0), one
            // Rebound clone.
            Assert.True(!wall.launched && wall.rb.velocity == V(-8, 25, 0) && Count("Rebound") == 1);
            Host.Step();
            // One more default step lowers the upward speed by 9 × 0.02, from 25 to 24.82.
            Assert.Equal(25f - 9f * 0.02f, wall.rb.velocity.y, 4);
        }

        [Fact]
        public void IceSpikesPulseOncePerEnemyAndShrink()
        {
            Level();
            // ScaleTransform is added before IceSpikes and then disabled, so the test can see when
            // the spikes turn it back on.
            IceSpikes spikes = Spikes(Add<IceSpikes>(default, 0, typeof(ScaleTransform)), 10f);
            ScaleTransform scale = spikes.GetComponent<ScaleTransform>();
            scale.enabled = false;
            spikes.damageRate = 0.5f;
            spikes.persistenceTime = 1f;
            EnemyIdentifier a = Enemy(V(0, 0, 1)), b = Enemy(V(1));
            // Two parts of enemy a (layers 10 and 11) and one of b; a still loses 5 only once in
            // the first pulse.
            Collider[] parts = { Part(a), Part(a, 11), Part(b) };
            Host.Step(1, 0.1f);
            foreach (Collider part in parts)
                spikes.OnTriggerStay(part);
            Assert.Equal(new[] { 95f, 95f }, new[] { a.health, b.health });
            // 0.1 s after the first pulse a second touch does nothing; after 0.5 s more it takes
            // another 5 (95 → 90).
            Host.Step(1, 0.1f);
            spikes.OnTriggerStay(parts[0]);
            Assert.Equal(95f, a.health);
            Host.Step(5, 0.1f);
            spikes.OnTriggerStay(parts[0]);
            Assert.True(a.health == 90f && !scale.enabled);
            // By 1.1 s of stepping in all, with persistenceTime 1, ScaleTransform is enabled
            // again.
            Host.Step(4, 0.1f);
            Assert.True(scale.enabled);
        }

        [Fact]
        public void AxeDamagesIgnitesAndSetsOffBlockers()
        {
            Level();
            ThrownAxe axe = Add<ThrownAxe>(default, 0, typeof(SphereCollider));
            axe.parent = axe.transform;
            axe.explosive = GameObject.Prefab("Boom");
            axe.thorn = GameObject.Prefab("Crossbow Fire");
            axe.damage = 3f;
            axe.hitOnce = true;
            axe.ignites = true;
            EnemyIdentifier filth = Enemy(V(0, 0, 5)), minos = Enemy(V(5, 0, 5), EnemyType.MinosPrime);
            filth.gameObject.AddComponent<Flammable>();
            Collider filthPart = Part(filth), minosPart = Part(minos);
            // With hitOnce, the second touch on the same part does nothing (100 → 97 once), and
            // Minos Prime takes no damage until virtues is set.
            axe.OnTriggerEnter(filthPart);
            axe.OnTriggerEnter(filthPart);
            axe.OnTriggerEnter(minosPart);
            Assert.Equal(new[] { 97f, 100f }, new[] { filth.health, minos.health });
            Assert.True(filth.GetComponent<Flammable>().burning);
            axe.virtues = true;
            axe.OnTriggerEnter(minosPart);
            Assert.Equal(97f, minos.health);

            // A player projectile on layer 14 with two enemy triggers ahead of it on layer 12, at
            // z 70 and 35, each its own weak point.
            Projectile pro = Add<Projectile>(V(0, 0, 30), 14, typeof(SphereCollider));
            pro.damage = 10f;
            pro.playerBullet = true;
            foreach (float z in new[] { 70f, 35f })
            {
                EnemyIdentifier trigger = Add<EnemyIdentifier>(V(0, 0, z), 12, typeof(SphereCollider));
                trigger.weakPoint = trigger.gameObject;
            }
            // Two touches raise the projectile's damage from 10 to 18, give it the axe's
            // explosive, and make it home horizontally on the nearer trigger (z 35, 5 units away
            // against 40).
            axe.OnTriggerEnter(pro.GetComponent<Collider>());
            axe.OnTriggerEnter(pro.GetComponent<Collider>());
            Assert.True(pro.damage == 18f && pro.explosive && pro.explosionEffect == axe.explosive);
            Assert.True(pro.homingType == HomingType.HorizontalOnly && pro.target.targetTransform.position.z == 35f);
            Nail nail = Add<Nail>(V(0, 0, -30), 14, typeof(SphereCollider));
            // The nail becomes heated and gets a copy of the thorn prefab as a child.
            axe.OnTriggerEnter(nail.GetComponent<Collider>());
            Assert.True(nail.heated && nail.transform.Find("Crossbow Fire(Clone)"));

            CrossbowBlocker blocker = Add<CrossbowBlocker>(default);
            GameObject fire = blocker.ActivateOnFire = new GameObject("Fire");
            fire.SetActive(false);
            Stake stake = MakeStake(V(0, 80, 0));
            // The blocker's fire stays off for an unheated stake and turns on for a heated stake
            // and for the axe.
            blocker.OnTriggerEnter(stake.myCol);
            Assert.False(fire.activeSelf);
            stake.heated = true;
            blocker.OnTriggerEnter(stake.myCol);
            Assert.True(fire.activeSelf);
            fire.SetActive(false);
            blocker.OnTriggerEnter(axe.GetComponent<Collider>());
            Assert.True(fire.activeSelf);
        }

        [Fact]
        public void SwordBeamHitsIsDeflectedAndEndsAtAWall()
        {
            Level();
            // Three beams 20 units apart along x, each moving +z at 50 with damage 8.
            SwordBeam hitting = Beam(default), deflected = Beam(V(20)), walled = Beam(V(40));
            EnemyIdentifier eid = Enemy(V(0, 0, 5));
            Touch(hitting, Part(eid));
            // The enemy reads 98 after the touch, not 100 − 8.
            Assert.Equal(98f, eid.health);
            Collider armour = Add<BoxCollider>(V(20, 0, 3), 10);
            armour.tag = "Armor";
            // Armour 3 units ahead: the first touch turns the beam to face −z and places it at z
            // 1.5; once faced forward again, a second touch leaves its direction alone.
            Touch(deflected, armour);
            Assert.True(deflected.transform.forward == Vector3.back && deflected.transform.position == V(20, 0, 1.5f));
            deflected.transform.forward = Vector3.forward;
            Touch(deflected, armour);
            Assert.True(deflected.transform.forward == Vector3.forward);
            Add<BoxCollider>(V(40, 0, 0.5f), 8);
            // A layer-8 wall just ahead of the third beam; after one step that beam and the one
            // that hit the enemy are destroyed, while the deflected one remains.
            Host.Step();
            Assert.True(hitting == null && walled == null && !walled.active && deflected);
        }

        [Fact]
        public void DroneExplodesOnceIsParriedAndCrashes()
        {
            Level();
            Transform cam = PlayerTracker.Instance.target;
            cam.rotation = Quaternion.Euler(0, 90, 0);
            // Each drone explodes into a Boom prefab, so Count("Boom") counts explosions.
            Component touched = Drone(default), hooked = Drone(V(10)), punched = Drone(V(20)), crashed = Drone(V(30));
            Host.Step();
            Collision wall = new Collision(Add<BoxCollider>(default, 8));
            // Enter then Stay on the same wall, then a hook and a punch on two others: the Boom
            // count is still 1, so the wall contact explodes once and neither hit explodes
            // straight away.
            Play(touched, "OnCollisionEnter", wall);
            Play(touched, "OnCollisionStay", wall);
            Hurt(hooked, "hook");
            Hurt(punched, "punch");
            Assert.Equal(1, Count("Boom"));
            // The punched drone takes the camera's rotation (yaw 90) and flies along its forward
            // at 70.
            Assert.True(punched.transform.rotation == cam.rotation && punched.GetComponent<Rigidbody>().velocity == cam.forward * 70f);
            // The parried drop follows time, not frames: 0.2 s drops the same at 50 and 100 frames a second.
            Host.Step(5, 0.02f);
            Host.Step(10, 0.01f);
            // Five 0.02 s steps plus ten 0.01 s steps make 0.2 s; the expected vertical speed is
            // −0.2 / 3 / 0.02 ≈ −3.333.
            Assert.Equal(-0.2f / 3f / 0.02f, punched.GetComponent<Rigidbody>().velocity.y, 3);
            EnemyIdentifier victim = Enemy(V(31));
            // The drone sent into the victim's collider takes 5 from it (100 → 95) and explodes,
            // the second Boom.
            Play(crashed, "OnTriggerEnter", victim.GetComponent<Collider>());
            Assert.True(victim.health == 95f && Count("Boom") == 2);
            // 260 steps of 0.02 s (5.2 s) bring two more explosions, four in all, and every drone
            // object is destroyed.
            Host.Step(260, 0.02f);
            Assert.True(Count("Boom") == 4 && !touched && !hooked && !punched && !crashed);
        }

        [Fact]
        public void SmoothUIFadesColourAndAlpha()
        {
            Level();
            SmoothUI ui = Add<SmoothUI>(default, 0, typeof(Image));
            Image img = ui.GetComponent<Image>();
            img.color = new Color(1f, 1f, 1f, 0.5f);
            ui.Init();
            Host.Step(1, 0.02f);
            // A red fade over 0.1 s: after 0.02 s green sits between 0 and 1 with alpha untouched;
            // after 0.14 s the colour is exactly red at alpha 0.5.
            ui.SetColor(Color.red, 0.1f);
            Host.Step(1, 0.02f);
            Assert.True(img.color.g is > 0f and < 1f && img.color.a == 0.5f);
            Host.Step(6, 0.02f);
            Assert.True(img.color == new Color(1f, 0f, 0f, 0.5f));
            ui.Fade(0f, 1f);
            // Fade acts on the call itself, before any step: alpha 0.5 → 0.49.
            Assert.Equal(0.49f, img.color.a, 4);
        }

        [Fact]
        public void PlainHarpoonsAndCannonballsKeepTheirOwnHandling()
        {
            Level();
            Harpoon harpoon = Add<Harpoon>(default);
            Cannonball ball = Add<Cannonball>(default);
            // Direct calls on a plain Harpoon and Cannonball still set their own punched and
            // launched flags.
            harpoon.Punched();
            ball.Launch();
            Assert.True(harpoon.punched && ball.launched);
        }

        private static void Level()
        {
            // The builder runs when the scene loads; every listed component is added before Punch,
            // which is then wired to its Animator, FistControl, a camera for PlayerTracker and an
            // Ineffective prefab.
            SceneManager.Register("Props", 40, () =>
            {
                Punch punch = Add<Punch>(default, 0, typeof(TimeController), typeof(StyleHUD), typeof(NewMovement), typeof(CameraController), typeof(GoreZone), typeof(Animator), typeof(FistControl), typeof(PlayerTracker), typeof(DefaultReferenceManager));
                punch.anim = punch.GetComponent<Animator>();
                punch.GetComponent<FistControl>().currentPunch = punch;
                punch.GetComponent<PlayerTracker>().target = new GameObject("Main Camera").transform;
                punch.GetComponent<DefaultReferenceManager>().ineffectiveSound = GameObject.Prefab("Ineffective");
            });
            SceneHelper.LoadScene("Props");
        }

        private static Vector3 V(float x, float y = 0f, float z = 0f) => new Vector3(x, y, z);

        private static T Add<T>(Vector3 pos, int layer = 0, params Type[] before) where T : Component
        {
            GameObject go = new GameObject(typeof(T).Name) { layer = layer };
            go.transform.position = pos;
            // The types in before go on first and T last, so T finds them already present when it
            // is added.
            foreach (Type t in before.Append(typeof(T)))
                go.AddComponent(t);
            return go.GetComponent<T>();
        }

        private static GameObject Prefab(string name, params Type[] comps)
        {
            GameObject go = GameObject.Prefab(name);
            foreach (Type t in comps)
                go.AddComponent(t);
            return go;
        }

        /// <summary>
        /// Only copies named prefab + "(Clone)" are counted, not the prefab object itself.
        /// </summary>
        private static int Count(string prefab) => Object.FindObjectsOfType<GameObject>().Count(g => g.name == prefab + "(Clone)");

        private static EnemyIdentifier Enemy(Vector3 pos, EnemyType type = EnemyType.Filth, bool big = false)
        {
            // Each enemy has its own SphereCollider and 100 health, so every check reads damage as
            // 100 minus a value.
            EnemyIdentifier eid = Add<EnemyIdentifier>(pos, 0, typeof(SphereCollider));
            eid.enemyType = type;
            eid.bigEnemy = big;
            eid.health = 100f;
            return eid;
        }

        private static Collider Part(EnemyIdentifier eid, int layer = 10)
        {
            // Tagged Body, on layer 10 unless given another; the child keeps the enemy's world
            // position and points back at it through eid.
            EnemyIdentifierIdentifier part = Add<EnemyIdentifierIdentifier>(eid.transform.position, layer, typeof(SphereCollider));
            part.tag = "Body";
            part.transform.SetParent(eid.transform, true);
            part.eid = eid;
            return part.GetComponent<Collider>();
        }

        private static Stake MakeStake(Vector3 pos)
        {
            Stake stake = Add<Stake>(pos, 0, typeof(Rigidbody), typeof(AudioSource), typeof(CapsuleCollider));
            stake.myCol = stake.GetComponent<CapsuleCollider>();
            stake.damage = 1f;
            return stake;
        }

        private static SmokeSpawner Smoke(Stake stake, float interval, int max)
        {
            // The Axe prefab holds a ThrownAxe child whose explosive is the Axe prefab itself; the
            // spawner becomes a child of the stake at its position.
            GameObject axe = Prefab("Axe");
            ThrownAxe thrown = Add<ThrownAxe>(default);
            thrown.transform.SetParent(axe.transform, false);
            thrown.parent = axe.transform;
            thrown.explosive = axe;
            SmokeSpawner smoke = Add<SmokeSpawner>(stake.transform.position);
            smoke.transform.SetParent(stake.transform, true);
            smoke.prefab = axe;
            smoke.hitExplosion = GameObject.Prefab("Hit");
            smoke.timeBetweenSpawns = interval;
            smoke.maxSpawns = max;
            return smoke;
        }

        private static StakeShard Shard(Vector3 pos)
        {
            StakeShard shard = Add<StakeShard>(pos, 0, typeof(Rigidbody), typeof(TrailRenderer), typeof(SphereCollider), typeof(AudioSource));
            shard.damage = 4f;
            shard.drill = true;
            shard.drillHits = 20;
            // One Ice prefab serves as both shardPrefab and detachSound; copies of breakPrefab are
            // what SpinningAt later finds.
            shard.shardPrefab = shard.detachSound = Prefab("Ice");
            shard.leechSound = Prefab("Leech", typeof(AudioSource));
            shard.breakPrefab = Prefab("Spinning", typeof(Rigidbody), typeof(SphereCollider), typeof(StakeSpinning));
            return shard;
        }

        private static IceSpikes Spikes(IceSpikes spikes, float dps)
        {
            spikes.dps = dps;
            spikes.parent = spikes.transform;
            spikes.explosive = spikes.gameObject;
            return spikes;
        }

        /// <summary>
        /// Single throws unless exactly one spinning stake sits at pos.
        /// </summary>
        private static StakeSpinning SpinningAt(Vector3 pos) => Object.FindObjectsOfType<StakeSpinning>().Single(s => s.transform.position == pos);

        private static StakeSpinning Spinning(Vector3 pos, GameObject spikes, Vector3 forward = default)
        {
            StakeSpinning spin = Add<StakeSpinning>(pos, 0, typeof(Rigidbody), typeof(SphereCollider));
            spin.physicsCannonball = true;
            spin.groundHitShockwave = spikes;
            spin.damage = 5f;
            // Launch runs before forward and speed are set; with no forward given, the stake stays
            // unlaunched.
            if (forward != Vector3.zero)
            {
                spin.Launch();
                spin.transform.forward = forward;
                spin.speed = 50f;
            }
            return spin;
        }

        private static SwordBeam Beam(Vector3 pos)
        {
            SwordBeam beam = Add<SwordBeam>(pos, 14, typeof(Rigidbody));
            beam.rb.velocity = Vector3.forward * 50f;
            beam.playerBullet = true;
            beam.damage = 8f;
            // Bit 8 matches the layer the tests give walls.
            beam.wallMask = 1 << 8;
            return beam;
        }

        private static Component Drone(Vector3 pos)
        {
            // EnemyIdentifier and Rigidbody go on before the drone component, and its public
            // explosion field is set to a Boom prefab.
            Component drone = Add<EnemyIdentifier>(pos, 0, typeof(Rigidbody)).gameObject.AddComponent(DroneType);
            DroneType.GetField("explosion").SetValue(drone, GameObject.Prefab("Boom"));
            return drone;
        }

        /// <summary>
        /// Reaches Projectile's non-public OnTriggerEnter, which SwordBeam inherits.
        /// </summary>
        private static void Touch(Projectile beam, Collider other) => typeof(Projectile).GetMethod("OnTriggerEnter", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(beam, new object[] { other });

        private static void Play(Component drone, string message, object arg) => DroneType.GetMethod(message).Invoke(drone, new[] { arg });

        private static void Hurt(Component drone, string hitter)
        {
            EnemyIdentifier eid = drone.GetComponent<EnemyIdentifier>();
            // hitter names the kind of hit before damage is delivered to the drone's own object.
            eid.hitter = hitter;
            eid.DeliverDamage(drone.gameObject, Vector3.forward, drone.transform.position, 1f);
        }
    }
}
