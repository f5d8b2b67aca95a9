using UnityEngine;

public class PortalText : MonoBehaviour {

    Transform parent;
    float yOffset;

	void Start ()
    {
        // Follows the grandparent, so this object must sit two levels below the object with the
        // Collider.
        parent = transform.parent.parent;
        // The bounds are in world space, so the parent's own height is taken off.
        yOffset = parent.GetComponent<Collider>().bounds.max.y - parent.position.y + 0.5f;
    }

    void Update()
    {
        transform.position = Camera.main.WorldToScreenPoint(parent.position + new Vector3(0, yOffset, 0));
    }
}
