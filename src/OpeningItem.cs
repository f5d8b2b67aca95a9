using UnityEngine;
/// <summary>
/// Description : Base class for the laser and pressure plate behaviour.
/// </summary>
public class OpeningItem : MonoBehaviour
{
    /// <summary>
    /// Base state shared by lasers and pressure plates; doors read it through IsOn.
    /// </summary>
    protected bool isOn;
    protected bool pending;
    protected Coroutine crtRoutine = null;

    #region Properties
    /// <summary>
    /// Static event: every subscriber hears every item in the scene.
    /// </summary>
    public static event OnTrigger OnActivate;

    public virtual bool IsOn
    {
        get
        {
            return isOn;
        }

        // Every assignment raises OnActivate, even when the value does not change.
        set
        {
            isOn = value;
            if (OnActivate != null)
            {
                OnActivate();
            }
        }
    }
    #endregion

    /// <summary>
    /// Description: This delegate is raised whenever an item changes its state
    /// </summary>
    public delegate void OnTrigger();
}
