/*
 * Applies a theme's visuals at Start. It first writes a texture, tiling and offset into each
 * listed material. Then, if a UiManagerLights instance exists, it passes that instance the
 * background sprite, the laughing-head animation with its position and scale, the VFX color
 * texture and the side cabinet style, together with values from the slot machine's theme config.
 */
using Spine.Unity;
using UnityEngine;
using static UiManagerLights.Cabinet;

public class CustomLightsUiSetup : MonoBehaviour
{
    [System.Serializable]
    public class MaterialContainer
    {
        public enum Mat
        {
            ReelBg
        }
        
        public Mat _material;
        public Texture _texture;
        public Vector2 _offset;
        /// <summary>
        /// Defaults to tiling (1, 1), so an unedited container shows the texture once, unscaled.
        /// </summary>
        public Vector2 _tiling = new Vector2(1, 1);
        
        /// <summary>
        /// Maps the enum choice to the material held by Reel3dManager, so changes apply to that
        /// material object itself; any value without a case yields null.
        /// </summary>
        public Material GetMaterial()
        {
            switch (_material)
            {
                case Mat.ReelBg:
                    return Reel3dManager.instance._reelMaterial;
            }

            return null;
        }

        public void SetMaterialSettings()
        {
            Material mat = GetMaterial();
            mat.mainTexture = _texture;
            mat.mainTextureScale = _tiling;
            mat.mainTextureOffset = _offset;
        }
    }

    public MaterialContainer[] _materials;
    
    public Sprite _background;
    public SkeletonAnimation _laughingHead;
    public Vector2 _laughingHeadPos;
    public Vector2 _laughingHeadScale;
    public Texture2D _machineColors;
    public Styles _cabinetStyle;

    public static bool useLaughingHead = false;

    private void Start()
    {
         foreach (MaterialContainer matContainer in _materials)
         {
             matContainer.SetMaterialSettings();
         }
         
        // Materials are applied even when the lights UI is absent; only these UI calls depend on
        // it.
        if (UiManagerLights.instance != null)
        {
            UiManagerLights.instance.SetBackground(_background);
            UiManagerLights.instance.SetLaughingHead(_laughingHead, _laughingHeadPos, _laughingHeadScale, SlotMachine.instance._themeConfig._laughingHead);
            UiManagerLights.instance.SetThemeVfx(_machineColors, SlotMachine.instance._themeConfig._vfxColorSecondaryReels);
            UiManagerLights.instance.SetSideCabinets(_cabinetStyle);
        }
    }
}
