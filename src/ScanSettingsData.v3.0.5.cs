/*
 * Carries a wave's look and motion values as a plain struct, filled from the local config when
 * this client scans and from the event payload when another client does.
 */
using UnityEngine;

namespace RepoTerrainScanner;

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
    /// Reads ConfigInstance without null checks, so it must run after the plugin has built the
    /// config.
    /// </summary>
    public static ScanSettingsData FromLocalConfig()
    {
        RepoConfig cfg = RepoScannerPlugin.ConfigInstance;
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
