/*
 * Shows the player's energy as the fill of an Image found on this object or a parent. The bar
 * starts full and is updated on each OnHPUpdate event to value divided by MaxEnergy, so 25 out of
 * 100 fills a quarter.
 */
using UnityEngine;
using UnityEngine.UI;

public class EnergyBar : MonoBehaviour
{
    Player player;
    private Image energyBar;

    // Use this for initialization
    void Start()
    {
        player = AMonoBehaviourSingleton<GameManager>.Instance.Player;
        energyBar = transform.GetComponentInParent<Image>();
        energyBar.fillAmount = 1;
        player.OnHPUpdate += UpdateBar;
    }

    void UpdateBar(float value)
    {
        energyBar.fillAmount = value / player.MaxEnergy;
    }

    void OnDestroy()
    {
        // The handler is removed only when Start ran and found a player.
        if (player != null)
            player.OnHPUpdate -= UpdateBar;
    }
}
