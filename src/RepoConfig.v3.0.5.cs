/*
 * Declares the mod's user settings and binds each one to the BepInEx config file under the
 * General, Experimental and Style sections, each with a default value and a bilingual description.
 * The plugin builds one instance at startup and exposes it statically. The scan code reads the
 * entries through .Value and reloads the file before each local scan, so edits made while the game
 * runs apply to the next scan. Only the wave's look and motion values travel to other players; the
 * category switches and target colors apply to the scanning client alone.
 */
using BepInEx.Configuration;
using UnityEngine;
using UnityEngine.InputSystem;

namespace RepoTerrainScanner;

/// <summary>
/// Every field is assigned in the constructor, so the null! initializers never remain after
/// construction has completed.
/// </summary>
public class RepoConfig
{
	// Activación y Interacción
	public ConfigEntry<Key> ActiveKey = null!;
	/// <summary>
	/// Each Enable flag gates one target category while the local player's scan collects targets. A
	/// false flag drops that category before any marker is made, and the wave itself still plays.
	/// </summary>
	public ConfigEntry<bool> EnableEnemyScan = null!;
	public ConfigEntry<bool> EnableValuableScan = null!;
	public ConfigEntry<bool> EnableCosmeticScan = null!;
	public ConfigEntry<bool> EnableItemScan = null!;
	public ConfigEntry<bool> EnablePlayerScan = null!;
	/// <summary>
	/// Extraction points, like players, are found by a scene-wide search and then kept only if they
	/// lie within ScanMaxDistance of the scan origin.
	/// </summary>
	public ConfigEntry<bool> EnableExtractionScan = null!;
    /// <summary>
    /// An extraction point counts as inactive when its isCompletedRightAway field reads true. If
    /// that read fails, the point is treated as active and drawn in the active color.
    /// </summary>
    public ConfigEntry<bool> ShowInactiveExtractions = null!;
    
    // Características Experimentales
    public ConfigEntry<bool> EnableSelfScan = null!;

    // Colores Holográficos
	public ConfigEntry<Color> ScanColorEnemy = null!;
	/// <summary>
	/// Each category color becomes the corner color of that target's marker box. A copy at 40
	/// percent brightness with alpha 0.3 fills the box's middle.
	/// </summary>
	public ConfigEntry<Color> ScanColorValuable = null!;
	public ConfigEntry<Color> ScanColorCosmetic = null!;
	public ConfigEntry<Color> ScanColorItem = null!;
	public ConfigEntry<Color> ScanColorPlayer = null!;
	public ConfigEntry<Color> ScanColorExtraction = null!;
    /// <summary>
    /// Used instead of ScanColorExtraction when a point reads as inactive. Its default alpha is 0.8
    /// rather than 1.
    /// </summary>
    public ConfigEntry<Color> ScanColorExtractionInactive = null!;
    
    // Parámetros Visuales
    public ConfigEntry<Color> ScanColorHead = null!;
    /// <summary>
    /// ScanColorHead and ScanColor are copied into ScanSettingsData and sent with the scan event,
    /// so other clients draw a player's wave in that player's colors rather than their own.
    /// </summary>
    public ConfigEntry<Color> ScanColor = null!;
	/// <summary>
	/// The three width and interval values are passed to the wave shader as they are; nothing here
	/// limits their range.
	/// </summary>
	public ConfigEntry<float> ScanLineWidth = null!;
	public ConfigEntry<float> ScanLineInterval = null!;
	public ConfigEntry<float> HeadScanLineWidth = null!;
	
	// Parámetros Operativos
	public ConfigEntry<float> ScanRange = null!;
	/// <summary>
	/// Serves two purposes: it is the radius of the physics sphere that gathers objects, and the
	/// distance the wave front reaches at the end of ScanDuration. For example, 30 m over 5 s moves
	/// the front 6 m per second.
	/// </summary>
	public ConfigEntry<float> ScanMaxDistance = null!;
	/// <summary>
	/// Values under 0.1 s are raised to 0.1 when the wave runs. The value also sets how long marker
	/// boxes stay, with a floor of 3 s for objects and players and 4 s for extraction points.
	/// </summary>
	public ConfigEntry<float> ScanDuration = null!;

	/// <summary>
	/// A value already saved in the file for the same section and key replaces the default given in
	/// each Bind call.
	/// </summary>
	public RepoConfig(ConfigFile cfg)
	{
		ActiveKey = cfg.Bind(
			"General",
			"ActiveKey",
			Key.C,
			"[EN] Key to activate the scanner. / [ES] Tecla para activar el escaner.");
		EnableEnemyScan = cfg.Bind(
			"General",
			"EnableEnemyScan",
			true,
			"[EN] Scan and highlight enemies in Red. / [ES] Escanea y resalta enemigos en Rojo.");
		EnableValuableScan = cfg.Bind(
			"General",
			"EnableValuableScan",
			true,
			"[EN] Scan and highlight scrap and valuable objects in Yellow. / [ES] Escanea y resalta chatarra y objetos de valor en Amarillo.");
		EnableCosmeticScan = cfg.Bind(
			"General",
			"EnableCosmeticScan",
			true,
			"[EN] Scan and highlight cosmetic items in Blue. / [ES] Escanea y resalta objetos cosmeticos en Azul.");
		EnableItemScan = cfg.Bind(
			"General",
			"EnableItemScan",
			true,
			"[EN] Scan and highlight tools, weapons and items in Purple. / [ES] Escanea y resalta herramientas, armas e items en Morado.");
		EnablePlayerScan = cfg.Bind(
			"General",
			"EnablePlayerScan",
			true,
			"[EN] Scan and highlight teammates and players in Green. / [ES] Escanea y resalta companeros de equipo y jugadores en Verde.");
		EnableExtractionScan = cfg.Bind(
			"General",
			"EnableExtractionScan",
			true,
			"[EN] Scan and highlight extraction points on the map. / [ES] Escanea y resalta los puntos de extraccion en el mapa.");
        ShowInactiveExtractions = cfg.Bind(
            "General",
            "ShowInactiveExtractions",
            true,
            "[EN] Show inactive or already completed extraction points. If false, only active points appear. / [ES] Muestra puntos de extraccion inactivos o completados. Si es false, solo se muestran los activos.");
        EnableSelfScan = cfg.Bind(
            "Experimental",
            "EnableSelfScan",
            true,
            "[EN] Allow the scanner to detect yourself (temporary testing option for 3rd person mods, will be removed in future updates). / [ES] Permite que el escaner te detecte a ti mismo (utilidad temporal de prueba para mods de 3ra persona, se removera en futuras versiones).");
		ScanColorEnemy = cfg.Bind(
			"Style",
			"ScanColorEnemy",
			Color.red,
			"[EN] Holographic color for enemies. / [ES] Color holografico para enemigos.");
		ScanColorValuable = cfg.Bind(
			"Style",
			"ScanColorValuable",
			Color.yellow,
			"[EN] Holographic color for scrap and valuables. / [ES] Color holografico para chatarra y objetos de valor.");
		ScanColorCosmetic = cfg.Bind(
			"Style",
			"ScanColorCosmetic",
			Color.blue,
			"[EN] Holographic color for cosmetic items. / [ES] Color holografico para objetos cosmeticos.");
		ScanColorItem = cfg.Bind(
			"Style",
			"ScanColorItem",
			new Color(0.7f, 0.2f, 1f),
			"[EN] Holographic color for tools, weapons and usable items. / [ES] Color holografico para herramientas, armas e items usables.");
		ScanColorPlayer = cfg.Bind(
			"Style",
			"ScanColorPlayer",
			Color.green,
			"[EN] Holographic color for players and allies. / [ES] Color holografico para jugadores y aliados.");
		ScanColorExtraction = cfg.Bind(
			"Style",
			"ScanColorExtraction",
			new Color(0f, 0.96f, 1f, 1f),
			"[EN] Holographic color for active/ready extraction points. / [ES] Color holografico para puntos de extraccion activos o en espera.");
		ScanColorExtractionInactive = cfg.Bind(
			"Style",
			"ScanColorExtractionInactive",
			new Color(0.5f, 0.5f, 0.5f, 0.8f),
			"[EN] Holographic color for inactive or completed extraction points. / [ES] Color holografico para puntos de extraccion inactivos o completados.");
		ScanColorHead = cfg.Bind(
			"Style",
			"ScanColorHead",
			new Color(1f, 0.83f, 0.41f, 1f),
			"[EN] Color of the leading edge of the expanding wave. / [ES] Color del borde delantero de la onda expansiva.");
		ScanColor = cfg.Bind(
			"Style",
			"ScanColor",
			new Color(0.38f, 0.73f, 0.87f, 1f),
			"[EN] Color of the body/tail of the expanding wave. / [ES] Color del cuerpo/cola de la onda expansiva.");
		ScanLineWidth = cfg.Bind(
			"Style",
			"ScanLineWidth",
			1f,
			"[EN] Visual thickness of the scanner lines. / [ES] Grosor visual de las lineas del escaner.");
		ScanLineInterval = cfg.Bind(
			"Style",
			"ScanLineInterval",
			1f,
			"[EN] Spacing and frequency between scan line subdivisions. / [ES] Espaciado y frecuencia entre subdivisiones de la linea.");
		HeadScanLineWidth = cfg.Bind(
			"Style",
			"HeadScanLineWidth",
			1f,
			"[EN] Thickness of the leading front beam. / [ES] Grosor del haz principal delantero.");
		// The operating values are bound in the Style section alongside the colors. ScanRange is
		// the field depth the wave eases toward: it grows from 1 to this value along a smoothstep
		// curve over the scan.
		ScanRange = cfg.Bind(
			"Style",
			"ScanRange",
			5f,
			"[EN] Visual depth field of the scan wave. / [ES] Profundidad del campo visual de la onda.");
		ScanMaxDistance = cfg.Bind(
			"Style",
			"ScanMaxDistance",
			30f,
			"[EN] Maximum radial distance the wave travels (in meters). / [ES] Distancia maxima radial que recorrera la onda (en metros).");
		ScanDuration = cfg.Bind(
			"Style",
			"ScanDuration",
			5f,
			"[EN] Total duration in seconds for the scan wave to complete. / [ES] Tiempo total en segundos que tarda la onda en completar su recorrido.");
	}
}
