using UnityEngine;

/// <summary>
/// Description: Draws the sonar charge area and its progression
/// </summary>
public class DrawSonar : MonoBehaviour
{
    /// <summary>
    /// Outer radius of the charge ring in world units.
    /// </summary>
    [SerializeField]
    float viewRadius;           // Dosage Mesh Radius
    float viewAngle;  // Dosage Mesh Angle
    /// <summary>
    /// Rays per degree of arc; fractions are rounded up when sizing arrays.
    /// </summary>
    public float meshResolution;    // Resolution of Sonar circle mesh

    // Renderer components
    Mesh viewMesh;
    Material material;

    // Dosage mesh values
    Vector3[] viewPoints;
    Vector3[] vertices;
    int[] triangles;

    [SerializeField]
    float circleThickness = 0.1f;    // Circle Thickness

    #region Property
    public float ViewRadius
    {
        get
        {
            return viewRadius;
        }

        set
        {
            viewRadius = value;
        }
    }

    public float ViewAngle
    {
        get
        {
            return viewAngle;
        }

        set
        {
            viewAngle = value;
        }
    }
    #endregion

    void Start()
    {
        // Initialize
        viewMesh = new Mesh();
        viewMesh.name = "View Mesh";

        // Get mesh components
        MeshFilter viewMeshFilter = GetComponent<MeshFilter>();
        viewMeshFilter.mesh = viewMesh;
        material = GetComponent<MeshRenderer>().material;

        // Rounds meshResolution up, so arrays hold enough slots for the 363 degree maximum.
        int res = ((int)meshResolution < meshResolution) ? (int)meshResolution + 1 : (int)meshResolution;

        // 360 plus 3 extra degrees lets the ring overlap itself and close without a gap.
        viewPoints = new Vector3[(360 + 3) * res]; // Set viewPoint Array to none
        for (int i = 0; i < viewPoints.Length; i++)
        {

            viewPoints[i] = Vector3.zero;
        }

        vertices = new Vector3[(360 + 3) * res]; // Set vertices viewpoint Vector3 Array to none
        for (int i = 0; i < vertices.Length; i++)
        {

            vertices[i] = Vector3.zero;
        }

        // Three indices per vertex is more than needed, so all triangles fit.
        triangles = new int[vertices.Length * 3];       // Set triangles int Array to none
        for (int i = 0; i < triangles.Length; i++)
        {

            triangles[i] = 0;
        }

    }

    // Drawing function
    void LateUpdate()
    {
        // Runs in LateUpdate so it draws after Update has changed the angle this frame.
        Draw();     // Draw ability size
    }

    // Gets the directional vector of any object
    public Vector3 DirFromAngle(float angle, bool angleIsGlobal)
    {
        if (!angleIsGlobal)
        {
            // Add on the angle with the y of the current transform rotation
            angle += transform.eulerAngles.y;
        }
        // 0 degrees points along +Z and 90 along +X, matching Unity's Y rotation.
        return new Vector3(Mathf.Sin(angle * Mathf.Deg2Rad), 0, Mathf.Cos(angle * Mathf.Deg2Rad));
    }

    // Drawing function
    public void Draw()
    {
        // Closing circle
        if (viewAngle >= 360)
        {
            // A full circle is drawn as 363 degrees so the first and last rays overlap.
            viewAngle = 363;
        }

        // Shape mesh based on variable resolution, the higher the resolution variable the higher the quality of the mesh appearence
        int rayCount = Mathf.RoundToInt(viewAngle * meshResolution);    // Adjust Mesh according to actual resolution
        float rayAngleSize = viewAngle / rayCount;                  // Angle between two rays
        int vertexCount = 0;

        float angle = 0;                                            // Initial renderize(drawing) angle
        Vector3 currentOrientation = transform.eulerAngles;
        Vector3 currentPoint = Vector3.zero;

        for (int i = 0; i < rayCount; i++)
        {
            angle = currentOrientation.y - viewAngle / 2 + rayAngleSize * i;
            Vector3 direction = DirFromAngle(angle, true);          //by default the 2nd param is true
            // Odd rays stop short by circleThickness, so alternating points zig-zag between the
            // inner and outer edge.
            if (i % 2 != 0)
            {

                currentPoint = transform.position + direction * (viewRadius - circleThickness);

            }
            else
            {
                currentPoint = transform.position + direction * viewRadius;
            }
            viewPoints[vertexCount++] = currentPoint;      //IMPORTANT : Move on and process next View Point by incrementing the vertexCount
        }

        // Draw triangles ( two are needed to make one point, a pair of points is needed to make a cone around the player)
        int vertexTotal = rayCount;
        for (int i = 0; i < vertexTotal; i++)
        {
            // Mesh vertices are local, so world points are converted back into this transform's
            // space.
            vertices[i] = transform.InverseTransformPoint(viewPoints[i]);

            if (i < vertexTotal - 2)
            {
                triangles[(i * 3) + 0] = i;
                // Even and odd triangles swap their last two indices to keep the strip wound one
                // way.
                triangles[(i * 3) + 1] = i + 1 + (i % 2 == 0 ? 1 : 0);
                triangles[(i * 3) + 2] = i + 2 - (i % 2 == 0 ? 1 : 0);
            }
        }

        // Render data using one of many Unity mesh properties
        viewMesh.Clear();
        // Zeroes leftover indices from a larger earlier arc so they form degenerate triangles.
        for (int i = Mathf.Max(vertexTotal - 2, 0) * 3; i < triangles.Length; i++)        // Iterate through rest of indexes
        {
            triangles[i] = 0;                                           // Set triangle index to 0
        }

        material.SetFloat("_Angle", viewAngle);     // Set sonar size
        viewMesh.vertices = vertices;               // Update vertices
        viewMesh.triangles = triangles;             // Update triangles
        viewMesh.RecalculateNormals();              // Update mesh normals
    }
}
