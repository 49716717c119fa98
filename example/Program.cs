// The host's part, as the game running BepInEx plays it: creates the plugin, builds a small level,
// presses the scanner key, steps frames and prints what the plugin did.
using System;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Pun;
using RepoTerrainScanner;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

internal static class Program
{
    private static int _framesSeen, _soundsSeen;

    private static void Main()
    {
        // BepInEx creates each plugin on a GameObject of its own.
        new GameObject("BepInEx_Manager").AddComponent<RepoScannerPlugin>();
        Console.WriteLine("config file: " + RepoScannerPlugin.Instance.Config.ConfigFilePath);

        new GameObject("ValuableDiscover").AddComponent<ValuableDiscover>();
        var camera = new GameObject("Main Camera") { tag = "MainCamera" };
        camera.AddComponent<Camera>();
        camera.transform.position = new Vector3(0f, 1.6f, 0f);
        Grabbable("Enemy", 4f).gameObject.AddComponent<EnemyRigidbody>();
        Grabbable("Valuable", 7f).gameObject.AddComponent<ValuableObject>();
        Grabbable("Cosmetic", 10f).gameObject.AddComponent<ValuableDiscoverCustom>();
        Grabbable("Item", 13f).gameObject.AddComponent<ItemAttributes>();
        PhysGrabObject cart = Grabbable("Valuable in the cart", 5f);
        cart.gameObject.AddComponent<ValuableObject>();
        cart.gameObject.AddComponent<PhysGrabObjectImpactDetector>().inCart = true;
        Grabbable("Valuable 35 m away", 35f).gameObject.AddComponent<ValuableObject>();
        var other = new GameObject("Player 2");
        other.transform.position = new Vector3(0f, 0f, 16f);
        other.AddComponent<PlayerAvatar>().photonView = other.AddComponent<PhotonView>();
        Place("Extraction point", 20f).AddComponent<ExtractionPoint>();
        Place("Completed extraction point", 25f).AddComponent<ExtractionPoint>().isCompletedRightAway = true;
        SceneManager.LoadScene("Level");
        Console.WriteLine("camera hooked: " + (camera.GetComponent<ScanController>() != null && camera.GetComponent<ScanPostProcess>() != null));

        Key key = RepoScannerPlugin.ConfigInstance.ActiveKey.Value;
        Console.WriteLine($"\n-- press {key} (offline)");
        Press(key);
        float scanTime = Time.time;
        ScanPostProcess post = camera.GetComponent<ScanPostProcess>();
        Material wave = post.activeMaterials.FirstOrDefault();
        if (wave == null) return;
        foreach (string u in new[] { "scanLineWidth", "scanLineInterval", "headScanLineWidth", "headScanLineDistance", "headScanLineBrightness", "scanRange" })
        {
            Console.WriteLine($"   uniform {u} = {wave.GetFloat(u):F2}");
        }
        Console.WriteLine($"   uniform scanCenterWS = {wave.GetVector("scanCenterWS")}, scanColorHead = {wave.GetColor("scanColorHead")}, scanColor = {wave.GetColor("scanColor")}");
        float distance = 0f;
        while (post.activeMaterials.Contains(wave))
        {
            distance = wave.GetFloat("headScanLineDistance");
            Step();
        }
        Console.WriteLine($"   wave ended at t={Time.time:F2}s: headScanLineDistance reached {distance:F2}, material left the chain and destroyed: {wave == null}");

        Console.WriteLine($"\n-- press {key} again, {Time.time - scanTime:F2} s after the scan (ScanCooldown = {RepoScannerPlugin.ConfigInstance.ScanCooldown.Value} s)");
        Press(key);
        Console.WriteLine("   waves running: " + post.activeMaterials.Count);
        while (Time.time < 12f) Step();

        PhotonNetwork.InRoom = true;
        Console.WriteLine($"\n-- in a room as player {PhotonNetwork.LocalPlayer.ActorNumber}, press {key}");
        Press(key);
        foreach (var sent in PhotonNetwork.Sent)
        {
            Console.WriteLine($"   event {sent.code} to {sent.options.Receivers}, reliable {sent.sendOptions.Reliability}: [{string.Join(", ", ((object[])sent.content).Select(f => ((float)f).ToString("0.###")))}]");
        }
        while (post.activeMaterials.Count > 0) Step();

        Console.WriteLine($"\n-- player 2 scans from {other.transform.position} (EnableRemotePlayerSound = {RepoScannerPlugin.ConfigInstance.EnableRemotePlayerSound.Value})");
        var content = (object[])((object[])PhotonNetwork.Sent[0].content).Clone();
        content[0] = 0f; content[1] = 0f; content[2] = 16f;
        PhotonNetwork.Receive(new EventData { Code = ScanController.SCAN_EVENT_CODE, Sender = 2, CustomData = content });
        Console.WriteLine("   waves running: " + post.activeMaterials.Count);
        int before = _framesSeen;
        while (post.activeMaterials.Count > 0) Step();
        Console.WriteLine($"   frames shown by player 2's wave: {_framesSeen - before}");
        Step();
        Console.WriteLine($"\nsonar played {_soundsSeen} time(s)");
    }

    private static GameObject Place(string name, float z)
    {
        var go = new GameObject(name);
        go.transform.position = new Vector3(0f, 0f, z);
        return go;
    }

    private static PhysGrabObject Grabbable(string name, float z)
    {
        GameObject go = GameObject.CreatePrimitive(PrimitiveType.Cube);
        go.name = name;
        go.transform.position = new Vector3(0f, 0f, z);
        return go.AddComponent<PhysGrabObject>();
    }

    private static void Press(Key key)
    {
        EngineHost.Press(key);
        Step();
        EngineHost.Release(key);
    }

    /// <summary>One frame of 50 ms, then prints the discovery frames, markers and sounds it brought.</summary>
    private static void Step()
    {
        EngineHost.Step(0.05f);
        var shown = ValuableDiscover.instance.shown;
        for (; _framesSeen < shown.Count; _framesSeen++)
        {
            var f = shown[_framesSeen];
            string what = f.target.transform.parent != null ? f.target.transform.parent.name : f.target.name;
            Console.WriteLine($"   t={Time.time:F2}s frame on {what}: {f.state}, corner {f.colorCorner}, middle {f.colorMiddle}, wait {f.waitTime} s");
        }
        foreach (ScanMarker m in UnityEngine.Object.FindObjectsOfType<ScanMarker>())
        {
            if (m.name != "Sphere") continue;
            m.name = "Marker";
            Console.WriteLine($"   t={Time.time:F2}s marker at {m.transform.position}: {m.GetComponent<Renderer>().material.color}");
        }
        for (; _soundsSeen < AudioSource.played.Count; _soundsSeen++)
        {
            var s = AudioSource.played[_soundsSeen];
            Console.WriteLine($"   t={Time.time:F2}s sonar {s.clip.name} at {s.position}, volume {s.volume}");
        }
    }
}
