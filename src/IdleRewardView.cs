/*
 * Presents a reward in its idle, locked state: the icon, a locked label, an arena label and the
 * reward's unlock duration. Its Enable, Disable, Show and Hide overrides also switch the button's
 * interactability and the GameObject's active flag, so the parent can toggle it with the base UI
 * calls.
 */
using System;
using Pellabex.Outpost.Model;
using Pellabex.Outpost.Model.Config;
using Pellabex.Outpost.Model.Net;
using Pellabex.Outpost.Rewards;
using Pellabex.Parzival.Assets;
using Pellabex.Parzival.Time;
using Pellabex.Parzival.UI;
using Pellabex.Parzival.UI.Components;
using Pellabex.Parzival.UI.View;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.Date;
using Pellabex.Senso.Model.Config;
using Pellabex.Senso.Utils;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Image = UnityEngine.UI.Image;
using RectTransform = UnityEngine.RectTransform;
using TextMeshProUGUI = TMPro.TextMeshProUGUI;

using Pellabex.Parzival.UnityObject;

public class IdleRewardView : BaseUIView
{
    [SerializeField]
    private Button button;

    [SerializeField]
    private Image iconImage;

    [SerializeField]
    private TextMeshProUGUI lockedText;

    [SerializeField]
    private TextMeshProUGUI arenaText;

    [SerializeField]
    private TextMeshProUGUI timeText;

    private const string LockedRewardLocaleId = "locked_reward";
    private const string NumberedArenaLocaleId = "numbered_arena";

    private Reward reward;


    public void Init(string id, BaseUIView parent, Reward reward, Sprite iconSprite)
    {
        base.Init(id, parent);

        this.reward = reward;

        iconImage.sprite = iconSprite;
        // Resizes the image to the sprite's own pixel size.
        iconImage.SetNativeSize();

        // Locked reward
        LocalisationManager.ApplyLocaleId(lockedText, LockedRewardLocaleId);

        // The arena number passed to the format is always 1.
        LocalisationManager.ApplyFormattedLocaleId(arenaText, NumberedArenaLocaleId, 1);

        // UnlockTime is read as seconds, so 3600 becomes a one-hour TimeSpan before DateUtils
        // formats it.
        LocalisationManager.ApplyLiteral(timeText, DateUtils.TimespanToFormattedString(TimeSpan.FromSeconds(reward.UnlockTime)));
    }

    public override void Enable(bool recursively = true)
    {
        base.Enable(recursively);
        
        // While Busy, re-enabling leaves the button non-interactable so it cannot be pressed again
        // before the pending work ends.
        if ( Busy == true )
        {
            return;
        }

        button.interactable = true;
    }

    public override void Disable(bool recursively = true)
    {
        base.Disable(recursively);
        
        button.interactable = false;
    }
    
    public override void Show(bool animated = false, bool recursively = true)
    {
        base.Show(animated, recursively);
        
        // The GameObject is also activated or deactivated, so a hidden state view neither renders
        // nor takes input.
        gameObject.SetActive(true);
    }
    
    public override void Hide(bool animated = false, bool recursively = true)
    {
        base.Hide(animated, recursively);
        
        gameObject.SetActive(false);
    }
}
