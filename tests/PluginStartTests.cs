/*
 * Checks plugin startup. The config file must be written with every RepoConfig field in its
 * section. The asset bundles must supply the wave material and sonar clip, and the main camera
 * must get exactly one controller and one post process. Other tests cover missing bundle files and
 * saved or hand-edited config values. They also check that a camera created after the scene loaded
 * is hooked on a later update.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace RepoTerrainScanner.Tests
{
    public class PluginStartTests
    {
        [Fact]
        public void StartWritesConfigLoadsBundlesAndHooksTheCameraOnce()
        {
            using var h = new Harness();
            Camera cam = h.StartLevel();
            Harness.Step(0.3f);

            Assert.Contains("[Info   :Repo Terrain Scanner] === [RepoTerrainScanner] Iniciando (Sistema Modular v3.1.0) ===", h.Log);
            string section = null;
            // The Select lambda assigns each header line to section as a side effect. Each key
            // then maps to the latest header above it, and lines starting with # are dropped.
            var written = File.ReadAllLines(Harness.ConfigPath)
                .Select(l => l.StartsWith("[") ? section = l : l)
                .Where(l => l.Contains(" = ") && !l.StartsWith("#"))
                .ToDictionary(l => l.Split(" = ")[0], l => section);
            var fields = typeof(RepoConfig).GetFields().Select(f => f.Name).ToList();
            // Every public RepoConfig field has exactly one key in the file, and the file has no
            // extra keys.
            Assert.Equal(fields.OrderBy(n => n), written.Keys.OrderBy(n => n));
            // GroupBy keeps first-seen order, so this also fixes the order of sections in the
            // file.
            Assert.Equal(new[] { "[General]:11", "[Experimental]:1", "[Style]:16" }, written.GroupBy(w => w.Value).Select(g => g.Key + ":" + g.Count()));
            Assert.Equal("ScanWave", RepoScannerPlugin.Instance.ScanMat.name);
            Assert.Equal("darkSonar", RepoScannerPlugin.Instance.ScanAudioClip.name);
            ScanPostProcess post = cam.GetComponent<ScanPostProcess>();
            Assert.Single(Object.FindObjectsOfType<ScanController>());
            Assert.Single(Object.FindObjectsOfType<ScanPostProcess>());
            Assert.Same(post.scanMaterial, cam.GetComponent<ScanController>().scanMaterial);
            // Controller and post process share one material, which is a copy and not the bundle
            // asset itself.
            Assert.NotSame(RepoScannerPlugin.Instance.ScanMat, post.scanMaterial);
        }

        [Fact]
        public void BundlesPreferDarkSonarAndReportMissingFiles()
        {
            using (var h = new Harness())
            {
                // Each bundle is described as newline-separated type and name entries. darkSonar
                // is chosen even when listed second.
                h.StartLevelWithBundles("Material ScanWave", "AudioClip first\nAudioClip darkSonar");
                Assert.Equal("darkSonar", RepoScannerPlugin.Instance.ScanAudioClip.name);
            }
            using (var h = new Harness())
            {
                h.StartLevelWithBundles("Material ScanWave", "AudioClip first\nAudioClip second");
                // Without darkSonar, the first clip in the bundle is used.
                Assert.Equal("first", RepoScannerPlugin.Instance.ScanAudioClip.name);
            }
            using (var h = new Harness())
            {
                // A missing sound bundle only logs a warning. Scanning still makes a wave but
                // plays nothing.
                Camera cam = h.StartLevelWithBundles("Material ScanWave", null);
                Assert.Contains("[Warning:Repo Terrain Scanner] [RepoTerrainScanner] No se encontro scansound.bundle en: ", h.Log);
                Harness.Press();
                Assert.Single(cam.GetComponent<ScanPostProcess>().activeMaterials);
                Assert.Empty(AudioSource.played);
            }
            using (var h = new Harness())
            {
                // A missing wave bundle is logged as an error, and no camera component is added
                // even after an update.
                Camera cam = h.StartLevelWithBundles(null, "AudioClip darkSonar");
                Assert.Contains("[Error  :Repo Terrain Scanner] [RepoTerrainScanner] No se encontro scanwave.bundle en: ", h.Log);
                Harness.Step(0.3f);
                Assert.Null(cam.GetComponent<ScanController>());
                Assert.Null(cam.GetComponent<ScanPostProcess>());
            }
        }

        [Fact]
        public void SavedValueWinsAndHandEditAppliesAtNextPress()
        {
            using var h = new Harness();
            Camera cam = h.StartLevel("ScanMaxDistance = 12");
            // The value already saved in the config file, 12, is the one read at start.
            Assert.Equal(12f, RepoScannerPlugin.ConfigInstance.ScanMaxDistance.Value);

            // Colours are written as RRGGBBAA hex, so 00FF00FF reads as green.
            Harness.Edit("ScanColor", "00FF00FF");
            Harness.Edit("ScanLineWidth", "2.5");
            Harness.Press();
            Material wave = cam.GetComponent<ScanPostProcess>().activeMaterials[0];
            Assert.Equal(Color.green, wave.GetColor("scanColor"));
            Assert.Equal(2.5f, wave.GetFloat("scanLineWidth"));
        }

        [Fact]
        public void CameraIsHookedAtSceneLoadAndLaterCamerasByUpdate()
        {
            using var h = new Harness();
            Camera cam = h.StartLevel();
            Assert.NotNull(cam.GetComponent<ScanController>());

            // After the first camera is destroyed, a new MainCamera-tagged camera is hooked within
            // one 0.1-second step and given the same shared material.
            Object.Destroy(cam.gameObject);
            Camera later = new GameObject("Later Camera") { tag = "MainCamera" }.AddComponent<Camera>();
            Harness.Step(0.1f);
            Assert.NotNull(later.GetComponent<ScanController>());
            Assert.Same(later.GetComponent<ScanController>().scanMaterial, later.GetComponent<ScanPostProcess>().scanMaterial);
        }
    }
}
