using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// A path is the direct children of this transform. Each node's sibling index is its position on
/// the path.
/// </summary>
public class PathRoot : MonoBehaviour
{
    // Type of the path, to which kind of game object it is linked.
    public enum PathType
    {
        ACTOR,
        PLATFORM
    }
    [SerializeField]
    [Tooltip("Path type - what kind of object it should be associated to in game (Actor, Platform)")]
    PathType m_Type = PathType.ACTOR;
    public PathType Type { get { return m_Type; } }

    // Home type for an actor or platform, or they can only go once and then stops at next node, or there are going back and forth on the path
    public enum PathWrap
    {
        ONCE,
        LOOP,
        PINGPONG
    }
    [SerializeField]
    [Tooltip("Wrap mode for this path's AI (Default, Loop, Ping-Pong)")]
    PathWrap m_Wrap = PathWrap.PINGPONG;
    public PathWrap Wrap { get { return m_Wrap; } }

    // Node of the path on which the related game object currently is.
    PathNode m_CurrentNode = null;
    public PathNode CurrentNode { get { return m_CurrentNode; } }

    [SerializeField]
    [Tooltip("The node of this path where the path follower should be spawn (if null, or if the node doesn't belongs to this path, we use the first node of the path by default).")]
    PathNode m_StartingNode = null;

    // Moment on which the related game object currently is.
    public enum PathStatus
    {
        // Not started (spawn or initialisation mode for example - we move to the first node of the path).
        NOT_STARTED,
        // The actor / platform is walking somewhere on the path.
        RUNNING,
        // The actor / platform has reached the last node of a path with the ONCE wrap mode.
        FINISHED
    }
    /// <summary>
    /// FINISHED only applies to ONCE paths whose current node is the last child. Other wrap modes
    /// never report it.
    /// </summary>
    public PathStatus Status
    {
        get
        {
            if (m_CurrentNode == null)
            {
                return PathStatus.NOT_STARTED;
            }
            else if (m_Wrap == PathWrap.ONCE && m_CurrentNode.transform.GetSiblingIndex() == this.transform.childCount-1)
            {
                return PathStatus.FINISHED;
            }
            else
            {
                return PathStatus.RUNNING;
            }
        }
    }

    bool m_IsForward = true;
    public bool IsForward { get { return m_IsForward; } }

    /// <summary>
    /// Relinks every node whenever inspector values change, so switching Type between ACTOR and
    /// PLATFORM adds or clears the cube links.
    /// </summary>
    void OnValidate()
    {
        var nodes = this.GetComponentsInChildren<PathNode>();
        foreach (var node in nodes)
        {
            node.RecomputeLink();
        }
    }

    public void ResetPath()
    {
        m_IsForward = true;
        m_CurrentNode = null;
    }

    /// <summary>
    /// The starting node is used only if it is a direct child. Otherwise child 0 is used. With no
    /// children, the current node stays null.
    /// </summary>
    void Init()
    {
        if (this.transform.childCount > 0)
        {
            // set the start position of the path thanks to the field if it was filled
            if (m_StartingNode != null)
            {
                for (int nodeIndex = 0; nodeIndex < this.transform.childCount; ++nodeIndex)
                {
                    if (this.transform.GetChild(nodeIndex) == m_StartingNode.transform)
                    {
                        m_CurrentNode = m_StartingNode;
                        break;
                    }
                }
            }

            // if no starting node defined or not child of this path, we use the first node of the path as default
            if (CurrentNode == null)
            {
                m_CurrentNode = this.transform.GetChild(0).GetComponent<PathNode>();
            }
        }
    }

    public void InitCurrentNode()
    {
        // If the path has no current node yet, we set it to the starting node (or the first node of the path).
        if (CurrentNode == null)
        {
            Init();
        }
    }

    public bool IsOnPath(NavigationCube cube)
    {
        var nodes = this.GetComponentsInChildren<PathNode>();
        foreach (var node in nodes)
        {
            if (node.LinkedFace.Cube == cube) return true;
        }
        return false;
    }

    public void ReverseDirection()
    {
        m_IsForward = !m_IsForward;
    }

    /// <summary>
    /// The first call only places the follower on the starting node and returns that node without
    /// advancing. At the end of a ONCE path it returns null and the current node stays unchanged.
    /// </summary>
    public PathNode MoveToNextNode()
    {
        if (CurrentNode == null)
        {
            // initialize path (set the starting node)
            Init();
            return CurrentNode;
        }

        var nextNode = GetNodeAfter(m_CurrentNode, ref m_IsForward);
        if (nextNode == null)
            return null;

        m_CurrentNode = nextNode;
        return m_CurrentNode;
    }

    /// <summary>
    /// Works on a copy of the direction, so peeking never turns the stored direction around.
    /// </summary>
    public PathNode GetNextNode()
    {
        bool isForward = m_IsForward;
        return GetNodeAfter(CurrentNode, ref isForward);
    }


    public PathNode GetNextNextNode()
    {
        bool isForward = m_IsForward;
        // The direction is carried into the second step, so a ping-pong turn is applied to it. For
        // example, with 3 nodes, going forward from index 1: next is 2, then 1.
        PathNode nextNode = GetNodeAfter(CurrentNode, ref isForward);
        if (nextNode == null) return null;

        return GetNodeAfter(nextNode, ref isForward);
    }

    /// <summary>
    /// Can flip isForward for PINGPONG. Returns null when a ONCE path leaves its range, or when a
    /// one-node PINGPONG path turns.
    /// </summary>
    public PathNode GetNodeAfter(PathNode pathNode, ref bool isForward)
    {
        if (pathNode == null)
            return null;

        int nextIndex = pathNode.transform.GetSiblingIndex() + (isForward ? 1 : -1);
        if (nextIndex < 0 || nextIndex >= this.transform.childCount)
        {
            switch (m_Wrap)
            {
                case PathWrap.LOOP:
                    // With 4 nodes, going forward from 3 gives 0, and going backward from 0 gives
                    // 3.
                    nextIndex = (isForward ? 0 : this.transform.childCount - 1);
                    break;
                case PathWrap.PINGPONG:
                    isForward = !isForward;
                    // With 4 nodes, going forward at index 3 turns to backward and returns index
                    // 2.
                    nextIndex = pathNode.transform.GetSiblingIndex() + (isForward ? 1 : -1);
                    break;
            }
        }

        if (nextIndex >= 0 && nextIndex < this.transform.childCount)
        {
            return this.transform.GetChild(nextIndex).GetComponent<PathNode>();
        }
        else
        {
            return null;
        }
    }
}
