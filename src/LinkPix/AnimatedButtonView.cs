using System;
using CoreFramework;
using UnityEngine;

namespace LinkPix
{
    /// <summary>
    /// A button that plays its press animation before it raises OnAnimationEnd.
    /// </summary>
    public sealed class AnimatedButtonView : MonoBehaviour
    {
        [SerializeField] private Animator m_animator = null;

        public event Action OnAnimationEnd;

        public void OnPressed()
        {
            m_animator.PlayAnimation("Pressed", () => OnAnimationEnd.SafeInvoke());
        }
    }
}
