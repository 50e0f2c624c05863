/*
 * Base view that copies a simulation entity onto a Unity transform. Init subscribes to the
 * entity's Updated event and snaps the transform to it. Each later update sets a target position
 * and angle, which GameController adjusts for mirroring. The transform then either snaps to the
 * target or, when config enables interpolation, eases toward it in Update using factors chosen by
 * entity type. AnchoredPosition turns the world position into UI reference coordinates for
 * overlays. On return, the view goes to the pool supplied at Init or to the shared pool.
 */
namespace Pellabex.Outpost.Game.View {
    using Pellabex.Parzival.Math;
    using Pellabex.Outpost.Model.Config;
    using Pellabex.Outpost.Utils;
    using Pellabex.Parzival.Pooling;
    using Pellabex.Parzival.UI;
    using Pellabex.Parzival.UnityObject;
    using Pellabex.Senso.Model;
    using UnityEngine;
    using Camera = Pellabex.Outpost.Game.Camera.GameCamera;
    using Pellabex.Outpost.Pooling;

    public abstract class EntityView : MonoBehaviour, IPoolable {
        protected Vector3 targetPosition;
        protected float targetAngle;

        private Vector2 anchoredPosition;
        private Config config;
        private bool updated;

        private UnityEngine.Camera mainCamera;

        protected PoolManager poolManager;

        /// <summary>
        /// Viewport x from 0 to 1 is scaled to the reference width and centred, so 0.5 maps to 0
        /// and 1 maps to half the width. The y value is scaled and centred the same way, then
        /// divided by AspectRatioFactor.
        /// </summary>
        public Vector2 AnchoredPosition {
            get {
                var viewPointPosition = mainCamera.WorldToViewportPoint(transform.position);
                anchoredPosition.x = (viewPointPosition.x * UIManager.ReferenceWidth) - UIManager.ReferenceWidthDiv2;
                anchoredPosition.y = (viewPointPosition.y * UIManager.ReferenceHeight) / UIManager.AspectRatioFactor - (UIManager.ReferenceHeightDiv2 / UIManager.AspectRatioFactor);
                return anchoredPosition;
            }
        }

        public Entity Entity { get; private set; }

        public bool Initialized { get; private set; }

        public bool Hidden { get; private set; }

        public virtual void Init(Entity entity, PoolManager poolManager = null) {
            this.poolManager = poolManager;

            // InitReset runs before Entity is replaced, so the handler is removed from the
            // previous entity rather than the new one.
            if (Initialized)
                InitReset();

            mainCamera = Camera.Instance.UnityCamera;
            Entity = entity;

            Entity.Updated += EntityOnUpdated;
            config = ConfigManager.Config;

            SensoUpdate(true);

            Initialized = true;
        }

        protected virtual void InitReset() {
            Entity.Updated -= EntityOnUpdated;

            Initialized = false;
            Hidden = false;
            updated = false;

            targetPosition = Vector3.zero;
            targetAngle = 0;
        }

        protected virtual void EntityOnUpdated(Entity entity) {
            // The first update after Init snaps, because updated is still false; later updates may
            // interpolate.
            SensoUpdate(!updated);
            updated = true;
        }

        protected virtual void SensoUpdate(bool hard = false) {
            // The entity angle is negated before mirroring so that it can be used as a Unity yaw.
            targetPosition = Entity.Collider.Position.ToVector3();
            targetAngle = -Entity.Angle;

            targetPosition = GameController.Instance.ProcessMirrorCoordinates(targetPosition);
            targetAngle = GameController.Instance.ProcessMirrorAngle(targetAngle);

            // Snaps at once when asked to, or when interpolation is off, because Update then does
            // nothing.
            if (hard || !config.EntityViewInterpolation) {
                transform.position = targetPosition;
                transform.eulerAngles = new Vector3(0f, targetAngle, 0f);
            }
        }

        protected virtual void Update() {
            if (!Initialized || !config.EntityViewInterpolation)
                return;

            float positionInterpolationFactor = 1f;
            float rotationInterpolationFactor = 1f;

            // The user's own mercenary and projectiles use their own factors; every other entity
            // uses the general ones.
            if (Entity is Mercenary && GameController.Instance.IsUserMercenary(Entity as Mercenary)) {
                positionInterpolationFactor = config.UserMercenaryViewPositionIF;
                rotationInterpolationFactor = config.UserMercenaryViewRotationIF;
            }
            else if (Entity is Projectile) {
                positionInterpolationFactor = config.ProjectileViewPositionIF;
                rotationInterpolationFactor = config.ProjectileViewRotationIF;
            }
            else {
                positionInterpolationFactor = config.EntityViewPositionIF;
                rotationInterpolationFactor = config.EntityViewRotationIF;
            }

            // Eases only when the target is closer than EntityViewPositionIFT. Larger jumps
            // teleport straight to the target instead of sliding across.
            transform.position = ((targetPosition - transform.position).magnitude < config.EntityViewPositionIFT) ? MathUtils.Lerp(transform.position, targetPosition, positionInterpolationFactor, Time.deltaTime) : targetPosition;

            var angle = transform.eulerAngles;
            // Only yaw is interpolated; the x and z Euler angles are written back unchanged.
            angle.y = MathUtils.LerpAngle(angle.y, targetAngle, rotationInterpolationFactor, Time.deltaTime);

            transform.eulerAngles = angle;
        }

        public virtual void Show() {
            SensoUpdate(true);
            Hidden = false;
        }

        public virtual void Hide() {
            Hidden = true;
        }

        public void ForceUpdate(bool hard = false) {
            SensoUpdate(hard);
        }

        protected virtual void OnDestroy() {
            // Entity is null when Init never ran, so there is no subscription to remove.
            if (Entity == null)
                return;

            Entity.Updated -= EntityOnUpdated;
        }

        public virtual void Reset() { }

        public void Dispose() {
            this.SafeDestroy();
        }

        public virtual void Return() {
            if (poolManager != null)
                poolManager.Return(this);
            else
                OutpostGameObjectPoolManager.Instance.Return(this);
        }
    }
}
