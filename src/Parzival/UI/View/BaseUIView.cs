/*
 * Keeps the state of one UI view: flags for initialised, busy, disabled, hidden and disposed, an
 * optional parent, and a list of child views. When recursively is true, Enable/Disable and
 * Show/Hide first walk the children depth-first and then set this view's own flag. Active can only
 * be true after Init, and a second Init first clears all state through InitReset. DisableParent
 * and EnableParent let a child lock its parent: busy plus disabled, then un-busy plus enabled.
 */
using System.Collections;
using System.Collections.Generic;
using Pellabex.Parzival.Pooling;
using Pellabex.Parzival.UnityObject;
using UnityEngine;

namespace Pellabex.Parzival.UI.View
{
    public class BaseUIView : MonoBehaviour, IPoolable
    {
        public object ExtraData;

        protected Canvas canvas;
        protected RectTransform rectTransform;

        private readonly List<BaseUIView> childrenUIViews = new List<BaseUIView>();

        public string Id { get; private set; }
        public bool Initialised { get; private set; }
        public bool Busy { get; private set; }
        public bool Disabled { get; private set; }
        public bool Hidden { get; private set; }
        public bool Disposed { get; private set; }
        /// <summary>
        /// Only the direct parent's Disabled flag counts here, not its Busy or Hidden flags or any
        /// further ancestor. Example: an initialised view with no flags set under a disabled parent
        /// gives false.
        /// </summary>
        public bool Active { get { return Initialised && !Disabled && !Busy && !Hidden && !Disposed && (Parent == null || !Parent.Disabled); } }
        public BaseUIView Parent { get; private set; }

        protected virtual void Awake()
        {
            canvas = GetComponent<Canvas>();
            rectTransform = GetComponent<RectTransform>();

            // LateAwake is delayed until the end of the frame in which Awake ran, through this
            // coroutine.
            StartCoroutine(LateAwakeWaitForEndOfFrame());
        }

        protected virtual IEnumerator LateAwakeWaitForEndOfFrame()
        {
            yield return new WaitForEndOfFrame();
            LateAwake();
        }

        protected virtual void LateAwake()
        {
        }

        protected virtual void OnDestroy()
        {
            // Destroying the GameObject marks the view disposed, so Active turns false for any
            // code still holding it.
            InternalDispose();
        }

        protected void EnableCanvas()
        {
            if (canvas != null)
                canvas.enabled = true;
            else
                Debug.LogWarning("[BaseUIVIew.EnableCanvas] missing canvas component");
        }

        protected void DisableCanvas()
        {
            if (canvas != null)
                canvas.enabled = false;
            else
                Debug.LogWarning("[BaseUIVIew.EnableCanvas] missing canvas component");
        }

        public void SetParent(BaseUIView parent)
        {
            this.Parent = parent;
        }

        /// <summary>
        /// Re-initialising a pooled instance wipes the flags, the parent and the child list, so
        /// children must be added again after this call. Setting name also renames the GameObject
        /// to the id.
        /// </summary>
        public virtual void Init(string id, BaseUIView parent)
        {
            if (Initialised)
                InitReset();
            
            Id = id;
            Parent = parent;
            name = id;
            
            Initialised = true;
        }

        protected virtual void InitReset()
        {
            Id = string.Empty;
            Initialised = false;
            Busy = false;
            Disabled = false;
            Hidden = false;
            Disposed = false;
            Parent = null;
            // Only this view's references are dropped; the former children keep their own Parent
            // value.
            childrenUIViews.Clear();
        }

        public virtual int AddChildrenUIView(BaseUIView uIView)
        {
            // A duplicate add is logged and ignored. The result is the list size after the call:
            // two children plus a duplicate still returns 2.
            if (childrenUIViews.Contains(uIView))
                Debug.LogWarning($"[BaseUIView.AddChildrenUIView] children {uIView.Id} was already added to {Id}");
            else
                childrenUIViews.Add(uIView);

            return childrenUIViews.Count;
        }

        public virtual int RemoveChildrenUIView(BaseUIView uIView)
        {
            if (!childrenUIViews.Contains(uIView))
                Debug.LogWarning($"[BaseUIView.RemoveChildrenUIView] {uIView.Id} was not added to {Id}");
            else
                childrenUIViews.Remove(uIView);

            return childrenUIViews.Count;
        }

        public virtual void Enable(bool recursively = true)
        {
            // A busy view ignores Enable, and so do its children. Disable has no such check, so a
            // busy view can still be disabled but stays disabled until StopBusy.
            if (Busy)
                return;

            if (recursively)
            {
                foreach (var child in childrenUIViews)
                    child.Enable(true);
            }

            Disabled = false;
        }

        public virtual void Disable(bool recursively = true)
        {
            if (recursively)
            {
                foreach (var child in childrenUIViews)
                    child.Disable(true);
            }

            Disabled = true;
        }

        public virtual void SwitchEnable(bool recursively = true)
        {
            if (Disabled)
                Enable(recursively);
            else
                Disable(recursively);
        }

        protected void EnableParent(bool recursively = true, bool stopBusy = true)
        {
            // Busy must be cleared before Enable, because Enable returns early on a busy view. In
            // the other order the parent would stay disabled.
            if (stopBusy && Parent != null)
                Parent.StopBusy();
            
            if (Parent != null)
                Parent.Enable(recursively);
            else
                Debug.LogWarning("[BaseUIView.EnableParent] null parent");
        }

        protected void DisableParent(bool recursively = true, bool startBusy = true)
        {
            // The busy flag keeps any later Enable on the parent a no-op until EnableParent runs
            // with stopBusy.
            if (startBusy && Parent != null)
                Parent.StartBusy();
            
            if (Parent != null)
                Parent.Disable(recursively);
            else
                Debug.LogWarning("[BaseUIView.DisableParent] null parent");
        }

        protected void StartBusy()
        {
            Busy = true;
        }

        protected void StopBusy()
        {
            Busy = false;
        }

        protected void SwitchBusy()
        {
            Busy = !Busy;
        }

        /// <summary>
        /// The base class only passes animated on to the children and sets the Hidden flag; it
        /// changes no canvas or visuals.
        /// </summary>
        public virtual void Show(bool animated = false, bool recursively = true)
        {
            if (recursively)
            {
                foreach (var child in childrenUIViews)
                    child.Show(animated, true);
            }

            Hidden = false;
        }

        public virtual void Hide(bool animated = false, bool recursively = true)
        {
            if (recursively)
            {
                foreach (var child in childrenUIViews)
                    child.Hide(animated, true);
            }

            Hidden = true;
        }

        /// <summary>
        /// Toggling always uses the non-animated Show or Hide.
        /// </summary>
        public virtual void SwitchShow(bool recursively = true)
        {
            if (Hidden)
                Show(false, recursively);
            else
                Hide(false, recursively);
        }

        /// <summary>
        /// Only sets the flag. Dispose is what destroys the GameObject, and OnDestroy then calls
        /// this method.
        /// </summary>
        public virtual void InternalDispose()
        {
            Disposed = true;
        }

        public virtual void Reset()
        {
        }

        public virtual void Dispose()
        {
            // Unity destroys the object at the end of the frame, so InternalDispose runs from
            // OnDestroy after this call returns.
            this.SafeDestroy();
        }
    }
}
