/*
 * Base for moving, colliding game objects, holding a cylinder collider, speed, facing angle and
 * alive flag, and raising Updated when state changes. Spawn builds the collider and applies the
 * first state, and later state arrives through ExternalUpdate, Update and Move. For the local
 * player's mercenary with prediction enabled, ExternalUpdate blends toward incoming values instead
 * of overwriting them, and PredictedUpdate smooths angle and target speed every frame. Ids come
 * from one static counter shared by all entities.
 */
using Pellabex.Outpost.Game;
using Pellabex.Outpost.Model.Config;
using Pellabex.Outpost.Utils;
using Pellabex.Parzival.Math;
using Pellabex.Senso.Math;
using Pellabex.Senso.Model.Config;
using Pellabex.Senso.Physics;
using System;
using UnityEngine;
using Time = UnityEngine.Time;

namespace Pellabex.Senso.Model
{
    /// <summary>
    /// Class that represents a game entity, which can collide and move
    /// </summary>
    public class Entity
    {
        /// <summary>
        /// Handler for entity updated event
        /// </summary>
        public delegate void UpdatedEventHandler(Entity entity);

        /// <summary>
        /// Shared by every entity instance; read and advanced only through GetNewId.
        /// </summary>
        public static int nextEntityId;

        public int Id;
        /// <summary>
        /// Counts Update calls since the last Spawn.
        /// </summary>
        public long LifeTime = 0;
        public Cylinder Collider;
        public Point Speed;
        /// <summary>
        /// Angle in which the entity is facing. 0 to face right (+x) and 90 to face up (+z)
        /// </summary>
        public float Angle;
        /// <summary>
        /// Stays false until Spawn or an ExternalUpdate with setAlive runs; Move does nothing while
        /// it is false.
        /// </summary>
        public bool Alive = false;
        public bool Deployed = false;
        /// <summary>
        /// Speed of the entity if it were to move in a straight line with infinite friction
        /// </summary>
        public float TargetLinearSpeed = 0;
        public CollisionResult LastCollisionResult;
        public Point LastMoveDelta;

        protected Game game;
        private Pellabex.Outpost.Model.Config.Config config;

        /// <summary>
        /// Used only by the prediction branch of ExternalUpdate to measure time between server
        /// updates.
        /// </summary>
        private float lastExternalUpdateTime = 0;

        /// <summary>
        /// Se dispara cuando la entidad sufre algun cambio
        /// </summary>
        public event UpdatedEventHandler Updated;


        public Entity(Game game, int id, EntityType type)
        {
            this.game = game;
            Id = id;
            Alive = false;
            LifeTime = 0;
            Type = type;
            // The configuration is captured once, so the prediction settings are those in effect
            // at construction.
            config = Pellabex.Outpost.Model.Config.ConfigManager.Config;
        }

        public int TileX
        {
            get
            {
                // Adding 0.5 before flooring rounds to the nearest tile, with halves going up: 2.5
                // gives 3 and -0.5 gives 0.
                return (int)System.Math.Floor(Collider.Position.X + 0.5f);
            }
        }

        public int TileZ
        {
            get
            {
                return (int)System.Math.Floor(Collider.Position.Z + 0.5f);
            }
        }

        public EntityType Type { get; }

        /// <summary>
        /// Obtiene un id unico para cada entidad, necesario para hacer el update
        /// </summary>
        public static int GetNewId()
        {
            // When the counter reaches int.MaxValue, that value is still returned, but the counter
            // resets to 0, so the next id is 1.
            int entityId = ++nextEntityId;
            if (nextEntityId == int.MaxValue)
            {
                nextEntityId = 0;
            }
            return entityId;
        }


        #region Movement
        public void Spawn(float radius, float height, Point position, Point speed, float angle, float targetLinearSpeed, bool setAlive = true)
        {
            // The collider must exist before ExternalUpdate, which reads and writes
            // Collider.Position.
            Collider = new Cylinder(new Point(), radius, height);
            ExternalUpdate(position, speed, angle, targetLinearSpeed, setAlive);
            LifeTime = 0;
        }

        public virtual void Move(Point position)
        {
            if (!Alive)
                return;

            // LastMoveDelta records the step taken, computed before the position is overwritten.
            LastMoveDelta = position - Collider.Position;
            Collider.Position = position;
            Updated?.Invoke(this);
        }

        public Cylinder GetTargetCollider()
        {
            // Returns a new cylinder one Speed step ahead, so the live collider is untouched.
            return new Cylinder(Collider.Position + Speed, Collider.Radius, Collider.Height);
        }

        /// <summary>
        /// Calcula el speed, necesario antes de aplicar el movimiento
        /// </summary>
        public virtual void ComputeSpeed()
        {
            //Nada
        }

        /// <summary>
        /// Guarda el resultado de las colisiones y aumenta el tiempo de vida
        /// </summary>
        /// <param name="collisions">resultado de las colisiones</param>
        public virtual void Update(CollisionResult collisions = null)
        {
            LastCollisionResult = collisions;
            LifeTime++;
        }

        public void ExternalUpdate(Point position, Point speed, float angle, float targetLinearSpeed, bool setAlive = false)
        {
            if (setAlive) Alive = true;

            // Only the local user's mercenary is blended; all other entities fall through to the
            // direct assignment at the end.
            if (config.Prediction && this is Mercenary)
            {
                var gameController = GameController.Instance;
                if (gameController.IsUserMercenary(this as Mercenary))
                {
                    // Elapsed time is clamped to 0–1 seconds. A second update in the same frame
                    // gives zero and is ignored.
                    var deltaTime = Mathf.Clamp01(Time.time - lastExternalUpdateTime);
                    lastExternalUpdateTime = Time.time;

                    if (deltaTime <= 0) return;

                    if (gameController.GameInputManager.IsMoving)
                    {
                        // An angle gap over 10 degrees is taken at once, while smaller gaps are
                        // eased toward the incoming angle.
                        Angle = Mathf.Abs(Mathf.DeltaAngle(Angle, angle)) > 10 ? angle : Angle.LerpAngle(angle, config.PredictionAngleIF, deltaTime);
                        TargetLinearSpeed = TargetLinearSpeed.Lerp(targetLinearSpeed, config.PredictionTargetLinearSpeedIF, deltaTime);

                        var _ourpostPosition = Collider.Position.ToVector3();
                        var _ourpostAimPosition = position.ToVector3();
                        // Within 2 units the position is pulled partway toward the incoming one;
                        // farther away it jumps straight there.
                        var aimPosition = (_ourpostPosition - _ourpostAimPosition).magnitude < 2f ? Vector3.Lerp(_ourpostPosition, _ourpostAimPosition, config.PredictionPositionIF) : _ourpostAimPosition;

                        Collider.Position.X = aimPosition.x;
                        Collider.Position.Y = position.Y;
                        Collider.Position.Z = aimPosition.z;

                        // X and Z are eased toward the incoming position a second time, scaled by
                        // the elapsed time. Y always comes straight from the incoming value, and
                        // Speed is not changed anywhere in this branch.
                        Collider.Position.X = Collider.Position.X.Lerp(position.X, config.PredictionPositionIF, deltaTime);
                        Collider.Position.Y = position.Y;
                        Collider.Position.Z = Collider.Position.Z.Lerp(position.Z, config.PredictionPositionIF, deltaTime);

                        Updated?.Invoke(this);
                    }
                    else
                    {
                        // When idle, the gap is measured on the XZ plane only. Over 2 units the
                        // whole position snaps, and gaps at or under ReconciliationPositionIFT are
                        // left alone.
                        var distance = (Collider.Position - position).ModuleXZ();

                        if (distance > 2)
                        {
                            Collider.Position = position;
                        }
                        else
                        {
                            if (distance > config.ReconciliationPositionIFT)
                            {
                                Collider.Position.X = Collider.Position.X.Lerp(position.X, config.ReconciliationPositionIF, deltaTime);
                                Collider.Position.Y = position.Y;
                                Collider.Position.Z = Collider.Position.Z.Lerp(position.Z, config.ReconciliationPositionIF, deltaTime);
                            }
                        }

                        var deltaAngle = Mathf.Abs(Mathf.DeltaAngle(Angle, angle));

                        // Like position, the angle snaps when far off, is left alone within
                        // ReconciliationAngleIFT, and is eased in between.
                        if (deltaAngle > 10)
                        {
                            Angle = angle;
                        }
                        else
                        {
                            if (deltaAngle > config.ReconciliationAngleIFT)
                            {
                                Angle = Angle.LerpAngle(angle, config.ReconciliationAngleIF, deltaTime);
                            }
                        }

                        TargetLinearSpeed = TargetLinearSpeed.Lerp(targetLinearSpeed, config.ReconciliationTargetLinearSpeedIF, deltaTime);

                        Updated?.Invoke(this);
                    }
                    return;
                }
            }

            Collider.Position = position;
            Angle = angle;
            TargetLinearSpeed = targetLinearSpeed;
            Speed = speed;

            Updated?.Invoke(this);
        }

        public void PredictedUpdate(float angle, float targetLinearSpeed)
        {
            // Changes only angle and target speed, never position, and does nothing when
            // prediction is off.
            if (!config.Prediction) return;

            var deltaTime = Time.deltaTime;

            Angle = Angle.LerpAngle(angle, config.PredictionUpdateAngleIF, deltaTime);
            TargetLinearSpeed = TargetLinearSpeed.Lerp(targetLinearSpeed, config.PredictionUpdateTargetLinearSpeedIF, deltaTime);

            Updated?.Invoke(this);
        }

        #endregion
        #region Eventos

        /// <summary>
        /// Events can only be invoked inside their declaring class, so subclasses raise Updated
        /// through this method.
        /// </summary>
        protected void DispatchUpdatedEvent()
        {
            Updated?.Invoke(this);
        }

        #endregion
        #region Interfaz

        public virtual void Destroy()
        {
            // Only clears Alive; the collider and speed remain, but Move then ignores the entity.
            Alive = false;
        }
        #endregion
    }
}
