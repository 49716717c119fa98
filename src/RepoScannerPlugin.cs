/*
 * Loads the config on startup, then loads the scan material and sonar clip from asset bundles
 * beside the plugin DLL. It keeps the current camera fitted with ScanPostProcess and
 * ScanController, which share one copy of that material. The hook is retried every frame and after
 * each scene load, so a camera that a new scene replaces gets its own components.
 */
using System.IO;
using System.Reflection;
using BepInEx;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace RepoTerrainScanner
{
    [BepInPlugin("com.mod.repoterrainscanner", "Repo Terrain Scanner", "3.1.0")]
    public class RepoScannerPlugin : BaseUnityPlugin
    {
        internal static BepInEx.Logging.ManualLogSource ModLogger;

        public static RepoScannerPlugin Instance { get; private set; }
        public static RepoConfig ConfigInstance { get; private set; }
        
        public Material ScanMat { get; private set; }
        public AudioClip ScanAudioClip { get; private set; }

        private void Awake()
        {
            Instance = this;
            ModLogger = Logger;
            ModLogger.LogInfo("=== [RepoTerrainScanner] Iniciando (Sistema Modular v3.1.0) ===");

            // The config is built before LoadBundles and the scene hook, because ScanSettingsData
            // reads ConfigInstance.
            ConfigInstance = new RepoConfig(Config);
            LoadBundles();
            SceneManager.sceneLoaded += delegate(Scene scene, LoadSceneMode mode) { EnsureCameraHook(); };
        }

        private void LoadBundles()
        {
            string pluginDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            
            // Cargar bundle de material del escaner
            string bundlePath = Path.Combine(pluginDir, "scanwave.bundle");
            // A missing material bundle is logged as an error, because without ScanMat
            // EnsureCameraHook never attaches anything; a bundle that holds no Material leaves
            // ScanMat null with no log at all.
            if (File.Exists(bundlePath))
            {
                AssetBundle b = AssetBundle.LoadFromFile(bundlePath);
                if (b != null)
                {
                    var mats = b.LoadAllAssets<Material>();
                    if (mats.Length > 0)
                    {
                        ScanMat = mats[0];
                        ModLogger.LogInfo("[RepoTerrainScanner] scanwave.bundle cargado con exito.");
                    }
                }
            }
            else
            {
                ModLogger.LogError("[RepoTerrainScanner] No se encontro scanwave.bundle en: " + bundlePath);
            }

            // Cargar bundle de audio del escaner
            string audioBundlePath = Path.Combine(pluginDir, "scansound.bundle");
            if (File.Exists(audioBundlePath))
            {
                AssetBundle b = AssetBundle.LoadFromFile(audioBundlePath);
                if (b != null)
                {
                    // Prefers the clip named darkSonar and falls back to the first AudioClip in
                    // the bundle; a missing sound bundle is only a warning, since nothing here
                    // depends on ScanAudioClip.
                    AudioClip clip = b.LoadAsset<AudioClip>("darkSonar");
                    if (clip == null)
                    {
                        var clips = b.LoadAllAssets<AudioClip>();
                        if (clips.Length > 0)
                        {
                            clip = clips[0];
                        }
                    }
                    if (clip != null)
                    {
                        ScanAudioClip = clip;
                        ModLogger.LogInfo($"[RepoTerrainScanner] Sonido del escaner ({clip.name}) cargado con exito.");
                    }
                }
            }
            else
            {
                ModLogger.LogWarning("[RepoTerrainScanner] No se encontro scansound.bundle en: " + audioBundlePath);
            }
        }

        /// <summary>
        /// Polling each frame catches cameras that appear after sceneLoaded fires, and the
        /// ScanController check limits this to one hook per camera.
        /// </summary>
        private void Update() => EnsureCameraHook();

        public void EnsureCameraHook()
        {
            if (ScanMat == null) return;
            Camera cam = Camera.main ?? FindObjectOfType<Camera>();
            if (cam == null) return;

            if (cam.gameObject.GetComponent<ScanController>() == null)
            {
                // Each hooked camera gets its own copy of ScanMat, and both components receive
                // that same copy; a ScanPostProcess already on the camera is reused rather than
                // added twice.
                Material instanceMat = new Material(ScanMat);
                var postEffect = cam.gameObject.GetComponent<ScanPostProcess>() ?? cam.gameObject.AddComponent<ScanPostProcess>();
                postEffect.scanMaterial = instanceMat;

                var c = cam.gameObject.AddComponent<ScanController>();
                c.scanMaterial = instanceMat;
            }
        }
    }

    /// <summary>
    /// A plain holder that pairs a Material with a Coroutine handle.
    /// </summary>
    public class ActiveWave
    {
        public Material Mat;
        public Coroutine Routine;
    }

    public class ScannerPlayerProxy : MonoBehaviour
    {
        public PhysGrabObject pgo;
        public Material invMat;

        /// <summary>
        /// LateUpdate runs after every Update, so each frame pgo.centerPoint is left at this
        /// object's position.
        /// </summary>
        private void LateUpdate()
        {
            if (pgo != null)
            {
                pgo.centerPoint = transform.position;
            }
        }

        /// <summary>
        /// Destroys invMat along with the component, because a Material created at runtime is not
        /// freed when its GameObject is destroyed.
        /// </summary>
        private void OnDestroy()
        {
            if (invMat != null)
            {
                UnityEngine.Object.Destroy(invMat);
            }
        }
    }
}
