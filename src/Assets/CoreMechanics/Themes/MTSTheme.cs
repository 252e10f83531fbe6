/*
 * Scene component holding shared line materials, thicknesses, UI colours and a tutorial sound,
 * found through a static accessor that looks up a GameObject named "Theme".
 */
using UnityEngine;

public class MTSTheme:MonoBehaviour {
    public Material menuLineMaterial;
    public Material patherLineMaterial;
    public Material patherLineWeaponMaterial;
    public Material weaponLineMaterial;
    public Material inventoryLineMaterial;
    public Material tacticalLineMaterial;
    public float menuLineThickness = 8;

    public float patherLineThickness = 8;

    public int menuLineLines = 20;
    public int patherLineLines = 20;
    public float weaponLineThickness = 8;
    public float inventoryLineThickness = 8;
    
    public float roundButtonRadius_ScreenHeight_Ratio = 0.2f;
    public float hexButtonRadius_ScreenHeight_Ratio = 0.15f;

    public float tacticalLineThickness = 8;
    public Color ui_normal = new Color(0,200/255f, 253/255f, 1f);
	/// <summary>
	/// Same colour as ui_normal with an alpha of 64/255, roughly a quarter opacity.
	/// </summary>
	public Color ui_lowlight = new Color(0,200/255f, 253/255f, 64/255f);
    public Color ui_highlight = new Color(64/255f, 255/255f, 255/255f, 1f);
    public Color ui_tutorialTextColour = new Color(1, 0.6f, 0);
    public AudioClip tutorialSpeakNoise;

    public float shieldLineThickness = 8f;
    public int shieldLineLines = 32;
    public Material shieldLineMaterial;

    public Vector3 viewportAchievementPosition = new Vector3(0.5f, 0, 0);

    public MTSSoundManager.AvailableMusic levelMusic = MTSSoundManager.AvailableMusic.BossFight10;

    static MTSTheme _theme = null;

    /// <summary>
    /// Caches the found component; Unity reports it as null once destroyed, so after a scene change
    /// the lookup runs again in the new scene. The scene needs an object named Theme carrying this
    /// component.
    /// </summary>
    public static MTSTheme getTheme()
    {
        if (_theme == null)
        {
            _theme = GameObject.Find("Theme").GetComponent<MTSTheme>();
        }
        return _theme;
    }
}
