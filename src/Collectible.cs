using UnityEngine;

public class Collectible : MonoBehaviour 
{
	// Use this for initialization
	void Start () {
		// Each collectible adds itself when it starts, so the total counts the collectibles
		// present in the scene.
		AMonoBehaviourSingleton<GameManager>.Instance.NbCollectibles++;
	}
}
