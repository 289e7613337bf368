/*
 * Relays a pointer click to the onClick subscribers, and does nothing when there are none.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class CustomButton : MonoBehaviour, IPointerClickHandler
{
    public event Action onClick;

    public void OnPointerClick(PointerEventData eventData)
    {
        if (onClick != null)
        {
            onClick();
        }
    }
}
