using System.Collections;
using UnityEngine;
/// <summary>
/// Description : Manage the movements, material change and sound of the pressure plate.
/// </summary>
public class PressurePlate : OpeningItem
{

    // Inspector variables
    Material defaultMaterial;
    [SerializeField]
    Material activatedMaterial;
    [SerializeField]
    GameObject lineConnect;
    [SerializeField]
    float discoverSpeed;

    // Renderers
    Renderer lineConnectRenderer;
    Renderer buttonRenderer;

    Vector3 startPos = Vector3.zero;

    void Start()
    {

        if (lineConnect)
        {
            lineConnectRenderer = lineConnect.GetComponent<Renderer>();
        }

        buttonRenderer = GetComponent<Renderer>();

        // Save start position for the transition
        startPos = transform.position;

        defaultMaterial = buttonRenderer.material;

    }

    void OnTriggerEnter(Collider col)
    {
        // Only fires while off, and nothing here turns the plate off, so it latches on.
        if (col.gameObject.tag == "Player" && !IsOn)
        {

            // Play button sound
            AudioService.Instance.PlayClip("plaque_de_pression", false);

            //change la couleur du button quand je monte dessus
            buttonRenderer.material = activatedMaterial;

            // Lowers the plate by 0.1 units to show it is pressed; it is never raised again.
            transform.position += new Vector3(0, -0.1f, 0);

            if (lineConnectRenderer)
            {
                StartCoroutine(SmoothSetFloat());
            }

            // Setting boolean to true to activate the door opening/closing
            IsOn = true;
        }
    }

    // Do pressure plate line connect animation
    IEnumerator SmoothSetFloat()
    {
        float amount = 0;
        // The loop ends before writing 1, so _Amount reaches just under 1.
        while (amount < 1)
        {
            lineConnectRenderer.material.SetFloat("_Amount", amount);
            // Reaches 1 in about 1/discoverSpeed seconds; a discoverSpeed of 0 never finishes.
            amount += Time.deltaTime * discoverSpeed;
            yield return null;
        }
    }
}
