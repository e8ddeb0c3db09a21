using System;
using CoreFramework;
using UnityEngine;
using UnityEngine.UI;

namespace LinkPix
{
    /// <summary>
    /// The grid's scroll rect. Two touches moving apart or together change the zoom level, from 0
    /// to 1, and raise it.
    /// </summary>
    public sealed class ZoomScrollRect : ScrollRect
    {
        // Zoom level gained per pixel the fingers move apart.
        private const float k_pinchSensitivity = 0.002f;

        private float m_zoomLevel;
        private float m_lastPinchDistance = -1f;

        public event Action<float> OnPinchZoom;

        public void SetZoomLevel(float zoomLevel)
        {
            m_zoomLevel = zoomLevel;
        }

        private void Update()
        {
            if (Input.touchCount != 2)
            {
                m_lastPinchDistance = -1f;
                return;
            }

            Vector2 a = Input.GetTouch(0).position;
            Vector2 b = Input.GetTouch(1).position;
            float distance = (float)Math.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y));

            if (m_lastPinchDistance >= 0 && distance != m_lastPinchDistance)
            {
                m_zoomLevel = Math.Clamp(m_zoomLevel + (distance - m_lastPinchDistance) * k_pinchSensitivity, 0f, 1f);
                OnPinchZoom.SafeInvoke(m_zoomLevel);
            }
            m_lastPinchDistance = distance;
        }
    }
}
