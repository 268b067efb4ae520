/*
 * When an object whose tag equals itemtag enters the trigger, sets the Rigidbody2D mass of every
 * object in items to mass.
 */
using UnityEngine;

public class SFMassChanger : MonoBehaviour {

    public string itemtag;
    public float mass;
    public GameObject[] items;

    public void OnTriggerEnter2D(Collider2D collider)
    {
        if (collider.gameObject.tag.Equals(itemtag))
        {
            foreach (GameObject item in items)
            {
                item.GetComponent<Rigidbody2D>().mass = mass;
            }
        }
    }
}
