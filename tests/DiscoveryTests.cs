/*
 * Covers what one scan reveals and in what order. Each test builds a level through the harness,
 * places objects at set distances along z, presses the scan key and steps time, then reads the
 * shown discoveries. The nearest target comes first, and each category gets its configured colour.
 * Config edits made mid-test change which categories the next press includes. Harness.Shown
 * accumulates across presses, so later checks use Skip to look only at the newest entries.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace RepoTerrainScanner.Tests
{
    public class DiscoveryTests
    {
        /// <summary>
        /// Expected colours come from the live config rather than literals, so this is only
        /// meaningful after StartLevel has created the plugin.
        /// </summary>
        private static RepoConfig Cfg => RepoScannerPlugin.ConfigInstance;

        [Fact]
        public void CategoriesShowNearestFirstInTheirColourSkippingCartFarAndDisabled()
        {
            using var h = new Harness();
            h.StartLevel();
            // Distances 2, 4, 6 and 8 give one target per category, so the expected order is
            // enemy, valuable, cosmetic, item.
            var enemy = Harness.Grabbable<EnemyRigidbody>(2f).gameObject;
            var valuable = Harness.Grabbable<ValuableObject>(4f).gameObject;
            // The valuable gets a second collider, and the assertion still expects it only once,
            // so extra colliders on one object must not add duplicate entries.
            new GameObject("Second collider").AddComponent<Collider>().transform.SetParent(valuable.transform, false);
            var cosmetic = Harness.Grabbable<ValuableDiscoverCustom>(6f).gameObject;
            var item = Harness.Grabbable<ItemAttributes>(8f).gameObject;
            // This valuable at distance 3 would otherwise sit second, so its absence shows that
            // objects flagged in a cart are skipped.
            Harness.Grabbable<ValuableObject>(3f).gameObject.AddComponent<PhysGrabObjectImpactDetector>().inCart = true;
            // At 31 units this valuable is expected to be left out as too far away.
            Harness.Grabbable<ValuableObject>(31f);

            Harness.Press();
            Harness.Step(6f);
            Assert.Equal(new[] { enemy, valuable, cosmetic, item }, Harness.Shown.Select(f => f.target.gameObject));
            Assert.Equal(new[] { Cfg.ScanColorEnemy.Value, Cfg.ScanColorValuable.Value, Cfg.ScanColorCosmetic.Value, Cfg.ScanColorItem.Value },
                Harness.Shown.Select(f => f.colorCorner));
            Color red = Cfg.ScanColorEnemy.Value;
            // The middle colour is the corner colour's RGB scaled by 0.4 with alpha 0.3. A corner
            // of (1, 0, 0) would give (0.4, 0, 0, 0.3). The wait time is 5.
            Assert.Equal((ValuableDiscoverGraphic.State.Attached, new Color(red.r * 0.4f, red.g * 0.4f, red.b * 0.4f, 0.3f), 5f),
                (Harness.Shown[0].state, Harness.Shown[0].colorMiddle, Harness.Shown[0].waitTime));

            Harness.Edit("EnableItemScan", "false");
            Harness.Edit("EnableEnemyScan", "false");
            Harness.Press();
            Harness.Step(6f);
            // The first scan added four entries, so Skip(4) isolates the second scan, which now
            // leaves out both the enemy and the item.
            Assert.Equal(new[] { valuable, cosmetic }, Harness.Shown.Skip(4).Select(f => f.target.gameObject));
        }

        [Fact]
        public void PlayersAndExtractionPointsShowThroughProxies()
        {
            using var h = new Harness();
            h.StartLevel("ScanDuration = 2");
            GameObject self = Harness.Place("Me", 2f);
            PlayerAvatar.instance = self.AddComponent<PlayerAvatar>();
            GameObject other = Harness.Place("Player 2", 25f);
            other.AddComponent<PlayerAvatar>();
            GameObject active = Harness.Place("Extraction", 10f);
            active.AddComponent<ExtractionPoint>();
            GameObject done = Harness.Place("Completed extraction", 12f);
            done.AddComponent<ExtractionPoint>().isCompletedRightAway = true;

            Harness.Press();
            // The other player moves from 25 to 5 after the press. The expected order then lists
            // them second, which matches the new distance, not the 12 of the completed extraction.
            other.transform.position = new Vector3(0f, 0f, 5f);
            Harness.Step(2f);
            // Shown targets are children of the scanned objects, so the test compares their
            // parents.
            Assert.Equal(new[] { self, other, active, done }, Harness.Shown.Select(f => f.target.transform.parent.gameObject));
            Assert.Equal(new[] { Cfg.ScanColorPlayer.Value, Cfg.ScanColorPlayer.Value, Cfg.ScanColorExtraction.Value, Cfg.ScanColorExtractionInactive.Value },
                Harness.Shown.Select(f => f.colorCorner));
            // Players wait 3 and extraction points 4, with ScanDuration set to 2.
            Assert.Equal(new[] { 3f, 3f, 4f, 4f }, Harness.Shown.Select(f => f.waitTime));
            // Both suppression flags must be back to false once the scan has run.
            Assert.False(ScanControllerPatches.shouldSuppressPhysGrabObjectAwake || ScanControllerPatches.shouldSuppressValuableDiscoverCustomAwake);

            Harness.Edit("EnableSelfScan", "false");
            Harness.Edit("ShowInactiveExtractions", "false");
            Harness.Step(5f);
            Harness.Press();
            Harness.Step(2f);
            // After the edits, the second scan drops the player's own avatar and the completed
            // extraction.
            Assert.Equal(new[] { other, active }, Harness.Shown.Skip(4).Select(f => f.target.transform.parent.gameObject));
            // The other player's target is reused across the two scans, not recreated.
            Assert.Same(Harness.Shown[1].target, Harness.Shown[4].target);
            // Exactly one proxy is expected under the other player, so repeated scans must not
            // stack proxies.
            Assert.Single(Object.FindObjectsOfType<ScannerPlayerProxy>(), p => p.transform.parent == other.transform);
        }

        [Fact]
        public void WithoutTheDiscoveryUiPlayersAndExtractionPointsGetFadingMarkers()
        {
            using var h = new Harness();
            // Here scanned players and extraction points are expected to get fading markers
            // instead of shown entries.
            h.StartLevel(false);
            Harness.Place("Player 2", 3f).AddComponent<PlayerAvatar>();
            Harness.Place("Extraction", 5f).AddComponent<ExtractionPoint>();
            Harness.Grabbable<ValuableObject>(4f);

            Harness.Press();
            Harness.Step(1.1f);
            ScanMarker[] markers = Object.FindObjectsOfType<ScanMarker>();
            // The player marker sits at the avatar's position (0,0,3). The extraction marker is
            // raised 1.5 to (0,1.5,5). The valuable at 4 gets no marker.
            Assert.Equal(new[] { new Vector3(0f, 0f, 3f), new Vector3(0f, 1.5f, 5f) }, markers.Select(m => m.transform.position));
            // Materials are captured now because the markers are destroyed later, and the test
            // then checks that their materials go too.
            Material[] materials = markers.Select(m => m.GetComponent<Renderer>().material).ToArray();
            Color player = Cfg.ScanColorPlayer.Value, extraction = Cfg.ScanColorExtraction.Value;
            Assert.Equal(new[] { (player.r, player.g, player.b), (extraction.r, extraction.g, extraction.b) }, materials.Select(m => (m.color.r, m.color.g, m.color.b)));

            Harness.Step(1.5f);
            // At about 2.6 seconds, alpha is expected between 0.4 and 0.8 and scale between 0.1
            // and 0.3, so markers are partly faded and shrunk.
            Assert.All(materials, m => Assert.InRange(m.color.a, 0.4f, 0.8f));
            Assert.All(markers, m => Assert.InRange(m.transform.localScale.x, 0.1f, 0.3f));
            Harness.Step(2.5f);
            Assert.Empty(Object.FindObjectsOfType<ScanMarker>());
            // Destroyed materials compare equal to null, so this shows each marker's material was
            // destroyed along with the marker.
            Assert.All(materials, m => Assert.True(m == null));
        }
    }
}
