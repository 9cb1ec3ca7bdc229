/*
 * Replaces the body's visible model with a prefab from the mod's asset bundle when the component
 * starts. Start finds the direction, body and motor components under the root object and hides
 * every skinned and plain mesh renderer under the current animator. It swaps the crosshair, then
 * parents the new model at the animator's position and rotation. Assets.PopulateAssets must have
 * loaded the bundle before Start runs.
 */
using Akali;
using R2API;
using R2API.Utils;
using RoR2;
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace Akali
{
    public class AkaliModelSwap : MonoBehaviour
    {
        CharacterDirection direction;
        CharacterBody self;
        CharacterMotor motor;

        void Start()
        {
            var modelToEquip = UnityEngine.Object.Instantiate(Assets.MainAssetBundle.LoadAsset<GameObject>("Akali_Obj"));
            direction = transform.root.GetComponentInChildren<CharacterDirection>();
            self = transform.root.GetComponentInChildren<CharacterBody>();
            motor = transform.root.GetComponentInChildren<CharacterMotor>();

            var skinnedMeshRenderers = direction.modelAnimator.GetComponentsInChildren<SkinnedMeshRenderer>();
            foreach (var renderer in skinnedMeshRenderers)
            {
                renderer.gameObject.SetActive(false);
            }
            var meshRenderers = direction.modelAnimator.GetComponentsInChildren<MeshRenderer>();
            foreach (var renderer in meshRenderers)
            {
                renderer.gameObject.SetActive(false);
            }

            self.crosshairPrefab = Resources.Load<GameObject>("prefabs/crosshair/simpledotcrosshair");

            modelToEquip.transform.position = direction.modelAnimator.transform.position;
            modelToEquip.transform.rotation = direction.modelAnimator.transform.rotation;
            modelToEquip.transform.SetParent(direction.modelAnimator.transform);
            // After this, any code that reads direction.modelAnimator drives the new model's
            // Animator, not the hidden one.
            direction.modelAnimator = modelToEquip.GetComponentInChildren<Animator>();
            var model = self.GetComponentInChildren<CharacterModel>();
            // The display rule set is cleared only when a CharacterModel is found.
            if (model != null) model.itemDisplayRuleSet = null;
        }
    }
}
