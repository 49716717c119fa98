/*
 * A struct that takes a snapshot of the eight wave-style settings from the local config in one
 * call.
 */
using UnityEngine;

namespace RepoTerrainScanner
{
    public struct ScanSettingsData
    {
        public Color ScanColorHead;
        public Color ScanColor;
        public float ScanLineWidth;
        public float ScanLineInterval;
        public float HeadScanLineWidth;
        public float ScanRange;
        public float ScanMaxDistance;
        public float ScanDuration;

        /// <summary>
        /// Reads each entry's .Value at call time and returns a copy, so later config edits need a
        /// new call; ConfigInstance must already be set by the plugin's Awake.
        /// </summary>
        public static ScanSettingsData FromLocalConfig()
        {
            var cfg = RepoScannerPlugin.ConfigInstance;
            return new ScanSettingsData
            {
                ScanColorHead = cfg.ScanColorHead.Value,
                ScanColor = cfg.ScanColor.Value,
                ScanLineWidth = cfg.ScanLineWidth.Value,
                ScanLineInterval = cfg.ScanLineInterval.Value,
                HeadScanLineWidth = cfg.HeadScanLineWidth.Value,
                ScanRange = cfg.ScanRange.Value,
                ScanMaxDistance = cfg.ScanMaxDistance.Value,
                ScanDuration = cfg.ScanDuration.Value
            };
        }
    }
}
