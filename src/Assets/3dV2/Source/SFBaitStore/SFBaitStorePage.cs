/*
 * Shows one item list of a store page at a time, together with its matching button, and SwapList
 * steps through the lists. Buttons and ItemLists are paired by index, so SwapList does nothing
 * unless both are non-empty and of equal length.
 */
using System.Linq;
using UnityEngine;

public class SFBaitStorePage : MonoBehaviour
{
    public GameObject[] Buttons;
    public GameObject[] ItemLists;
    public Color PageColor = Color.white;
    private int _currentSelectedListIndex;

    void Start()
    {
    }

    public void SwapList(bool startFresh)
    {
        if (ItemLists == null || !ItemLists.Any() || Buttons == null || !Buttons.Any() || Buttons.Length != ItemLists.Length)
            return;

        ItemLists[_currentSelectedListIndex].gameObject.SetActive(false);
        Buttons[_currentSelectedListIndex].gameObject.SetActive(false);

        if (startFresh)
        {
            _currentSelectedListIndex = 0;
        }
        else
        {
            // Advances and wraps around: with 3 lists, index 2 goes back to 0.
            _currentSelectedListIndex++;

            if (_currentSelectedListIndex >= ItemLists.Length)
            {
                _currentSelectedListIndex = 0;
            }    
        }
        
        ItemLists[_currentSelectedListIndex].SetActive(true);
        Buttons[_currentSelectedListIndex].gameObject.SetActive(true);
    }
}
