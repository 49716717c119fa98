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

            Assert.Contains("=== [RepoTerrainScanner] Iniciando (Sistema Modular v3.1.0) ===", h.Log);
            string section = null;
            var written = File.ReadAllLines(Harness.ConfigPath)
                .Select(l => l.StartsWith("[") ? section = l : l)
                .Where(l => l.Contains(" = ") && !l.StartsWith("#"))
                .ToDictionary(l => l.Split(" = ")[0], l => section);
            var fields = typeof(RepoConfig).GetFields().Select(f => f.Name).ToList();
            Assert.Equal(fields.OrderBy(n => n), written.Keys.OrderBy(n => n));
            Assert.Equal(new[] { "[General]:11", "[Experimental]:1", "[Style]:16" }, written.GroupBy(w => w.Value).Select(g => g.Key + ":" + g.Count()));
            Assert.Equal("ScanWave", RepoScannerPlugin.Instance.ScanMat.name);
            Assert.Equal("darkSonar", RepoScannerPlugin.Instance.ScanAudioClip.name);
            ScanPostProcess post = cam.GetComponent<ScanPostProcess>();
            Assert.Single(Object.FindObjectsOfType<ScanController>());
            Assert.Single(Object.FindObjectsOfType<ScanPostProcess>());
            Assert.Same(post.scanMaterial, cam.GetComponent<ScanController>().scanMaterial);
            Assert.NotSame(RepoScannerPlugin.Instance.ScanMat, post.scanMaterial);
        }
    }
}
