// Plain stand-in for the game's own classes that the plugin calls (global namespace, as in the
// game). The two Awake methods do a small piece of start-up that fails on a bare proxy object, as
// the game's do, so the plugin's Harmony patches that hold them off are needed.
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

public class PhysGrabObject : MonoBehaviour
{
    public Vector3 centerPoint;

    // Needs a collider on its own object to find its centre.
    private void Awake()
    {
        centerPoint = GetComponent<Collider>().transform.position;
    }
}

public class PhysGrabObjectImpactDetector : MonoBehaviour
{
    public bool inCart;
}

public class ValuableDiscoverGraphic : MonoBehaviour
{
    public enum State { Attached }
}

public class ValuableDiscoverCustom : MonoBehaviour
{
    public Color colorCorner;
    public Color colorMiddle;
    public float waitTime;

    // Needs a renderer on its own object to take its colour from.
    private void Awake()
    {
        colorCorner = GetComponent<Renderer>().material.color;
    }
}

/// <summary>The game's discovery frames. Each frame it is asked to show is recorded in shown, in order.</summary>
public class ValuableDiscover : MonoBehaviour
{
    public static ValuableDiscover instance;
    public readonly List<(PhysGrabObject target, ValuableDiscoverGraphic.State state, Color colorCorner, Color colorMiddle, float waitTime)> shown =
        new List<(PhysGrabObject, ValuableDiscoverGraphic.State, Color, Color, float)>();

    private void Awake()
    {
        instance = this;
    }

    public void New(PhysGrabObject target, ValuableDiscoverGraphic.State state, ValuableDiscoverCustom custom)
    {
        shown.Add((target, state, custom.colorCorner, custom.colorMiddle, custom.waitTime));
    }
}

public class PlayerAvatar : MonoBehaviour
{
    public static PlayerAvatar instance;
    public PhotonView photonView;
}

public class PlayerController : MonoBehaviour
{
    public static PlayerController instance;
    public PlayerAvatar playerAvatarScript;
}

public static class SemiFunc
{
    public static PlayerAvatar PlayerAvatarLocal() => PlayerAvatar.instance;
}

public class ExtractionPoint : MonoBehaviour
{
    public bool isCompletedRightAway;
}

public class EnemyRigidbody : MonoBehaviour { }

public class ValuableObject : MonoBehaviour { }

public class ItemAttributes : MonoBehaviour { }
