using UnityEngine.UI;
using UnityEngine;

public class CollectibleText : MonoBehaviour
{
	Text text;
	// Use this for initialization
	void Start () {
		text = GetComponent<Text>();
		// Shows the manager's total, which equals the value passed in. This handler is never
		// removed.
		AMonoBehaviourSingleton<GameManager>.Instance.OnCollectibleUpdate += delegate (int value) {
			text.text = "X " + AMonoBehaviourSingleton<GameManager>.Instance.NbCollectibles;
			};
	}
}
