/*
 * Runs a path-following boss that takes part in the NPC turns and keeps a vertical laser beam
 * aimed at the ground below its droid. Awake wires the attack, death and event callbacks.
 * LoadStateData registers the think and action handlers with the TurnManager and reactivates the
 * object, which StopLaser deactivates. Each turn, the think phase checks for attacks and claims
 * the next path face, then the action phase attacks, moves along the path or ends.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(EventListener))]
[RequireComponent(typeof(PathFollower))]
[RequireComponent(typeof(FightAndDeathSkill))]
public class LaserBoss : MonoBehaviour, LevelController.ILevelEntity {
    [SerializeField][Tooltip("Reference on the droid.")]
    private Transform m_DroidTransform = null;
    [SerializeField][Tooltip("Reference on the Volumetric line laser.")]
    private VolumetricLines.VolumetricLineBehavior m_Laser = null;
    [SerializeField][Tooltip("Reference on the hit ground effect.")]
    private GameObject m_HitGroundEffect = null;

    /// <summary>
    /// Layer bit for tiles, set in Awake; the downward raycast in Update hits only colliders on
    /// that layer.
    /// </summary>
    private static int TILE_LAYER_MASK = 0;
    
    private EventListener m_EventListener;
    private PathFollower m_PathFollower;
    private FightAndDeathSkill m_FightAndDeathSkill;
    /// <summary>
    /// Built on the first think in which the boss is alive, then reused as the exclude list for
    /// path blockers, holding the player and companion where they exist.
    /// </summary>
    private List<GameObject> m_BlockerExcludeList;

    void Awake () {
        m_EventListener = GetComponent<EventListener>();
        m_EventListener.Register(StopLaser);

        m_PathFollower = GetComponent<PathFollower>();

        m_FightAndDeathSkill = GetComponent<FightAndDeathSkill>();
        m_FightAndDeathSkill.RegisterAttackingDelegate(Attack);
        m_FightAndDeathSkill.RegisterDyingDelegate(Die);

        TILE_LAYER_MASK = 1 << LayerMask.NameToLayer("Tile");
    }

    void Update()
    {
        // Defaults used when the ray hits nothing: the ground effect sits at the boss's position
        // and the beam runs the droid's full local height.
        Vector3 laserGroundPos = transform.position;
        float distance = m_DroidTransform.localPosition.y;

        RaycastHit hitInfo;
        Ray ray = new Ray( transform.position + m_DroidTransform.localPosition, Vector3.down);
        // Casts down from the droid and reaches 0.2 past its local height. For example, a droid at
        // local y 3 over a tile 2.5 below gives a hit at distance 2.5, so the effect is placed 0.1
        // above the hit point and the beam ends at local (0, -2.5, 0).
        if( Physics.Raycast(ray, out hitInfo, m_DroidTransform.localPosition.y + 0.2f, TILE_LAYER_MASK) ) {
            laserGroundPos = hitInfo.point + new Vector3(0.0f, 0.1f, 0.0f);
            distance = hitInfo.distance;
        }

        m_HitGroundEffect.transform.position = laserGroundPos;
        m_Laser.EndPos = new Vector3( 0.0f, -distance, 0.0f );
    }

    private void OnNPCTurnThink ()
    {
        m_FightAndDeathSkill.OnTurnThink(FightAndDeathSkill.AttackStep.BEFORE_MOVE, this.transform.forward);

        // A boss that was dead when the turn began skips every check but still reports its think
        // as done, which each branch here does once.
        if (!m_FightAndDeathSkill.WasAliveAtTheBeginingOfTurn)
        {
            TurnManager.Instance.NotifyFinishedThink(TurnManager.Faction.FACTION_NPC, this.OnNPCTurnThink);
        }
        else
        {
            if(m_BlockerExcludeList == null)
            {
                m_BlockerExcludeList = new List<GameObject>();
                
                // Exclude the player & companion
                if(PlayerController.OptionnalInstance != null)
                {
                    m_BlockerExcludeList.Add(PlayerController.OptionnalInstance.gameObject);
                }
                if(CompanionEntity.OptionnalInstance != null)
                {
                    m_BlockerExcludeList.Add(CompanionEntity.OptionnalInstance.gameObject);
                }
            }

            NavigationCube.PathLink nextLink = m_PathFollower.GetLinkToNextCube(m_BlockerExcludeList);

            if (nextLink.LinkTypeValue != NavigationCube.PathLink.LinkType.BLOCKED)
            {
                // A destination face that holds a moveable entity makes the boss remove itself
                // from that cube and detach from its parent instead of claiming the face.
                MoveableEntity moveableEntity = nextLink.DestinationFace.GetFirstEntityComponentOnFace<MoveableEntity>();
                if(moveableEntity != null)
                {
                    nextLink.DestinationFace.Cube.RemoveEntity(this.gameObject, true, true);
                    this.gameObject.transform.parent = null;
                } 
                else
                {
                    // Claims the next face and checks for an after-move attack along the boss's
                    // facing.
                    nextLink.DestinationFace.AddEntity(this.gameObject, true, false, true);
                    m_FightAndDeathSkill.OnTurnThink(FightAndDeathSkill.AttackStep.AFTER_MOVE, this.transform.forward);
                }
            }

            TurnManager.Instance.NotifyFinishedThink(TurnManager.Faction.FACTION_NPC, this.OnNPCTurnThink);
        }
    }

    private void OnNPCTurnAction ()
    {
        if (!m_FightAndDeathSkill.WasAliveAtTheBeginingOfTurn)
        {
            NotifyFinishedAction();
        }
        else
        {
            m_FightAndDeathSkill.OnTurnAction(FightAndDeathSkill.AttackStep.BEFORE_MOVE);

            // DIE ends the action now and NOTHING_TO_DO moves along the path; for any other action
            // the Attack callback registered in Awake continues with the move or the notification.
            switch (m_FightAndDeathSkill.ActionBeforeMove.ActionForThisTurn)
            {
                case FightAndDeathSkill.ActionType.DIE:
                    NotifyFinishedAction();
                    break;
                case FightAndDeathSkill.ActionType.NOTHING_TO_DO:
                    FollowPath();
                    break;
                default:
                    break;
            }
        }
    }

    private void FollowPath()
    {
        // Without an active path follower the action ends at once; otherwise EndOfMoveCallback
        // runs when the move completes and performs the after-move step.
        if (m_PathFollower != null && m_PathFollower.isActiveAndEnabled)
        {
            m_PathFollower.StartTurn(this.EndOfMoveCallback, true);
        }
        else
        {
            NotifyFinishedAction();
        }
    }
    
    private void EndOfMoveCallback()
    {
        m_FightAndDeathSkill.OnTurnAction(FightAndDeathSkill.AttackStep.AFTER_MOVE);
        NotifyFinishedAction();
    }

    private void NotifyFinishedAction()
    {
        TurnManager.Instance.NotifyFinishedAction(TurnManager.Faction.FACTION_NPC, this.OnNPCTurnAction);
    }

    private void StopLaser()
    {
        gameObject.SetActive(false);
    }

    // Behaviour when we are attacked.
    void Die(FightAndDeathSkill.DeathType dieType, GameObject killer)
    {
        // No death animation plays here, so the skill is told right away that it has finished.
        m_FightAndDeathSkill.OnDeathAnimFinished();
    }

    // Behaviour when using an attack skill.
    void Attack(FightAndDeathSkill.AttackStep currentstep)
    {
        // A before-move attack is followed by the regular path move; an attack at any other step
        // ends the action.
        m_FightAndDeathSkill.OnKillVictimEvent();

        switch (currentstep)
        {
            case FightAndDeathSkill.AttackStep.BEFORE_MOVE:
                {   
                    this.FollowPath();
                }
                break;

            default:
                {
                    this.NotifyFinishedAction();
                }
                break;
        }
    }
    
    public LevelController.StateData SaveStateData(bool isFirstSaveSinceSectionChange)
    {
        // Nothing is saved; loading only re-registers the turn handlers and reactivates the object
        // that StopLaser switched off.
        return null;
    }

    public void LoadStateData(LevelController.StateData stateData, bool isCurrentSection)
    {
        TurnManager.Instance.Register(TurnManager.Faction.FACTION_NPC, OnNPCTurnThink, OnNPCTurnAction);
        gameObject.SetActive(true);
    }
}
