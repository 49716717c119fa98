/*
 * Checks the local scan from key press to cleanup. One test walks the configured key through held,
 * released and cooldown-blocked presses. Another follows a wave's shader values from start to max
 * distance, then checks its removal from the post process and the render texture passes. The last
 * checks that each sender owns one wave material, which a repeat scan restarts in place.
 */
using Photon.Pun;
using ExitGames.Client.Photon;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace RepoTerrainScanner.Tests
{
    public class ScanTests
    {
        [Fact]
        public void ConfiguredKeyFiresOncePerPressOutsideTheCooldown()
        {
            using var h = new Harness();
            h.StartLevel("ActiveKey = F", "ScanCooldown = 1", "ScanDuration = 0.5");
            Harness.Grabbable<EnemyRigidbody>(1f);

            // C is not the configured key, so nothing is scanned.
            Harness.Press(Key.C);
            Harness.Step(1f);
            Assert.Empty(Harness.Shown);

            EngineHost.Press(Key.F);
            // F stays held for 2 seconds and yields only one scan, so holding the key does not
            // repeat.
            Harness.Step(2f);
            Assert.Single(Harness.Shown);

            EngineHost.Release(Key.F);
            Harness.Step(0.1f);
            Harness.Press(Key.F);
            Harness.Step(0.5f);
            // The first F scan came at t=1 and this one at t=3.1, past the 1-second cooldown.
            Assert.Equal(2, Harness.Shown.Count);

            Harness.Press(Key.F);
            Harness.Step(0.5f);
            // This press at t=3.6 is 0.5 seconds after the last scan, inside the cooldown, so it
            // is ignored.
            Assert.Equal(2, Harness.Shown.Count);

            Harness.Press(Key.F);
            Harness.Step(0.5f);
            // At t=4.1 exactly one second has passed, which counts as outside the cooldown.
            Assert.Equal(3, Harness.Shown.Count);
        }

        [Fact]
        public void WaveRunsThroughThePostProcessToMaxDistanceAndCleansUp()
        {
            using var h = new Harness();
            Camera cam = h.StartLevel("ScanMaxDistance = 20", "ScanDuration = 2", "ScanRange = 8", "ScanColorHead = FF0000FF");
            cam.transform.position = new Vector3(1f, 2f, 3f);
            var image = new RenderTexture(8, 8, 0) { passes = { new Material(Shader.Find("Stale")) } };
            cam.targetTexture = image;
            Harness.Step(0.1f);
            // A pass left on the camera's render texture is cleared on the first update.
            Assert.Empty(image.passes);

            Harness.Press();
            ScanPostProcess post = cam.GetComponent<ScanPostProcess>();
            Material wave = Assert.Single(post.activeMaterials);
            // Each scan uses its own copy of the shared material, and that copy is the only pass
            // added to the image.
            Assert.NotSame(post.scanMaterial, wave);
            Assert.Equal(new[] { wave }, image.passes);
            Matrix4x4 viewProj = GL.GetGPUProjectionMatrix(cam.projectionMatrix, false) * cam.worldToCameraMatrix;
            Assert.Equal(viewProj.inverse, wave.GetMatrix("_InverseViewProj"));
            Assert.Equal((Vector4)cam.transform.position, wave.GetVector("scanCenterWS"));
            Assert.Equal(Color.red, wave.GetColor("scanColorHead"));
            Assert.Equal(RepoScannerPlugin.ConfigInstance.ScanColor.Value, wave.GetColor("scanColor"));
            Assert.Equal(1f, wave.GetFloat("headScanLineWidth"));

            Harness.Step(0.9f);
            // The expected values put the wave at its midpoint: distance 10 of 20, full
            // brightness, and range 4.5, halfway from 1 to 8.
            Assert.Equal(10f, wave.GetFloat("headScanLineDistance"), 3);
            Assert.Equal(1f, wave.GetFloat("headScanLineBrightness"), 3);
            Assert.Equal(4.5f, wave.GetFloat("scanRange"), 3);

            Harness.Step(1.1f);
            Assert.Equal(20f, wave.GetFloat("headScanLineDistance"));
            Assert.Equal(0f, wave.GetFloat("headScanLineBrightness"));
            Assert.Equal(8f, wave.GetFloat("scanRange"));
            Assert.Empty(post.activeMaterials);
            // At the end, the material is removed from the list and destroyed. The render texture
            // pass is cleared on the following update.
            Assert.True(wave == null);
            Harness.Step(0.1f);
            Assert.Empty(image.passes);
        }

        [Fact]
        public void EachPlayerHasItsOwnWaveAndANewScanRestartsIt()
        {
            using var h = new Harness();
            Camera cam = h.StartLevel();
            ScanPostProcess post = cam.GetComponent<ScanPostProcess>();
            Harness.Press();
            var scan = new EventData { Code = ScanController.SCAN_EVENT_CODE, Sender = 2, CustomData = Harness.Payload(Vector3.zero, Color.blue, 30f, 3f) };
            PhotonNetwork.Receive(scan);
            Assert.Equal(2, post.activeMaterials.Count);
            Material remote = post.activeMaterials[1];
            Assert.NotSame(post.activeMaterials[0], remote);

            Harness.Step(1f);
            Assert.True(remote.GetFloat("headScanLineDistance") > 9f);
            // A repeat scan from the same sender resets its existing material in place rather than
            // adding one. The list keeps the same two objects, and the distance drops below 2.
            PhotonNetwork.Receive(scan);
            Assert.Equal(new[] { post.activeMaterials[0], remote }, post.activeMaterials);
            Assert.True(remote.GetFloat("headScanLineDistance") < 2f);
            Harness.Step(1f);
            Assert.Equal(11f, remote.GetFloat("headScanLineDistance"), 3);

            Harness.Step(1.5f);
            Assert.Equal(2, post.activeMaterials.Count);
            Harness.Step(1f);
            // The restarted remote wave outlasts 2.5 more seconds but is gone and destroyed after
            // 3.5.
            Assert.Single(post.activeMaterials);
            Assert.True(remote == null);
        }
    }
}
