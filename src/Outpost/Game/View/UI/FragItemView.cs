/*
 * Shows one kill-feed entry with the killer and victim names as coloured rich text on a friendly
 * or enemy background. Awake finds the ListItemFlash on the same GameObject and gives it both text
 * fields. Init sets the colours and sprites, reveals the entry and schedules FadeAndDestroy after
 * Duration seconds. FadeAndDestroy starts the outro, and when the outro completes, the view
 * returns itself to the pool and raises Returned.
 */
using Pellabex.Outpost.Model;
using Pellabex.Outpost.Pooling;
using Pellabex.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.UI.View;

namespace Pellabex.Outpost.Game.View.UI {
  public class FragItemView : BaseUIView {
    #region Events
    /// <summary>
    /// Raised after the view has gone back to the pool, so listeners can drop their references to
    /// it.
    /// </summary>
    public delegate void FragItemReturnedEventHandler(FragItemView view);

    public event FragItemReturnedEventHandler Returned;
    #endregion
    
    #region Serialized Fields
    // ##### EDITOR SERIALIZED FIELDS (BELOW) #####
    
    [SerializeField]
    private Image imageL;

    [SerializeField]
    private Image imageR;

    [SerializeField]
    private Image imageB;

    [SerializeField]
    private TextMeshProUGUI bodyTextKiller;

    [SerializeField]
    private TextMeshProUGUI bodyTextVictim;

    [SerializeField]
    private Sprite friendlyKillBGImageL;

    [SerializeField]
    private Sprite friendlyKillBGImageR;

    [SerializeField]
    private Sprite friendlyKillBGImageB;

    [SerializeField]
    private Sprite enemyKillBGImageL;

    [SerializeField]
    private Sprite enemyKillBGImageR;

    [SerializeField]
    private Sprite enemyKillBGImageB;

    [SerializeField]
    private Color32 friendlyTextColor;

    [SerializeField]
    private Color32 enemyTextColor;

    [SerializeField]
    private Color32 playerTextColor;
    // ##### EDITOR SERIALIZED FIELDS (ABOVE) #####
    #endregion

    #region Private Fields
    private const string TextLocale = "<color=#{0}>{1}</color>";
    /// <summary>
    /// Seconds after Init before the entry fades on its own.
    /// </summary>
    private const float Duration = 3f;
    private ListItemFlash listItemFlash;
    #endregion
    
    #region Initialisation
    protected override void Awake() {
      base.Awake();
      // ListItemFlash has to be on the same GameObject; the two text fields are handed to it once
      // here, not on every Init.
      listItemFlash = gameObject.GetComponent<ListItemFlash>();
      listItemFlash.SetTextList(new TextMeshProUGUI[] { bodyTextKiller, bodyTextVictim});
    }
    
    public void Init(string id, BaseUIView parent, string userName0, string userName1, bool friendly) {
      base.Init(id, parent);

      string killerColor;
      string victimColor;
      
      // A friendly kill gives the killer the friendly colour and the victim the enemy colour, and
      // an enemy kill swaps them; each case also picks its own sprite set.
      if (friendly) {
        killerColor = ColorUtils.ToRGBAHex(friendlyTextColor);
        victimColor = ColorUtils.ToRGBAHex(enemyTextColor);
        imageL.sprite = friendlyKillBGImageL;
        imageR.sprite = friendlyKillBGImageR;
        imageB.sprite = friendlyKillBGImageB;
      } else {
        killerColor = ColorUtils.ToRGBAHex(enemyTextColor);
        victimColor = ColorUtils.ToRGBAHex(friendlyTextColor);
        imageL.sprite = enemyKillBGImageL;
        imageR.sprite = enemyKillBGImageR;
        imageB.sprite = enemyKillBGImageB;
      }

      // Special case where the player was the killer or the victim
      if (userName0 == AppUser.Instance.Name) {
        killerColor = ColorUtils.ToRGBAHex(playerTextColor);
      }
      // These checks run after the friendly choice and override it; if both names match the user,
      // both names get the player colour.
      if (userName1 == AppUser.Instance.Name) {
        victimColor = ColorUtils.ToRGBAHex(playerTextColor);
      }
      
      // Each text becomes a TMP colour tag around the name, with the ToRGBAHex value placed after
      // the #.
      bodyTextKiller.ApplyLocale(
        TextLocale,
        killerColor,
        userName0);
      
      bodyTextVictim.ApplyLocale(
        TextLocale,
        victimColor,
        userName1);

      listItemFlash.ResetDimensions();
      listItemFlash.RevealMessage(true);

      // Invoke finds the method by name, so the string must match FadeAndDestroy exactly.
      Invoke("FadeAndDestroy", Duration);
    }

    public void FadeAndDestroy() {
      // FragView may fade an entry before its timed fade, which must then not fade it again.
      CancelInvoke("FadeAndDestroy");
      // The handler is added on every fade and removed in ListItemFlashOnOutroComplete, so each
      // outro triggers it once.
      listItemFlash.OutroComplete += ListItemFlashOnOutroComplete;
      listItemFlash.MoveAndDestroy();
    }
    
    private void ListItemFlashOnOutroComplete(ListItemFlash source) {
      listItemFlash.OutroComplete -= ListItemFlashOnOutroComplete;
      // The view returns to the pool before Returned fires, so listeners receive an instance that
      // is already pooled.
      OutpostGameObjectPoolManager.Instance.Return(this);
      Returned?.Invoke(this);
    }
    #endregion

    #region Cleanup
    public override void Reset() {
      listItemFlash.Reset();
    }
    #endregion
   }
}
