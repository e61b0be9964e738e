// Replacement for BGC.MonoUtility.Interaction.ClickComponentChannel: routes a pointer click on the object to its listeners.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace BGC.MonoUtility.Interaction
{
    public abstract class ClickComponentChannel<T> : MonoBehaviour, IPointerClickHandler where T : Component
    {
        private readonly List<Action<T>> listeners = new List<Action<T>>();

        public void AddListener(Action<T> listener) => listeners.Add(listener);

        /// <summary>Runs before the listeners hear of the click.</summary>
        protected virtual void OnClickPreCallback(PointerEventData eventData) { }

        public void OnPointerClick(PointerEventData eventData)
        {
            OnClickPreCallback(eventData);
            T component = GetComponent<T>();
            foreach (Action<T> listener in listeners.ToArray())
            {
                listener(component);
            }
        }
    }
}
