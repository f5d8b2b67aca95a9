using UnityEngine.UI;
using UnityEngine;

public class CollectibleText : MonoBehaviour
{
	Text text;
	GameManager manager;
	// Use this for initialization
	void Start () {
		text = GetComponent<Text>();
		manager = AMonoBehaviourSingleton<GameManager>.Instance;
		// Shows the manager's total, which equals the value passed in. The handler is removed in
		// OnDestroy.
		manager.OnCollectibleUpdate += UpdateText;
	}

	void UpdateText (int value) {
		text.text = "X " + AMonoBehaviourSingleton<GameManager>.Instance.NbCollectibles;
	}

	void OnDestroy () {
		if (manager != null)
			manager.OnCollectibleUpdate -= UpdateText;
	}
}
