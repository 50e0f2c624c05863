/*
 * Turns the player's joysticks, on-screen buttons, mouse and touches into typed events that carry
 * a control, a state, an index and positions or angles. Init must run first: it reads the
 * secondary-joystick preference and wires the joystick callbacks, which relay drags as
 * JoystickStartDrag, JoystickUpdate and JoystickStopDrag. Each frame Update polls the mouse or
 * touches and raises PointerUpdate with screen and XZ-plane world positions, while the UI button
 * methods raise ButtonUpdate. One tracked aiming finger is shared between touch polling and both
 * joysticks, which are told to ignore it while it is held.
 */
using com.just.joystick;
using JetBrains.Annotations;
using Pellabex.Outpost.Model;
using Pellabex.Parzival.Input;
using Pellabex.Parzival.UI;
using Pellabex.Parzival.UnityObject;
using Pellabex.Senso.Model;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;

namespace Pellabex.Outpost.Game.Input
{
    public class GameInputManager : MonoBehaviour
    {
        public delegate void ButtonUpdateEventHandler(GameInputManager source, UserControl userControl, UserControlState userControlState);

        public delegate void JoystickStartDragEventHandler(GameInputManager source, UserControl userControl, int index, float angle, float value);

        public delegate void JoystickStopDragEventHandler(GameInputManager source, UserControl userControl, int index, float angle, float value);

        public delegate void JoystickUpdateEventHandler(GameInputManager source, UserControl userControl, UserControlState userControlState, int index, float angle, float value);
        
        public delegate void PointerUpdateEventHandler(GameInputManager source, UserControl userControl, UserControlState userControlState, int index, Vector3 screenPosition, Vector3 worldPosition);
        
        public event ButtonUpdateEventHandler ButtonUpdate;

        public event PointerUpdateEventHandler PointerUpdate;

        public event JoystickUpdateEventHandler JoystickUpdate;

        public event JoystickStartDragEventHandler JoystickStartDrag;

        public event JoystickStopDragEventHandler JoystickStopDrag;

        [SerializeField]
        private Button moveLeftButton;

        [SerializeField]
        private Button moveRightButton;

        [SerializeField]
        private Button specialFireButton;

        [SerializeField]
        private Joystick joystick;

        [SerializeField]
        private Joystick secondaryJoystick;

        /// <summary>
        /// Set only when a left press began off the UI and hit the XZ plane; mouse Up and Drag
        /// events are raised only while it is set, so a press that started on a UI element never
        /// produces them.
        /// </summary>
        private bool mouseButtonDown;

        /// <summary>
        /// Finger id of the single touch tracked as the aiming pointer, or -1 when there is none.
        /// While it is set, touch polling skips every other finger, so a second finger cannot start
        /// another aim.
        /// </summary>
        private int touchFingerId = -1;

        public bool IsJoystickDragging
        {
            get { return joystick.Dragging; }
        }

        public bool IsSecondaryJoystickDragging
        {
            get { return secondaryJoystick.Dragging; }
        }

        /// <summary>
        /// Follows the primary joystick's drag state alone and does not consult MovementEnabled.
        /// </summary>
        public bool IsMoving
        {
            get { return IsJoystickDragging; }
        }
        
        /// <summary>
        /// All four flags start false. InputEnabled gates only Update's polling; the joystick
        /// callbacks and UI button methods check MovementEnabled, FireEnabled or SpecialFireEnabled
        /// but never InputEnabled.
        /// </summary>
        public bool InputEnabled { get; private set; }

        public bool MovementEnabled { get; private set; }

        public bool FireEnabled { get; private set; }

        public bool SpecialFireEnabled { get; private set; }
        
        /// <summary>
        /// Static, so one value is shared by every instance; it stays true until an Init call reads
        /// the stored preference.
        /// </summary>
        public static bool UseSecondaryJoystick { get; private set; } = true;

        public void Init(GameMode gameMode, GameUserMode gameUserMode)
        {
            // The key defaults to 1, so the secondary joystick stays on unless a value other than
            // 1 has been stored.
            UseSecondaryJoystick = PlayerPrefs.GetInt("use_secondary_joystick", 1) == 1;

            // Any mode other than Player hides both joysticks and subscribes to neither, so no
            // joystick events come from this manager in those modes.
            if (gameUserMode != GameUserMode.Player)
            {
                joystick.gameObject.SetActive(false);
                secondaryJoystick.gameObject.SetActive(false);
            }
            else
            {
                joystick.OnUpdate += JoystickOnUpdate;
                joystick.OnStartDrag += JoystickOnStartDrag;
                joystick.OnStopDrag += JoystickOnStopDrag;

                // When the secondary joystick is off it is hidden and left unsubscribed. Both
                // joysticks share the same handlers, which tell them apart by reference.
                if (UseSecondaryJoystick)
                {
                    secondaryJoystick.OnUpdate += JoystickOnUpdate;
                    secondaryJoystick.OnStartDrag += JoystickOnStartDrag;
                    secondaryJoystick.OnStopDrag += JoystickOnStopDrag;
                }
                else
                {
                    secondaryJoystick.gameObject.SetActive(false);
                }
            }

            InputUtils.Init();
        }

        public void EnableMovement()
        {
            MovementEnabled = true;
        }

        public void DisableMovement()
        {
            MovementEnabled = false;
        }

        public void EnableFire()
        {
            FireEnabled = true;
        }

        public void DisableFire()
        {
            FireEnabled = false;
        }

        public void EnableSpecialFire()
        {
            SpecialFireEnabled = true;
        }

        public void DisableSpecialFire()
        {
            SpecialFireEnabled = false;
        }

        public void Enable()
        {
            InputEnabled = true;
        }

        public void Disable()
        {
            InputEnabled = false;
        }

        /// <summary>
        /// When input or fire is off, ProcessFire is skipped, so ReleaseLiftedAimingTouch runs
        /// instead to drop an aiming finger whose Ended phase would otherwise never be seen.
        /// </summary>
        private void Update()
        {
            if (!InputEnabled)
            {
                ReleaseLiftedAimingTouch();
                return;
            }

            if (MovementEnabled)
            {
                ProcessMovement();
            }

            if (FireEnabled)
            {
                ProcessFire();
            }
            else
            {
                ReleaseLiftedAimingTouch();
            }
        }

        private void ProcessMovement()
        {
        }

        /// <summary>
        /// Clears the tracked aiming finger once it is no longer an active touch, meaning it is
        /// absent from Input.touches or is in the Ended or Canceled phase. Without this, a finger
        /// lifted while fire is disabled would stay busy on both joysticks and keep touchFingerId
        /// set, which makes ProcessFire skip every other finger. No Up event is raised here.
        /// </summary>
        private void ReleaseLiftedAimingTouch()
        {
            if (touchFingerId == -1)
            {
                return;
            }

            foreach (Touch touch in UnityEngine.Input.touches)
            {
                if (touch.fingerId == touchFingerId && touch.phase != TouchPhase.Ended && touch.phase != TouchPhase.Canceled)
                {
                    return;
                }
            }

            joystick.RemoveBusyPointerId(touchFingerId);
            secondaryJoystick.RemoveBusyPointerId(touchFingerId);

            touchFingerId = -1;
        }

        private void ProcessFire()
        {
            // On devices that report touch support, the mouse branch is skipped entirely and only
            // touches are read.
            bool touchSupported = UnityEngine.Input.touchSupported;

            if (!touchSupported)
            {
                // A press over a UI element, or one whose position does not hit the XZ plane, is
                // ignored and leaves mouseButtonDown false.
                if (UnityEngine.Input.GetMouseButtonDown(0))
                {
                    Vector3 worldPosition;
                    if (!UIUtils.IsPointerOverUIObject(UnityEngine.Input.mousePosition) && InputUtils.GetXZPlaneInputWorldPosition(UnityEngine.Input.mousePosition, out worldPosition))
                    {
                        mouseButtonDown = true;

                        PointerUpdate?.Invoke(this, UserControl.Pointer, UserControlState.Down, 0, UnityEngine.Input.mousePosition, worldPosition);
                    }
                }
                else if (UnityEngine.Input.GetMouseButtonUp(0) && mouseButtonDown)
                {
                    // The flag is cleared even when the release point misses the plane; in that
                    // case no Up event is raised.
                    mouseButtonDown = false;

                    Vector3 worldPosition;
                    if (InputUtils.GetXZPlaneInputWorldPosition(UnityEngine.Input.mousePosition, out worldPosition))
                    {
                        PointerUpdate?.Invoke(this, UserControl.Pointer, UserControlState.Up, 0, UnityEngine.Input.mousePosition, worldPosition);
                    }
                }

                Vector3 worldPosition2;
                // This check also passes on the frame of the press, because GetMouseButton is true
                // then too. So a press off the UI raises Down followed by Drag in the same frame,
                // while the release frame raises Up with no Drag.
                if (UnityEngine.Input.GetMouseButton(0) && mouseButtonDown && InputUtils.GetXZPlaneInputWorldPosition(UnityEngine.Input.mousePosition, out worldPosition2))
                {
                    PointerUpdate?.Invoke(this, UserControl.Pointer, UserControlState.Drag, 0, UnityEngine.Input.mousePosition, worldPosition2);
                }
            }
            else
            {
                foreach (Touch touch in UnityEngine.Input.touches)
                {
                    // Once a finger is tracked, every other finger is skipped; while none is
                    // tracked, any finger may claim the role.
                    if (touchFingerId != -1 && touch.fingerId != touchFingerId)
                    {
                        continue;
                    }

                    // Fingers currently dragging either joystick belong to that joystick and never
                    // become pointers.
                    if (touch.fingerId == joystick.DraggingPointerId || touch.fingerId == secondaryJoystick.DraggingPointerId)
                    {
                        continue;
                    }

                    switch (touch.phase)
                    {
                        case TouchPhase.Began:
                            if (!UIUtils.IsPointerOverUIObject(touch.position))
                            {
                                Vector3 worldPosition;
                                if (InputUtils.GetXZPlaneInputWorldPosition(new Vector3(touch.position.x, touch.position.y, 0f), out worldPosition))
                                {
                                    // A finger is claimed only if it began off the UI and hits the
                                    // plane, and it is then marked busy on both joysticks so
                                    // neither starts a drag from it. If several eligible fingers
                                    // begin in the same frame, the first one claims the role and
                                    // the check above skips the later ones.
                                    touchFingerId = touch.fingerId;
                                    
                                    joystick.AddBusyPointerId(touchFingerId);
                                    secondaryJoystick.AddBusyPointerId(touchFingerId);

                                    PointerUpdate?.Invoke(this, UserControl.Pointer, UserControlState.Down, touchFingerId, touch.position, worldPosition);
                                }
                            }

                            break;
                        case TouchPhase.Moved:
                        case TouchPhase.Stationary:
                            // Stationary is handled like Moved, so a finger that is held still
                            // raises Drag every frame.
                            if (touch.fingerId == touchFingerId)
                            {
                                Vector3 worldPosition;
                                if (InputUtils.GetXZPlaneInputWorldPosition(new Vector3(touch.position.x, touch.position.y, 0f), out worldPosition))
                                {
                                    PointerUpdate?.Invoke(this, UserControl.Pointer, UserControlState.Drag, touchFingerId, touch.position, worldPosition);
                                }
                            }

                            break;
                        case TouchPhase.Ended:
                        case TouchPhase.Canceled:
                            if (touch.fingerId == touchFingerId)
                            {
                                // The busy marks are removed even when the end point misses the
                                // plane and no Up event follows.
                                joystick.RemoveBusyPointerId(touchFingerId);
                                secondaryJoystick.RemoveBusyPointerId(touchFingerId);

                                touchFingerId = -1;

                                Vector3 worldPosition;
                                if (InputUtils.GetXZPlaneInputWorldPosition(new Vector3(touch.position.x, touch.position.y, 0f), out worldPosition))
                                {
                                    // touchFingerId was already reset to -1, so the Up event
                                    // reports touch.fingerId instead.
                                    PointerUpdate?.Invoke(this, UserControl.Pointer, UserControlState.Up, touch.fingerId, touch.position, worldPosition);
                                }
                            }

                            break;
                    }
                }
            }
        }

        /// <summary>
        /// The parameter shadows the field, so this.joystick names the primary stick. Primary
        /// updates go out as UserControl.Joystick with index 0 only when MovementEnabled is set;
        /// secondary updates go out as SecondaryJoystick with index 1 only when FireEnabled is set.
        /// </summary>
        private void JoystickOnUpdate(Joystick joystick, float angle, float value)
        {
            if (joystick == this.joystick)
            {
                if (MovementEnabled)
                {
                    JoystickUpdate?.Invoke(this, UserControl.Joystick, UserControlState.Update, 0, angle, value);
                }
            }
            else if (joystick == secondaryJoystick && FireEnabled)
            {
                JoystickUpdate?.Invoke(this, UserControl.SecondaryJoystick, UserControlState.Update, 1, angle, value);
            }
        }

        /// <summary>
        /// Uses the same gating and indices as JoystickOnUpdate, with the starting angle and value
        /// read from the stick itself.
        /// </summary>
        private void JoystickOnStartDrag(Joystick joystick)
        {
            if (joystick == this.joystick)
            {
                if (MovementEnabled)
                {
                    JoystickStartDrag?.Invoke(this, UserControl.Joystick, 0, joystick.Angle, joystick.Value);
                }
            }
            else if (joystick == secondaryJoystick && FireEnabled)
            {
                JoystickStartDrag?.Invoke(this, UserControl.SecondaryJoystick, 1, joystick.Angle, joystick.Value);
            }
        }

        /// <summary>
        /// Unlike start and update events, stop events pass no flag check, so a drag that ends
        /// after movement or fire was disabled still reports its end.
        /// </summary>
        private void JoystickOnStopDrag(Joystick joystick)
        {
            if (joystick == this.joystick)
            {
                JoystickStopDrag?.Invoke(this, UserControl.Joystick, 0, joystick.Angle, joystick.Value);
            }
            else if (joystick == secondaryJoystick)
            {
                JoystickStopDrag?.Invoke(this, UserControl.SecondaryJoystick, 1, joystick.Angle, joystick.Value);
            }
        }
        
        /// <summary>
        /// Invoked from UI event wiring rather than from code here. The left and right buttons are
        /// gated only by MovementEnabled, not by InputEnabled.
        /// </summary>
        [UsedImplicitly]
        public void UILeftButtonDown()
        {
            if (!MovementEnabled)
            {
                return;
            }

            ButtonUpdate?.Invoke(this, UserControl.LeftButton, UserControlState.Down);
        }

        [UsedImplicitly]
        public void UILeftButtonUp()
        {
            if (!MovementEnabled)
            {
                return;
            }
            
            ButtonUpdate?.Invoke(this, UserControl.LeftButton, UserControlState.Up);
        }

        [UsedImplicitly]
        public void UIRightButtonDown()
        {
            if (!MovementEnabled)
            {
                return;
            }

            ButtonUpdate?.Invoke(this, UserControl.RightButton, UserControlState.Down);
        }

        [UsedImplicitly]
        public void UIRightButtonUp()
        {
            if (!MovementEnabled)
            {
                return;
            }
            
            ButtonUpdate?.Invoke(this, UserControl.RightButton, UserControlState.Up);
        }

        /// <summary>
        /// Special fire has its own flag, separate from FireEnabled, so it can be allowed while
        /// normal fire is off.
        /// </summary>
        [UsedImplicitly]
        public void UISpecialFireButtonDown()
        {
            if (!SpecialFireEnabled)
            {
                return;
            }

            ButtonUpdate?.Invoke(this, UserControl.SpecialFireButton, UserControlState.Down);
        }

        [UsedImplicitly]
        public void UISpecialFireButtonUp()
        {
            if (!SpecialFireEnabled)
            {
                return;
            }
            
            ButtonUpdate?.Invoke(this, UserControl.SpecialFireButton, UserControlState.Up);
        }

        /// <summary>
        /// Unsubscribes from both joysticks whatever Init wired. Removing a handler that was never
        /// added to a C# event does nothing, so this also holds for non-player modes and a disabled
        /// secondary joystick.
        /// </summary>
        private void OnDestroy()
        {
            joystick.OnUpdate -= JoystickOnUpdate;
            joystick.OnStartDrag -= JoystickOnStartDrag;
            joystick.OnStopDrag -= JoystickOnStopDrag;

            secondaryJoystick.OnUpdate -= JoystickOnUpdate;
            secondaryJoystick.OnStartDrag -= JoystickOnStartDrag;
            secondaryJoystick.OnStopDrag -= JoystickOnStopDrag;
        }
    }
}
