/*
 * Makes a bridge of collapsable tiles that becomes reachable when its seed useable succeeds. Its
 * BurnableEntity children are enabled only while it is reachable. Fire on any child lights every
 * other child, and a consumed child makes the bridge unreachable and collapses that child's tile.
 * Activation plays a Growing or Inactive animation for each active tile, and the end of a collapse
 * marks the animation finished and, for reusable seeds, locks the useable. Loading restores the
 * seed graphic and idle FX.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(UsableEntity))]
[RequireComponent(typeof(CollapsableEntity))]
public class VinesBridge : ActivableNavigationFaces
{
    [SerializeField]
    [Tooltip("The sound when the bridge is growing.")]
    private AudioSource m_GrowingSound;

    [Tooltip("The Seed GameObject. Useseless if DestroySeedAfterUse is set to false.")]
    [SerializeField]
    private GameObject m_SeedGFX;
    [Tooltip("True if the Seed can be watered only once.")]
    [SerializeField]
    private bool m_DestroySeedAfterUse = true;

    [SerializeField]
    [Tooltip("The FX that will be played when idle.")]
    private ParticleSystem m_OnIdleFX;

    [SerializeField]
    private Animator m_AnimatorController;

    private BurnableEntity[] m_BurnableEntities;
    private CollapsableTile[] m_CollapsableTiles;

    private bool m_HasFinishedCollapsingAnim;

    private void Awake()
    {
        m_BurnableEntities = GetComponentsInChildren<BurnableEntity>(true);
        m_CollapsableTiles = GetComponentsInChildren<CollapsableTile>(true);

        // BurnableEntities should not allow fire if the vines bridge is not reachable
        foreach (BurnableEntity burnable in m_BurnableEntities)
        {
            var useables = burnable.GetComponents<UsableEntity>();
            foreach (var burnableUseable in useables)
                burnableUseable.RegisterExtraCondition(()=>{ return IsReachable; });
        }

        // Disable the reachability update of the collapsable tiles because we must stay not reachable unless the seed is watered
        foreach(var tile in m_CollapsableTiles)
        {
            // The tiles must not restore reachability on restart, because only watering the seed
            // makes the bridge reachable.
            tile.DisableReachabilityUpdateWhenRestart();
            tile.RegisterOnPlayCollapsingAnimCallback(OnOneOfMyTilePlayCollapsingAnim);
        }

        UsableEntity useable = GetComponent<UsableEntity>();
        if (useable != null)
            useable.RegisterExtraCondition(()=>{ return !IsReachable; });
    }

    private void OnOneOfMyTilePlayCollapsingAnim()
    {
        m_HasFinishedCollapsingAnim = false;
        m_AnimatorController.Play("Collapsing");
    }
    
    public override bool IsReachable {
        get { return base.IsReachable; }
        set
        {
            base.IsReachable = value;

            // Disabled burnables are skipped by neighbours' ExpandFire through its enabled filter,
            // so fire cannot reach a lowered bridge.
            foreach (BurnableEntity burnable in m_BurnableEntities)
                burnable.enabled = value;
        }
    }

    private void BurnableEntityStateChanged(BurnableEntity burnable)
    {
        if (burnable.StateValue == BurnableEntity.State.BURNING)
        {
            foreach (BurnableEntity otherBurnable in m_BurnableEntities)
            {
                if (otherBurnable == burnable)
                    continue ;

                // Each LightFire sends this message again, but the siblings are already burning by
                // then, so the spread stops after one pass.
                if (otherBurnable.StateValue == BurnableEntity.State.NOT_BURNING)
                    otherBurnable.LightFire();
            }
        }
        else
        if (burnable.StateValue == BurnableEntity.State.CONSUMED)
        {
            IsReachable = false;
            // The consumed burnable must sit under a CollapsableTile.
            burnable.GetComponentInParent<CollapsableTile>().CollapseAndStartAnim();
        }
    }

    protected override void TriggerActivationTransition(bool isInitState)
    {
        foreach (CollapsableTile collapsableTile in m_CollapsableTiles)
        {
            // Only active tiles start a coroutine, and each coroutine drives the same shared
            // animator.
            if (collapsableTile.gameObject.activeInHierarchy)
                StartCoroutine(PlayActivatingAnim(collapsableTile.gameObject, isInitState));
        }

        // The growing sound plays only on a real transition into reachable, never during init.
        if (!isInitState && IsReachable && m_GrowingSound != null)
            m_GrowingSound.Play();
    }

    private IEnumerator PlayActivatingAnim(GameObject tileToGrow, bool isInitState)
    {
        if (IsReachable)
        {
            m_HasFinishedCollapsingAnim = false;
            
            m_AnimatorController.Play("Growing");
            // Waits for the length of the growing state, read once the state change has been applied.
            yield return null;
            float clipDuration = m_AnimatorController.GetCurrentAnimatorStateInfo(0).length;
            yield return new WaitForSeconds(clipDuration);

            // With a reusable seed the tile is reset after growing, so the bridge can grow again
            // later.
            if (!m_DestroySeedAfterUse)
                tileToGrow.GetComponent<CollapsableTile>().ResetForVinesBridge();
        }else if(isInitState || m_HasFinishedCollapsingAnim)
        {
            m_AnimatorController.Play("Inactive");
        }
    }

    private Animator Animator
    {
        get
        {
            // This property looks up the object's own Animator on each access, separate from
            // m_AnimatorController.
            return GetComponent<Animator>();
        }
    }
    public void OnUseAttempt(UsableEntity.UseAttemptParam useParam)
    {
        if (useParam.hasSucceeded)
        {
            // Setting reachable also enables the burnables before they are reset below.
            IsReachable = true;

            foreach(var burnable in m_BurnableEntities)
                burnable.Reset();

            if (m_DestroySeedAfterUse && m_SeedGFX != null)
                m_SeedGFX.SetActive(false);

            if (m_OnIdleFX != null)
                m_OnIdleFX.Stop();
        }
    }

    private void OnEntityCollapsed()
    {
        Animator.Play("CollapseBridge");
    }

    private void OnEntityCollapseEnded()
    {
        m_HasFinishedCollapsingAnim = true;
        // Disables the burnables and marks the collapse finished, so a later transition may show
        // Inactive.
        IsReachable = false;

        if(!m_DestroySeedAfterUse)
        {
            UsableEntity useableEntity = GetComponent<UsableEntity>();

            if (useableEntity != null)
                useableEntity.IsLocked = true;
        }
    }

    public override void LoadStateData(LevelController.StateData stateData, bool isCurrentSection)
    {
        base.LoadStateData(stateData, isCurrentSection);

        m_HasFinishedCollapsingAnim = false;

        // Burnable enabling follows whatever reachability the base load restored.
        foreach (var burnable in m_BurnableEntities)
            burnable.enabled = IsReachable;

        if (m_DestroySeedAfterUse && m_SeedGFX != null)
            m_SeedGFX.SetActive(true);

        if (m_OnIdleFX != null)
            m_OnIdleFX.Play();
    }
}
