/*
 * Holds per-wave state and keeps a player's hidden discovery proxy aligned with its avatar.
 */
using System;
using UnityEngine;
using Photon.Pun;

namespace RepoTerrainScanner;

public class ActiveWave
{
    public Material Mat = null!;
    public Coroutine Routine = null!;
}

public class ScannerPlayerProxy : MonoBehaviour
{
    public PhysGrabObject pgo = null!;
    public Material? invMat = null!;

    private void LateUpdate()
    {
        if (pgo != null)
        {
            // LateUpdate runs after every Update, so the position already reflects this frame's
            // movement.
            pgo.centerPoint = transform.position;
        }
    }

    private void OnDestroy()
    {
        if (invMat != null)
        {
            UnityEngine.Object.Destroy(invMat);
        }
    }
}
