// Stand-in for Unity's UI, event system and analytics service: only the members this project calls.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        UnityAction mCalls;
        public void AddListener(UnityAction call) { mCalls += call; }
        public void Invoke() { if (mCalls != null) mCalls(); }
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData { }

    // The event system calls OnPointerClick on the handler of the object that was clicked.
    public interface IPointerClickHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }
}

namespace UnityEngine.UI
{
    public class RawImage : MonoBehaviour
    {
        public Color color = Color.white;
        public Texture texture;
    }

    public class Text : MonoBehaviour
    {
        public string text = string.Empty;
    }

    public class Button : MonoBehaviour, IPointerClickHandler
    {
        public UnityEvent onClick = new UnityEvent();
        public void OnPointerClick(PointerEventData eventData) { onClick.Invoke(); }
    }
}

namespace UnityEngine.Analytics
{
    // Stand-in for the analytics service: prints the event.
    public static class Analytics
    {
        public static void CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            Console.WriteLine("Analytics.CustomEvent " + customEventName + " " + string.Join(", ", eventData.Select(p => p.Key + "=" + p.Value)));
        }
    }
}
