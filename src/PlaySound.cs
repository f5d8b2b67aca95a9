/*
 * Plays the serialized clip name once through AudioService when started.
 */
using UnityEngine;

public class PlaySound : MonoBehaviour {

    [SerializeField]
    private string soundName;

	// Use this for initialization
	void Start () {
        AMonoBehaviourSingleton<AudioService>.Instance.PlayClip(soundName);
    }
}
