/*
 * Declares every user setting of the scanner as a BepInEx ConfigEntry and binds each one to the
 * plugin's configuration file in a single constructor. Bind creates the entry under its section
 * and key, takes the stored value if the file already has one, and otherwise writes the default
 * given here. The entries fall into three sections: General toggles and input, one Experimental
 * toggle, and Style values for colour, sound and wave shape. RepoScannerPlugin builds an instance
 * in Awake and stores it in ConfigInstance, and ScanSettingsData.FromLocalConfig copies the eight
 * wave-shape values out of it.
 */
using BepInEx.Configuration;
using UnityEngine;
using UnityEngine.InputSystem;

namespace RepoTerrainScanner
{
    /// <summary>
    /// Each field holds the live ConfigEntry rather than its value, so code that reads .Value gets
    /// the current setting, while a copied struct such as ScanSettingsData keeps the values from
    /// the moment it was made.
    /// </summary>
    public class RepoConfig
    {
        /// <summary>
        /// Key is the Unity Input System enum, so the file stores a key name, with C as the
        /// default.
        /// </summary>
        public ConfigEntry<Key> ActiveKey;
        /// <summary>
        /// Measured in seconds between activations; with the defaults it is 6 s against a 5 s
        /// ScanDuration, one second longer than a single wave.
        /// </summary>
        public ConfigEntry<float> ScanCooldown;
        /// <summary>
        /// This is the first of six per-category toggles, and the constructor defaults all six to
        /// true.
        /// </summary>
        public ConfigEntry<bool> EnableEnemyScan;
        public ConfigEntry<bool> EnableValuableScan;
        public ConfigEntry<bool> EnableCosmeticScan;
        public ConfigEntry<bool> EnableItemScan;
        public ConfigEntry<bool> EnablePlayerScan;
        public ConfigEntry<bool> EnableExtractionScan;
        /// <summary>
        /// Paired with ScanColorExtractionInactive below; its description says that false leaves
        /// only active extraction points shown.
        /// </summary>
        public ConfigEntry<bool> ShowInactiveExtractions;
        public ConfigEntry<bool> EnableScanSound;
        /// <summary>
        /// Defaults to false, unlike EnableScanSound, so by its description other players' scans
        /// stay silent unless the user turns this on.
        /// </summary>
        public ConfigEntry<bool> EnableRemotePlayerSound;
        /// <summary>
        /// Bound under the Experimental section rather than General, and defaults to true.
        /// </summary>
        public ConfigEntry<bool> EnableSelfScan;
        public ConfigEntry<float> ScanSoundVolume;
        public ConfigEntry<Color> ScanColorEnemy;
        public ConfigEntry<Color> ScanColorValuable;
        public ConfigEntry<Color> ScanColorCosmetic;
        public ConfigEntry<Color> ScanColorItem;
        public ConfigEntry<Color> ScanColorPlayer;
        public ConfigEntry<Color> ScanColorExtraction;
        /// <summary>
        /// Of all the colour defaults in this class, only this one has an alpha below 1 (0.8).
        /// </summary>
        public ConfigEntry<Color> ScanColorExtractionInactive;
        public ConfigEntry<Color> ScanColorHead;
        public ConfigEntry<Color> ScanColor;
        public ConfigEntry<float> ScanLineWidth;
        public ConfigEntry<float> ScanLineInterval;
        public ConfigEntry<float> HeadScanLineWidth;
        public ConfigEntry<float> ScanRange;
        public ConfigEntry<float> ScanMaxDistance;
        public ConfigEntry<float> ScanDuration;

        /// <summary>
        /// Takes the plugin's ConfigFile; the section and key strings define where each value lives
        /// in the file, so renaming either makes Bind create a fresh entry with its default and
        /// ignore the old stored value.
        /// </summary>
        public RepoConfig(ConfigFile cfg)
        {
            // Each description holds English text and then Spanish text, separated by " / ", as a
            // single string.
            ActiveKey = cfg.Bind("General", "ActiveKey", Key.C, "[EN] Key to activate the scanner. / [ES] Tecla para activar el escaner.");
            ScanCooldown = cfg.Bind("General", "ScanCooldown", 6.0f, "[EN] Cooldown time in seconds between scanner activations to prevent spam. / [ES] Tiempo de enfriamiento (cooldown) en segundos entre activaciones del escaner para evitar spam.");
            EnableEnemyScan = cfg.Bind("General", "EnableEnemyScan", true, "[EN] Scan and highlight enemies in Red. / [ES] Escanea y resalta enemigos en Rojo.");
            EnableValuableScan = cfg.Bind("General", "EnableValuableScan", true, "[EN] Scan and highlight scrap and valuable objects in Yellow. / [ES] Escanea y resalta chatarra y objetos de valor en Amarillo.");
            EnableCosmeticScan = cfg.Bind("General", "EnableCosmeticScan", true, "[EN] Scan and highlight cosmetic items in Blue. / [ES] Escanea y resalta objetos cosmeticos en Azul.");
            EnableItemScan = cfg.Bind("General", "EnableItemScan", true, "[EN] Scan and highlight tools, weapons and items in Purple. / [ES] Escanea y resalta herramientas, armas e items en Morado.");
            EnablePlayerScan = cfg.Bind("General", "EnablePlayerScan", true, "[EN] Scan and highlight teammates and players in Green. / [ES] Escanea y resalta companeros de equipo y jugadores en Verde.");
            EnableExtractionScan = cfg.Bind("General", "EnableExtractionScan", true, "[EN] Scan and highlight extraction points on the map. / [ES] Escanea y resalta los puntos de extraccion en el mapa.");
            ShowInactiveExtractions = cfg.Bind("General", "ShowInactiveExtractions", true, "[EN] Show inactive or already completed extraction points. If false, only active points appear. / [ES] Muestra puntos de extraccion inactivos o completados. Si es false, solo se muestran los activos.");
            EnableScanSound = cfg.Bind("General", "EnableScanSound", true, "[EN] Play sonar sound effect when scanning. / [ES] Reproduce el efecto de sonido sonar al escanear.");
            EnableRemotePlayerSound = cfg.Bind("General", "EnableRemotePlayerSound", false, "[EN] Hear the sonar sound when other players scan in multiplayer. / [ES] Escuchar el sonido del sonar cuando otros jugadores escanean en multijugador.");
            EnableSelfScan = cfg.Bind("Experimental", "EnableSelfScan", true, "[EN] Allow the scanner to detect yourself (temporary testing option for 3rd person mods, will be removed in future updates). / [ES] Permite que el escaner te detecte a ti mismo (utilidad temporal de prueba para mods de 3ra persona, se removera en futuras versiones).");
            // The description gives a range of 0.0 to 1.0, but this Bind call attaches no
            // acceptable-value range, so nothing in this class clamps a value outside it.
            ScanSoundVolume = cfg.Bind("Style", "ScanSoundVolume", 0.8f, "[EN] Volume of the scan sound effect (0.0 to 1.0). / [ES] Volumen del efecto de sonido del escaner (0.0 a 1.0).");
            // The category colours default to Unity's named Color constants, which match the
            // colour words in the General toggle descriptions.
            ScanColorEnemy = cfg.Bind("Style", "ScanColorEnemy", Color.red, "[EN] Holographic color for enemies. / [ES] Color holografico para enemigos.");
            ScanColorValuable = cfg.Bind("Style", "ScanColorValuable", Color.yellow, "[EN] Holographic color for scrap and valuables. / [ES] Color holografico para chatarra y objetos de valor.");
            ScanColorCosmetic = cfg.Bind("Style", "ScanColorCosmetic", Color.blue, "[EN] Holographic color for cosmetic items. / [ES] Color holografico para objetos cosmeticos.");
            // The three-argument Color constructor leaves alpha at 1, giving an opaque purple.
            ScanColorItem = cfg.Bind("Style", "ScanColorItem", new Color(0.7f, 0.2f, 1.0f), "[EN] Holographic color for tools, weapons and usable items. / [ES] Color holografico para herramientas, armas e items usables.");
            ScanColorPlayer = cfg.Bind("Style", "ScanColorPlayer", Color.green, "[EN] Holographic color for players and allies. / [ES] Color holografico para jugadores y aliados.");
            ScanColorExtraction = cfg.Bind("Style", "ScanColorExtraction", new Color(0.0f, 0.96f, 1.0f, 1.0f), "[EN] Holographic color for active/ready extraction points. / [ES] Color holografico para puntos de extraccion activos o en espera.");
            ScanColorExtractionInactive = cfg.Bind("Style", "ScanColorExtractionInactive", new Color(0.5f, 0.5f, 0.5f, 0.8f), "[EN] Holographic color for inactive or completed extraction points. / [ES] Color holografico para puntos de extraccion inactivos o completados.");
            // By their descriptions, ScanColorHead tints the leading edge of the wave and
            // ScanColor tints the body behind it; both are copied into ScanSettingsData.
            ScanColorHead = cfg.Bind("Style", "ScanColorHead", new Color(1.0f, 0.83f, 0.41f, 1.0f), "[EN] Color of the leading edge of the expanding wave. / [ES] Color del borde delantero de la onda expansiva.");
            ScanColor = cfg.Bind("Style", "ScanColor", new Color(0.38f, 0.73f, 0.87f, 1.0f), "[EN] Color of the body/tail of the expanding wave. / [ES] Color del cuerpo/cola de la onda expansiva.");
            // Line width, line interval and head width all default to 1.0, and this class gives
            // them no unit or range.
            ScanLineWidth = cfg.Bind("Style", "ScanLineWidth", 1.0f, "[EN] Visual thickness of the scanner lines. / [ES] Grosor visual de las lineas del escaner.");
            ScanLineInterval = cfg.Bind("Style", "ScanLineInterval", 1.0f, "[EN] Spacing and frequency between scan line subdivisions. / [ES] Espaciado y frecuencia entre subdivisiones de la linea.");
            HeadScanLineWidth = cfg.Bind("Style", "HeadScanLineWidth", 1.0f, "[EN] Thickness of the leading front beam. / [ES] Grosor del haz principal delantero.");
            ScanRange = cfg.Bind("Style", "ScanRange", 5.0f, "[EN] Visual depth field of the scan wave. / [ES] Profundidad del campo visual de la onda.");
            // ScanMaxDistance is in meters and ScanDuration in seconds, so the defaults describe a
            // 30 m reach over 5 s.
            ScanMaxDistance = cfg.Bind("Style", "ScanMaxDistance", 30.0f, "[EN] Maximum radial distance the wave travels (in meters). / [ES] Distancia maxima radial que recorrera la onda (en metros).");
            ScanDuration = cfg.Bind("Style", "ScanDuration", 5.0f, "[EN] Total duration in seconds for the scan wave to complete. / [ES] Tiempo total en segundos que tarda la onda en completar su recorrido.");
        }
    }
}
