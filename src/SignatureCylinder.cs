/*
 * Links trail segments into a chain that Signature builds.
 */
using UnityEngine;

public class SignatureCylinder : MonoBehaviour {

    public SignatureCylinder Previous;
    public SignatureCylinder Next;
}
