// Stand-in for Unity's UI (UnityEngine.UI), its events (UnityEngine.Events) and drag events
// (UnityEngine.EventSystems): the components hold their values; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public float fillAmount = 1f;

        public void SetNativeSize()
        {
            if (sprite != null)
            {
                GetComponent<RectTransform>().sizeDelta = sprite.rect.size;
            }
        }
    }

    public class Text : Graphic
    {
        public string text = string.Empty;
        public int fontSize = 14;
        public TextAnchor alignment;
    }

    public class Button : Behaviour
    {
        /// <summary>
        /// Only stored; the stub receives no input, and onClick.Invoke calls listeners whatever its
        /// value.
        /// </summary>
        public bool interactable = true;
        public UnityEvent onClick = new UnityEvent();
    }

    public class InputField : Behaviour
    {
        string value = string.Empty;
        public UnityEvent<string> onValueChanged = new UnityEvent<string>();

        public string text
        {
            get { return value; }
            set
            {
                if (this.value != value)
                {
                    this.value = value;
                    onValueChanged.Invoke(value);
                }
            }
        }
    }

    public class ScrollRect : Behaviour
    {
        public RectTransform viewport, content;
    }

    public class CanvasScaler : Behaviour
    {
        public Vector2 referenceResolution;
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        protected List<Delegate> calls = new List<Delegate>();

        // 複製では、複製されたオブジェクトへの呼び出しはその複製へ向け直す
        internal UnityEventBase CopyFor(Dictionary<Object, Object> map)
        {
            var copy = (UnityEventBase)MemberwiseClone();
            copy.calls = calls.ConvertAll(d => d.Target is Object o && map.TryGetValue(o, out Object to) ? Delegate.CreateDelegate(d.GetType(), to, d.Method) : d);
            return copy;
        }
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call)
        {
            calls.Add(call);
        }

        public void Invoke()
        {
            foreach (UnityAction call in calls.ToArray())
            {
                call();
            }
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call)
        {
            calls.Add(call);
        }

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in calls.ToArray())
            {
                call(arg0);
            }
        }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IDragHandler
    {
        void OnDrag(PointerEventData eventData);
    }

    public class PointerEventData
    {
        public Vector2 delta;
    }
}
