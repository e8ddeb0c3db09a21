using TMPro;
using UnityEngine;

namespace LinkPix
{
    /// <summary>
    /// Play time in seconds. It counts only while the component is enabled, from Start to Stop.
    /// </summary>
    public sealed class PuzzleTimerView : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI m_timerText = null;

        private float m_time;

        private void Awake()
        {
            enabled = false;
        }

        public void SetTime(float time)
        {
            m_time = time;
            m_timerText.text = GetTimeString();
        }

        public float GetTime()
        {
            return m_time;
        }

        public void Start()
        {
            enabled = true;
        }

        public void Stop()
        {
            enabled = false;
        }

        /// <summary>Minutes and seconds, e.g. "2:05".</summary>
        public string GetTimeString()
        {
            return string.Format("{0}:{1:00}", (int)m_time / 60, (int)m_time % 60);
        }

        private void Update()
        {
            m_time += Time.deltaTime;
            m_timerText.text = GetTimeString();
        }
    }
}
