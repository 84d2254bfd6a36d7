/// <summary>
/// Lets the player adjust three visual settings (brightness, glow and blur) with sliders and
/// applies each change at once. Each slider handler maps the slider's 0–1 value to a setting,
/// stores it in ZGameApp and PlayerPrefs, and pushes it to glowEffect or to the imgBlend overlay.
/// OnEnable takes a snapshot of the current values and positions the sliders. Cancel writes that
/// snapshot back, while Save keeps what the handlers have already stored. Four preset checkboxes
/// set all three sliders at once, and any manual slider change unchecks them through ResetCheckBox.
/// </summary>
public class XOptionVisualizer : UnityEngine.MonoBehaviour
{
    public UnityEngine.GameObject visObject;
    public UISprite imgBlend;
    public UILabel labelBright;
    public UILabel labelGlow;
    public UILabel labelBlur;
    public UISlider sliderBright;
    public UISlider sliderGlow;
    public UISlider sliderBlur;
    /// <summary>
    /// Preset toggles; ResetCheckBox unchecks every one that is checked whenever a slider handler
    /// runs.
    /// </summary>
    public UICheckbox[] checkBox;
    public GlowEffect glowEffect;
    public UnityEngine.Camera mainCamera;
    /// <summary>
    /// Values captured in OnEnable so that OnCancelButton can restore them.
    /// </summary>
    private float m_fBright;
    private float m_fGlow;
    private int m_nBlur;
    /// <summary>
    /// When this is false, ResetCheckBox does nothing; the OnActiveEx handlers clear it while they
    /// move the sliders so that the preset just chosen stays checked.
    /// </summary>
    public bool m_bResetCheck = true;

    private void Awake()
    {
    }

    private void Start()
    {
    }

    private void Update()
    {
        // Turns the camera about its Y axis at 2 degrees per second.
        mainCamera.transform.Rotate(0.0F, UnityEngine.Time.deltaTime * 2.0F, 0.0F);
    }

    private void OnEnable()
    {
        this.m_fBright = ZGameApp.vis_brightness;
        this.m_fGlow = ZGameApp.vis_glow;
        this.m_nBlur = ZGameApp.vis_blur;
        this.sliderBright.sliderValue = ZGameApp.vis_brightness;
        // Reverses the handler mappings: glow 0–3 and blur 0–6 are scaled back to 0–1, so glow 1.5
        // puts the slider at 0.5.
        this.sliderGlow.sliderValue = ZGameApp.vis_glow / 3.0F;
        this.sliderBlur.sliderValue = ZGameApp.vis_blur / 6.0F;
        UICamera.current.camera.clearFlags = UnityEngine.CameraClearFlags.Depth;
        this.visObject.SetActive(true);
    }

    private void OnResetButton()
    {
        this.ResetCheckBox();
        // These default positions become brightness 0.62 (overlay alpha 0.38), glow 1.5 and blur 3
        // once the change handlers convert them.
        this.sliderBright.sliderValue = 0.62F;
        this.sliderGlow.sliderValue = 0.5F;
        this.sliderBlur.sliderValue = 0.5F;
    }

    private void OnSaveButton()
    {
        // The change handlers have already written each value to PlayerPrefs, so saving only logs
        // the values and closes.
        UnityEngine.Debug.Log(ZGameApp.vis_brightness);
        UnityEngine.Debug.Log(ZGameApp.vis_glow);
        UnityEngine.Debug.Log(ZGameApp.vis_blur);
        UICamera.current.camera.clearFlags = UnityEngine.CameraClearFlags.SolidColor;
        this.visObject.SetActive(false);
    }

    private void OnCancelButton()
    {
        // Restores the snapshot, writes it to PlayerPrefs again over whatever the handlers stored,
        // and reapplies it to the effect and the overlay.
        ZGameApp.vis_brightness = this.m_fBright;
        ZGameApp.vis_glow = this.m_fGlow;
        ZGameApp.vis_blur = this.m_nBlur;
        UnityEngine.PlayerPrefs.SetFloat("vis_brightness", ZGameApp.vis_brightness);
        UnityEngine.PlayerPrefs.SetFloat("vis_glow", ZGameApp.vis_glow);
        UnityEngine.PlayerPrefs.SetInt("vis_blur", ZGameApp.vis_blur);
        this.glowEffect.glowIntensity = ZGameApp.vis_glow;
        this.glowEffect.blurIterations = ZGameApp.vis_blur;
        this.imgBlend.alpha = (1.0F - ZGameApp.vis_brightness);
        UICamera.current.camera.clearFlags = UnityEngine.CameraClearFlags.SolidColor;
        this.visObject.SetActive(false);
    }

    private void OnGlowChange(float val)
    {
        this.ResetCheckBox();
        this.labelGlow.text = ((int)(val * 100.0F)).ToString();
        ZGameApp.vis_glow = UnityEngine.Mathf.Lerp(0.0F, 3.0F, val);
        UnityEngine.PlayerPrefs.SetFloat("vis_glow", ZGameApp.vis_glow);
        this.glowEffect.glowIntensity = ZGameApp.vis_glow;
    }

    private void OnBlurChange(float val)
    {
        this.ResetCheckBox();
        this.labelBlur.text = ((int)(val * 100.0F)).ToString();
        // Lerp followed by truncation maps 0–1 to whole iterations 0–6; for example, 0.83 gives
        // 4.98 and so 4 iterations.
        ZGameApp.vis_blur = (int)UnityEngine.Mathf.Lerp(0.0F, 6.0F, val);
        UnityEngine.PlayerPrefs.SetInt("vis_blur", ZGameApp.vis_blur);
        this.glowEffect.blurIterations = ZGameApp.vis_blur;
    }

    private void OnBrightnessChange(float val)
    {
        this.ResetCheckBox();
        ZGameApp.vis_brightness = val;
        UnityEngine.PlayerPrefs.SetFloat("vis_brightness", ZGameApp.vis_brightness);

        if (val > 0.0F)
        {
            this.labelBright.text = ((int)(val * 100.0F)).ToString();
        }
        else
        {
            // At zero the label shows a fixed text in place of a number.
            this.labelBright.text = "꺼짐";
        }

        // The overlay grows more opaque as brightness drops: brightness 0.6 gives alpha 0.4.
        this.imgBlend.alpha = (1.0F - ZGameApp.vis_brightness);
    }

    private void ResetCheckBox()
    {
        if (this.m_bResetCheck)
        {
            foreach (UICheckbox check in this.checkBox)
            {
                if (check.isChecked)
                {
                    check.isChecked = false;
                    UnityEngine.Debug.Log("unchecked");
                }
            }
        }        
    }

    private void OnActiveEx1(bool bChecked)
    {
        if (bChecked)
        {
            this.m_bResetCheck = false;
            this.sliderGlow.sliderValue = 0.62F;
            this.sliderBlur.sliderValue = 0.83F;
            this.sliderBright.sliderValue = 0.11F;
            this.m_bResetCheck = true;
        }
    }

    private void OnActiveEx2(bool bChecked)
    {
        if (bChecked)
        {
            this.m_bResetCheck = false;
            this.sliderGlow.sliderValue = 0.57F;
            this.sliderBlur.sliderValue = 0.74F;
            this.sliderBright.sliderValue = 0.60F;
            this.m_bResetCheck = true;
        }
    }

    private void OnActiveEx3(bool bChecked)
    {
        if (bChecked)
        {
            this.m_bResetCheck = false;
            this.sliderGlow.sliderValue = 0.58F;
            this.sliderBlur.sliderValue = 0.66F;
            this.sliderBright.sliderValue = 0.51F;
            this.m_bResetCheck = true;
        }
    }

    private void OnActiveEx4(bool bChecked)
    {
        if (bChecked)
        {
            this.m_bResetCheck = false;
            this.sliderGlow.sliderValue = 0.61F;
            this.sliderBlur.sliderValue = 0.84F;
            this.sliderBright.sliderValue = 0.17F;
            this.m_bResetCheck = true;
        }
    }
}
