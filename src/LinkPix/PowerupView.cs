/*
 * Holds the animator that PowerupController plays "Show" and "Hide" on.
 */
using UnityEngine;

namespace LinkPix
{
    public sealed class PowerupView : MonoBehaviour
    {
        [SerializeField] public Animator m_animator = null;
    }
}
