/*
 * Links each path node to one face of a navigation cube so that path logic elsewhere can map nodes
 * onto cubes. The link is recomputed in the editor whenever the node's transform moves while
 * gizmos are drawn, and also when the parent path validates. Only nodes under a PathRoot of type
 * ACTOR get a real face; all other nodes get a default Face.
 */
using UnityEngine;
using System.Linq;
using UnityEngine.UI;

[ExecuteInEditMode]
public class PathNode : MonoBehaviour 
{
    [SerializeField]
    [Tooltip("Override the linked cube for this node (instead of closest cube)")]
    NavigationCube m_OverrideCube;

    [SerializeField]
    [Tooltip("Override the linked cube face to that specified face (instead of closest face of that node)")]
    NavigationCube.Direction m_OverrideCubeFace = NavigationCube.Direction.UP;

	[SerializeField]
	[HideInInspector]
	NavigationCube.Face m_LinkedFace;
	public NavigationCube.Face LinkedFace { get { return m_LinkedFace; } }

	public void RecomputeLink()
	{
        bool isActorPath = false;
        // A node counts as part of an actor path only when its direct parent carries a PathRoot
        // whose type is ACTOR.
        if (this.transform.parent != null)
        {
            PathRoot root = this.transform.parent.GetComponent<PathRoot>();
            isActorPath = root != null && root.Type == PathRoot.PathType.ACTOR;
        }

        if (isActorPath)
        {
            // A manually set cube wins outright, and it uses the chosen override face without any
            // distance search.
            if (m_OverrideCube != null)
            {
                m_LinkedFace = new NavigationCube.Face(m_OverrideCube, m_OverrideCubeFace);
                return;
            }

            float bestDist = float.MaxValue;
            // Disabled cubes are skipped. The strict comparison keeps the earlier cube when two
            // cubes are at equal distance.
            foreach (NavigationCube cube in FindObjectsOfType<NavigationCube>())
            {
                if (!cube.enabled) continue;

                Vector3 directionVec = cube.transform.position - this.transform.position;
                // Sorting by ascending dot product picks the face whose direction is most opposite
                // to the node-to-cube vector, which is the face turned toward the node. For a node
                // straight above a cube, that is the face pointing up.
                if (bestDist > directionVec.magnitude)
                {
                    // Retrieve which face of the cube is aligned with the node position
                    NavigationCube.Direction face = NavigationCube.FACE_DIRECTIONS.OrderBy(arg => Vector3.Dot(arg.Value.normalized, directionVec.normalized)).First().Key;

                    // Make a new link
                    m_LinkedFace = new NavigationCube.Face(cube, face);

                    bestDist = (cube.transform.position - this.transform.position).magnitude;
                }
            }
        }
        else
        {
            // Non-actor paths store an empty face, so PathRoot.IsOnPath compares cubes against
            // that face's Cube.
            m_LinkedFace = new NavigationCube.Face();
        }
	}

	void OnDrawGizmos()
	{
		// The flag is cleared first so that one move triggers a single recompute, not one on every
		// gizmo redraw.
		if (this.transform.hasChanged)
		{
			this.transform.hasChanged = false;
			RecomputeLink();
		}
	}
}
