using UnityEngine;

/// <summary>
/// Description : This class gathers all trigger button value. 
///                When all boolean are activate, the door is opening. 
///                If you release one button, the door is closing.
/// </summary>
public class Door : MonoBehaviour
{
    /// <summary>
    /// Every non-null item here must be on for the door to toggle; null entries are skipped.
    /// </summary>
    [SerializeField]
    OpeningItem[] openingItems;
    [SerializeField]
    bool isOpened;  // The base state that the door will start
    /// <summary>
    /// Set after the first toggle, so the door changes state at most once.
    /// </summary>
    bool done;  // Special variable to indicate that the door can only act once on triggers, thus making it permanent

    // Colliders
    Collider firstCollider;
    Collider secondCollider;

    // Renderers
    Renderer firstRenderer;
    Renderer secondRenderer;

    // Movement
    Vector3 movingVector = new Vector3(0, 0, 2);

    void Start()
    {
        // Expects the two door halves as the first two children, each with a collider.
        firstCollider = transform.GetChild(0).GetComponent<Collider>();
        secondCollider = transform.GetChild(1).GetComponent<Collider>();

        // Colliders block passage only while the door is closed.
        firstCollider.enabled = !IsOpened;
        secondCollider.enabled = !IsOpened;

        // Subscribes to the static event, so any opening item in the scene triggers this check,
        // not only linked ones. The handler is removed in OnDestroy.
        OpeningItem.OnActivate += CheckButtons;

    }

    void OnDestroy()
    {
        OpeningItem.OnActivate -= CheckButtons;
    }

    /// <summary>
    /// Property for the opening of the door
    /// The user should use this property to try and change the opening state of the door
    /// </summary>
    public bool IsOpened
    {
        // Setting this also updates the colliders; write the property, not the field.
        get
        {
            return isOpened;
        }

        set
        {
            isOpened = value;
            Open(value);
        }
    }

    // Function checking all interactibles
    private void CheckButtons()
    {
        // Check if done variable is true, meaning that the door has completed his one-time task (opening/closing), is meant to be used for doors that are meant to trigger only once
        if(done)
        {
            return;
        }

        // Check all items, if one item is not on the door stays as it is
        if (openingItems.Length > 0)
        {
            // One item that is off keeps the door as it is.
            foreach (OpeningItem o in openingItems)
            {
                if (o && !o.IsOn)
                {
                    return;
                }
            }
        }

        // Run the IsOpen setter
        IsOpened = !IsOpened;

        done = true;

    }

    // Changes the base state of the door
    void Open(bool opening)
    {
        // Disable collision states (the only alteration, the result of opening/closing) of the door, this result is the base state of a door in the level itself
        // Base state of door is true (doors start out as closed) and false (open doors)
        if (firstCollider)
        {
            // The parameter is ignored; the colliders follow the current IsOpened value.
            firstCollider.enabled = !IsOpened;
        }
        if (secondCollider)
        {
            secondCollider.enabled = !IsOpened;
        }
    }

}
