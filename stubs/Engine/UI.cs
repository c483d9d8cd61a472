// Stand-in for the engine's UI, event and event-system modules (UnityEngine.UI, UnityEngine.Events,
// UnityEngine.EventSystems): only the members that src/ and the example call.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public enum UnityEventCallState { Off, EditorAndRuntime, RuntimeOnly }

    public abstract class UnityEventBase
    {
        // The listeners that a scene sets, each with its call state.
        protected readonly List<(UnityAction call, UnityEventCallState state)> persistent = new List<(UnityAction, UnityEventCallState)>();

        public int GetPersistentEventCount() => persistent.Count;
        public void SetPersistentListenerState(int index, UnityEventCallState state) => persistent[index] = (persistent[index].call, state);

        // What the engine does for a listener that the scene wires.
        public void AddPersistentListener(UnityAction call) => persistent.Add((call, UnityEventCallState.RuntimeOnly));
    }

    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> calls = new List<UnityAction>();

        public void AddListener(UnityAction call) => calls.Add(call);
        public void RemoveListener(UnityAction call) => calls.Remove(call);

        public void Invoke()
        {
            foreach (var (call, state) in persistent.ToArray())
                if (state != UnityEventCallState.Off) call();
            foreach (var call in calls.ToArray())
                call();
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class BaseEventData { }
    public class PointerEventData : BaseEventData { }
}

namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public string text;
        public Color color;
    }

    public class Image : MonoBehaviour { }

    public class Slider : MonoBehaviour
    {
        public float value;
    }

    public class Button : MonoBehaviour
    {
        public bool interactable = true;
        public UnityEvent onClick = new UnityEvent();

        protected virtual void Start() { }
        /// <summary>
        /// These are empty in this stub; in Unity they drive the button's selection and highlight
        /// state.
        /// </summary>
        public virtual void Select() { }
        public virtual void OnDeselect(BaseEventData eventData) { }
        public virtual void OnPointerEnter(PointerEventData eventData) { }
        public virtual void OnPointerExit(PointerEventData eventData) { }
        /// <summary>
        /// The event data is ignored in this stub, unlike Unity's Button, which responds only to a
        /// left-button click.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData) => Press();
        public virtual void OnSubmit(BaseEventData eventData) => Press();
        public virtual bool IsActive() => isActiveAndEnabled;
        public virtual bool IsInteractable() => interactable;

        void Press()
        {
            if (IsActive() && IsInteractable())
                onClick.Invoke();
        }
    }
}
