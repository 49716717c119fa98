using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Photon.Pun;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RepoTerrainScanner.Tests
{
    /// <summary>
    /// The host's part for one test: a clean world in a fresh working folder, with the console
    /// captured so the plugin's log can be read.
    /// </summary>
    public sealed class Harness : IDisposable
    {
        private readonly TextWriter _console = Console.Out;
        private readonly string _cwd = Directory.GetCurrentDirectory();
        private readonly StringWriter _log = new StringWriter();
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "scanner-test-" + Guid.NewGuid());

        public Harness()
        {
            EngineHost.Reset();
            PhotonNetwork.InRoom = false;
            PhotonNetwork.Sent.Clear();
            PhotonNetwork.LocalPlayer.ActorNumber = 1;
            Directory.CreateDirectory(_dir);
            Directory.SetCurrentDirectory(_dir);
            Console.SetOut(_log);
        }

        public string Log => _log.ToString();
        public static string ConfigPath => Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config", "com.mod.repoterrainscanner.cfg");
        public static string PluginDir => Path.GetDirectoryName(typeof(RepoScannerPlugin).Assembly.Location);

        /// <summary>Creates the plugin as BepInEx does, on a GameObject of its own.</summary>
        public RepoScannerPlugin StartPlugin() => new GameObject("BepInEx_Manager").AddComponent<RepoScannerPlugin>();

        public Camera StartLevel(params string[] settings) => StartLevel(true, settings);

        /// <summary>
        /// Starts the plugin and a level with a main camera (and the game's discovery UI), reported
        /// loaded. Settings ("Key = value") are saved in the config file first, as a player would
        /// edit it before starting the game.
        /// </summary>
        public Camera StartLevel(bool discover, params string[] settings)
        {
            if (settings.Length > 0)
            {
                StartPlugin();
                foreach (string[] pair in settings.Select(s => s.Split(" = "))) Edit(pair[0], pair[1]);
                EngineHost.Reset();
            }
            StartPlugin();
            if (discover) new GameObject("ValuableDiscover").AddComponent<ValuableDiscover>();
            var cam = new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
            SceneManager.LoadScene("Level");
            return cam;
        }

        /// <summary>StartLevel with other bundle files beside the plugin (null: no file); the shipped ones are put back after.</summary>
        public Camera StartLevelWithBundles(string scanwave, string scansound)
        {
            var bundles = new[] { ("scanwave.bundle", scanwave), ("scansound.bundle", scansound) };
            var shipped = bundles.Select(b => File.ReadAllText(Path.Combine(PluginDir, b.Item1))).ToArray();
            try
            {
                foreach ((string file, string text) in bundles)
                {
                    if (text == null) File.Delete(Path.Combine(PluginDir, file));
                    else File.WriteAllText(Path.Combine(PluginDir, file), text);
                }
                return StartLevel();
            }
            finally
            {
                for (int i = 0; i < bundles.Length; i++) File.WriteAllText(Path.Combine(PluginDir, bundles[i].Item1), shipped[i]);
            }
        }

        public static List<(PhysGrabObject target, ValuableDiscoverGraphic.State state, Color colorCorner, Color colorMiddle, float waitTime)> Shown =>
            ValuableDiscover.instance.shown;

        public static GameObject Place(string name, float z)
        {
            var go = new GameObject(name);
            go.transform.position = new Vector3(0f, 0f, z);
            return go;
        }

        /// <summary>A scan event's payload as another player sends it.</summary>
        public static object[] Payload(Vector3 origin, Color head, float maxDistance, float duration) => new object[]
        {
            origin.x, origin.y, origin.z, head.r, head.g, head.b, head.a, 0.5f, 0.5f, 0.5f, 1f, 1f, 1f, 1f, 5f, maxDistance, duration
        };

        /// <summary>Changes one line of the config file, as a player editing it by hand.</summary>
        public static void Edit(string key, string value) =>
            File.WriteAllText(ConfigPath, Regex.Replace(File.ReadAllText(ConfigPath), $"(?m)^{key} = .*$", $"{key} = {value}"));

        public static T Grabbable<T>(float z) where T : Component
        {
            GameObject go = GameObject.CreatePrimitive(PrimitiveType.Cube);
            go.transform.position = new Vector3(0f, 0f, z);
            go.AddComponent<PhysGrabObject>();
            return go.AddComponent<T>();
        }

        public static void Press(Key key = Key.C)
        {
            EngineHost.Press(key);
            EngineHost.Step(0.1f);
            EngineHost.Release(key);
        }

        public static void Step(float seconds)
        {
            for (float t = 0f; t < seconds - 0.001f; t += 0.1f) EngineHost.Step(0.1f);
        }

        public void Dispose()
        {
            Console.SetOut(_console);
            Directory.SetCurrentDirectory(_cwd);
            Directory.Delete(_dir, true);
        }
    }
}
