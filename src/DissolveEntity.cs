/*
 * Drives a shader dissolve on every SkinnedMeshRenderer under this object by animating the
 * "_DissolveStep" float and toggling the "DISSOLVE" keyword. DissolveTo sets a start and a target,
 * and Update then moves the step toward the target at m_DissolveSpeed per second, pushing it to
 * the materials each frame. On arrival Update can switch the keyword off again, and a level load
 * resets the step to zero.
 */
using UnityEngine;

public class DissolveEntity : MonoBehaviour, LevelController.ILevelEntity
{
	protected bool m_IsDissolving;
    protected float m_CurrentDissolveStep;
    protected float m_DissolveTargetStep;

    [Tooltip("The speed in disolve percentage per second, for the disolve process " +
        "(i.e. a speed of 1 means the whole process finish in 1 second. Speed of 2 means it will finish in half a second).")]
    [SerializeField]
    protected float m_DissolveSpeed = 1f;
	protected bool m_ShouldDisableDissolveLater = true;

    public bool IsDissolving
    {
        get { return m_IsDissolving; }
    }

    public float CurrentDissolveStep
    {
        get { return m_CurrentDissolveStep; }
        set
        {
            // Setting the step writes it to the materials at once, while Update only writes it
            // during a running dissolve.
            m_CurrentDissolveStep = value;
			foreach (SkinnedMeshRenderer renderer in GetComponentsInChildren<SkinnedMeshRenderer>())
			{
			    renderer.material.SetFloat("_DissolveStep", m_CurrentDissolveStep);
			}
        }
    }

    public Texture2D DissolveTargetTex
    {
        set
        {
            foreach (SkinnedMeshRenderer renderer in GetComponentsInChildren<SkinnedMeshRenderer>())
            {
                renderer.material.SetTexture("_TargetTex", value);
            }
        }
    }

    #region Unity API

    void Awake()
    {
        // Starts with the keyword off, so materials render normally until a dissolve is requested.
        ToggleDissolve(false);
    }

	void Update () 
	{
        if (!m_IsDissolving) {
            return;
        }

        var dissolveDirection = m_DissolveTargetStep - m_CurrentDissolveStep;
        m_CurrentDissolveStep += m_DissolveSpeed * Time.deltaTime * Mathf.Sign(dissolveDirection);

        // A change of sign in the remaining distance means this frame overshot the target.
        // Example: step 0.9, target 1, speed 1 and deltaTime 0.2 move the step to 1.1. The
        // remaining -0.1 differs in sign from 0.1, so the step snaps to 1 and the dissolve ends.
        if (Mathf.Sign(m_DissolveTargetStep - m_CurrentDissolveStep) != Mathf.Sign(dissolveDirection))
        {
            m_CurrentDissolveStep = m_DissolveTargetStep;
            m_IsDissolving = false;

            if (m_ShouldDisableDissolveLater)
            {
                ToggleDissolve(false);
            }
        }

        foreach (SkinnedMeshRenderer renderer in GetComponentsInChildren<SkinnedMeshRenderer>())
        {
            renderer.material.SetFloat("_DissolveStep", m_CurrentDissolveStep);
        }
	}

    #endregion

    public void DissolveTo(float from, float to, bool shouldDisableDissolveLater = true)
    {
        m_IsDissolving = true;
        // A from outside 0..1, such as -1, keeps the current step so the dissolve continues from
        // where it is.
        if (from >= 0 && from <= 1) {
            m_CurrentDissolveStep = from;
        }
        m_DissolveTargetStep = to;

        ToggleDissolve(true);
        m_ShouldDisableDissolveLater = shouldDisableDissolveLater;
    }

	public void ToggleDissolve(bool flag) 
	{
		foreach (SkinnedMeshRenderer renderer in GetComponentsInChildren<SkinnedMeshRenderer>())
		{
		    if (flag)
		    {
		        renderer.material.EnableKeyword("DISSOLVE");
		    }
		    else
		    {
		        renderer.material.DisableKeyword("DISSOLVE");
		    }
		}
	}

    #region ILevelEntity Implementations

    public LevelController.StateData SaveStateData(bool isFirstSaveSinceSectionChange)
    {
        // We do not have any data to save in dissolve entity
        return null;
    }

    /// <summary>
    /// The saved data is ignored: any load stops the dissolve at step zero and leaves the keyword
    /// as it is.
    /// </summary>
    public void LoadStateData(LevelController.StateData stateData, bool isCurrentSection)
    {
        m_IsDissolving = false;
        m_CurrentDissolveStep = 0f;
        m_DissolveTargetStep = 0f;
        m_ShouldDisableDissolveLater = true;
        foreach (SkinnedMeshRenderer renderer in GetComponentsInChildren<SkinnedMeshRenderer>())
        {
            renderer.material.SetFloat("_DissolveStep", 0);
        }
    }

    #endregion
}
