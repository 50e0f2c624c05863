/*
 * A navigation bar button that switches between an active and an inactive look. Awake caches the
 * icon transform, its own and the background's LayoutElements, and prebuilds three Go tween
 * configs: icon scale up, icon scale down, and a label-height tween driven through the
 * layoutTextTargetSize property. ShowActive and ShowInactive either run those tweens or set the
 * end values directly. Both also set the flexible width of the button and its background, so the
 * active button takes a larger share of the bar.
 */
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.UI.View;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class NavigationButtonView : BaseUIView
{
    [SerializeField] private Button button;
    [SerializeField] private LayoutElement labelTextHolderLayout;
    [SerializeField] private TMP_Text labelText;
    [SerializeField] private Image icon;
    [SerializeField] private float activeIconScale = 1.5f;
    [SerializeField] private float inactiveIconScale = 1f;
    [SerializeField] private float scaleDuration = 0.1f;
    [SerializeField] private GameObject bgImage;
    [SerializeField] private float activeBgScale = 1.5f;


    private RectTransform iconRectTransform;

    private LayoutElement layoutElement;
    private LayoutElement bgImageLayoutelement;
    private GoTweenConfig showActiveScaleTweenConfig;
    private GoTweenConfig showInactiveScaleTweenConfig;
    private GoTweenConfig showActiveTextScaleTweenConfig;
    private float layoutTextInitialSize;


    /// <summary>
    /// The label tween config animates this property by its name string, and each update copies it
    /// into the label holder's flexibleHeight, so the string in Awake must match this name.
    /// </summary>
    public float layoutTextTargetSize { get; set; }

    #region BaseUIView

    protected override void Awake()
    {
        base.Awake();

        iconRectTransform = icon.GetComponent<RectTransform>();
        layoutElement = GetComponent<LayoutElement>();
        bgImageLayoutelement = bgImage.GetComponent<LayoutElement>();


        showActiveScaleTweenConfig = new GoTweenConfig();
        showActiveScaleTweenConfig.scale(activeIconScale);
        showActiveScaleTweenConfig.easeType = GoEaseType.QuadOut;


        showInactiveScaleTweenConfig = new GoTweenConfig();
        showInactiveScaleTweenConfig.scale(inactiveIconScale);
        showInactiveScaleTweenConfig.easeType = GoEaseType.QuadOut;

        // Init Text Component
        layoutTextInitialSize = labelTextHolderLayout.flexibleHeight;
        // The label tween animates layoutTextTargetSize up to the holder height read above, and
        // OnTextScaleUpdate copies each step into flexibleHeight.
        showActiveTextScaleTweenConfig = new GoTweenConfig();
        showActiveTextScaleTweenConfig.floatProp("layoutTextTargetSize", layoutTextInitialSize);
        showActiveTextScaleTweenConfig.onUpdate(OnTextScaleUpdate);
        showActiveTextScaleTweenConfig.easeType = GoEaseType.CircOut;
    }

    public void Init(string id, BaseUIView parent, string localeId)
    {
        base.Init(id, parent);

        labelText.ApplyLocale(localeId);
    }

    public override void Enable(bool recursively = true)
    {
        base.Enable(recursively);

        button.interactable = true;
    }

    public override void Disable(bool recursively = true)
    {
        base.Disable(recursively);

        button.interactable = false;
    }

    #endregion

    #region Init

    public void ShowActive(bool animated = true)
    {
        labelTextHolderLayout.gameObject.SetActive(true);

        if (animated)
        {
            // Stopping running tweens on both targets first keeps a quick active/inactive toggle
            // from leaving two scale tweens fighting over the icon.
            Go.killAllTweensWithTarget(iconRectTransform);
            Go.killAllTweensWithTarget(this);

            // The label restarts collapsed at zero height and grows over twice the icon duration
            // (0.2 s with the default 0.1) to its initial height.
            layoutTextTargetSize = 0;
            labelTextHolderLayout.flexibleHeight = 0;

            Go.to(iconRectTransform, scaleDuration, showActiveScaleTweenConfig);
            Go.to(this, scaleDuration * 2, showActiveTextScaleTweenConfig);
        }
        else
        {
            labelTextHolderLayout.flexibleHeight = layoutTextInitialSize;
            iconRectTransform.localScale = new Vector3(activeIconScale, activeIconScale, 1f);
        }

        // Flexible width weights the button's share of spare space in its layout group; with
        // defaults, one active button at 1.5 among four at 1 gets 1.5/5.5 of it.
        layoutElement.flexibleWidth = activeBgScale;
        bgImageLayoutelement.flexibleWidth = activeBgScale;
    }

    public void ShowInactive(bool animated = true)
    {
        labelTextHolderLayout.gameObject.SetActive(false);

        if (animated)
        {
            Go.killAllTweensWithTarget(iconRectTransform);
            Go.killAllTweensWithTarget(this);

            Go.to(iconRectTransform, scaleDuration, showInactiveScaleTweenConfig);
        }
        else
        {
            iconRectTransform.localScale = new Vector3(inactiveIconScale, inactiveIconScale, 1f);
        }

        // Resetting the height here leaves the holder at its authored size even if the label tween
        // was killed partway through.
        labelTextHolderLayout.flexibleHeight = layoutTextInitialSize;

        layoutElement.flexibleWidth = inactiveIconScale;
        bgImageLayoutelement.flexibleWidth = inactiveIconScale;
    }

    #endregion

    #region Events

    private void OnTextScaleUpdate(AbstractGoTween obj)
    {
        labelTextHolderLayout.flexibleHeight = layoutTextTargetSize;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        Go.killAllTweensWithTarget(iconRectTransform);
    }

    #endregion
}
