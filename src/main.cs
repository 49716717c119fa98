/*
 * Harmony prefix patches let callers skip the Awake of ValuableDiscoverCustom and PhysGrabObject
 * by setting shared static flags, and two Unity components draw scan visuals. ScanMarker shrinks
 * and fades a marker over four seconds, then destroys it. ScanPostProcess runs the camera image
 * through a list of materials in turn. Awake runs when an object is created, so a flag only has an
 * effect if it is true at that moment, and it stays in effect until it is reset.
 */
using HarmonyLib;
using UnityEngine;
using System.Collections.Generic;

namespace RepoTerrainScanner
{
    [HarmonyPatch]
    public static class ScanControllerPatches
    {
        /// <summary>
        /// While true, the prefix returns false, so Harmony skips the original Awake of every
        /// ValuableDiscoverCustom created in that time.
        /// </summary>
        public static bool shouldSuppressValuableDiscoverCustomAwake = false;
        public static bool shouldSuppressPhysGrabObjectAwake = false;

        // Patch 1: ValuableDiscoverCustom.Awake
        [HarmonyPatch(typeof(ValuableDiscoverCustom), "Awake")]
        [HarmonyPrefix]
        public static bool SuppressValuableDiscoverCustomAwake()
        {
            // A Harmony prefix that returns false skips the original method, and one that returns
            // true lets it run.
            return !shouldSuppressValuableDiscoverCustomAwake;
        }

        // Patch 2: PhysGrabObject.Awake
        [HarmonyPatch(typeof(PhysGrabObject), "Awake")]
        [HarmonyPrefix]
        public static bool SuppressPhysGrabObjectAwake()
        {
            return !shouldSuppressPhysGrabObjectAwake;
        }
    }

    // ════════════════════════════════════════════════════════════════
    // VISUALS
    // ════════════════════════════════════════════════════════════════
    public class ScanMarker : MonoBehaviour
    {
        private float lifetime = 4f;
        private float timer = 0f;
        private Material mat;
        private Color startColor;

        private void Start()
        {
            // Reading Renderer.material gives this marker its own material instance, so its fade
            // affects no other object, and OnDestroy frees that instance.
            mat = GetComponent<Renderer>().material;
            startColor = mat.color;
            transform.localScale = Vector3.one * 0.45f;
        }

        private void Update()
        {
            timer += Time.deltaTime;
            // t runs from 0 to 1 over the lifetime. For example, after 1 s t is 0.25, which gives
            // alpha 0.75 and scale 0.3375.
            float t = timer / lifetime;

            if (t >= 1f)
            {
                Destroy(gameObject);
                return;
            }

            Color c = startColor;
            c.a = Mathf.Lerp(1f, 0f, t);
            mat.color = c;

            transform.localScale = Vector3.Lerp(Vector3.one * 0.45f, Vector3.zero, t);
        }

        private void OnDestroy()
        {
            if (mat != null) Destroy(mat);
        }
    }

    [RequireComponent(typeof(Camera))]
    public class ScanPostProcess : MonoBehaviour
    {
        public Material scanMaterial;
        public List<Material> activeMaterials = new List<Material>();
        private Camera _cam;

        private void Awake()
        {
            _cam = GetComponent<Camera>();
            if (_cam != null)
            {
                // Makes the camera render a depth texture that the scan materials can read.
                _cam.depthTextureMode |= DepthTextureMode.Depth;
            }
        }

        private void OnRenderImage(RenderTexture src, RenderTexture dest)
        {
            if (activeMaterials.Count == 0 || _cam == null)
            {
                Graphics.Blit(src, dest);
                return;
            }

            // The GPU projection matrix times the view matrix, inverted, maps clip-space positions
            // back to world space.
            Matrix4x4 proj = GL.GetGPUProjectionMatrix(_cam.projectionMatrix, false);
            Matrix4x4 viewProj = proj * _cam.worldToCameraMatrix;
            Matrix4x4 invViewProj = viewProj.inverse;

            RenderTexture temp1 = RenderTexture.GetTemporary(src.width, src.height, 0, src.format);
            RenderTexture temp2 = RenderTexture.GetTemporary(src.width, src.height, 0, src.format);

            Graphics.Blit(src, temp1);

            // When toggle is true, the latest image is in temp1. Each blit writes to the other
            // texture and flips toggle, so two materials go temp1→temp2→temp1. Null materials are
            // skipped without flipping.
            bool toggle = true;

            for (int i = 0; i < activeMaterials.Count; i++)
            {
                Material m = activeMaterials[i];
                if (m == null) continue;

                m.SetMatrix("_InverseViewProj", invViewProj);

                if (toggle)
                {
                    Graphics.Blit(temp1, temp2, m);
                }
                else
                {
                    Graphics.Blit(temp2, temp1, m);
                }
                toggle = !toggle;
            }

            Graphics.Blit(toggle ? temp1 : temp2, dest);

            // Temporaries are released every frame so that none are held between frames.
            RenderTexture.ReleaseTemporary(temp1);
            RenderTexture.ReleaseTemporary(temp2);
        }
    }
}
