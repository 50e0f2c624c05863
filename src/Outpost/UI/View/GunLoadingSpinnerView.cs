/*
 * Runs a looping loading spinner: a bullet is placed on each child of bulletPositions, the chamber
 * turns back one slot per load while bullets fade in, and after six loads it turns the other way,
 * hiding one bullet per step, then waits and starts over. All motion comes from Go tweens on
 * turnTemp, whose update callback calls SetRotation. Each flow's completion handler starts the
 * next phase (Reload, TurnChamber, FireBullet, CoolDown), so only one flow exists at a time, and
 * ClearTween must run before a new one is built.
 */
using System.Collections.Generic;
using Pellabex.Parzival.UI.View;
using UnityEngine;

namespace Pellabex.Outpost.UI.View
{
    public class GunLoadingSpinnerView : BaseUIView
    {
        [SerializeField] private GameObject bulletObject;
        [SerializeField] private GameObject bulletHolder;
        [SerializeField] private GameObject bulletPositions;
        [SerializeField] private GoEaseType turnEase;
        [SerializeField] private float turnDuration;
        [SerializeField] private float bulletLoadDelay;

        private readonly List<LoadingBulletView> bulletList = new List<LoadingBulletView>();
        private int bulletCount;

        private GoTweenFlow turnTweenFlow;
        private float turnTarget;
        /// <summary>
        /// Number of bullets loaded so far: it rises by one per AddBullet up to 6, is set to
        /// bulletCount before firing, and falls by one per shot.
        /// </summary>
        private int reloadCount;

        /// <summary>
        /// Public because floatProp finds it by the name "turnTemp", so renaming it breaks the
        /// tweens; it holds the chamber angle in degrees that SetRotation applies.
        /// </summary>
        public float turnTemp { get; set; }

        protected override void Awake()
        {
            base.Awake();
        
            // Init runs from Awake, so the animation starts as soon as the object wakes.
            Init(gameObject.name, null);
        }

        public override void Init(string id, BaseUIView parent)
        {
            base.Init(id, parent);
            SetupBullets();
            Reload();
        }

        private void SetupBullets()
        {
            // List order matches child order, so index i is slot i.
            bulletCount = bulletPositions.transform.childCount;
            for (int i = 0; i < bulletCount; i++)
            {
                GameObject bullet = Instantiate(bulletObject);
                bullet.transform.SetParent(bulletPositions.transform.GetChild(i).transform);
                bullet.transform.localPosition = Vector3.zero;
                bulletList.Add(bullet.GetComponent<LoadingBulletView>());
            }
        }

        private void Reload()
        {
            // With 6 slots, loads take reloadCount from 1 up to 6, and the Reload after the sixth
            // load takes the other branch: the angle resets to 0, is applied at once, and firing
            // begins.
            if (reloadCount < 6)
            {
                AddBullet();
            }
            else
            {
                reloadCount = bulletCount;
                turnTemp = 0;
                turnTarget = 0;
                SetRotation();
                Fire();
                return;
            }
            TurnChamber();
        }

        private void AddBullet()
        {
            reloadCount++;
            // Walks every loaded index each time but shows only bullets not yet active, so earlier
            // bullets don't restart their fade.
            for (int i = 0; i < reloadCount; i++)
            {
                if (!bulletList[Mathf.Min(i,bulletCount)].GetActive())
                {
                    bulletList[Mathf.Min(i,bulletCount)].ShowBullet();
                }
            }
        }

        private void TurnChamber()
        {
            ClearTween();
            turnTweenFlow = new GoTweenFlow();
            if (reloadCount < 6)
            {
                // Integer division, so 6 slots give -60° per load. On the sixth load reloadCount
                // is already 6, so the target stays put and the tween only holds the angle.
                turnTarget -= (360/bulletCount);
            }
            GoTweenConfig config = new GoTweenConfig
            {
                easeType = turnEase
            };
            config.floatProp("turnTemp", turnTarget);
            config.onUpdate(OnTurnUpdate);
            turnTweenFlow.setOnCompleteHandler(OnTurnComplete);
            turnTweenFlow.insert(bulletLoadDelay,Go.to(this, turnDuration, config));
            turnTweenFlow.play();
        }

        private void OnTurnUpdate(AbstractGoTween obj)
        {
            SetRotation();
        }

        private void SetRotation()
        {
            Vector3 newRot = bulletHolder.transform.localRotation.eulerAngles;
            newRot.z = turnTemp;
            Vector3 newHolderRot = newRot;
            // The holder turns only within one slot step, while bulletPositions takes the full
            // angle; each bullet is counter-rotated by the negated z of its parent so it keeps its
            // orientation. With 6 slots, turnTemp -130 puts the holder at -10, since C# % keeps
            // the sign of the dividend.
            newHolderRot.z = turnTemp % (360f/bulletCount);
            bulletHolder.transform.localRotation = Quaternion.Euler(newHolderRot);
            bulletPositions.transform.localRotation = Quaternion.Euler(newRot);
            foreach (LoadingBulletView bullet in bulletList)
            {
                Vector3 parentRot = bulletPositions.transform.localRotation.eulerAngles;
                parentRot.z = -parentRot.z;
                bullet.gameObject.transform.localRotation = Quaternion.Euler(parentRot);
            }
        }

        private void Fire()
        {
            ClearTween();
            FireBullet();
        }

        private void FireBullet()
        {
            if (reloadCount > 0)
            {
                turnTweenFlow = new GoTweenFlow();
                // Float division, +60° per shot with 6 slots, over a third of turnDuration and
                // with no delay. reloadCount drops after play, so OnFireComplete hides the slot at
                // the new count: 6 hides index 5, and so on down to index 0.
                turnTarget += (360f/bulletCount);
                GoTweenConfig config = new GoTweenConfig
                {
                    easeType = turnEase
                };
                config.floatProp("turnTemp", turnTarget);
                config.onUpdate(OnTurnUpdate);
                turnTweenFlow.setOnCompleteHandler(OnFireComplete);
                turnTweenFlow.insert(0, Go.to(this, turnDuration/3, config));
                turnTweenFlow.play();
                reloadCount--;
            }
            else
            {
                CoolDown();
            }
        }

        /// <summary>
        /// A tween with no properties that serves only as a timer of bulletLoadDelay*2 seconds
        /// before Reload begins loading again from reloadCount 0.
        /// </summary>
        private void CoolDown()
        {
            ClearTween();
            turnTweenFlow = new GoTweenFlow();
            GoTweenConfig config = new GoTweenConfig();
            turnTweenFlow.setOnCompleteHandler(OnCoolDownComplete);
            turnTweenFlow.insert(0,Go.to(this, bulletLoadDelay*2,config));
            turnTweenFlow.play();
        }

        private void OnTurnComplete(AbstractGoTween obj)
        {
            ClearTween();
            Reload();
        }
    
        private void OnFireComplete(AbstractGoTween obj)
        {
            bulletList[reloadCount].HideBullet();

            ClearTween();
            FireBullet();
        }
    
    
        private void OnCoolDownComplete(AbstractGoTween obj)
        {
            ClearTween();
            Reload();
        }
    
        private void ClearTween()
        {
            if(turnTweenFlow == null) return;
            turnTweenFlow.destroy();
            turnTweenFlow = null;
        }

        private void DestroyBullets()
        {
            if (bulletList.Count <= 0)
            {
                return;
            }
            // Walks backwards so RemoveAt never shifts entries not yet visited.
            for (int i = bulletList.Count; i > 0; i--)
            {
                Destroy(bulletList[i-1].gameObject);
                bulletList.RemoveAt(i-1);
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Clears the running flow so no completion handler starts another phase.
            ClearTween();
            DestroyBullets();
        }
    }
}
