/*
 * Plays the go_back_sound clip, not looped, each time this object or component is disabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class CreditsUI : MonoBehaviour
{
    private void OnDisable()
    {
        AMonoBehaviourSingleton<AudioService>.Instance.PlayClip("go_back_sound", false);
    }
}
