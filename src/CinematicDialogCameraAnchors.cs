/*
 * Moves the cinematic camera onto a named anchor whenever the HUD speechbox shows text. While
 * enabled in play mode, it subscribes to the speechbox's OnShowText. For each text it finds the
 * tagged anchor root and, when that root has children, the child named after the text. At end of
 * frame it copies that anchor's position and rotation onto the first child camera.
 */
using System.Collections;
using UnityEngine;

[ExecuteInEditMode]
public class CinematicDialogCameraAnchors : MonoBehaviour
{
    private const string CINEMATIC_DIALOG_CAMERA_ANCHORS_TAG = "CinematicDialogCameraAnchors";

    private void OnEnable()
    {
        if (Application.isPlaying)
        {
            HUD.Instance.CinematicSpeechbox.OnShowText += OnSpeechboxShowText;
        }
    }

    private void OnDisable()
    {
        // The HUD may already be gone when this is disabled, so it unsubscribes only if the HUD
        // still exists.
        if (Application.isPlaying && HUD.Instance != null)
        {
            HUD.Instance.CinematicSpeechbox.OnShowText -= OnSpeechboxShowText;
        }
    }

    private void Start()
    {

    }

    private void OnSpeechboxShowText(string arg)
    {
        StartCoroutine(CenterCameraOnAnchor(arg));
    }

    private IEnumerator CenterCameraOnAnchor(string str)
    {
        var anchor = GameObject.FindGameObjectWithTag(CINEMATIC_DIALOG_CAMERA_ANCHORS_TAG);
        // A root with no children is itself the anchor; with children, a name that matches no
        // child leaves the camera where it is.
        if (anchor != null && anchor.transform.childCount > 0)
        {
            var targetAnchor = anchor.transform.Find(str);
            anchor = targetAnchor != null ? targetAnchor.gameObject : null;
        }
        if (anchor != null)
        {
            // The move is applied at the end of the frame, after the rest of that frame has run.
            yield return new WaitForEndOfFrame();
            CenterCameraOnAnchor(anchor.transform);
        }
    }

    private void CenterCameraOnAnchor(Transform anchor)
    {
        var cam = GetComponentInChildren<Camera>().transform;
        cam.position = anchor.transform.position;
        cam.eulerAngles = anchor.transform.eulerAngles;
    }
}
