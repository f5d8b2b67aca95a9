/*
 * Ties a Slider to one audio category: each change sets that category's volume to value/70 (70
 * gives 1.0) and plays the navigate sound.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Slider))]
public class AudioVolumeSlider : MonoBehaviour
{
    [SerializeField]
    private EAudioCategory category;

    private void Awake()
    {
        GetComponent<Slider>().onValueChanged.AddListener((float volume) => AMonoBehaviourSingleton<AudioService>.Instance.ChangeVolume(category, volume / 70));
        GetComponent<Slider>().onValueChanged.AddListener(a => AMonoBehaviourSingleton<AudioService>.Instance.PlayOnSelectSound());
    }
}
