/*
 * Base for map objects that report their map layer and start active: Awake sets IsActive to true,
 * and only subclasses can change it after that.
 */
using Pellabex.Outpost.Levels.Data;
using UnityEngine;

namespace Pellabex.Outpost.Levels
{
    public abstract class AbstractMapObject : MonoBehaviour
    {
        protected AbstractMapObject()
        {
        }
        
        private void Awake()
        {
            IsActive = true;
        }

        public bool IsActive { get; protected set; }
        
        public abstract LayerType LayerType { get; }
    }
}
