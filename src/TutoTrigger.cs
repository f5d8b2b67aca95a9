/*
 * Types tutorial texts when the player enters the trigger. At Start each child's TextMesh text is
 * saved and blanked. Entry points the camera at this object and runs TypeWritterEffect, which
 * types each text letter by letter, blinks its prompt until Run is pressed, then clears it and
 * moves on. After the last text, done blocks replays and CanDisapear clears the texts after
 * timeBeforeDisapear.
 */
using UnityEngine;
using System.Collections;

public class TutoTrigger : MonoBehaviour {
	
    [SerializeField]
    private float timeBeforeWriting = 0.0f;
    
    [SerializeField]
    private float timeBeforeDisapear = 3.0f;

    [SerializeField, Tooltip("Time between each letter written")]
    private float timeBetweenLetters = 0.15f;
    
    [SerializeField]
    private float cameraLerpSpeed = 1.0f;
    
    [SerializeField]
    private GameObject textPrefab;

    /// <summary>
    /// One prompt renderer per child, taken from that child's first child.
    /// </summary>
    Renderer[] pressARenderer;

    Camera cam;
    Collider myCollider;
    static bool pending = false;    //to avoid the tutorial texts cross each other

    TextMesh[] TMTab;
    string[] baseTexts;

    Coroutine typeWritterRoutine;
    Coroutine lerpRoutine;

    bool canDisapear = false;
    bool done = false;
    /// <summary>
    /// Index of the text being shown; it persists, so finished texts are not typed again.
    /// </summary>
    int count = 0;
    int childCount;
    bool selfPending = false;

    /// <summary>
    /// Setting true schedules the clearing of all texts.
    /// </summary>
    public bool CanDisapear
    {
        get { return canDisapear; }
        set
        {
            canDisapear = value;

            if (value)
            {
                StartCoroutine(WaitBeforeDisapear());
            }
        }
    }
    
    void Start()
    {
        childCount = transform.childCount;

        pressARenderer = new Renderer[childCount];

        myCollider = GetComponent<Collider>();

        TMTab = new TextMesh[childCount];
        baseTexts = new string[childCount];

        for (int i = 0; i< childCount; i++)
        {
            TMTab[i] = transform.GetChild(i).GetComponent<TextMesh>();
            pressARenderer[i] = transform.GetChild(i).GetChild(0).GetComponent<MeshRenderer>();

            // Each text is saved then blanked so it can be typed from empty.
            baseTexts[i] = TMTab[i].text;
            TMTab[i].text = null;
        }

        cam = Camera.main;


    }

    void OnTriggerEnter(Collider col)
    {
        // The camera is retargeted on every player entry, even after the texts are done.
        if (transform.childCount != 0 && col.transform.tag == "Player")
        {
            cam.GetComponent<CameraBehaviour>().SlerpMultiplier = 0.1f;
            cam.GetComponent<CameraBehaviour>().Target = transform;

            // selfPending blocks a second typewriter while one runs, and done blocks replays.
            if (!selfPending && !done && baseTexts.Length != 0)
                typeWritterRoutine = StartCoroutine(TypeWritterEffect(baseTexts[count]));       
        }
    }


    IEnumerator WaitBeforeDisapear()
    {
        yield return new WaitForSeconds(timeBeforeDisapear);

        for (int i = 0; i < TMTab.Length; i++)
            TMTab[i].text = null;

        // Setting false only resets the flag and starts no new wait.
        CanDisapear = false;
    }    
    
    IEnumerator TypeWritterEffect(string s)
    {
        selfPending = true;

        yield return new WaitForSeconds(timeBeforeWriting);

        while (count < childCount)
        {
            // Each pass reads the text at count, so the argument's value is replaced.
            s = baseTexts[count];

            foreach (char letter in s.ToCharArray())
            {
                // Skips a TextMesh that is missing or destroyed.
                if(TMTab[count])
                    TMTab[count].text += letter;

                yield return new WaitForSeconds(timeBetweenLetters);
            }
            


            // Each pass toggles the prompt, so it blinks at about once a second until Run is
            // pressed.
            while (!(Input.GetAxis("Run") > 0))
            {
                pressARenderer[count].enabled = !pressARenderer[count].enabled;

                // Blinks once a second, but reads the input every frame so a short press is not missed.
                float blink = 0;
                while (blink < 1 && !(Input.GetAxis("Run") > 0))
                {
                    blink += Time.deltaTime;
                    yield return null;
                }
            }

            // The prompt is hidden before the next text starts.
            pressARenderer[count].enabled = false;

            if(TMTab[count])
                TMTab[count].text = null;
            count++;            
        }

        // done is set before the clearing timer starts.
        done = true;
        CanDisapear = true;

        selfPending = false;
    }
    
}
