/*
 * Appends UsesPerLevel to the label at start, then rewrites it as "Signatures Left: n" each time
 * the player's signature raises OnUse.
 */
using UnityEngine;
using UnityEngine.UI;

public class SignatureText : MonoBehaviour
{
    private Text text;

    private void Start()
    {
        text = GetComponent<Text>();
        text.text += " " + AMonoBehaviourSingleton<GameManager>.Instance.Player.GetComponentInChildren<Signature>().UsesPerLevel;

        AMonoBehaviourSingleton<GameManager>.Instance.Player.GetSignature.OnUse += (int value) =>
        {
            text.text = "Signatures Left: " + value;
        };
    }
}
