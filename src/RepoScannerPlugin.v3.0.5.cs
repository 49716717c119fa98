/*
 * Loads the scan material from an asset bundle next to the mod's DLL, builds the shared config,
 * and attaches the scan components to whichever camera is current. It checks on each scene load
 * and again every frame. The presence of a ScanController on the camera marks it as hooked, so the
 * per-frame check does nothing once a camera is set up.
 */
using BepInEx;
using BepInEx.Logging;
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Photon.Pun;

namespace RepoTerrainScanner;

[BepInPlugin("com.mod.repoterrainscanner", "Repo Terrain Scanner", "3.0.5")]
public class RepoScannerPlugin : BaseUnityPlugin
{
    public static RepoScannerPlugin Instance { get; private set; } = null!;
    public static RepoConfig ConfigInstance { get; private set; } = null!;
    internal static ManualLogSource ModLogger = null!;
    public Material ScanMat { get; private set; } = null!;

    private void Awake()
    {
        Instance = this;
        ModLogger = base.Logger;
        ModLogger.LogInfo("=== [RepoTerrainScanner] Iniciando (Sistema Modular v3.0.5) ===");
        ConfigInstance = new RepoConfig(base.Config);

        LoadBundle();
        UnityEngine.SceneManagement.SceneManager.sceneLoaded += (scene, mode) => EnsureCameraHook();
    }

    private void LoadBundle()
    {
        string dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        string path = Path.Combine(dir, "scanwave.bundle");

        // Without the bundle, ScanMat stays null and EnsureCameraHook returns at once, so the
        // scanner never attaches.
        if (!File.Exists(path))
        {
            ModLogger.LogError($"[RepoTerrainScanner] No se encontro scanwave.bundle en: {path}");
            return;
        }

        var bundle = AssetBundle.LoadFromFile(path);
        if (bundle != null)
        {
            var mats = bundle.LoadAllAssets<Material>();
            // Only the first material in the bundle is used.
            if (mats.Length > 0) ScanMat = mats[0];
        }
    }

    private void Update()
    {
        EnsureCameraHook();
    }

    public void EnsureCameraHook()
    {
        if (ScanMat == null) return;
        Camera mainCam = Camera.main ?? UnityEngine.Object.FindObjectOfType<Camera>();
        if (mainCam == null) return;

        if (mainCam.gameObject.GetComponent<ScanController>() == null)
        {
            // A single copy of the bundle material is shared by the post-process and the
            // controller; the controller copies it again for each wave.
            Material m = new Material(ScanMat);
            ScanPostProcess proc = mainCam.gameObject.GetComponent<ScanPostProcess>() ?? mainCam.gameObject.AddComponent<ScanPostProcess>();
            proc.scanMaterial = m;

            ScanController ctrl = mainCam.gameObject.AddComponent<ScanController>();
            ctrl.scanMaterial = m;
        }
    }
}
