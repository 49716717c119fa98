using System;
using System.IO;
using System.Text.RegularExpressions;
using Photon.Pun;
using RepoTerrainScanner;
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

        public Harness()
        {
            EngineHost.Reset();
            PhotonNetwork.InRoom = false;
            PhotonNetwork.Sent.Clear();
            string dir = Path.Combine(Path.GetTempPath(), "scanner-test-" + Guid.NewGuid());
            Directory.CreateDirectory(dir);
            Directory.SetCurrentDirectory(dir);
            Console.SetOut(_log);
        }

        public string Log => _log.ToString();
        public static string ConfigPath => Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config", "com.mod.repoterrainscanner.cfg");
        public static string PluginDir => Path.GetDirectoryName(typeof(RepoScannerPlugin).Assembly.Location);

        /// <summary>Creates the plugin as BepInEx does, on a GameObject of its own.</summary>
        public RepoScannerPlugin StartPlugin() => new GameObject("BepInEx_Manager").AddComponent<RepoScannerPlugin>();

        /// <summary>A level with a discovery UI and a main camera, reported loaded.</summary>
        public Camera StartLevel()
        {
            StartPlugin();
            new GameObject("ValuableDiscover").AddComponent<ValuableDiscover>();
            var cam = new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
            SceneManager.LoadScene("Level");
            return cam;
        }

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
        }
    }
}
