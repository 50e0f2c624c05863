using System.Collections.Generic;
using Pellabex.Outpost.Pooling;
using Pellabex.Parzival.UnityObject;
using UnityEngine;
using UnityEngine.Assertions;
using Pellabex.Parzival.UI.View;

namespace Pellabex.Outpost.Game.View.UI {
using System.Collections.Generic;

/// <summary>
/// Kill feed container. Each new entry is placed at the top, and the oldest entry starts fading
/// once the list grows past maxItemCount.
/// </summary>
public class FragView : BaseUIView {
  #region Serialised properties
  // ##### EDITOR SERIALIZED FIELDS (BELOW) #####

  [SerializeField]
  private GameObject fragItemPrefabGameObject;

  [SerializeField]
  private uint maxItemCount;

  private readonly List<FragItemView> fragItemViews = new List<FragItemView>();

  // ##### EDITOR SERIALIZED FIELDS (ABOVE) #####
  #endregion

  #region Initialisation
  /// <summary>
  /// Once all UI has been Init'ed, Init this UI
  /// </summary>
  protected override void LateAwake() {
    base.LateAwake();
    Init(gameObject.name, null);
  }
  #endregion

  #region Visibility Management
  public override void Show(bool animated = false, bool recursively = true) {
    base.Show(animated, recursively);
    EnableCanvas();
  }

  public override void Hide(bool animated = false, bool recursively = true) {
    base.Hide(animated, recursively);
    DisableCanvas();
  }
  #endregion

  #region API
  public void AddFrag(string userName0, string userName1, bool friendly) {
    // Fading starts only when the count is above the maximum, so with maxItemCount 4 the sixth
    // AddFrag fades the first entry. The faded entry leaves the list when its fade starts and stays a
    // child view until its outro completes.
    if (fragItemViews.Count > maxItemCount) {
      FragItemView oldestFragItemView = fragItemViews[0];
      fragItemViews.RemoveAt(0);
      oldestFragItemView.FadeAndDestroy();
    }
    
    FragItemView newFragItemView = (FragItemView)OutpostGameObjectPoolManager.Instance.Get<FragItemView>();
    newFragItemView.Returned += FragItemViewOnReturned;
    newFragItemView.name = "FragItemView";
    newFragItemView.transform.SetParent(transform, false);
    // The newest entry becomes the first sibling so the layout shows it at the top.
    newFragItemView.transform.SetAsFirstSibling();
    newFragItemView.Init(newFragItemView.name, this, userName0, userName1, friendly);

    fragItemViews.Add(newFragItemView);
    AddChildrenUIView(newFragItemView);
  }

  private void FragItemViewOnReturned(FragItemView fragItemView) {
    // Pooled entries are subscribed again in AddFrag, so the handler is removed here to keep one
    // subscription per use.
    fragItemView.Returned -= FragItemViewOnReturned;
    fragItemViews.Remove(fragItemView);
    RemoveChildrenUIView(fragItemView);  
  }
  #endregion
}
}
