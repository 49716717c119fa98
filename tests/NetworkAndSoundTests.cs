/*
 * Checks the multiplayer path and scan sound. A local press in a room sends one event to the other
 * players. A received event starts a wave in the post process but reveals nothing locally.
 * Truncated payloads are ignored. Separate tests check where and how loudly the sonar plays for
 * local and remote scans, as config edits switch remote sound and all sound on or off.
 */
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using Xunit;

namespace RepoTerrainScanner.Tests
{
    public class NetworkAndSoundTests
    {
        [Fact]
        public void InARoomAScanIsSentToOthersAndAnotherPlayersScanOnlyAnimates()
        {
            using var h = new Harness();
            Camera cam = h.StartLevel("ScanLineWidth = 2", "ScanMaxDistance = 25");
            cam.transform.position = new Vector3(1f, 2f, 3f);
            Harness.Grabbable<EnemyRigidbody>(4f);
            // The room and actor number are set after StartLevel and before the press that must
            // send.
            PhotonNetwork.InRoom = true;
            PhotonNetwork.LocalPlayer.ActorNumber = 7;

            Harness.Press();
            var sent = Assert.Single(PhotonNetwork.Sent);
            // The event goes only to the other players and is sent reliably.
            Assert.Equal((ScanController.SCAN_EVENT_CODE, ReceiverGroup.Others, true), (sent.code, sent.options.Receivers, sent.sendOptions.Reliability));
            RepoConfig cfg = RepoScannerPlugin.ConfigInstance;
            Color head = cfg.ScanColorHead.Value, body = cfg.ScanColor.Value;
            // The expected payload holds 17 values: camera position, head colour RGBA, body colour
            // RGBA, the configured line width 2, then further values including the max distance
            // 25.
            Assert.Equal(new object[] { 1f, 2f, 3f, head.r, head.g, head.b, head.a, body.r, body.g, body.b, body.a, 2f, 1f, 1f, 5f, 25f, 5f }, (object[])sent.content);
            Harness.Step(1f);
            Assert.Single(Harness.Shown);

            ScanPostProcess post = cam.GetComponent<ScanPostProcess>();
            // A scan from sender 2 adds a second wave material that carries the sender's blue head
            // colour.
            PhotonNetwork.Receive(new EventData { Code = ScanController.SCAN_EVENT_CODE, Sender = 2, CustomData = Harness.Payload(new Vector3(0f, 0f, 4f), Color.blue, 30f, 1f) });
            Assert.Equal(Color.blue, post.activeMaterials[1].GetColor("scanColorHead"));
            Assert.Equal(3f, post.activeMaterials[1].GetFloat("headScanLineDistance"), 3);
            // A payload cut to 16 values is ignored, so the wave count stays at 2.
            PhotonNetwork.Receive(new EventData { Code = ScanController.SCAN_EVENT_CODE, Sender = 3, CustomData = Harness.Payload(Vector3.zero, Color.blue, 30f, 1f).Take(16).ToArray() });
            Assert.Equal(2, post.activeMaterials.Count);
            Harness.Step(1.5f);
            // The remote wave has ended after 1.5 seconds and only the local one remains.
            Assert.Single(post.activeMaterials);
            // The remote scan did not add to Shown, so receiving a scan only animates.
            Assert.Single(Harness.Shown);
        }

        [Fact]
        public void SonarPlaysForLocalScansAndForOthersOnlyWhenEnabled()
        {
            using var h = new Harness();
            Camera cam = h.StartLevel("ScanCooldown = 0");
            cam.transform.position = new Vector3(0f, 1.6f, 0f);
            var remote = new EventData { Code = ScanController.SCAN_EVENT_CODE, Sender = 2, CustomData = Harness.Payload(new Vector3(0f, 0f, 9f), Color.blue, 30f, 1f) };

            Harness.Press();
            PhotonNetwork.Receive(remote);
            // By default only the local scan plays, at the camera position and volume 0.8. The
            // remote scan is silent.
            var played = Assert.Single(AudioSource.played);
            Assert.Equal((RepoScannerPlugin.Instance.ScanAudioClip, cam.transform.position, 0.8f), played);

            Harness.Edit("EnableRemotePlayerSound", "true");
            Harness.Edit("ScanSoundVolume", "0.5");
            // ScanCooldown is 0, so a short step is enough before the next press fires.
            Harness.Step(0.1f);
            Harness.Press();
            PhotonNetwork.Receive(remote);
            // With remote sound on, the local sonar plays at the camera and the remote one at its
            // scan centre (0,0,9), both at volume 0.5.
            Assert.Equal(new[] { (cam.transform.position, 0.5f), (new Vector3(0f, 0f, 9f), 0.5f) }, AudioSource.played.Skip(1).Select(p => (p.position, p.volume)));

            Harness.Edit("EnableScanSound", "false");
            Harness.Step(0.1f);
            Harness.Press();
            PhotonNetwork.Receive(remote);
            // Turning off EnableScanSound silences the remote scan too, so the count stays at 3.
            Assert.Equal(3, AudioSource.played.Count);
        }
    }
}
