/*
 * Tracks Pressed, Clicked, Touched and Locked state for an array of UI buttons, fed by pointer
 * event callbacks and by CheckInput, which polls touches and mapped keys. States are indexed in
 * parallel with Buttons, so SetupButtons must run after Buttons is assigned and before the other
 * methods. Callers read IsButtonDown, or IsButtonClicked, which consumes the click flag.
 * CheckInput also reports the finger ids of touches that landed on a button.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using Assets.Common.Source;
using UnityEngine.UI;

public class SFButtonHandler
{
    public Button[] Buttons;
    private bool _firstTouch = true;

    public class SFButtonState
    {
        public bool Pressed;
        public bool Clicked;
        public bool Touched;
        public bool Locked;
        public bool ForceTouch;
        public KeyCode Mapping;
        public bool IsLockable = true;

    }

    /// <summary>
    /// Starts empty so CheckInput does nothing until SetupButtons sizes it to match Buttons.
    /// </summary>
    private SFButtonState[] _buttonStates = new SFButtonState[0];

    public void CheckInput(List<int> usedFingers)
    {
        if (_buttonStates == null)
        {
            return;
        }

        for (int i = 0; i < _buttonStates.Length; i++)
        {
            var buttonState = _buttonStates[i];
            // KeyCode.None is 0, so unmapped buttons skip polling entirely: their touches are not
            // added to usedFingers and their state comes only from the pointer callbacks.
            if (buttonState.Mapping == 0)
            {
                continue;
            }

            // A lockable button that is non-interactable or inactive is released and locked. The
            // lock holds until a call where it is unpressed and interactable, so a finger held
            // across re-enabling does not press it.
            if (buttonState.IsLockable)
            {
                if (Buttons[i].IsInteractable() == false || Buttons[i].isActiveAndEnabled == false)
                {
                    buttonState.Pressed = false;
                    buttonState.Locked = true;
                }
            }

            bool pressed = false;
            for (int t = 0; t < Input.touches.Length; t++)
            {
                var touch = Input.touches[t];

                // Every touch is tested against every mapped button, so one finger over
                // overlapping buttons is added once per button.
                RectTransform buttonRect = Buttons[i].GetComponent<RectTransform>();

                var touchPosition = buttonRect.InverseTransformPoint(touch.position);

                if (buttonRect.rect.Contains(touchPosition))
                {
                    pressed = true;
                    usedFingers.Add(touch.fingerId);
                }
            }


            if (Input.GetKey(buttonState.Mapping) || buttonState.ForceTouch)
            {
                pressed = true;
            }

            if (!pressed && Buttons[i].IsInteractable())
            {
                buttonState.Locked = false;
            }
            if (buttonState.Locked)
            {
                pressed = false;
            }

            if (pressed && Buttons[i].IsInteractable())
            {
                if (buttonState.Pressed == false)
                {
                    buttonState.Clicked = true;
                }

                // _firstTouch still holds the previous call's value. A touch that was already down
                // then does not set Pressed here, while Clicked is still set on each such call
                // because Pressed stays false.
                if(_firstTouch)
                {
                    buttonState.Pressed = true;
                }


                buttonState.Touched = true;
            }
            else if (buttonState.Touched)
            {
                // Only a button this method marked Touched is released here; a Pressed set by
                // OnPointerDown is left for OnPointerUp.
                buttonState.Pressed = false;
                buttonState.Touched = false;

            }
        }

        // Set after the loop so the next call sees whether this call had any touches.
        if (Input.touchCount == 0)
        {
            _firstTouch = true;
        }
        else
        {
            _firstTouch = false;
        }
    }

    public void SetupButtons()
    {
        _buttonStates = new SFButtonState[Buttons.Length];
        for (int i = 0; i < Buttons.Length; i++)
        {
            _buttonStates[i] = new SFButtonState();
        }
    }

    public int GetButtonIndex(Button button)
    {
        if (Buttons == null) return -1;
        // Returns -1 when the button is not in the array.
        return System.Array.FindIndex(Buttons, item => item == button);
    }

    public void OnPointerDown(BaseEventData eventData)
    {
        PointerEventData pointerData = (PointerEventData)eventData;
        // Down finds the button from the object under the pointer, whereas Up and Click use
        // pointerPress, the object that received the press.
        if (pointerData.pointerCurrentRaycast.gameObject == null)
        {
            return;
        }
        int index = GetButtonIndex(pointerData.pointerCurrentRaycast.gameObject.GetComponent<Button>());
        if (index == -1) return;
        if (!Buttons[index].IsInteractable())
        {
            return;
        }
        _buttonStates[index].Pressed = true;
    }

    public void OnPointerUp(BaseEventData eventData)
    {
        PointerEventData pointerData = (PointerEventData)eventData;

        if (pointerData.pointerPress == null)
        {
            return;
        }

        int index = GetButtonIndex(pointerData.pointerPress.GetComponent<Button>());
        if (index == -1) return;
        // Unlike Down and Click, Up clears Pressed even on a non-interactable button, so a press
        // cannot stay stuck.
        _buttonStates[index].Pressed = false;
    }

    public void OnPointerClick(BaseEventData eventData)
    {
        PointerEventData pointerData = (PointerEventData)eventData;
        if (pointerData.pointerPress == null)
        {
            return;
        }

        int index = GetButtonIndex(pointerData.pointerPress.GetComponent<Button>());
        if (index == -1) return;

        if (!Buttons[index].IsInteractable())
        {
            return;
        }

        _buttonStates[index].Clicked = true;
    }
    public bool IsButtonDown(Button button)
    {
        int index = GetButtonIndex(button);
        if (index == -1) return false;

        return _buttonStates[index].Pressed;
    }

    public bool IsButtonClicked(Button button)
    {
        int index = GetButtonIndex(button);
        if (index == -1) return false;

        bool value = _buttonStates[index].Clicked;
        // Reading consumes the click: a second call before another click returns false.
        _buttonStates[index].Clicked = false;
        return value;
    }

    public void SetMapping(Button button, KeyCode code, bool isLockable)
    {
        int index = GetButtonIndex(button);

        // There is no -1 check, so the button must be in Buttons and SetupButtons must already
        // have run.
        _buttonStates[index].Mapping = code;
        _buttonStates[index].IsLockable = isLockable;

    }

    public SFButtonState GetButtonState(Button button)
    {
        int index = GetButtonIndex(button);
        if (index == -1) return null;

        return _buttonStates[index];
    }
}
