/*
 * Loads the mod's embedded resources into static fields that the rest of the code reads, such as
 * the passive circle, trail and stealth canvas used by the passive handler. PopulateAssets must
 * run before any of these fields are used, since they are null until then. It reads the asset
 * bundle from an embedded resource stream and registers a resources provider for it. Then it adds
 * the sound bank bytes to SoundAPI and loads each named asset from the bundle.
 */
using Akali;
using R2API;
using R2API.Utils;
using RoR2;
using System.Reflection;
using UnityEngine;

namespace Akali
{
    public static class Assets
    {
        //Texture
        public static AssetBundleResourcesProvider Provider;
        /// <summary>
        /// The bundle is read only while this is null, so a later PopulateAssets call reuses it and
        /// reloads the named assets from it.
        /// </summary>
        public static AssetBundle MainAssetBundle = null;
        public static Sprite AkaliIcon = null;
        public static Sprite PassiveIcon = null;
        public static Sprite KunaiIcon = null;
        public static Sprite ShroudIcon = null;
        public static Sprite Ultimate1Icon = null;
        public static Sprite Ultimate2Icon = null;

        //Asset
        public static GameObject KnifeGO = null;
        public static GameObject HitFx = null;
        public static GameObject PassiveCircle = null;
        public static GameObject PassiveSpinRingAnim = null;
        public static GameObject NoiseTrail = null;
        public static GameObject SmokeScreen = null;
        public static GameObject SmokeBurstFx = null;
        public static GameObject KDAGraffitiTrail = null;

        //Material
        public static Material BodyMat = null;
        public static Material BodyMatStealth = null;
        public static Material ScytheMat = null;
        public static Material ScytheMatStealth = null;

        //UI
        public static GameObject StealthCanvas = null;


        public static void PopulateAssets()
        {
            if (MainAssetBundle == null)
            {
                using (var assetStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("PlayableAkali.akali"))
                {
                    MainAssetBundle = AssetBundle.LoadFromStream(assetStream);
                    Provider = new AssetBundleResourcesProvider("@_Akali", MainAssetBundle);
                }
            }

            // Unlike the bundle, the sound bank is read and added to SoundAPI.SoundBanks on every
            // call, not only the first.
            using (var soundStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("PlayableAkali.Akali.bnk"))
            {
                // The buffer is sized to the whole stream length so that the full bank is passed
                // as one byte array.
                var bytes = new byte[soundStream.Length];
                soundStream.Read(bytes, 0, bytes.Length);
                R2API.SoundAPI.SoundBanks.Add(bytes); //Loads sound banks
            }

            #region Load Assets

            // LoadAsset returns null when the bundle has no asset of that name and type, which
            // leaves that field null.
            AkaliIcon = MainAssetBundle.LoadAsset<Sprite>("AkaliIcon");
            PassiveIcon = MainAssetBundle.LoadAsset<Sprite>("Akali_P");
            KunaiIcon = MainAssetBundle.LoadAsset<Sprite>("Akali_Q");
            ShroudIcon = MainAssetBundle.LoadAsset<Sprite>("Akali_W");
            Ultimate1Icon = MainAssetBundle.LoadAsset<Sprite>("Akali_R");
            Ultimate2Icon = MainAssetBundle.LoadAsset<Sprite>("Akali_R2");
            KnifeGO = MainAssetBundle.LoadAsset<GameObject>("KnifePrefab");
            HitFx = MainAssetBundle.LoadAsset<GameObject>("HitFx");
            PassiveCircle = MainAssetBundle.LoadAsset<GameObject>("PassiveCircle");
            PassiveSpinRingAnim = MainAssetBundle.LoadAsset<GameObject>("AkaliPassiveSpinRing");
            NoiseTrail = MainAssetBundle.LoadAsset<GameObject>("NoiseTrail");
            SmokeScreen = MainAssetBundle.LoadAsset<GameObject>("SmokeScreen");
            SmokeBurstFx = MainAssetBundle.LoadAsset<GameObject>("SmokeBurstFx");
            StealthCanvas = MainAssetBundle.LoadAsset<GameObject>("StealthCanvas");
            KDAGraffitiTrail = MainAssetBundle.LoadAsset<GameObject>("KDAGraffitiTrail");
            BodyMat = MainAssetBundle.LoadAsset<Material>("AkaliBodyMat");
            BodyMatStealth = MainAssetBundle.LoadAsset<Material>("AkaliBodyMatStealth");
            ScytheMat = MainAssetBundle.LoadAsset<Material>("AkaliScytheMat");
            ScytheMatStealth = MainAssetBundle.LoadAsset<Material>("AkaliScytheMatStealth");

            #endregion
        }
    }
}
