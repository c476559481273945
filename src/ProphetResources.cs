/*
 * Holds the sprites, audio clips, prefabs and Addressables references the mod uses. These are
 * serialized fields filled in the Unity editor, on the component that MetaDatabase.InitWeps reads
 * from the loaded resources object.
 */
using System;
using System.Reflection.Emit;
using UnityEngine;
using Object = UnityEngine.Object;
using HarmonyLib;
using BepInEx;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using TMPro;
using System.Security.Policy;
using System.Runtime.CompilerServices;
using UnityEngine.AddressableAssets;

namespace ProjectProphet
{
    [Serializable]
    public class ProphetResources : MonoBehaviour
    {
        public Sprite lightningBoltSmall;
        public Sprite lightningBolt;
        public Sprite lightningBoltBig;
        public Sprite fistIcon1;
        public Sprite fistIcon2;
        public Sprite jumpIcon;
        public Sprite logo;
        public Sprite[] ranks;
        public AudioClip shopMusic;
        public AudioClip sfxJump;
        public AudioClip sfxRetroJump;
        public AudioClip sfxLand;
        public AudioClip sfxDodge;
        public AudioClip sfxSharpLand;
        /// <summary>
        /// These three sound entries are typed as GameObject rather than AudioClip, unlike the
        /// other sfx fields.
        /// </summary>
        public GameObject sfxStomp;
        public GameObject sfxSlideLoop;
        public GameObject sfxSlideEnd;
        public AudioClip sfxWalljumpFatigue;
        public AudioClip mainMenuMusic;
        public AudioClip testamentMusic;
        public AudioClip[] sfxFootsteps;
        public GameObject dodgeParticle;
        public GameObject fallParticle;
        public GameObject scrapePrefab;
        public GameObject newWeaponCharges;
        /// <summary>
        /// AssetReference entries only point at Addressables assets. Each one must be loaded
        /// through Addressables before its asset can be used, unlike the sprites and clips above,
        /// which are referenced directly.
        /// </summary>
        public AssetReference[] justice;
        public AssetReference[] splendor;
        public AssetReference[] swordRed;
        public AssetReference[] crossbow;
        public AssetReference[] crossbowGreen;
        public AssetReference[] crossbowRed;
        public AssetReference blueFist;

    }
}
