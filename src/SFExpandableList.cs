using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using Assets.Common.Source;
using UnityEngine.EventSystems;

/// <summary>
/// This component should be attached a scroller and used to automatically manage expansion of elements.
/// It will keep only one element expanded at a time.
/// 
/// This component also optimizes the expandable element within the scroller by automatically disabling 
/// images and text that are off of the scroller. In this way the game isn't burdened with scrolling large
/// expandable, element lists.
/// </summary>
public class SFExpandableList : MonoBehaviour 
{
	/// <summary>
	/// The one element currently expanded, or null when none is; any other element is contracted
	/// before this changes.
	/// </summary>
	private Animator _expandedElement;
	private ScrollRect _scrollRect;
    
    public UnityEngine.Events.UnityAction<Animator> ElementExpandedHandler;
    public UnityEngine.Events.UnityAction<Animator> ElementExpandedFinishedHandler;
    
    public AudioClip ExpandSound;
	private AudioSource _audioSource;
    public float ExpandDuration = 0.13f;
    
    
	/// <summary>
	/// Every frame, turns off the Text and Image components of content children whose rect lies
	/// wholly above or below the scroller, and turns them back on once any part overlaps it again.
	/// </summary>
	public void Update()
	{
		Vector3[] corners = new Vector3[4];
		_scrollRect.GetComponent<RectTransform>().GetWorldCorners(corners); // corners of the scroll rect.
		
		float scrollHeight = corners[1].y - corners[0].y;
		
		// make a lit of all child objects that need to be optimized.
		for (int q=0; q < _scrollRect.content.childCount; q++)
		{
			RectTransform rt = (RectTransform)_scrollRect.content.GetChild(q);
			Vector3[] childcorners = new Vector3[4];
			rt.GetWorldCorners(childcorners);
			
			// see if the bottom is out of the top or the top is out of the bottom.
			bool visible = true;
			// GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so index 0
			// holds the bottom edge and index 1 the top edge.
			if (childcorners[1].y < corners[0].y)
			{
				visible = false;
			}
			if (childcorners[0].y > corners[1].y)
			{
				visible = false;
			}
			
			// Only the components' enabled flags change and the GameObjects stay active, so this
			// lookup still finds them when they come back into view.
			Text[] texts = rt.gameObject.GetComponentsInChildren<Text>();
			
			foreach (Text text in texts)
			{
				text.enabled = visible;
			}
			
			
			Image[] images = rt.gameObject.GetComponentsInChildren<Image>();
			
			foreach (Image image in images)
			{
				image.enabled = visible;
			}
		}		
	}
	
	/// <summary>
	/// Listens for pointer-up on this object. An audio source is added only when ExpandSound is
	/// set, and it plays through the first mixer group matching "Sound".
	/// </summary>
	void Start()
	{
		_scrollRect = GetComponent<ScrollRect>();
		AddEventHandler(EventTriggerType.PointerUp, OnPointerUp);
        if (ExpandSound != null)
        {
            _audioSource = gameObject.AddComponent<AudioSource>();
            _audioSource.clip = ExpandSound;
            var matches = @global.audioMixer.FindMatchingGroups("Sound");
            _audioSource.outputAudioMixerGroup = matches[0];
            _audioSource.playOnAwake = false;
        }
       
	}
	
	public void ContractExpandedElement()
	{
		if (_expandedElement == null)
		{
			return;
		}
		
		// Clearing the field also makes a pending EnsureVisible return early.
		_expandedElement.SetBool("IsExpanded", false);
		_expandedElement = null;
	}
    
    /// <summary>
    /// Expand the specified element. This module will assume that this is the only expanded element allowed at any one
    /// time. It will automatically contract the previously expanded element. If the element is null or is the same element
    /// already expanded nothing will be done.
    /// </summary>
    /// <param name="animator">Animator.</param>
    public void ExpandElement(Animator animator)
    {           
		if (animator == null)
		{
        	return;
		}
        
		// Tapping the element that is already expanded leaves it expanded; it does not toggle
		// closed.
		if (animator == _expandedElement)
        {
            // no need to do anything.
            return;
        }
        
        // close previously open element
        if (_expandedElement != null)
        {
            _expandedElement.SetBool("IsExpanded", false);
        }
     
		// Stored before the handler runs, so GetExpandedElement already returns the new element
		// inside it.
		_expandedElement = animator;
		animator.SetBool("IsExpanded", true);
        
        if (ElementExpandedHandler != null)
        {
            ElementExpandedHandler.Invoke(animator);
        }

		// Fetched here as well so the scroll rect is set even if this runs before Start.
		_scrollRect = GetComponent<ScrollRect>();
        
        // Measures after ExpandDuration (0.13 s by default), so the element is measured at its
        // expanded height.
        GetTimerManager().AddTimer(ExpandDuration, EnsureVisible);
    }
	
	/// <summary>
	/// Scrolls so the expanded element sits at least 30 world units inside the top and bottom
	/// edges, easing there over 0.1 s.
	/// </summary>
	private void EnsureVisible()
    {
		if (_expandedElement == null)
		{
			return; // contracted before the expansion finished
		}

		if (ElementExpandedFinishedHandler != null)
        {
            ElementExpandedFinishedHandler.Invoke(_expandedElement);
        }

		Vector3[] scrollCorners = new Vector3[4];
		_scrollRect.GetComponent<RectTransform>().GetWorldCorners(scrollCorners); // corners of the scroll rect.
		
		float scrollHeight = scrollCorners[1].y - scrollCorners[0].y;
		RectTransform expandRT = _expandedElement.GetComponent<RectTransform>();
		Vector3[] expandCorners = new Vector3[4]; 
		expandRT.GetWorldCorners(expandCorners); // corners of our expandable element
		RectTransform scrollContRT = _scrollRect.content.GetComponent<RectTransform>();
		Vector3[] scrollContCorners = new Vector3[4];
		scrollContRT.GetWorldCorners(scrollContCorners); // corners of our scroll content rect.
		
		float elementHeight = expandCorners[1].y - expandCorners[0].y;
		float scrollerContentHeight = scrollContCorners[1].y - scrollContCorners[0].y;
		
		// if there is nothing to scroll don't bother.
		if (scrollerContentHeight <= scrollHeight)
		{
			return;
		}
		
		// A sentinel that means "no adjustment"; it is tested with > -100 below.
		float scrollVal = -1000.0f;
		
		// if the expanded version hangs off of the top then adjust it down.
		if (expandCorners[1].y > scrollCorners[1].y - 30.0f)
		{
			// Turns the world-space overshoot into a normalized offset over the scrollable range.
			// For example, with content 1000 and viewport 400 the range is 600, and an element top
			// 60 above the limit adds 0.1. That moves toward the top (1) and brings the element
			// down.
			scrollVal = _scrollRect.verticalNormalizedPosition - ((scrollCorners[1].y - 30.0f) - expandCorners[1].y) / (scrollerContentHeight - scrollHeight);
		}
		
		// if the expanded version hangs off of the bottom adjust it up
		if (expandCorners[0].y < scrollCorners[0].y + 30.0f)
		{
			// This is checked after the top case, so an element taller than the viewport ends up
			// aligned by its bottom edge.
			scrollVal = _scrollRect.verticalNormalizedPosition - ((scrollCorners[0].y + 30.0f) - expandCorners[0].y) / (scrollerContentHeight - scrollHeight);
		}
		
		// if there is something to do then do it. 
		if (scrollVal > -100.0f)
		{
			// restrict the range
			if (scrollVal < 0.0f)
			{
				scrollVal = 0.0f;
			}
			if (scrollVal > 1.0f)
			{
				scrollVal = 1.0f;
			}
			GetTimerManager().AddAnimator(_scrollRect.verticalNormalizedPosition, scrollVal, 0.1f, UpdateScrollValue);
		}
		
     }
	
	public void UpdateScrollValue(float val)
	{
		_scrollRect.verticalNormalizedPosition = val;
	}
	
	
	
	
	/// <summary>
	/// Returns the associated Timer Manager for use with this component.
	/// </summary>
	private SFTimerManager GetTimerManager()
    {
        SFTimerManager timerManager = GetComponent<SFTimerManager>();
        if (timerManager == null)
        {
            timerManager = gameObject.AddComponent<SFTimerManager>();
        }
        return timerManager;
    }
	
	/// <summary>
	/// Appends an entry and never replaces existing ones, so registering the same callback twice
	/// invokes it twice.
	/// </summary>
	private void AddEventHandler(EventTriggerType triggerType, UnityEngine.Events.UnityAction<BaseEventData> callback)
    {
        EventTrigger eventTrigger = GetComponent<EventTrigger>();
        if (eventTrigger == null)
        {
            eventTrigger = gameObject.AddComponent<EventTrigger>();
        }
        
		if (eventTrigger.delegates == null)
		{
			eventTrigger.delegates = new List<EventTrigger.Entry>();
		}
		
        EventTrigger.Entry entry = new EventTrigger.Entry();
        entry.eventID = triggerType;
		entry.callback = new EventTrigger.TriggerEvent();
		
		entry.callback.AddListener(callback);
		
        eventTrigger.delegates.Add(entry);
    }
	
    public void OnPointerUp(BaseEventData baseEventData)
    {
        SFDebug.Log("OnPointerUp entering method");
        // here we should check whether we have dragged last frame
        PointerEventData eventData = (PointerEventData)baseEventData;

        // More than 3% of screen height between press and release counts as a drag, not a tap. On
        // a 1080 px screen that is 32.4 px.
        float magnitude = (eventData.position - eventData.pressPosition).magnitude;
        if (magnitude > 0.03f * Screen.height)
        {
            SFDebug.Log("OnPointerUp skipping button click because magnitude=" + magnitude);
            return;
        }
    
        if (eventData.pointerCurrentRaycast.gameObject == null)
        {
            SFDebug.Log("OnPointerUp gameobject is null");
            return;
        }
        // The search starts at the hit object and walks up, so a tap on any child of an element
        // finds that element's Animator.
        Animator animator = eventData.pointerCurrentRaycast.gameObject.GetComponentInParent<Animator>();
        if (animator != null)
        {
            if (animator != _expandedElement)
            {
                // only play sound if we are not clicking on the current element.
                if (_audioSource!=null)
                {
                    _audioSource.Play();
                }
            }
            ExpandElement(animator);
        }
        else
        {
            SFDebug.Log("OnPointerUp animator is null");
        }
        
    }
    
    public Animator GetExpandedElement()
    {
        return _expandedElement;
	}
}
