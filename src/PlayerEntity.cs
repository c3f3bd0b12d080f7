/*
 * Tracks the items the player carries, moves their meshes between hand, bag and pocket bones, and
 * runs death and respawn. Picked, swapped and teleporter lender slots are filled by key events and
 * cleared when items are dropped, given away, consumed or activated. Most bone-based methods act
 * on whichever slot's mesh sits on the named bone. Die sets animator parameters, and
 * PlayerDieState later calls OnDieAnimCompleted. That method waits for any companion, shows the
 * curtain, and respawns when the fade-in end event fires.
 */
using UnityEngine;

public class PlayerEntity : MonoBehaviour, LevelController.ILevelEntity
{
    public GameObject PickedItem
    {
        get { return m_PickedItemMeshLender != null ? m_PickedItemMeshLender.gameObject : null; }
        // Assigning a new item while one is held moves the old lender into the swapped slot.
        // Assigning null clears only the picked slot. If the new object has no MeshLender among
        // its children, the picked slot ends up null.
        set
        {
            if (m_PickedItemMeshLender != null && value != null)
            {
                m_SwappedItemMeshLender = m_PickedItemMeshLender;
            }

            if (value != null)
            {
                m_PickedItemMeshLender = value.GetComponentInChildren<MeshLender>();
            }
            else
            {
                m_PickedItemMeshLender = null;
            }
        }
    }

    private FightAndDeathSkill m_DeathSkill = null;
    private SkinController m_SkinController = null;

    public static readonly int DIE_HASH = Animator.StringToHash("Die");
    public static readonly int DEATH_TYPE_HASH = Animator.StringToHash("DeathType");
    public static readonly int DEAD_HASH = Animator.StringToHash("Dead");

    private MeshLender m_PickedItemMeshLender;
    private MeshLender m_SwappedItemMeshLender;
    /// <summary>
    /// The teleporter's lender is set when the teleporter key arrives from a dispenser and cleared
    /// when the teleporter is activated.
    /// </summary>
    private MeshLender m_TeleportMeshLender;

    private float m_ItemAttachBlendTime = 0.2f;

    private void Awake()
    {
        m_SkinController = GetComponentInChildren<SkinController>();
        m_DeathSkill = GetComponent<FightAndDeathSkill>();
    }

    /// <summary>
    /// Slots are checked in the order picked, swapped, teleporter; the first whose mesh is on the
    /// bone is returned, or null if none is.
    /// </summary>
    public MeshLender GetMeshLenderWhoseMeshIsAttachedTo(Transform parent)
    {
        if (m_PickedItemMeshLender != null && m_PickedItemMeshLender.IsMeshAttachedTo(parent)) return m_PickedItemMeshLender;
        if (m_SwappedItemMeshLender != null && m_SwappedItemMeshLender.IsMeshAttachedTo(parent)) return m_SwappedItemMeshLender;
        if (m_TeleportMeshLender != null && m_TeleportMeshLender.IsMeshAttachedTo(parent)) return m_TeleportMeshLender;

        return null;
    }

    /// <summary>
    /// Maps a bone name from an animation event to a transform on the current skin. Names must
    /// match exactly; any other name logs an error and returns null.
    /// </summary>
    Transform GetBoneTransformFromBoneName(string boneName)
    {
        if (boneName.Equals("left"))
            return m_SkinController.CurrentSkin.LeftHandTransform;

        if (boneName.Equals("right"))
            return m_SkinController.CurrentSkin.RightHandTransform;

        if (boneName.Equals("bag"))
            return m_SkinController.CurrentSkin.BagTransform;

        if (boneName.Equals("pocket"))
            return m_SkinController.CurrentSkin.PocketTransform;

        Debug.LogError("side option is only [right] or [left], don't use other string");
        return null;
    }

    public void OnPickItemToHand(string handBone)
    {
        // Only the exact name "right" takes the picked item; any other bone name takes the
        // teleporter lender.
        MeshLender meshLender = handBone.Equals("right") ? m_PickedItemMeshLender : m_TeleportMeshLender;
        if (meshLender != null)
        {
            meshLender.AttachMeshTo(GetBoneTransformFromBoneName(handBone), 0, m_ItemAttachBlendTime);
        }
    }

    public void MoveItemFromHandToBag(string handBone, string bagBone)
    {
        // The lender is found by which mesh sits on the hand bone, not by slot, so a swapped item
        // held in that hand moves as well.
        MeshLender comeFromHand = GetMeshLenderWhoseMeshIsAttachedTo(GetBoneTransformFromBoneName(handBone));
        Transform attachBag = GetBoneTransformFromBoneName(bagBone);

        if (comeFromHand != null)
            comeFromHand.AttachMeshTo(attachBag, 1, m_ItemAttachBlendTime);
    }
        
    public void MoveItemFromBagToHand(string bagBone, string handBone)
    {
        MeshLender comeFromBag = GetMeshLenderWhoseMeshIsAttachedTo(GetBoneTransformFromBoneName(bagBone));

        if (comeFromBag != null)
            comeFromBag.AttachMeshTo(GetBoneTransformFromBoneName(handBone), 0, m_ItemAttachBlendTime);
    }

    public void PutPickedItemOnFloor(string handBone)
    {
        MeshLender meshLender = GetMeshLenderWhoseMeshIsAttachedTo(GetBoneTransformFromBoneName(handBone));

        if (meshLender != null)
        {
            meshLender.ReattachMeshToOriginalParent();

            NavigationCube.Face cubeFace = NavigationCube.GetCubeFaceOwningEntity(gameObject);
            
            // After the mesh returns to its original parent, the lender's parent object is placed
            // one unit off the cube face owning the player and reactivated.
            meshLender.transform.parent.position = cubeFace.GetWorldPositionAwayFromFace(true, 1f);
            meshLender.transform.parent.gameObject.SetActive(true);

            ResetLenderReference(meshLender);
        }
    }

    public void ExpandTeleporter(string handBone)
    {
        if(m_TeleportMeshLender != null)
            m_TeleportMeshLender.AttachMeshTo(GetBoneTransformFromBoneName(handBone), 2, m_ItemAttachBlendTime);        
    }

    public void ActivateTeleporter()
    {
        if (m_TeleportMeshLender != null)
        {
            TeleporterEntity teleport = m_TeleportMeshLender.gameObject.GetComponent<TeleporterEntity>();
            teleport.ActivateTeleporter();
            // Clearing the slot makes further calls do nothing until another teleporter key fills
            // it.
            m_TeleportMeshLender = null;
        }
    }

    /// <summary>
    /// Clears only the slot holding this lender, testing swapped before picked; the teleporter slot
    /// is never touched here.
    /// </summary>
    void ResetLenderReference(MeshLender lender)
    {
        if (lender == m_SwappedItemMeshLender)
        {
            m_SwappedItemMeshLender = null;
        }
        else if (lender == m_PickedItemMeshLender)
        {
            m_PickedItemMeshLender = null;
        }
    }

    public void GivePickedItemToItemReceiver(string handSide)
    {
        UsableEntity pendingUsableTarget = GetComponent<PlayerController>().PendingUsableActionTarget;

        // The item is given only if a pending usable target exists and has an ItemReceiver;
        // otherwise it stays where it is.
        if (pendingUsableTarget == null)
            return;

        ItemReceiver itemReceiver = pendingUsableTarget.GetComponent<ItemReceiver>();

        if (itemReceiver == null)
            return;

        MeshLender comeFromHand = GetMeshLenderWhoseMeshIsAttachedTo(GetBoneTransformFromBoneName(handSide));

        if (comeFromHand != null)
        {
            itemReceiver.TakeItemFromMeshLender(comeFromHand, 2, m_ItemAttachBlendTime);
            ResetLenderReference(comeFromHand);
        }
    }

    public void Die(FightAndDeathSkill.DeathType deathType, GameObject killer)
    {
        Singleton<AnalyticsManager>.Instance.LogPlayerDie();

        Animator animator = m_SkinController.CurrentSkin.Animator;
        RootMovementController rootMovement = animator.GetComponent<RootMovementController>();

        // Only these three death types, with a known killer, turn the player to face the killer;
        // any other death lets the clip drive rotation.
        if (killer != null && ((deathType == FightAndDeathSkill.DeathType.KILLED_BY_COMPANION) || (deathType == FightAndDeathSkill.DeathType.CRUSHED) || (deathType == FightAndDeathSkill.DeathType.KILLED_BY_SADNESS_BECAUSE_BUDDY_DIE)))
        {
            // we need to face killer, only in this use case
            Vector3 toKiller = killer.transform.position - transform.position;
            // Flattening before normalising keeps the facing horizontal. Example: a killer 3 units
            // ahead and 2 above gives (0, 2, 3), then (0, 0, 3), then (0, 0, 1).
            toKiller.y = 0.0f;
            toKiller.Normalize();

            rootMovement.SetTargetDirectionAndPosition(toKiller, transform.position, true);
            rootMovement.SetMoveModes(RootMovementController.TranslationMode.USE_ANIM_TRANSLATION, RootMovementController.RotationMode.ROTATE_TOWARD_ACTION_DIRECTION);
        }
        else
        {
            rootMovement.SetMoveModes(RootMovementController.TranslationMode.USE_ANIM_TRANSLATION, RootMovementController.RotationMode.USE_ANIM_ROTATION);
        }

        // Both parameters are set in the same call, so the die transition can branch on DeathType.
        animator.SetInteger(DEATH_TYPE_HASH, (int)deathType);
        animator.SetTrigger(DIE_HASH);

        CompanionEntity companion = CompanionEntity.OptionnalInstance;

        if (companion != null)
        {
            companion.OnPlayerDeath();
        }
    }

    public void OnCompanionDeath()
    {
        // Only a living player is killed. The companion is passed as the killer, or null if there
        // is none.
        if(m_DeathSkill.IsAlive)
        {
            CompanionEntity companion = CompanionEntity.OptionnalInstance;
            m_DeathSkill.OnKillMeImmediatelyEvent(FightAndDeathSkill.DeathType.KILLED_BY_SADNESS_BECAUSE_BUDDY_DIE, companion != null ? companion.gameObject : null);
        }
    }

    public void OnDieAnimCompleted()
    {
        EventManager.EventDelegate OnLevelRestart = null;
        // The delegate is declared before it is assigned so the lambda can refer to itself and
        // unsubscribe on its first call; the respawn thus runs once per registration.
        OnLevelRestart = delegate(string arg)
        {
            Singleton<EventManager>.Instance.StopListening(MonoSingleton<GlobalParameters>.Instance.FadingInEndEvent, OnLevelRestart, null);
            Respawn();
        };
        Singleton<EventManager>.Instance.StartListening(MonoSingleton<GlobalParameters>.Instance.FadingInEndEvent, OnLevelRestart, null);

        CompanionEntity companion = CompanionEntity.OptionnalInstance;

        if (companion != null)
        {
            // With a companion, the curtain waits until the companion is ready. Respawn still
            // happens only in the FadingInEndEvent handler registered above.
            StartCoroutine(WaitUntilCompanionReadyToRestart(companion));
        }
        else
        {
            MonoSingleton<HUD>.Instance.ShowCurtain();
        }
    }

    System.Collections.IEnumerator WaitUntilCompanionReadyToRestart(CompanionEntity companion)
    {
        while (!companion.IsReadyToRestart) yield return null;

        MonoSingleton<HUD>.Instance.ShowCurtain();
    }

    public void Respawn()
    {
        MonoSingleton<LevelController>.Instance.RestartCurrentSection();
        MonoSingleton<HUD>.Instance.HideCurtain();
    }

    private void KeyAdded(LockKeysOwner.KeyMessageParameter keyMsgParam)
    {
        // The teleporter key from a dispenser fills the teleporter slot, and any other exclusive
        // key makes that dispenser the picked item. The wait HUD shows for the teleporter key even
        // without a dispenser.
        if (keyMsgParam.ModifiedKeyDispenser != null)
        {
            if (keyMsgParam.KeyValue.Equals(MonoSingleton<GlobalParameters>.Instance.TeleporterKey))
            {
                m_TeleportMeshLender = keyMsgParam.ModifiedKeyDispenser.GetComponentInChildren<MeshLender>();
            }
            else if(keyMsgParam.KeyQuantity.IsExclusive)
            {
                PickedItem = keyMsgParam.ModifiedKeyDispenser.gameObject;
            }
        }

        if (keyMsgParam.KeyValue.Equals(MonoSingleton<GlobalParameters>.Instance.TeleporterKey))
        {
            MonoSingleton<HUD>.Instance.Show("wait");
        }
    }

    private void KeyConsumed(LockKeysOwner.KeyMessageParameter keyMsgParam)
    {
        if(keyMsgParam.KeyQuantity.IsExclusive)
            PickedItem = null;
    }

    private void KeyDiscarded(LockKeysOwner.KeyMessageParameter keyMsgParam)
    {
        // A discarded key returns to the stock of the held item's dispenser, if that item has one.
        if (m_PickedItemMeshLender != null)
        {
            LockKeyDispenser keyDispenser = m_PickedItemMeshLender.gameObject.GetComponent<LockKeyDispenser>();
            if(keyDispenser != null)
                keyDispenser.AddToStock(keyMsgParam.KeyValue, keyMsgParam.KeyQuantity);
        }
    }

    #region implementation of LevelController.ILevelEntity
    public LevelController.StateData SaveStateData(bool isFirstSaveSinceSectionChange)
    {
        return null;
    }

    public void LoadStateData(LevelController.StateData stateData, bool isCurrentSection)
    {
        // Picked and swapped are cleared but the teleporter slot is kept. Stopping coroutines
        // keeps a pending companion wait from showing the curtain after a load.
        m_PickedItemMeshLender = null;
        m_SwappedItemMeshLender = null;

        MonoSingleton<HUD>.Instance.Hide("wait");
        MonoSingleton<HUD>.Instance.Hide("call");

        StopAllCoroutines();
    }
    #endregion
}
