using UnityEngine;
using UnityEngine.UI; // pour le Text
using UnityEngine.SceneManagement; // pour récupérer le nom de la scène
using System; // pour le format de notre Text

public class TimerText : MonoBehaviour {
    Text text; // On récupère notre composant Text
    Timer timer; // On récupère le Timer qui est sur le GameManager
    bool canModifyText = true;

    void Start () {
        // Récupératino des composants
        text = GetComponent<Text>();
        timer = AMonoBehaviourSingleton<GameManager>.Instance.GetComponent<Timer>();

        // PenTest shows N/A and stops label updates until another scene loads.
        SceneManager.sceneLoaded += (Scene scene, LoadSceneMode LoadSceneMode) =>
        {
            if (scene.name == "PenTest")
            {
                text.text = "N/A";
                canModifyText = false;
            }
            else
            {
                // This appended value is overwritten by Update on the next frame.
                text.text += " " + timer.TimeLeft.ToString();
                canModifyText = true;
            }
        };
    }

    /// <summary>
    /// Whole minutes and two-digit seconds: 125.7 seconds reads 2:05.
    /// </summary>
    void Update () {

        if (!canModifyText)
            return;

        // On change l'affichage du Timer
        text.text = ((int)(timer.TimeLeft / 60)).ToString() + ":" + GetSecondsToText();
    }

    private string GetSecondsToText()
    {
        int seconds = ((int)timer.TimeLeft % 60);

        // 0seconds
        string text = string.Empty;

        // Pads single-digit seconds to two digits.
        if (seconds < 10)
            text += "0";

        text += seconds.ToString();

        return text;
    }
}
