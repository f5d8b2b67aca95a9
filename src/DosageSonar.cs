using UnityEngine;

/// <summary>
/// Description: This is part of the ability script, meant to render the sonar charge meter and the charge progress 
/// </summary>
public class DosageSonar : MonoBehaviour
{
    [HideInInspector]
    public DrawSonar sonarAngle;                                        // DosageMesh Angle
    
    void Start()
    {
        // Needs a DrawSonar on the same object, or the ability's angle accesses throw.
        sonarAngle = GetComponent<DrawSonar>();                         // Get sonar angle component
    }
}
