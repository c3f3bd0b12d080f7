using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Buffers what the operation detector produces each frame, either one operation or a whole path,
/// until gameplay takes it with GetOperation.
/// </summary>
public class OperationContinuousDetector : MonoBehaviour, LevelController.ILevelEntity {
    #region Members

    protected OperationDetector m_OpDetector;   // Operation detector currently used
    protected OperationDetector.Operation m_OperationCache; // Operations caching when inputs are feeding faster than the gameplay is cleaning them
    protected List<OperationDetector.Operation> m_CurrentPath; // The current path being followed by the player

    #endregion Members

    #region PathBased_Mobile_Nav

    [Tooltip("Path Sign Prefab"), Header("Path Swiping Parameters")]
    [SerializeField]
    protected GameObject m_PathSign;                // Sign indicating the path
    [Tooltip("Position Offset from a tile to its path sign")]
    [SerializeField]
    protected Vector3 m_PathSignOffset = new Vector3(0, 1.5f, 0);

    [Tooltip("How Long To Enter Path Swiping Mode")]
    [SerializeField]
    protected float m_PathSwipingEnterThreshold = 0.5f; // Hold time for triggering path swiping. May need telemetry

    #endregion PathBased_Mobile_Nav

    #region Public Interface
    /// <summary>
    /// Enter path swiping mode threshold
    /// </summary>
    public float PathThresholdTime { get { return m_PathSwipingEnterThreshold; } }
    /// <summary>
    /// Position Offset of the path sign from the tile it is pointing to.
    /// </summary>
    public Vector3 PathSignOffset { get { return m_PathSignOffset; } }
    /// <summary>
    /// The sign prefab associated with this continuous detector
    /// </summary>
    public GameObject PathSign { get { return m_PathSign; } }

    public void Init(PlayerController player, CompanionEntity companion) {
        // initialize the currently used operation detector
        m_OpDetector = OperationDetector.CreateOperationDetector(player, companion, this);
    }

    /// <summary>
    /// Drops both the pending single operation and the path, for instance when a saved state is
    /// loaded.
    /// </summary>
    public void ClearChachedOperation() {
        m_CurrentPath = null;
        m_OperationCache = null;
    }

    /// <summary>
    /// Returns the operation being performed, while removing it from the current path.
    /// </summary>
    /// <returns></returns>
    public OperationDetector.Operation GetOperation() {
        // clean the current path and return the first operation
        if (m_CurrentPath != null) {
            OperationDetector.Operation current = m_CurrentPath[0];
            if (!m_OpDetector.IsOperationValid(current)) {
                m_CurrentPath = null;
                return null;
            }

            m_CurrentPath.RemoveAt(0);
            if (m_CurrentPath.Count == 0) {
                m_CurrentPath = null;
            }
            return current;
        }
        if (m_OperationCache != null) {
            OperationDetector.Operation cached = m_OperationCache;
            m_OperationCache = null;
            return cached;
        }
        return null;
    }

    /// <summary>
    /// Returns the next operation to perform, while leaving it untouched in the operations queue
    /// </summary>
    /// <returns></returns>
    public OperationDetector.Operation PreviewCachedOperation() {
        if (m_CurrentPath != null) {
            return m_CurrentPath[0];
        }
        if (m_OperationCache != null) {
            return m_OperationCache;
        }
        return null;
    }

    #endregion Public Interface

    #region MonoBehaviour
    /// <summary>
    /// The newest input wins: a single operation replaces any path, and a path found in the same
    /// frame replaces that operation.
    /// </summary>
    private void Update() {
        OperationDetector.Operation.DestroyDroppedPathSigns();
        if (!InputManager.Instance.IsGameplayInputEnabled) {
            return;
        }
        // check if a new operation or path is to be added to the queue
        OperationDetector.Operation newOp = m_OpDetector.GetOperation();
        if (newOp != null) {
            m_OperationCache = newOp;
            m_CurrentPath = null;
        }
        List<OperationDetector.Operation> newPath = m_OpDetector.GetPath();
        if (newPath != null) {
            m_CurrentPath = newPath;
            m_OperationCache = null;
        }
    }
    #endregion MonoBehaviour

    #region ILevelEntity
    /// <summary>
    /// Nothing is saved; on load the queue is simply emptied, so no input from before the load is
    /// replayed.
    /// </summary>
    public LevelController.StateData SaveStateData(bool isFirstSaveSinceSectionChange) {
        return null;
    }

    public void LoadStateData(LevelController.StateData stateData, bool isCurrentSection) {
        ClearChachedOperation();
    }
    #endregion ILevelEntity
}
