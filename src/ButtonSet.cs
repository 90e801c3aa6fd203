/*
 * Turns four on-screen EventTriggers into directional inputs that repeat while held. Start wires
 * pointer-down and pointer-up on each trigger to handlers. Pointer-down sets a static pressed
 * flag, arms that direction's timer and fires its static action at once. Update then counts the
 * timer down while the flag stays set and fires the action again each time it runs out. Because
 * the flags and actions are static, other code can poll them or subscribe without a reference to
 * this component.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;
public static class EventTriggerExtensions
{
    /// <summary>
    /// Wraps the listener in a new Entry for the given event type and appends it, so two calls for
    /// one type add two entries that both run. The cast assumes the trigger delivers pointer
    /// events.
    /// </summary>
    public static void AddListener(this EventTrigger trigger, EventTriggerType eventType, Action<PointerEventData> listener)
    {
        EventTrigger.Entry entry = new EventTrigger.Entry
        {
            eventID = eventType
        };

        entry.callback.AddListener((data) =>
        {
            listener((PointerEventData)data);
        });

        trigger.triggers.Add(entry);
    }
}
public class ButtonSet : MonoBehaviour
{
    public EventTrigger btnUp, btnLeft, btnRight, btnDown;
    public const float buttonHoldInterval = 0.25f; // seconds to wait before repeating the action
    /// <summary>
    /// Each action is null-checked before it is invoked, so having no subscriber is allowed.
    /// </summary>
    public static Action OnLeft, OnRight, OnUp, OnDown;
    private float leftTimer;
    private float rightTimer;
    private float upTimer;
    private float downTimer;
    public static bool DownPressed, LeftPressed, RightPressed, UpPressed;

    void Start()
    {
        // Add listeners for pointer down and up for the left button
        btnLeft.AddListener(EventTriggerType.PointerDown, OnLeftDown);
        btnLeft.AddListener(EventTriggerType.PointerUp, OnLeftUp);

        // Repeat for other buttons
        btnRight.AddListener(EventTriggerType.PointerDown, OnRightDown);
        btnRight.AddListener(EventTriggerType.PointerUp, OnRightUp);

        btnDown.AddListener(EventTriggerType.PointerDown, OnDownDown);
        btnDown.AddListener(EventTriggerType.PointerUp, OnDownUp);

        btnUp.AddListener(EventTriggerType.PointerDown, OnUpDown);
        btnUp.AddListener(EventTriggerType.PointerUp, OnUpUp);
    }

    void OnLeftDown(BaseEventData data)
    {
        LeftPressed = true;
        // Arming the timer to the full interval makes the first repeat wait 0.25 s after this
        // immediate call instead of firing on the next frame.
        leftTimer = buttonHoldInterval;
        // Trigger the left action immediately
        OnLeft?.Invoke();
    }

    void OnLeftUp(BaseEventData data)
    {
        LeftPressed = false;
    }

    // Repeat for other directions
    void OnRightDown(BaseEventData data)
    {
        RightPressed = true;
        rightTimer = buttonHoldInterval;
        OnRight?.Invoke();
    }

    void OnRightUp(BaseEventData data)
    {
        RightPressed = false;
    }

    void OnDownDown(BaseEventData data)
    {
        DownPressed = true;
        downTimer = buttonHoldInterval;
        OnDown?.Invoke();
    }

    void OnDownUp(BaseEventData data)
    {
        DownPressed = false;
    }

    void OnUpUp(BaseEventData data)
    {
        UpPressed = false;
    }

    void OnUpDown(BaseEventData data)
    {
        UpPressed = true;
        upTimer = buttonHoldInterval;
        OnUp?.Invoke();
    }

    void Update()
    {
        // Check if left button is being held
        if (LeftPressed)
        {
            // Trace: a press at time 0 fires once and the timer falls from 0.25 over the following
            // frames. On the first frame the timer is at or below zero, the action fires again and
            // the timer rearms, so a held button repeats about every 0.25 s plus one frame.
            if (leftTimer > 0)
            {
                leftTimer -= Time.deltaTime;
            }
            else
            {
                leftTimer = buttonHoldInterval;
                // Trigger the left action
                OnLeft?.Invoke();
            }
        }
        else
        {
            // Zeroing the timer while the button is released leaves no leftover countdown; the
            // press handler rearms it anyway.
            leftTimer = 0;
        }

        // Repeat the process for other directions
        if (RightPressed)
        {
            if (rightTimer > 0)
            {
                rightTimer -= Time.deltaTime;
            }
            else
            {
                rightTimer = buttonHoldInterval;
                OnRight?.Invoke();
            }
        }
        else
        {
            rightTimer = 0;
        }

        if (UpPressed)
        {
            if (upTimer > 0)
            {
                upTimer -= Time.deltaTime;
            }
            else
            {
                upTimer = buttonHoldInterval;
                OnUp?.Invoke();
            }
        }
       

        if (DownPressed)
        {
            if (downTimer > 0)
            {
                downTimer -= Time.deltaTime;
            }
            else
            {
                downTimer = buttonHoldInterval;
                OnDown?.Invoke();
            }
        }
    }
}
