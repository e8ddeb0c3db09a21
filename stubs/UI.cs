// Stand-in for Unity's UI (UnityEngine.UI, UnityEngine.EventSystems, UnityEngine.Events) and for
// TextMeshPro (TMPro): the components keep their state; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public class UnityEvent<T0>
    {
        private readonly List<Action<T0>> m_listeners = new List<Action<T0>>();

        public void AddListener(Action<T0> call) => m_listeners.Add(call);
        public void Invoke(T0 arg) => m_listeners.ForEach(l => l(arg));
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        public Vector2 delta;
    }

    public interface IPointerDownHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerEnterHandler { void OnPointerEnter(PointerEventData eventData); }
}

namespace UnityEngine.UI
{
    public class Image : MonoBehaviour
    {
        public Sprite sprite;
        public Color color = new Color(1, 1, 1);

        /// <summary>Sprites have no size here.</summary>
        public void SetNativeSize() { }
    }

    public class Slider : MonoBehaviour
    {
        public float value;
    }

    public class ScrollRect : MonoBehaviour
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }

        public RectTransform content;
        public MovementType movementType = MovementType.Elastic;
        /// <summary>Raised with the content's new position.</summary>
        public UnityEvent<Vector2> onValueChanged = new UnityEvent<Vector2>();

        /// <summary>
        /// Unity raises the change on the first frame too, its previous bounds being empty. Start
        /// runs after the scene's director, a parent, has started (hierarchy order), and is not
        /// hidden by a subclass's own Update.
        /// </summary>
        private void Start()
        {
            onValueChanged.Invoke(content.localPosition);
        }

        public void OnDrag(PointerEventData eventData)
        {
            content.localPosition = content.localPosition + eventData.delta;
            onValueChanged.Invoke(content.localPosition);
        }
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.MonoBehaviour
    {
        public string text = string.Empty;
    }
}
