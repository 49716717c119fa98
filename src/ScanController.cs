/*
 * Runs the scan from the camera. A key press starts a wave at the camera position, sends the same
 * wave to the other players when in a Photon room, and animates it over time on a per-player copy
 * of the wave material. Each player's wave is keyed by actor number in _activeWaves, so a new scan
 * from the same player restarts that wave instead of adding a second one. Only the client that
 * pressed the key collects targets: physics objects inside a sphere, plus players and extraction
 * points in range, each given a category color. As the front passes a target's distance, the
 * target goes to the game's discovery UI through a hidden proxy, or a sphere marker appears
 * instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using Photon.Pun;
using Photon.Realtime;
using ExitGames.Client.Photon;
using System.Reflection;
using HarmonyLib;

namespace RepoTerrainScanner
{
    public class ScanController : MonoBehaviour, IOnEventCallback
    {
        /// <summary>
        /// Custom Photon event code shared by sender and receiver. Photon reserves codes from 200
        /// upward, and every client must use this same value to see the others' scans.
        /// </summary>
        public const byte SCAN_EVENT_CODE = 173;

        /// <summary>
        /// Set by the plugin when the controller is attached. TriggerScan does nothing while it is
        /// null, and each wave clones it rather than writing to it.
        /// </summary>
        public Material scanMaterial;
        private ScanPostProcess _postProcess;
        private bool _wasKeyPressed = false;
        private float _nextScanTime = 0f;
        /// <summary>
        /// Static so the patches are applied once per process, even though a new controller is
        /// added for each camera that gets hooked.
        /// </summary>
        private static Harmony _harmony;

        /// <summary>
        /// Maps actor number to running wave; offline, the local player uses key 0. An entry lives
        /// from the wave's first trigger until its coroutine finishes.
        /// </summary>
        private Dictionary<int, ActiveWave> _activeWaves = new Dictionary<int, ActiveWave>();

        private void Awake()
        {
            if (_harmony == null)
            {
                _harmony = new Harmony("com.repotterrainscanner.hotfix");
                // Only patch the specific ScanControllerPatches class
                _harmony.PatchAll(typeof(ScanControllerPatches));
            }
        }

        private void OnEnable()
        {
            // Registering here makes Photon call OnEvent only while this component is enabled;
            // OnDisable undoes the registration.
            PhotonNetwork.AddCallbackTarget(this);
        }

        private void OnDisable()
        {
            PhotonNetwork.RemoveCallbackTarget(this);
        }

        private void Start()
        {
            _postProcess = GetComponent<ScanPostProcess>();
        }

        private void Update()
        {
            var keyboard = Keyboard.current;
            if (keyboard == null) return;

            // Key nativa C
            Key activeKey = RepoScannerPlugin.ConfigInstance != null ? RepoScannerPlugin.ConfigInstance.ActiveKey.Value : Key.C;
            // Looked up every frame, so a changed ActiveKey takes effect at once.
            var keyControl = keyboard[activeKey];
            if (keyControl != null)
            {
                bool isPressed = keyControl.isPressed;
                // Edge detection: holding the key fires one scan, and releasing and pressing again
                // fires another.
                // A press inside ScanCooldown seconds of the last scan started here does nothing.
                if (isPressed && !_wasKeyPressed && Time.time >= _nextScanTime)
                {
                    // Recarrega a config em tempo real
                    RepoScannerPlugin.Instance.Config.Reload();

                    // The controller sits on the camera, so the scan starts from the camera
                    // position.
                    Vector3 origin = transform.position;
                    ScanSettingsData settings = ScanSettingsData.FromLocalConfig();
                    _nextScanTime = Time.time + RepoScannerPlugin.ConfigInstance.ScanCooldown.Value;
                    // 0 stands for the local player when not in a room. TriggerScan and the
                    // coroutine compute the same value, and the local client collects targets only
                    // when the ids match.
                    int localPlayerId = PhotonNetwork.InRoom ? PhotonNetwork.LocalPlayer.ActorNumber : 0;

                    // Executa localmente
                    TriggerScan(localPlayerId, origin, settings);

                    // Sincroniza na rede (se estiver em sala)
                    BroadcastScan(origin, settings);
                }
                _wasKeyPressed = isPressed;
            }
        }

        private void BroadcastScan(Vector3 origin, ScanSettingsData settings)
        {
            if (!PhotonNetwork.InRoom) return;

            // Seventeen boxed floats in a fixed order: origin xyz, head color rgba, body color
            // rgba, then the five floats. OnEvent reads them back by index, so the two lists must
            // change together.
            object[] content = new object[]
            {
                origin.x, origin.y, origin.z,
                settings.ScanColorHead.r, settings.ScanColorHead.g, settings.ScanColorHead.b, settings.ScanColorHead.a,
                settings.ScanColor.r, settings.ScanColor.g, settings.ScanColor.b, settings.ScanColor.a,
                settings.ScanLineWidth, settings.ScanLineInterval, settings.HeadScanLineWidth,
                settings.ScanRange, settings.ScanMaxDistance, settings.ScanDuration
            };

            // Others excludes the sender, which has already started its own wave in Update.
            RaiseEventOptions raiseEventOptions = new RaiseEventOptions { Receivers = ReceiverGroup.Others };
            // Sent reliably, so Photon resends the event if it is lost instead of dropping it.
            SendOptions sendOptions = new SendOptions { Reliability = true };

            PhotonNetwork.RaiseEvent(SCAN_EVENT_CODE, content, raiseEventOptions, sendOptions);
        }

        /// <summary>
        /// Photon delivers every event to registered targets, so any code other than the scan code
        /// is ignored.
        /// </summary>
        public void OnEvent(EventData photonEvent)
        {
            if (photonEvent.Code == SCAN_EVENT_CODE)
            {
                try
                {
                    // The sender's actor number keys the wave, so each remote player has one wave
                    // that their next scan restarts.
                    int senderId = photonEvent.Sender;
                    // A payload that is not seventeen boxed floats in the expected order throws on
                    // a cast or index. The empty catch then drops it, and no wave starts.
                    object[] data = (object[])photonEvent.CustomData;

                    Vector3 origin = new Vector3((float)data[0], (float)data[1], (float)data[2]);
                    ScanSettingsData settings = new ScanSettingsData
                    {
                        ScanColorHead = new Color((float)data[3], (float)data[4], (float)data[5], (float)data[6]),
                        ScanColor = new Color((float)data[7], (float)data[8], (float)data[9], (float)data[10]),
                        ScanLineWidth = (float)data[11],
                        ScanLineInterval = (float)data[12],
                        HeadScanLineWidth = (float)data[13],
                        ScanRange = (float)data[14],
                        ScanMaxDistance = (float)data[15],
                        ScanDuration = (float)data[16]
                    };

                    // A remote playerId never equals the local id, so the coroutine only draws
                    // this wave and collects no targets for it.
                    TriggerScan(senderId, origin, settings);
                }
                catch (Exception) { }
            }
        }

        public void TriggerScan(int playerId, Vector3 origin, ScanSettingsData settings)
        {
            // Without the material no wave or marker is produced, and any earlier wave for the
            // same player keeps running.
            if (scanMaterial == null) return;

            // The sonar plays for every wave that starts; another player's only with EnableRemotePlayerSound.
            RepoConfig config = RepoScannerPlugin.ConfigInstance;
            AudioClip clip = RepoScannerPlugin.Instance.ScanAudioClip;
            bool isLocal = playerId == (PhotonNetwork.InRoom ? PhotonNetwork.LocalPlayer.ActorNumber : 0);
            if (clip != null && config.EnableScanSound.Value && (isLocal || config.EnableRemotePlayerSound.Value))
            {
                AudioSource.PlayClipAtPoint(clip, origin, config.ScanSoundVolume.Value);
            }

            if (_postProcess == null)
            {
                // Fetched again here when the lookup in Start found nothing.
                _postProcess = GetComponent<ScanPostProcess>();
            }

            ActiveWave wave;
            if (_activeWaves.TryGetValue(playerId, out wave))
            {
                // Já existe um scan rodando para este jogador, cancela a rotina anterior para reiniciar e sobrescreve os parâmetros
                if (wave.Routine != null)
                {
                    // Stopping the old coroutine also skips its cleanup. The wave therefore keeps
                    // its material, its place in the post-process list and its dictionary entry,
                    // and the new coroutine below reuses all three.
                    StopCoroutine(wave.Routine);
                }
            }
            else
            {
                wave = new ActiveWave();
                // Each player gets a separate clone, so waves from different players can hold
                // different centers, colors and distances at the same time.
                wave.Mat = new Material(scanMaterial);
                _activeWaves[playerId] = wave;

                // The Contains check keeps the same material from being listed twice.
                if (_postProcess != null && !_postProcess.activeMaterials.Contains(wave.Mat))
                {
                    _postProcess.activeMaterials.Add(wave.Mat);
                }
            }

            // Storing the handle lets a later scan from the same player stop this run.
            wave.Routine = StartCoroutine(AnimateWaveAndDiscover(playerId, wave, origin, settings));
        }
        /// <summary>
        /// Returns true only when the point's isCompletedRightAway field reads true. It uses the
        /// cached FieldInfo when the lookup found the field, and Harmony's Traverse by name
        /// otherwise. A null point or any exception reads as active.
        /// </summary>
        private static bool IsExtractionPointInactive(ExtractionPoint ep)
        {
            if (ep == null) return false;
            try
            {
                if (_isCompletedRightAwayField != null)
                {
                    return (bool)_isCompletedRightAwayField.GetValue(ep);
                }
                return Traverse.Create(ep).Field<bool>("isCompletedRightAway").Value;
            }
            catch { return false; }
        }

        /// <summary>
        /// Runs five independent checks against the local player: the game's local-avatar helper,
        /// the static avatar instance, the player controller's avatar, Photon ownership of the
        /// avatar's view, and whether the camera sits under the avatar or shares this controller's
        /// root. Each check has its own try, so one that throws does not block the rest. The first
        /// match returns true; a null avatar or no match returns false.
        /// </summary>
        private bool IsSelfAvatar(PlayerAvatar avatar)
        {
            if (avatar == null) return false;

            try
            {
                PlayerAvatar localAvatar = SemiFunc.PlayerAvatarLocal();
                if (localAvatar != null && localAvatar == avatar) return true;
            }
            catch { }

            try
            {
                if (PlayerAvatar.instance != null && PlayerAvatar.instance == avatar) return true;
            }
            catch { }

            try
            {
                if (PlayerController.instance != null && PlayerController.instance.playerAvatarScript == avatar) return true;
            }
            catch { }

            try
            {
                if (avatar.photonView != null && avatar.photonView.IsMine) return true;
            }
            catch { }

            try
            {
                if (Camera.main != null && Camera.main.transform.IsChildOf(avatar.transform)) return true;
                // Because this component is on the camera, a shared root means the avatar and the
                // camera belong to one hierarchy.
                if (avatar.transform.root == this.transform.root) return true;
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Shows a player in the game's discovery UI. The UI takes a PhysGrabObject, so the player
        /// gets a hidden child cube carrying a disabled PhysGrabObject and a
        /// ValuableDiscoverCustom. Both are made on the first scan and found again on later ones.
        /// If the UI singleton is missing, a step throws, or no component results, a sphere marker
        /// is spawned at the avatar's position instead.
        /// </summary>
        private void TriggerPlayerUIBox(PlayerAvatar avatar, Color markerColor, float waveDuration)
        {
            if (avatar == null || !avatar.gameObject.activeInHierarchy) return;

            if (ValuableDiscover.instance != null)
            {
                try
                {
                    // Check if avatar already has our proxy
                    ScannerPlayerProxy proxy = avatar.GetComponentInChildren<ScannerPlayerProxy>();
                    if (proxy == null)
                    {
                        // Create a simple primitive offset to represent the player's center
                        GameObject obj = GameObject.CreatePrimitive(PrimitiveType.Cube);
                        obj.name = "ScannerPlayerProxy";
                        Collider col = obj.GetComponent<Collider>();
                        // Removing the collider keeps the proxy out of collisions and physics
                        // queries.
                        if (col != null) UnityEngine.Object.Destroy(col);

                        obj.transform.SetParent(avatar.transform, false);
                        // With a parent scale of 1, this makes a 0.85 by 1.8 by 0.85 m box
                        // centered 1 m above the avatar's pivot.
                        obj.transform.localPosition = new Vector3(0f, 1.0f, 0f);
                        obj.transform.localScale = new Vector3(0.85f, 1.8f, 0.85f);

                        Renderer rend = obj.GetComponent<Renderer>();
                        Material invMat = new Material(Shader.Find("GUI/Text Shader"));
                        // A fully transparent color keeps the cube invisible even though it still
                        // has a renderer.
                        invMat.color = Color.clear;
                        rend.material = invMat;
                        rend.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                        rend.receiveShadows = false;

                        PhysGrabObject fakePgo;
                        try
                        {
                            // The suppression flag is raised only while AddComponent runs, which
                            // is when Unity calls the new component's Awake. The finally lowers it
                            // even if that call throws.
                            ScanControllerPatches.shouldSuppressPhysGrabObjectAwake = true;
                            fakePgo = obj.AddComponent<PhysGrabObject>();
                            // Disabled so Unity does not run its per-frame callbacks on the proxy.
                            fakePgo.enabled = false;
                            fakePgo.centerPoint = obj.transform.position;
                        }
                        finally
                        {
                            ScanControllerPatches.shouldSuppressPhysGrabObjectAwake = false;
                        }

                        // The ScannerPlayerProxy moves centerPoint to the proxy each LateUpdate
                        // and destroys the invisible material along with itself.
                        proxy = obj.AddComponent<ScannerPlayerProxy>();
                        proxy.pgo = fakePgo;
                        proxy.invMat = invMat;
                    }

                    if (proxy != null && proxy.pgo != null)
                    {
                        // Refreshed before the object is handed to the UI, since the avatar may
                        // have moved since the last LateUpdate.
                        proxy.pgo.centerPoint = proxy.transform.position;

                        ValuableDiscoverCustom dv = proxy.GetComponentInChildren<ValuableDiscoverCustom>();
                        if (dv == null)
                        {
                            GameObject dvObj = new GameObject("ScannerPlayerCustomDiscover");
                            dvObj.transform.SetParent(proxy.transform);
                            dvObj.transform.localPosition = Vector3.zero;
                            try
                            {
                                ScanControllerPatches.shouldSuppressValuableDiscoverCustomAwake = true;
                                dv = dvObj.AddComponent<ValuableDiscoverCustom>();
                            }
                            finally
                            {
                                ScanControllerPatches.shouldSuppressValuableDiscoverCustomAwake = false;
                            }
                        }

                        if (dv != null)
                        {
                            dv.colorCorner = markerColor;
                            // The middle color is the corner color at 40 percent with alpha 0.3;
                            // pure green (0,1,0) gives (0,0.4,0,0.3).
                            dv.colorMiddle = new Color(markerColor.r * 0.4f, markerColor.g * 0.4f, markerColor.b * 0.4f, 0.3f);
                            // Markers stay at least 3 s: a 5 s scan gives 5, and a 1 s scan gives
                            // 3.
                            dv.waitTime = Mathf.Max(3f, waveDuration);

                            ValuableDiscover.instance.New(proxy.pgo, ValuableDiscoverGraphic.State.Attached, dv);
                            // Returning here skips the fallback marker; reaching the end of the
                            // method means the UI path failed.
                            return;
                        }
                    }
                }
                catch { }
            }

            // Fallback
            SpawnMarker(avatar.transform.position, markerColor);
        }

        /// <summary>
        /// Follows the same scheme as the player path for an extraction point. Here the proxy is
        /// found by its direct child name, and nothing keeps it aligned between scans. An existing
        /// proxy that lacks either component, a missing UI singleton, or any exception ends in a
        /// sphere marker 1.5 m above the point.
        /// </summary>
        private void TriggerExtractionUIBox(ExtractionPoint ep, Color markerColor, float waveDuration)
        {
            if (ep == null || !ep.gameObject.activeInHierarchy) return;

            if (ValuableDiscover.instance != null)
            {
                try
                {
                    Transform existingProxyTransform = ep.transform.Find("ScannerExtractionProxy");
                    PhysGrabObject fakePgo = null;
                    ValuableDiscoverCustom dv = null;

                    if (existingProxyTransform == null)
                    {
                        GameObject obj = GameObject.CreatePrimitive(PrimitiveType.Cube);
                        obj.name = "ScannerExtractionProxy";
                        Collider col = obj.GetComponent<Collider>();
                        if (col != null) UnityEngine.Object.Destroy(col);

                        obj.transform.SetParent(ep.transform, false);
                        // With a parent scale of 1, this gives a 2.6 by 3 by 2.6 m box centered
                        // 1.5 m up, so its base rests on the point's pivot.
                        obj.transform.localPosition = new Vector3(0f, 1.5f, 0f);
                        obj.transform.localScale = new Vector3(2.6f, 3.0f, 2.6f);

                        Renderer rend = obj.GetComponent<Renderer>();
                        Material invMat = new Material(Shader.Find("GUI/Text Shader"));
                        invMat.color = Color.clear;
                        rend.material = invMat;
                        rend.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                        rend.receiveShadows = false;

                        try
                        {
                            ScanControllerPatches.shouldSuppressPhysGrabObjectAwake = true;
                            fakePgo = obj.AddComponent<PhysGrabObject>();
                            fakePgo.enabled = false;
                            fakePgo.centerPoint = obj.transform.position;
                        }
                        finally
                        {
                            ScanControllerPatches.shouldSuppressPhysGrabObjectAwake = false;
                        }

                        GameObject dvObj = new GameObject("ScannerExtractionCustomDiscover");
                        // The discover object is nested under the proxy cube, which is where the
                        // existing-proxy branch looks for it.
                        dvObj.transform.SetParent(obj.transform, false);
                        dvObj.transform.localPosition = Vector3.zero;
                        try
                        {
                            ScanControllerPatches.shouldSuppressValuableDiscoverCustomAwake = true;
                            dv = dvObj.AddComponent<ValuableDiscoverCustom>();
                        }
                        finally
                        {
                            ScanControllerPatches.shouldSuppressValuableDiscoverCustomAwake = false;
                        }
                    }
                    else
                    {
                        fakePgo = existingProxyTransform.GetComponent<PhysGrabObject>();
                        dv = existingProxyTransform.GetComponentInChildren<ValuableDiscoverCustom>();
                        if (fakePgo != null)
                        {
                            // Extraction proxies have no follower component, so centerPoint is
                            // re-synced on each scan.
                            fakePgo.centerPoint = existingProxyTransform.position;
                        }
                    }

                    if (fakePgo != null && dv != null)
                    {
                        dv.colorCorner = markerColor;
                        dv.colorMiddle = new Color(markerColor.r * 0.4f, markerColor.g * 0.4f, markerColor.b * 0.4f, 0.3f);
                        // Extraction markers get a floor of 4 s rather than 3.
                        dv.waitTime = Mathf.Max(4f, waveDuration);

                        ValuableDiscover.instance.New(fakePgo, ValuableDiscoverGraphic.State.Attached, dv);
                        return;
                    }
                }
                catch { }
            }

            // Fallback
            SpawnMarker(ep.transform.position + (Vector3.up * 1.5f), markerColor);
        }

        /// <summary>
        /// Hands a physics object straight to the discovery UI. It reuses a ValuableDiscoverCustom
        /// found on the object or its children, or creates one as a child. Unlike the player and
        /// extraction paths there is no fallback: a null object, a missing UI singleton or an
        /// exception shows nothing.
        /// </summary>
        private void TriggerNativeUIBox(Color markerColor, PhysGrabObject physGrab, float waveDuration)
        {
            if (physGrab != null && ValuableDiscover.instance != null)
            {
                try
                {
                    ValuableDiscoverCustom dv = physGrab.GetComponent<ValuableDiscoverCustom>();
                    if (dv == null)
                    {
                        dv = physGrab.GetComponentInChildren<ValuableDiscoverCustom>();
                    }

                    if (dv == null)
                    {
                        GameObject dvObj = new GameObject("ScannerCustomDiscover");
                        dvObj.transform.SetParent(physGrab.transform);
                        dvObj.transform.localPosition = Vector3.zero;
                        try
                        {
                            ScanControllerPatches.shouldSuppressValuableDiscoverCustomAwake = true;
                            dv = dvObj.AddComponent<ValuableDiscoverCustom>();
                        }
                        finally
                        {
                            ScanControllerPatches.shouldSuppressValuableDiscoverCustomAwake = false;
                        }
                    }

                    if (dv != null)
                    {
                        // Colors and wait time are overwritten on every call, so a reused
                        // component takes the current scan's category color.
                        dv.colorCorner = markerColor;
                        dv.colorMiddle = new Color(markerColor.r * 0.4f, markerColor.g * 0.4f, markerColor.b * 0.4f, 0.3f);
                        dv.waitTime = Mathf.Max(3f, waveDuration);
                        
                        ValuableDiscover.instance.New(physGrab, ValuableDiscoverGraphic.State.Attached, dv);
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Fallback marker: a sphere with no collider, in the given color at the given position,
        /// with a ScanMarker component attached.
        /// </summary>
        private void SpawnMarker(Vector3 position, Color markerColor)
        {
            GameObject obj = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            obj.transform.position = position;
            UnityEngine.Object.Destroy(obj.GetComponent<Collider>());
            Renderer rend = obj.GetComponent<Renderer>();
            Material mat = new Material(Shader.Find("GUI/Text Shader"));
            mat.color = markerColor;
            rend.material = mat;

            obj.AddComponent<ScanMarker>();
        }
        /// <summary>
        /// Looked up once when the type is initialized, including non-public fields. It is null
        /// when no such field exists, and IsExtractionPointInactive then uses Traverse.
        /// </summary>
        private static readonly FieldInfo _isCompletedRightAwayField = typeof(ExtractionPoint).GetField("isCompletedRightAway", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

        /// <summary>
        /// One pending discovery. The collecting code sets exactly one of physGrab, playerAvatar or
        /// extractionPoint, and that reference picks the UI path once the wave reaches the target's
        /// distance.
        /// </summary>
        private struct ScanTarget
        {
            public PhysGrabObject physGrab;
            public float distance;
            public Color color;
            public Vector3 position;
            public PlayerAvatar playerAvatar;
            public ExtractionPoint extractionPoint;
        }

        /// <summary>
        /// Drives one wave from start to cleanup. For the local player it first gathers targets,
        /// yielding after every 41 counted objects to spread the work over frames. Then, each
        /// frame, it moves the front linearly from 0 to maxDist over the duration, triggers every
        /// target the front has reached, and updates the shader. Remote waves skip gathering and
        /// only animate. At the end it removes the material from the post-process list and the
        /// dictionary and destroys it; a restart from TriggerScan stops the routine before that
        /// point.
        /// </summary>
        private IEnumerator AnimateWaveAndDiscover(int playerId, ActiveWave wave, Vector3 origin, ScanSettingsData cfg)
        {
            Material mat = wave.Mat;
            float maxDist = cfg.ScanMaxDistance;

            List<ScanTarget> activeTargets = new List<ScanTarget>();
            HashSet<int> discoveredInstances = new HashSet<int>();

            // Apenas o jogador local executa o descobrimento espacial (PhysGrab e Players)
            int localPlayerId = PhotonNetwork.InRoom ? PhotonNetwork.LocalPlayer.ActorNumber : 0;
            if (playerId == localPlayerId)
            {
                // Reload failures are ignored, so a bad config read cannot stop the wave.
                try { RepoScannerPlugin.Instance?.Config?.Reload(); } catch { }

                // The sphere returns every collider it touches. An object with several colliders
                // shows up several times, and the instance-ID set below collapses the repeats.
                Collider[] hits = Physics.OverlapSphere(origin, maxDist);
                int discoverCount = 0;
                for (int cIdx = 0; cIdx < hits.Length; cIdx++)
                {
                    Collider hit = hits[cIdx];
                    // The hits array is fixed before the loop, but the loop yields, so a collider
                    // destroyed in between compares equal to null and is skipped.
                    if (hit == null || !hit.gameObject.activeInHierarchy) continue;

                    // Filtra Avatares de Jogador
                    if (hit.GetComponentInParent<PlayerAvatar>() != null)
                        continue;

                    // Filtra PlayerController
                    if (hit.GetComponentInParent<PlayerController>() != null)
                        continue;

                    // Filtra ExtractionPoint
                    if (hit.GetComponentInParent<ExtractionPoint>() != null)
                        continue;

                    // Only objects under a PhysGrabObject can be categorized here; players and
                    // extraction points, excluded above, are added afterwards by scene-wide
                    // searches.
                    PhysGrabObject pgo = hit.GetComponentInParent<PhysGrabObject>();
                    if (pgo == null) continue;

                    // Filtra objetos dentro do carrinho
                    PhysGrabObjectImpactDetector detector = pgo.GetComponentInChildren<PhysGrabObjectImpactDetector>();
                    // The impact detector may sit below or above the PhysGrabObject, so both
                    // directions are searched; an object flagged inCart is left out.
                    if (detector == null) detector = pgo.GetComponentInParent<PhysGrabObjectImpactDetector>();
                    if (detector != null && detector.inCart) continue;

                    // HashSet.Add returns false for an ID already seen, so each object is
                    // categorized only once per scan.
                    if (!discoveredInstances.Add(pgo.gameObject.GetInstanceID())) continue;

                    // Distance is measured to the object's pivot, not to the collider the sphere
                    // touched, so it can exceed maxDist. The front stops at maxDist, so such a
                    // target is never triggered.
                    float dist = Vector3.Distance(origin, pgo.transform.position);

                    // Categorização Inteligente de Feixes (Enquadramento nos filtros do Config UI)
                    Color targetColor = Color.clear;
                    // The first matching component wins, in this order: enemy, valuable, custom
                    // discover, item. A disabled category leaves the color clear, and a clear
                    // color means the object is not added.
                    if (pgo.GetComponentInParent<EnemyRigidbody>() != null)
                    {
                        // A missing config or entry counts as enabled, and the color then falls
                        // back to a built-in default.
                        if (RepoScannerPlugin.ConfigInstance == null || RepoScannerPlugin.ConfigInstance.EnableEnemyScan == null || RepoScannerPlugin.ConfigInstance.EnableEnemyScan.Value)
                        {
                            targetColor = RepoScannerPlugin.ConfigInstance != null && RepoScannerPlugin.ConfigInstance.ScanColorEnemy != null ? RepoScannerPlugin.ConfigInstance.ScanColorEnemy.Value : Color.red;
                        }
                    }
                    else if (pgo.GetComponentInParent<ValuableObject>() != null)
                    {
                        if (RepoScannerPlugin.ConfigInstance == null || RepoScannerPlugin.ConfigInstance.EnableValuableScan == null || RepoScannerPlugin.ConfigInstance.EnableValuableScan.Value)
                        {
                            targetColor = RepoScannerPlugin.ConfigInstance != null && RepoScannerPlugin.ConfigInstance.ScanColorValuable != null ? RepoScannerPlugin.ConfigInstance.ScanColorValuable.Value : Color.yellow;
                        }
                    }
                    else if (pgo.GetComponentInParent<ValuableDiscoverCustom>() != null)
                    {
                        if (RepoScannerPlugin.ConfigInstance == null || RepoScannerPlugin.ConfigInstance.EnableCosmeticScan == null || RepoScannerPlugin.ConfigInstance.EnableCosmeticScan.Value)
                        {
                            targetColor = RepoScannerPlugin.ConfigInstance != null && RepoScannerPlugin.ConfigInstance.ScanColorCosmetic != null ? RepoScannerPlugin.ConfigInstance.ScanColorCosmetic.Value : Color.blue;
                        }
                    }
                    else if (pgo.GetComponentInParent<ItemAttributes>() != null)
                    {
                        if (RepoScannerPlugin.ConfigInstance == null || RepoScannerPlugin.ConfigInstance.EnableItemScan == null || RepoScannerPlugin.ConfigInstance.EnableItemScan.Value)
                        {
                            targetColor = RepoScannerPlugin.ConfigInstance != null && RepoScannerPlugin.ConfigInstance.ScanColorItem != null ? RepoScannerPlugin.ConfigInstance.ScanColorItem.Value : new Color(0.7f, 0.2f, 1.0f);
                        }
                    }

                    if (targetColor != Color.clear)
                    {
                        activeTargets.Add(new ScanTarget
                        {
                            physGrab = pgo,
                            distance = dist,
                            color = targetColor,
                            position = pgo.transform.position,
                            playerAvatar = null,
                            extractionPoint = null
                        });
                    }

                    // The counter grows for every object that passes the filters, whether added or
                    // not. At 41 it resets and the coroutine waits one frame.
                    discoverCount++;
                    if (discoverCount > 40)
                    {
                        discoverCount = 0;
                        yield return null;
                    }
                }

                // Adiciona Jogadores como Alvos Dinâmicos
                if (RepoScannerPlugin.ConfigInstance == null || RepoScannerPlugin.ConfigInstance.EnablePlayerScan == null || RepoScannerPlugin.ConfigInstance.EnablePlayerScan.Value)
                {
                    // With EnableSelfScan off, any avatar that IsSelfAvatar judges to be the local
                    // one is skipped.
                    bool includeSelf = RepoScannerPlugin.ConfigInstance != null && RepoScannerPlugin.ConfigInstance.EnableSelfScan != null && RepoScannerPlugin.ConfigInstance.EnableSelfScan.Value;
                    Color pColor = RepoScannerPlugin.ConfigInstance != null && RepoScannerPlugin.ConfigInstance.ScanColorPlayer != null ? RepoScannerPlugin.ConfigInstance.ScanColorPlayer.Value : Color.green;
                    PlayerAvatar[] allAvatars = UnityEngine.Object.FindObjectsOfType<PlayerAvatar>();
                    foreach (PlayerAvatar av in allAvatars)
                    {
                        if (av == null || !av.gameObject.activeInHierarchy)
                            continue;

                        bool isSelf = IsSelfAvatar(av);
                        if (isSelf && !includeSelf)
                            continue;

                        // Players are added only within maxDist of their position at collection
                        // time.
                        float dist = Vector3.Distance(origin, av.transform.position);
                        if (dist <= maxDist)
                        {
                            activeTargets.Add(new ScanTarget
                            {
                                physGrab = null,
                                distance = dist,
                                color = pColor,
                                position = av.transform.position,
                                playerAvatar = av,
                                extractionPoint = null
                            });
                        }
                    }
                }

                // Adiciona Pontos de Extração como Alvos Dinâmicos
                if (RepoScannerPlugin.ConfigInstance == null || RepoScannerPlugin.ConfigInstance.EnableExtractionScan == null || RepoScannerPlugin.ConfigInstance.EnableExtractionScan.Value)
                {
                    // A missing config counts as showing inactive points.
                    bool showInactive = RepoScannerPlugin.ConfigInstance == null || RepoScannerPlugin.ConfigInstance.ShowInactiveExtractions == null || RepoScannerPlugin.ConfigInstance.ShowInactiveExtractions.Value;
                    Color activeColor = RepoScannerPlugin.ConfigInstance != null && RepoScannerPlugin.ConfigInstance.ScanColorExtraction != null ? RepoScannerPlugin.ConfigInstance.ScanColorExtraction.Value : new Color(0f, 0.96f, 1f, 1f);
                    Color inactiveColor = RepoScannerPlugin.ConfigInstance != null && RepoScannerPlugin.ConfigInstance.ScanColorExtractionInactive != null ? RepoScannerPlugin.ConfigInstance.ScanColorExtractionInactive.Value : new Color(0.5f, 0.5f, 0.5f, 0.8f);
                    ExtractionPoint[] allPoints = UnityEngine.Object.FindObjectsOfType<ExtractionPoint>();
                    foreach (ExtractionPoint ep in allPoints)
                    {
                        if (ep == null || !ep.gameObject.activeInHierarchy)
                            continue;

                        bool isInactive = IsExtractionPointInactive(ep);
                        if (isInactive && !showInactive)
                            continue;

                        float dist = Vector3.Distance(origin, ep.transform.position);
                        if (dist <= maxDist)
                        {
                            // The color is fixed at collection time, even if the point changes
                            // state before the front arrives.
                            Color drawColor = isInactive ? inactiveColor : activeColor;
                            activeTargets.Add(new ScanTarget
                            {
                                physGrab = null,
                                distance = dist,
                                color = drawColor,
                                position = ep.transform.position,
                                playerAvatar = null,
                                extractionPoint = ep
                            });
                        }
                    }
                }
            } // fim do if local player

            // Configura os parâmetros da onda no material proprietário
            mat.SetVector("scanCenterWS", origin);
            // These shader inputs stay fixed for the whole wave and come from the sender's
            // settings, so a remote wave looks the way its sender configured it.
            mat.SetColor("scanColorHead", cfg.ScanColorHead);
            mat.SetColor("scanColor", cfg.ScanColor);
            mat.SetFloat("scanLineWidth", cfg.ScanLineWidth);
            mat.SetFloat("scanLineInterval", cfg.ScanLineInterval);
            mat.SetFloat("headScanLineWidth", cfg.HeadScanLineWidth);
            // The scan line and outline terms are set to zero here and are not changed later in
            // this routine.
            mat.SetFloat("scanLineBrightness", 0f);
            mat.SetFloat("outlineWidth", 0f);
            mat.SetFloat("outlineBrightness", 0f);
            mat.SetFloat("outlineStarDistance", 0f);

            // The 0.1 s floor keeps the division below from being by zero or by a negative number.
            float duration = Mathf.Max(0.1f, cfg.ScanDuration);
            float timer = 0f;

            while (timer < duration)
            {
                timer += Time.deltaTime;
                // With maxDist 30 and duration 5, after 2 s norm is 0.4 and the front is at 12 m.
                float norm = Mathf.Clamp01(timer / duration);
                float currentDist = Mathf.Lerp(0f, maxDist, norm);

                // Walking backwards lets RemoveAt drop the current entry without skipping the next
                // one.
                for (int t = activeTargets.Count - 1; t >= 0; t--)
                {
                    ScanTarget target = activeTargets[t];
                    float targetCurrentDist = target.distance;

                    // Para PlayerAvatars, verifica se o jogador se moveu no tempo entre a detecção do OverlapSphere e o escaneamento ondulado
                    if (target.playerAvatar != null)
                    {
                        if (!target.playerAvatar.gameObject.activeInHierarchy)
                        {
                            activeTargets.RemoveAt(t);
                            continue;
                        }
                        // Other targets keep the distance taken at collection. A player whose
                        // object goes inactive before the front arrives is dropped with no marker.
                        targetCurrentDist = Vector3.Distance(origin, target.playerAvatar.transform.position);
                    }

                    // Se a linha do scan cruzou este alvo, ilumina e descobre com o marcador customizado de 3D UI POINT!
                    if (currentDist >= targetCurrentDist)
                    {
                        // Each target fires once and is then removed. The raw ScanDuration, not
                        // the clamped duration, is passed as the marker time, so the 3 s and 4 s
                        // floors decide for short scans.
                        if (target.playerAvatar != null)
                        {
                            TriggerPlayerUIBox(target.playerAvatar, target.color, cfg.ScanDuration);
                        }
                        else if (target.extractionPoint != null)
                        {
                            TriggerExtractionUIBox(target.extractionPoint, target.color, cfg.ScanDuration);
                        }
                        else if (target.physGrab != null)
                        {
                            TriggerNativeUIBox(target.color, target.physGrab, cfg.ScanDuration);
                        }
                        else
                        {
                            SpawnMarker(target.position, target.color);
                        }
                        activeTargets.RemoveAt(t);
                    }
                }

                // Atualiza as uniformes no material do jogador
                mat.SetFloat("headScanLineDistance", currentDist);

                // Brilho da linha de cabeça: fade-in rápido e fade-out natural conforme segue o cone
                float headBrightness = norm < 0.8f 
                    ? Mathf.Clamp01(timer / 0.3f)
                    : Mathf.Clamp01((1.0f - norm) / 0.2f);

                // Head brightness ramps in over the first 0.3 s while norm is below 0.8, then
                // fades over the last fifth: at norm 0.9 it is (1 - 0.9) / 0.2 = 0.5, reaching 0
                // at the end.
                mat.SetFloat("headScanLineBrightness", headBrightness);

                // Escala radial (de 1m para cima, com suavização)
                mat.SetFloat("scanRange", Mathf.Lerp(1f, cfg.ScanRange, Mathf.SmoothStep(0f, 1f, norm)));

                // Before this yield, scanRange eases from 1 toward cfg.ScanRange along a
                // smoothstep that is 0.5 at norm 0.5, so a ScanRange of 5 gives 3 halfway through.
                yield return null;
            }

            // Limpeza no término da animação do cone de cabeça
            if (_postProcess != null)
            {
                // The material leaves the post-process list before it is destroyed, and the
                // dictionary entry is removed too, so the player's next scan builds a fresh wave.
                _postProcess.activeMaterials.Remove(mat);
            }
            _activeWaves.Remove(playerId);
            UnityEngine.Object.Destroy(mat);
        }
    }
}
