using UnityEngine;
using UnityEngine.UI; // pour le Text
using UnityEngine.SceneManagement; // pour récupérer le nom de la scène
using System; // pour le format de notre Text

public class Timer : MonoBehaviour {

    public enum TimeUnit { Seconds, Minutes };
    [SerializeField]
    private TimeUnit unit = TimeUnit.Seconds;

    [SerializeField]
    private float startTime = 0.0f;

    private bool play = false;
    private bool locked = false;
    private float timer = 0.0f;

    public float StartTime
    {
        get { return startTime; }
    }
    public float TimeLeft
    {
        get { return timer; }
        private set
        {            
            // Assigns, then tests: any value at or below zero is clamped to 0 and ends the game.
            if((timer = value) <= 0)
            {
                timer = 0;

                // In the PenTest scene, running out of time never ends the game.
                if (SceneManager.GetActiveScene().name != "PenTest")
                {
                    AMonoBehaviourSingleton<GameManager>.Instance.GameOver();
                    AMonoBehaviourSingleton<GUIMgr>.Instance.KillerType = "Timer";
                }
            }
        }
    }

    public void Play()
    {
        play = true;
    }
    public void Pause()
    {
        play = false;
    }


    // Use this for initialization
    void Start () {
        // Converted once so startTime is held in seconds: 5 minutes becomes 300.
        if (unit == TimeUnit.Minutes)
            startTime *= 60;

        // timer stays 0 until a scene unloads, so nothing counts down before that reset.
        SceneManager.sceneUnloaded += (Scene scene) =>
        {
            timer = startTime;
        };

    }
	
	// Update is called once per frame
	void Update () {

        if (Input.GetButtonDown("TimerSwitch"))
            locked = !locked;

		// TimerSwitch toggles a lock that freezes the countdown, separate from Play and Pause.
		if(play && !locked && TimeLeft > 0)
        {
            TimeLeft -= Time.deltaTime; // On retire à chaque frame un certain temps à notre timer
        }
	}
}
