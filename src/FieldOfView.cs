/*
 * Builds a flat fan mesh of what this object can see, and rebuilds it each LateUpdate while
 * drawFOV is set. DrawFieldOfView casts evenly spaced rays across viewAngle around the object's
 * yaw, and can raycast them against the scene. Where two neighbouring rays disagree on hitting, or
 * both hit but differ by more than edgeDstThreshold, FindEdge bisects between them to add points
 * near the edge. The world points become local vertices fanned from the origin into triangles.
 * Start must run first, because it creates the mesh and the fixed-size buffers that every draw
 * reuses.
 */
using UnityEngine;

public class FieldOfView : MonoBehaviour
{
    [SerializeField]
    private bool drawFOV = false;
    /// <summary>
    /// This is passed to DrawFieldOfView as searchForHit. When it is false, rays ignore geometry
    /// and always reach the full radius.
    /// </summary>
    [SerializeField]
    private bool collides = false;
    [SerializeField]
    private float viewRadius = 0;
    [SerializeField]
    [Range(0, 360)]
    private float viewAngle = 0;
    /// <summary>
    /// Rays per degree. It is multiplied by viewAngle and rounded to get the step count.
    /// </summary>
    public float meshResolution;
    /// <summary>
    /// Number of bisection steps FindEdge takes between two rays that disagree; each step halves
    /// the angle gap.
    /// </summary>
    public int edgeResolveIterations;
    /// <summary>
    /// Distance difference, in world units, above which two hitting rays are treated as hitting
    /// different surfaces.
    /// </summary>
    public float edgeDstThreshold;
    
    private Mesh viewMesh;
    /// <summary>
    /// These buffers are allocated once in Start and overwritten by each draw, so their lengths cap
    /// how many points one draw can hold.
    /// </summary>
    private Vector3[] viewPoints;
    private Vector3[] vertices;
    private int[] triangles;

    public float ViewRadius
    {
        get { return viewRadius; }
        set { viewRadius = value; }
    }
    public float ViewAngle
    {
        get { return viewAngle; }
        set { viewAngle = value; }
    }

    void Start()
    {
        // The new mesh is handed to the MeshFilter on this same object, so that component must be
        // present.
        viewMesh = new Mesh();
        viewMesh.name = "View Mesh";
        MeshFilter viewMeshFilter = GetComponent<MeshFilter>();
        viewMeshFilter.mesh = viewMesh;

        // Rounds meshResolution up, e.g. 1.3 becomes 2, so the arrays are sized for two rays a degree.
        int res = ((int)meshResolution < meshResolution) ? (int)meshResolution + 1 : (int)meshResolution; // If res is not an int, add one to div again de resolution.
        
        // Sized for 360 degrees times the rounded resolution: one ray point per step plus the last
        // ray, and up to two edge points between each pair of rays.
        viewPoints = new Vector3[360 * res * 3 + 1];
        for (int i = 0; i < viewPoints.Length; i++)
        {
            viewPoints[i] = Vector3.zero;
        }

        // The origin comes first, then every view point.
        vertices = new Vector3[viewPoints.Length + 1];
        for (int i = 0; i < vertices.Length; i++)
        {
            vertices[i] = Vector3.zero;
        }

        // The buffer holds three indices per vertex, more than the fan uses (one fewer triangle
        // than view points), so each draw zeroes the unused tail.
        triangles = new int[vertices.Length * 3];
        for (int i = 0; i < triangles.Length; i++)
        {
            triangles[i] = 0;
        }
    }

    /// <summary>
    /// Drawing in LateUpdate uses the rotation that this frame's Update calls leave behind.
    /// </summary>
    private void LateUpdate()
    {
        if (drawFOV)
            DrawFieldOfView(collides);
    }

    /// <summary>
    /// Turns a yaw in degrees into a unit vector on the XZ plane, with 0 along +Z and 90 giving (1,
    /// 0, 0). A local angle is first offset by this object's yaw.
    /// </summary>
    public Vector3 DirFromAngle(float angle, bool angleIsGlobal)
    {
        if (!angleIsGlobal)
        {
            angle += transform.eulerAngles.y;
        }
        return new Vector3(Mathf.Sin(angle * Mathf.Deg2Rad), 0, Mathf.Cos(angle * Mathf.Deg2Rad));
    }

    public void DrawFieldOfView(bool searchForHit = true)
    {
        // With viewAngle 90 and meshResolution 0.5 there are 45 steps of 2 degrees, which gives 46
        // rays from yaw-45 to yaw+45.
        int stepCount = Mathf.RoundToInt(viewAngle * meshResolution);
        float stepAngleSize = viewAngle / stepCount;
        // This starts empty and is only read from the second ray onward.
        ViewCastInfo oldViewCast = new ViewCastInfo();
        int viewPointsCount = 0;
        Vector3 globAngle = transform.eulerAngles;
        // We draw rays clockwise, step by step.
        for (int i = 0; i <= stepCount; i++)
        {
            float angle = globAngle.y - viewAngle / 2 + stepAngleSize * i;
            ViewCastInfo newViewCast = ViewCast(angle, searchForHit);

            if (i > 0)
            {
                // A change from hit to miss, or two hits far apart in distance, marks an edge
                // between this ray and the previous one.
                bool edgeDistThresholdHasExceed = Mathf.Abs(oldViewCast.dst - newViewCast.dst) > edgeDstThreshold;
                if (oldViewCast.hit != newViewCast.hit || (oldViewCast.hit && newViewCast.hit && edgeDistThresholdHasExceed))
                {
                    EdgeInfo edge = FindEdge(oldViewCast, newViewCast, searchForHit);
                    // FindEdge leaves a side at zero when bisection never moved it, so a zero
                    // point is skipped.
                    if (edge.pointA != Vector3.zero)
                    {
                        viewPoints[viewPointsCount] = edge.pointA;
                        viewPointsCount++;
                    }
                    if (edge.pointB != Vector3.zero)
                    {
                        viewPoints[viewPointsCount] = edge.pointB;
                        viewPointsCount++;
                    }
                }
            }
            
            viewPoints[viewPointsCount] = newViewCast.point;
            viewPointsCount++;
            oldViewCast = newViewCast;
        }

        // One extra vertex is added for the origin at index 0.
        int vertexCount = viewPointsCount + 1;
        vertices[0] = Vector3.zero; // Position of the security cam
        for (int i = 0; i < vertexCount - 1; i++)
        {
            // Points are stored in world space and converted to local space, because the mesh is
            // drawn under this transform.
            vertices[i + 1] = transform.InverseTransformPoint(viewPoints[i]);

            // Triangle i joins the origin with vertices i+1 and i+2. Three points give the
            // triangles (0,1,2) and (0,2,3).
            if (i < vertexCount - 2)
            {
                triangles[i * 3] = 0;
                triangles[i * 3 + 1] = i + 1;
                triangles[i * 3 + 2] = i + 2;
            }
        }

        viewMesh.Clear();
        // This starts at the count of indices written this draw. Zeroing from there turns
        // triangles left over from a longer earlier draw into degenerate ones that show nothing.
        for (int i = (vertexCount - 2) * 3; i < triangles.Length; i++)
        {
            triangles[i] = 0;
        }
        // The whole buffers are assigned. Vertices past vertexCount keep old values, but after the
        // zeroing above no triangle refers to them.
        viewMesh.vertices = vertices;
        viewMesh.triangles = triangles;
        viewMesh.RecalculateNormals();
    }

    /// <summary>
    /// Returns the hit point and distance when a physics ray within viewRadius hits something.
    /// Otherwise it returns the point at full radius, marked as a miss.
    /// </summary>
    ViewCastInfo ViewCast(float globalAngle, bool searchForHit)
    {
        // The mask covers every layer except SignatureTemp and Window, so rays pass through those
        // two.
        LayerMask collideWith = ~( (1 << LayerMask.NameToLayer("SignatureTemp")) | (1 << LayerMask.NameToLayer("Window")) );

        Vector3 dir = DirFromAngle(globalAngle, true);
        if (searchForHit)
        {
            RaycastHit hit;

            if (Physics.Raycast(transform.position, dir, out hit, viewRadius, collideWith))
                return new ViewCastInfo(true, hit.point, hit.distance, globalAngle);
            else
                return new ViewCastInfo(false, transform.position + dir * viewRadius, viewRadius, globalAngle);
        }
        else
            return new ViewCastInfo(false, transform.position + dir * viewRadius, viewRadius, globalAngle);
    }

    /// <summary>
    /// Runs edgeResolveIterations bisections between two rays. A midpoint that matches the min ray
    /// (same hit state, distance within the threshold) moves the min side; any other midpoint moves
    /// the max side. Between 10 and 14 degrees, the first try is 12, then 11 or 13. A side that
    /// never moved stays zero.
    /// </summary>
    EdgeInfo FindEdge(ViewCastInfo minViewCast, ViewCastInfo maxViewCast, bool searchForHit)
    {
        float minAngle = minViewCast.angle;
        float maxAngle = maxViewCast.angle;
        Vector3 minPoint = Vector3.zero;
        Vector3 maxPoint = Vector3.zero;

        // Find imperfects edges corners
        for (int i = 0; i < edgeResolveIterations; i++)
        {
            float angle = (minAngle + maxAngle) / 2;
            ViewCastInfo newViewCast = ViewCast(angle, searchForHit);

            bool edgeDistThresholdHasExceed = Mathf.Abs(minViewCast.dst - newViewCast.dst) > edgeDstThreshold;
            if (newViewCast.hit == minViewCast.hit && !edgeDistThresholdHasExceed)
            {
                minAngle = angle;
                minPoint = newViewCast.point;
            }
            else
            {
                maxAngle = angle;
                maxPoint = newViewCast.point;
            }
        }
        return new EdgeInfo(minPoint, maxPoint);
    }

    /// <summary>
    /// The result of one ray: whether it hit, its world end point, the distance to that point and
    /// the global yaw it was cast at.
    /// </summary>
    public struct ViewCastInfo
    {
        public bool hit;
        public Vector3 point;
        public float dst;
        public float angle;

        public ViewCastInfo(bool _hit, Vector3 _point, float _dst, float _angle)
        {
            hit = _hit;
            point = _point;
            dst = _dst;
            angle = _angle;
        }
    }

    /// <summary>
    /// Take coordinate of two points.
    /// </summary>
    public struct EdgeInfo
    {
        /// <summary>
        /// pointA lies on the min-angle side of the edge and pointB on the max-angle side; either
        /// is zero when unset.
        /// </summary>
        public Vector3 pointA;
        public Vector3 pointB;

        public EdgeInfo(Vector3 _pointA, Vector3 _pointB)
        {
            pointA = _pointA;
            pointB = _pointB;
        }
    }
}
