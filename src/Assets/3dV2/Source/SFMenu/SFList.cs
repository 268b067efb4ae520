/*
 * Lays out a vertical list of UI items by hand and scrolls it by dragging. UpdatePositions stacks
 * Items downward with Spacing gaps, sizing each item by its tallest child RectTransform and
 * offsetting all of them by _scrollPosition; it also computes how far the list may scroll. Start
 * wires the pointer and drag events through an EventTrigger. A tap that moves 5 units or less
 * expands the tapped item's Animator and collapses the one expanded before. For ExpandDuration
 * seconds afterwards, Update keeps re-running the layout so positions follow the animated heights.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SFList : MonoBehaviour {

    public float Spacing = 5.0f;
    public float ExpandDuration = 1.0f;
    public RectTransform[] Items;

    /// <summary>
    /// OnDrag keeps _scrollPosition between 0 and _totalHeight, and larger values shift every item
    /// upward.
    /// </summary>
    float _scrollPosition = 0;
    float _lastPosY = 0;
    /// <summary>
    /// The content height that extends beyond the visible rect, which is the largest allowed
    /// scroll.
    /// </summary>
    float _totalHeight;
    /// <summary>
    /// Starting at -1 puts Update's re-layout window in the past before any expand when
    /// ExpandDuration is the default 1.
    /// </summary>
    float _lastExpandTime = -1;

    RectTransform _rectTransform;

    Vector2 _clickPos;
    Animator _expandedItem = null;

    void Start()
    {
        Debug.Log("testStart");
        _rectTransform = this.GetComponent<RectTransform>();

        AddEventHandler(EventTriggerType.Drag, OnDrag);	
		AddEventHandler(EventTriggerType.BeginDrag, OnDragStart);	
		AddEventHandler(EventTriggerType.EndDrag, OnDragEnd);			
		AddEventHandler(EventTriggerType.PointerDown, OnPointerDown);
		AddEventHandler(EventTriggerType.PointerUp, OnPointerUp);

		UpdatePositions();
    }	

    void AddEventHandler(EventTriggerType triggerType, UnityAction<BaseEventData> callback)
    {
        EventTrigger trigger = GetComponent<EventTrigger>();

        if (trigger == null)
        {
            // Adds an EventTrigger if none exists, so one does not have to be set up in the
            // editor.
            trigger = this.gameObject.AddComponent<EventTrigger>();
        }
        if (trigger.delegates == null)
        {
            trigger.delegates = new System.Collections.Generic.List<EventTrigger.Entry>();
        }
        EventTrigger.Entry eventTriggerEntry = new EventTrigger.Entry();
        eventTriggerEntry.eventID = triggerType;
        eventTriggerEntry.callback = new EventTrigger.TriggerEvent();
        eventTriggerEntry.callback.AddListener(callback);		
		
        trigger.delegates.Add(eventTriggerEntry);	
    }
    void Update()
    {
        if (Time.time - _lastExpandTime < ExpandDuration)
        {
            UpdatePositions();
        }
		
    }
    

    public void UpdatePositions()
    {
        // An empty list leaves the positions and _totalHeight untouched.
        if (Items.Length == 0)
        {
            return;
        }
		
        float currentY = 0;

        foreach (RectTransform item in Items)
        {		
            // GetComponentsInChildren includes the item itself, so an item is at least as tall as
            // its own rect.
            RectTransform[] itemHeightTransforms = item.GetComponentsInChildren<RectTransform>();

            float biggestHeight = 0;
            foreach (RectTransform itemHeightTransform in itemHeightTransforms)
            {
                if (itemHeightTransform.rect.height > biggestHeight)
                {
                    biggestHeight = itemHeightTransform.rect.height;
                }
            }

            // Example with Spacing 5 and two items 40 and 60 tall at scroll 0: the first item goes
            // to y -5, the second to -50, and currentY ends at -110.
            currentY -= Spacing;

            var position = item.anchoredPosition;
            position.y = currentY + _scrollPosition;
            item.anchoredPosition = position;

            currentY -= biggestHeight;
        }
        if (_rectTransform == null)
            return;
        // With a 100-high rect, that example gives _totalHeight 10. Content shorter than the rect
        // clamps to 0, which disables scrolling.
        _totalHeight = -currentY - _rectTransform.rect.height;
        if (_totalHeight < 0)
            _totalHeight = 0;
    }

    public void OnPointerDown(BaseEventData baseEventData)
    {
        var pointerEventData = (PointerEventData)baseEventData;

        // Stores the press point in local space so that OnPointerUp can tell a tap from a drag.
        _clickPos = (Vector2)transform.InverseTransformPoint(pointerEventData.position);
    }
    public void OnPointerUp(BaseEventData baseEventData)
    {
        var pointerEventData = (PointerEventData)baseEventData;

        // More than 5 units of travel counts as a drag, and the release is ignored.
        if (((Vector2) transform.InverseTransformPoint(pointerEventData.position) - _clickPos).magnitude > 5)
        {
            return;
        }

        foreach (RectTransform item in Items)
        {		
            Animator animator = item.GetComponentInChildren<Animator>();

            // The item that is already expanded is skipped, so tapping it again does not collapse
            // it.
            if (animator == _expandedItem)
                continue;

            RectTransform[] itemTransforms = item.GetComponentsInChildren<RectTransform>();

            foreach (RectTransform itemTransform in itemTransforms)
            {
                // Hit-tests the pointer against each child rect in that child's own local space.
                // The first item hit ends the search, even if that item has no Animator.
                if (itemTransform.rect.Contains(itemTransform.InverseTransformPoint(pointerEventData.position)))
                {
                    if (animator != null)
                    {
                        if (_expandedItem != null)
                        {
                            _expandedItem.SetBool("IsExpanded", false);
                        }

                        _expandedItem = animator;
                        animator.SetBool("IsExpanded", true);
                        // Restarts Update's re-layout window.
                        _lastExpandTime = Time.time;
                    }
                    return;
                }
            }
        }
    }
	
    public void OnDragStart(BaseEventData baseEventData)
    {
        var pointerEventData = (PointerEventData)baseEventData;
		
        // Records the starting pointer height so the first OnDrag measures movement from here.
        Vector2 currentPointerPosition = transform.InverseTransformPoint(new Vector3(pointerEventData.position.x, pointerEventData.position.y, 0));

        _lastPosY = currentPointerPosition.y;
    }
    public void OnDrag(BaseEventData baseEventData)
    {
		var pointerEventData = (PointerEventData)baseEventData;
		 
		Vector2 currentPointerPosition = transform.InverseTransformPoint(new Vector3(pointerEventData.position.x, pointerEventData.position.y, 0));
		
		// Adds the pointer's vertical movement since the last event, so dragging upward raises the
		// scroll and moves the items up with the finger.
		_scrollPosition = _scrollPosition + (currentPointerPosition.y - _lastPosY);
		
		_lastPosY = currentPointerPosition.y;
		
		// Clamps to the range 0.._totalHeight; the top clamp must use the value last computed by
		// UpdatePositions.
		if (_scrollPosition < 0)
			_scrollPosition = 0;

		if (_scrollPosition > _totalHeight)
			_scrollPosition = _totalHeight;

		UpdatePositions();
    }
    public void OnDragEnd(BaseEventData baseEventData)
    {		
    }
}
