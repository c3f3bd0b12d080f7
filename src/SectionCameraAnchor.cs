/*
 * Trigger volume that hands the game camera this anchor's transform, screen constraint rect,
 * smoothing time and breathing flag when the player or companion enters it. A count of tagged
 * colliders inside makes only the first entrant grab the camera. GrabCamera centres the camera at
 * once when it is active, and otherwise waits for its next enable through a one-shot subscription.
 * Once level state has loaded, the current section's start anchor grabs the camera, teleporting or
 * not according to the serialized flag. The start anchor is found by intersecting a vertical
 * segment above the SECTION_START checkpoint.
 */
using System;
using System.Linq;
using UnityEngine;

public class SectionCameraAnchor : MonoBehaviour, LevelController.ILevelEntity
{
    [SerializeField]
    [Tooltip("If true, the camera will teleport from it's last anchor if this camera anchor is the first of a section.\nif false the camera will transition.\nTrue by default.")]
    private bool m_ShouldTeleportFromPreviousSection = true;

    [SerializeField]
    [Tooltip("Rectangle in screen proportion")]
    private Rect m_ScreenConstraintRect = new Rect(0.25f, 0.25f, 0.5f, 0.5f);

    [SerializeField]
    [Tooltip("Approximative time in second for the camera to reach this anchor.")]
    private float m_SmoothDampTime = 0.4f;

    [SerializeField]
    [Tooltip("Transform used as anchor for the camera.")]
    private Transform m_CameraAnchor;

    [SerializeField]
    [Tooltip("[read only] Distance between camera and entities ground plane")]
    [ReadOnly]
    private float m_CameraCurrentDistanceToEntitiesPlane;

    [SerializeField]
    [Tooltip("True if the camera should go to \"breathing mode\". False otherwise.")]
    private bool m_IsCameraBreathing;

    /// <summary>
    /// Number of Player or Companion colliders inside; zero means the volume is empty.
    /// </summary>
    private int m_NumOfTriggerInVolume = 0;

    public Transform CameraAnchor { get { return m_CameraAnchor; } }
    public Rect ScreenConstraintRect { get { return m_ScreenConstraintRect; } }
    public float SmoothDampTime { get { return m_SmoothDampTime; } }
    public bool IsCameraBreathing { get { return m_IsCameraBreathing; } }
    /// <summary>
    /// Play mode uses the singleton; in the editor the scene is searched on each access.
    /// </summary>
    private GameCamera Camera { get { return Application.isPlaying ? GameCamera.Instance : FindObjectOfType<GameCamera>(); } }

    public void GrabCamera(bool isTeleporting = true)
    {
        if (Camera.gameObject.activeInHierarchy)
        {
            Camera.CenterOnAnchor(this, isTeleporting);
        }
        else
        {
            // Declared as null first so the lambda can refer to itself and unsubscribe after its
            // first call.
            System.Action OnCameraEnableEvent = null;
            OnCameraEnableEvent = () =>
            {
                // A deferred grab always teleports, whatever isTeleporting was.
                Camera.CenterOnAnchor(this, true);
                Camera.OnEnableEvent -= OnCameraEnableEvent;
            };
            Camera.OnEnableEvent += OnCameraEnableEvent;
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.tag == "Player" || other.tag == "Companion")
        {
            // Only the first entrant grabs, and never during a level restart. The count still
            // rises, so a second character entering later does not grab again.
            if (m_NumOfTriggerInVolume == 0 && !LevelController.Instance.IsRestarting)
            {
                GrabCamera(false);
            }

            ++m_NumOfTriggerInVolume;
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.tag == "Player" || other.tag == "Companion")
        {
            // Leaving lowers the count, so once both characters have left, the next entry grabs
            // again.
            --m_NumOfTriggerInVolume;
        }
    }

    public static SectionCameraAnchor GetStartCamAnchorOfSection(Section section)
    {
        if (section == null)
        {
            return null;
        }

        SectionCameraAnchor[] sectionCamAnchors = section.GetComponentsInChildren<SectionCameraAnchor>();
        if (sectionCamAnchors.Length == 0)
        {
            return null;
        }
        else if (sectionCamAnchors.Length == 1)
        {
            return sectionCamAnchors[0];
        }

        CheckpointTrigger startSectionCheckpoint = section.GetComponentsInChildren<CheckpointTrigger>().FirstOrDefault(arg => arg.Type == CheckpointTrigger.Sequence.SECTION_START);
        if (startSectionCheckpoint != null)
        {
            var cubeDims = GlobalParameters.CubeDimensions;
            // Zero width and depth with a height of two cubes, centred half a cube above the
            // checkpoint. With a cube height of 1 and a checkpoint at y=0, the segment spans y =
            // -0.5 to 1.5.
            var boundSize = Vector3.Scale(cubeDims, new Vector3(0, 2, 0));
            var boundPos = startSectionCheckpoint.transform.position + Vector3.Scale(cubeDims, new Vector3(0, 0.5f, 0));
            var startSectionBound = new Bounds(boundPos, boundSize);

            foreach (var camAnchor in sectionCamAnchors)
            {
                // The first anchor in hierarchy order whose collider bounds meet the segment wins;
                // this expects a Collider on each anchor.
                if (camAnchor.GetComponent<Collider>().bounds.Intersects(startSectionBound))
                {
                    return camAnchor;
                }
            }
        }

        //Giving up.
        Debug.LogError("Section " + section + " has no camera anchor area overlaping with a start-section checkpoint trigger");
        return null;
    }

    #region ILevelEntity implementation

    public LevelController.StateData SaveStateData(bool isFirstSaveSinceSectionChange)
    {
        // Anchors keep no saved state, so there is nothing to save or restore.
        return null;
    }

    public void LoadStateData(LevelController.StateData stateData, bool isCurrentSection)
    {

    }

    private void OnLevelEntitiesStateDataLoaded(bool isCurrentSection)
    {
        if (!isCurrentSection)
        {
            return;
        }

        Section parentSection = GetComponentInParent<Section>();
        SectionCameraAnchor startCameraAnchor = GetStartCamAnchorOfSection(parentSection);
        // Outside the current section nothing happens. In it, the start anchor grabs the camera,
        // and every anchor does so when no start anchor can be found.
        if (startCameraAnchor == this || startCameraAnchor == null)
        {
            GrabCamera(m_ShouldTeleportFromPreviousSection);
        }
    }

    #endregion
}
