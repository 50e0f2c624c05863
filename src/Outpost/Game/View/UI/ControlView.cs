/*
 * Drives the in-game control overlay: two move buttons, a special weapon button child view and two
 * joysticks. The view initialises itself in LateAwake and registers the special weapon button as a
 * child. Enable and Disable switch the buttons and the joysticks together, and Show and Hide also
 * turn the canvas on and off. The remaining methods show, hide or update single elements without
 * affecting the rest of the overlay.
 */
using com.just.joystick;
using UnityEngine.UI;
using Pellabex.Parzival.UnityObject;
using Pellabex.Parzival.UI.View;
using UnityEngine;

namespace Pellabex.Outpost.Game.View.UI {
public class ControlView : BaseUIView {
    #region Serialised properties
    // ##### EDITOR SERIALIZED FIELDS (BELOW) #####
    [SerializeField]
    private Button moveLeftButton;

    [SerializeField]
    private Button moveRightButton;
    
    [SerializeField]
    private SpecialWeaponButtonView specialWeaponButtonView;
    
    [SerializeField]
    private Joystick joystick;
    
    [SerializeField]
    private Joystick secondaryJoystick;
    
    // ##### EDITOR SERIALIZED FIELDS (ABOVE) #####
    #endregion

    #region Initialisation

    /// <summary>
    /// Once all UI has been Init'ed, Init this UI
    /// </summary>
    protected override void LateAwake() {
      base.LateAwake();
      // No parent is passed, so the view initialises under its own GameObject name without a
      // parent view.
      Init(gameObject.name, null);
    }

    public override void Init(string id, BaseUIView parent) {
      base.Init(id, parent);
      // The special weapon button is registered as a child UI view only after base.Init has set
      // this view up.
      AddChildrenUIView(specialWeaponButtonView);
    }
    #endregion

    #region Active management
    public override void Enable(bool recursively = true) {
      base.Enable(recursively);
      moveLeftButton.interactable = true;
      moveRightButton.interactable = true;
      // The joysticks have their own Enable and Disable calls, so they are switched here alongside
      // the buttons.
      joystick.Enable();
      secondaryJoystick.Enable();
    }

    public override void Disable(bool recursively = true) {
      base.Disable(recursively);
      moveLeftButton.interactable = false;
      moveRightButton.interactable = false;
      joystick.Disable();
      secondaryJoystick.Disable();
    }
    #endregion

    #region Visibility Management
    public override void Show(bool animated = false, bool recursively = true) {
      base.Show(animated, recursively);
      // The canvas is switched on after base Show, and Hide switches it off again.
      EnableCanvas();
    }

    public override void Hide(bool animated = false, bool recursively = true) {
      base.Hide(animated, recursively);
      DisableCanvas();
    }
    
    public void ShowSpecialWeaponButtonView() {
      // These single-element toggles always show or hide without animation and leave the canvas as
      // it is.
      specialWeaponButtonView.Show(false);
    }
    
    public void HideSpecialWeaponButtonView() {
      specialWeaponButtonView.Hide(false);
    }

    public void ShowJoystick() {
      joystick.Show(false);
    }
    
    public void HideJoystick() {
      joystick.Hide(false);
    }

    public void ShowSecondaryJoystick() {
      secondaryJoystick.Show(false);
    }
    
    public void HideSecondaryJoystick() {
      secondaryJoystick.Hide(false);
    }

    #endregion

    #region SpecialWeaponButtonView
    public void UpdateSpecialWeaponButtonViewFill(float fill) {
      // The assignment is skipped when the fill is approximately unchanged, so repeated calls with
      // the same value do not set it again.
      if (Mathf.Approximately(specialWeaponButtonView.Fill, fill)) {
        return;
      }
      specialWeaponButtonView.Fill = fill;
    }

    public void UpdateSpecialWeaponButtonViewState(SpecialWeaponButtonViewState specialWeaponButtonViewState) {
      specialWeaponButtonView.SwitchState(specialWeaponButtonViewState);
    }

    public void RestoreSpecialWeaponButtonViewPreviousState() {
      specialWeaponButtonView.RestorePreviousState();
    }
    #endregion
}
}
