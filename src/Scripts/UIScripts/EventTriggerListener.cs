/*
 * Attaches click, press, drag and release handlers to a GameObject: Get finds or adds the listener
 * component, and each overridden EventTrigger handler calls its delegate only when one is set.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// 给任意物体挂上点击、按下、拖动、抬起的回调
/// </summary>
public class EventTriggerListener : EventTrigger
{
    public delegate void VoidDelegate(GameObject go);
    public delegate void PointerDelegate(PointerEventData eventData);

    /// <summary>
    /// onClick gets the GameObject this component sits on; the pointer delegates get the raw event
    /// data.
    /// </summary>
    public VoidDelegate onClick;
    public PointerDelegate onPointDown;
    public PointerDelegate onDrag;
    public PointerDelegate onPointUp;

    public static EventTriggerListener Get(GameObject go)
    {
        // Reusing the existing component means every Get on one object shares one set of
        // delegates, so assigning with = replaces an earlier handler, while += adds to it.
        EventTriggerListener listener = go.GetComponent<EventTriggerListener>();
        if (listener == null)
        {
            listener = go.AddComponent<EventTriggerListener>();
        }
        return listener;
    }

    /// <summary>
    /// The overrides skip base, so entries on EventTrigger's own triggers list do not run for these
    /// four events.
    /// </summary>
    public override void OnPointerClick(PointerEventData eventData)
    {
        if (onClick != null)
        {
            onClick(gameObject);
        }
    }

    public override void OnPointerDown(PointerEventData eventData)
    {
        if (onPointDown != null)
        {
            onPointDown(eventData);
        }
    }

    public override void OnDrag(PointerEventData eventData)
    {
        if (onDrag != null)
        {
            onDrag(eventData);
        }
    }

    public override void OnPointerUp(PointerEventData eventData)
    {
        if (onPointUp != null)
        {
            onPointUp(eventData);
        }
    }
}
