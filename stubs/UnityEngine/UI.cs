// Stand-in for the Unity engine, written for this project: UI components, the event system's
// selection and UnityEvents (their persistent calls, wired as in the inspector, follow a clone).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string methodName;

        internal void Invoke(object[] args)
        {
            MethodInfo method = target.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public);
            method.Invoke(target, method.GetParameters().Length == 0 ? null : args);
        }
    }

    public abstract class UnityEventBase
    {
        public List<PersistentCall> persistentCalls = new List<PersistentCall>();

        /// <summary>A call set up as in the inspector: a public method of target, by name.</summary>
        public void AddPersistentListener(Object target, string methodName)
        {
            persistentCalls.Add(new PersistentCall { target = target, methodName = methodName });
        }

        protected void InvokePersistent(params object[] args)
        {
            foreach (PersistentCall call in persistentCalls.ToArray())
                if (call.target) call.Invoke(args);
        }
    }

    public class UnityEvent : UnityEventBase
    {
        [NonSerialized] List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) { listeners.Add(call); }

        public void Invoke()
        {
            InvokePersistent();
            foreach (UnityAction call in listeners.ToArray()) call();
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        [NonSerialized] List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) { listeners.Add(call); }

        public void Invoke(T0 arg0)
        {
            InvokePersistent(arg0);
            foreach (UnityAction<T0> call in listeners.ToArray()) call(arg0);
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        /// <summary>
        /// This stub drops the event system argument, while Unity's BaseEventData keeps it and
        /// exposes selectedObject and currentInputModule from it.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
    }

    public interface ISelectHandler
    {
        void OnSelect(BaseEventData eventData);
    }

    public class EventSystem : MonoBehaviour
    {
        [NonSerialized] GameObject selected;

        /// <summary>The first active event system.</summary>
        public static EventSystem current
        {
            get
            {
                foreach (EventSystem e in Engine.FindObjectsOfType<EventSystem>())
                    if (e.enabled) return e;
                return null;
            }
        }

        public GameObject currentSelectedGameObject { get { return selected; } }

        /// <summary>Selecting a new object sends OnSelect to its ISelectHandler components.</summary>
        public void SetSelectedGameObject(GameObject selected)
        {
            if (this.selected == selected) return;
            // Unity also sends OnDeselect to the object that loses the selection, while this stub
            // only notifies the newly selected one.
            this.selected = selected;
            if (selected == null) return;
            foreach (Component c in selected.components.ToArray())
                if (c is ISelectHandler handler && (!(c is Behaviour b) || b.isActiveAndEnabled))
                    handler.OnSelect(new BaseEventData(this));
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Image : Graphic
    {
        public float fillAmount = 1f;
    }

    public class RawImage : Graphic
    {
        public Texture texture;
    }

    public class Selectable : Behaviour, ISelectHandler
    {
        public virtual void OnSelect(BaseEventData eventData) { }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }

        public SliderEvent onValueChanged = new SliderEvent();
        float sliderValue;

        public float value
        {
            get { return sliderValue; }
            set
            {
                if (sliderValue == value) return;
                // This stub has no range, so the value is never clamped, while Unity's Slider
                // clamps to minValue and maxValue and rounds when wholeNumbers is set.
                sliderValue = value;
                onValueChanged.Invoke(value);
            }
        }
    }
}
