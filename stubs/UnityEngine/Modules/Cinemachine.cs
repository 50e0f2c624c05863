// Stand-in for Cinemachine 2 (namespace Cinemachine): virtual cameras move nothing and keep their targets.
using UnityEngine;

namespace Cinemachine
{
    public abstract class CinemachineVirtualCameraBase : MonoBehaviour
    {
    }

    public class CinemachineVirtualCamera : CinemachineVirtualCameraBase
    {
        public Transform m_LookAt;

        public Transform LookAt
        {
            get => m_LookAt;
            set => m_LookAt = value;
        }
    }
}
