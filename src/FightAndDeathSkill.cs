/*
 * Resolves combat and death between grid entities in two calls per movement step. OnTurnThink
 * looks at the entity's face for lethal laser beams, same-tile opponents and the tile in front,
 * and records Attack or Die decisions in the Action for that step. OnTurnAction then plays those
 * decisions. Who may kill whom comes from a static matrix of UnitType flags. An attacker whose
 * victim also dies holds its attack until the victim warns it through the aggressor list, and
 * victims raise their dying delegates later, from the attacker's OnKillVictimEvent.
 */
using UnityEngine;
using UnityEngine.Serialization;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Xml.Serialization;
using Object = UnityEngine.Object;

/// <summary>
/// Only IsHarmfull and IsAlive go through the LevelController state data; everything else is
/// rebuilt by Reset on load.
/// </summary>
public class FightAndDeathSkill : MonoBehaviour, LevelController.ILevelEntity
{
    #region Declared Type
    /// <summary>
    /// Chooses which of the two Action records CurrentAction reads and writes.
    /// </summary>
    public enum AttackStep
    {
        BEFORE_MOVE,
        AFTER_MOVE
    }

    /// <summary>
    /// ATTACK_ON_MY_TILE comes from same-tile fights, ATTACK_IN_FRONT from CheckForAttackInFront,
    /// and DIE from Die.
    /// </summary>
    public enum ActionType
    {
        NOTHING_TO_DO,
        ATTACK_ON_MY_TILE,
        ATTACK_IN_FRONT,
        DIE
    }

    /// <summary>
    /// Stored in Action.DeathType and handed to the dying delegate; Action.Reset restores
    /// DEADLY_ATTACKED.
    /// </summary>
    public enum DeathType
    {
        DEADLY_ATTACKED = 0,
        CRUSHED,
        BLOWN_OUT_OF_MAP,
        KILLED_BY_LASER,
        KILLED_BY_FIRE,
        FALLEN_IN_COLLAPSABLE,
        DROWN_BY_WATER,
        SINK_IN_LAVA,
        KILLED_BY_POISON,
        KILLED_BY_SADNESS_BECAUSE_BUDDY_DIE,
        KILLED_BY_COMPANION
    }

    /// <summary>
    /// Bit values let one matrix entry OR several victim types together. Only single-flag values
    /// are matrix keys, so an m_UnitType that combines flags would throw on the dictionary lookup
    /// in the CanKill methods.
    /// </summary>
    [Flags]
    public enum UnitType
    {
        NONE = 0,
        PLAYER = 1,
        COMPANION = 2,
        AI = 4,
        FIRE = 8,
        LAVA = 16,
        TRIPWIRE_BEAM = 32,
        LASER = 64,
        POISONOUS_ORGANIC = 128,
        PILLAR_DROP = 256,
        COLLAPSABLE = 512,
        WATER = 1024,
        BOSS = 2048,
        PARTIAL_WATER = 4096,
    }

    /// <summary>
    /// ALIVE_BUT_KILLED_BEFORE_THINK_CALL is set by Die when a kill lands before the first think of
    /// a step, so that think can still record the entity as alive at turn start.
    /// </summary>
    protected enum AliveStatusAtTheBeginingOfTurn
    {
        ALIVE,
        ALIVE_BUT_KILLED_BEFORE_THINK_CALL,
        DEAD
    }

    public delegate void OnAttacking( AttackStep 	currentStep);
    public delegate void OnDying( DeathType 		dieType, 	GameObject killer);
    /// <summary>
    /// Receives isDying true from CallDyingDelegate and false from OnDisable.
    /// </summary>
    public delegate void DeathOrDisableNotificationDelegate(GameObject deadObj, bool isDying);

    /// <summary>
    /// Decision record for one step; the skill keeps one for before the move and one for after it.
    /// </summary>
    public class Action
    {
        protected ActionType 				m_ActionForThisTurn;
        public ActionType 					ActionForThisTurn
        {
            get { return m_ActionForThisTurn; }
            set { m_ActionForThisTurn = value; }
        }
        
        /// <summary>
        /// Kept across Reset(false), so victims queued by other entities' thinks survive until
        /// OnKillVictimEvent clears them.
        /// </summary>
        protected List<FightAndDeathSkill> 	m_Victims = new List<FightAndDeathSkill>();
        public List<FightAndDeathSkill> 	Victims { get { return m_Victims; } }

        protected DeathType 				m_DeathType;
        public DeathType 					DeathType
        {
            get { return m_DeathType; }
            set { m_DeathType = value; }
        }

        public bool IsAttacking 				{ get { return m_ActionForThisTurn == ActionType.ATTACK_ON_MY_TILE || m_ActionForThisTurn == ActionType.ATTACK_IN_FRONT; } }

        /// <summary>
        /// OnTurnThink passes false so that victims added earlier in the turn are not lost.
        /// </summary>
        public void	Reset( bool shouldClearVictimList = true )
        {
            m_ActionForThisTurn 	= ActionType.NOTHING_TO_DO;
            m_DeathType 		= DeathType.DEADLY_ATTACKED;
            if( shouldClearVictimList )
                m_Victims.Clear();
        }
    }
    #endregion

    #region Public member
    /// <summary>
    /// The registration methods combine delegates with +=, so registering the same method twice
    /// makes it run twice.
    /// </summary>
    public void RegisterAttackingDelegate( OnAttacking del )
    {
        m_AttackDelegate += del;
    }
    public void RegisterDyingDelegate( OnDying del )
    {
        m_DyingDelegate += del;
    }
    public void RegisterDeathOrDisableNotificationDelegate( DeathOrDisableNotificationDelegate del)
    {
        m_DeathOrDisableNotificationDelegate += del;
    }
    public void UnRegisterDeathOrDisableNotificationDelegate(DeathOrDisableNotificationDelegate del)
    {
        if (m_DeathOrDisableNotificationDelegate != null)
        {
            m_DeathOrDisableNotificationDelegate -= del;
        }
    }


    public UnitType UnitTypeValue
    {
        get { return m_UnitType; }
    }

    /// <summary>
    /// Write-only; sets the DeathType that CombineAttackAndVictimDie passes to each victim.
    /// </summary>
    public DeathType AttackType
    {
        set { m_AttackType = value; }
    }
    public Action ActionBeforeMove 				{ get { return m_ActionBeforeMove; } }
    public Action ActionAfterMove 				{ get { return m_ActionAfterMove; } }
    public AttackStep CurrentAttackStep			{ get { return m_AttackStep; } }
    /// <summary>
    /// Follows m_AttackStep, which OnTurnThink and OnTurnAction set before they touch it.
    /// </summary>
    public Action CurrentAction
    {
        get { return (m_AttackStep == AttackStep.BEFORE_MOVE) ? m_ActionBeforeMove : m_ActionAfterMove; }
    }
    public bool IsAlive 						{ get { return m_IsAlive; } }
    /// <summary>
    /// True for both ALIVE and ALIVE_BUT_KILLED_BEFORE_THINK_CALL.
    /// </summary>
    public bool WasAliveAtTheBeginingOfTurn 	{ get { return m_WasAliveAtTheBeginingOfTurn != AliveStatusAtTheBeginingOfTurn.DEAD; } }
    public bool IsHarmfull						{ set { m_IsHarmfull = value; } get { return m_IsHarmfull; } }

    private void OnDisable()
    {
        if (m_DeathOrDisableNotificationDelegate != null)
        {
            m_DeathOrDisableNotificationDelegate(gameObject, false);
        }
    }

    /// <summary>
    /// Called by LoadStateData. Clears the per-turn handshake flags, both actions including their
    /// victims, and the aggressors. It then shows or hides the on-death child to match isAlive and
    /// stops all FX.
    /// </summary>
    public void Reset( bool isAlive )
    {
        m_IsAlive = isAlive;
        m_WasAliveAtTheBeginingOfTurn = isAlive ? AliveStatusAtTheBeginingOfTurn.ALIVE : AliveStatusAtTheBeginingOfTurn.DEAD;
        m_WasThinkFunctionCalled = false;
        m_IsVictimReadyToDie = false;
        m_AmIReadyToKill = false;
        m_ActionBeforeMove.Reset(true);
        m_ActionAfterMove.Reset(true);
        m_Aggressors.Clear();

		if (m_GameObjectToDisableOnDeath != null)
			m_GameObjectToDisableOnDeath.SetActive(isAlive);

        if (m_DeathVFX != null)
            m_DeathVFX.Stop();

        if (m_DeathSFX != null)
            m_DeathSFX.SetActive(false);

        if (m_AttackVFX != null)
            m_AttackVFX.Stop();

        if (m_AttackSFX != null)
            m_AttackSFX.SetActive(false);
    }

    /// <summary>
    /// Uses the face that currently owns this entity as the face to inspect.
    /// </summary>
    public void OnTurnThink( AttackStep attackStep, Vector3 myFutureExpectedOrientation, bool shouldCheckFrontAttack = true)
    {
        NavigationCube.Face myFace = NavigationCube.GetCubeFaceOwningEntity(gameObject);
        OnTurnThink(attackStep, myFace, myFutureExpectedOrientation, shouldCheckFrontAttack );
    }

    public void OnTurnThink( AttackStep attackStep, NavigationCube.PathLink attackLink, bool shouldCheckFrontAttack = true )
    {
        // Normalized difference between the points the link's two faces report. For example,
        // (0,1,0) to (1,1,0) gives (1,0,0) as the facing for the front check.
        Vector3 myFutureExpectedOrientation = ( attackLink.DestinationFace.GetWorldPositionAwayFromFace(true , 1f) - attackLink.OriginFace.GetWorldPositionAwayFromFace(true, 1f) ).normalized;
        OnTurnThink(attackStep, attackLink.OriginFace, myFutureExpectedOrientation, shouldCheckFrontAttack);
    }

    private void OnTurnThink( AttackStep attackStep, NavigationCube.Face myFace, Vector3 myFutureExpectedOrientation, bool shouldCheckFrontAttack = true )
    {
        // The first time the Think function will be called, we store the alive status.
        if (m_WasThinkFunctionCalled == false)
        {
            // m_WasThinkFunctionCalled is cleared by OnTurnAction and Reset, so this snapshot is
            // taken on the first think after either one.
            if (m_WasAliveAtTheBeginingOfTurn == AliveStatusAtTheBeginingOfTurn.ALIVE_BUT_KILLED_BEFORE_THINK_CALL)
            {
                // if the object was killed just by being far from another one (in lavaland), he still remember he was alive at the begining of this turn
                m_WasAliveAtTheBeginingOfTurn = AliveStatusAtTheBeginingOfTurn.ALIVE;
            }
            else
            {
                // Otherwise, just store it in a flag
                m_WasAliveAtTheBeginingOfTurn = m_IsAlive ? AliveStatusAtTheBeginingOfTurn.ALIVE : AliveStatusAtTheBeginingOfTurn.DEAD;
            }
        }


        // The step must be set before CurrentAction is used below, or the wrong Action record
        // would be reset.
        m_AttackStep = attackStep;
        m_WasThinkFunctionCalled = true;
        // Dead entities still store the step and flag, but make no decisions.
        if (IsAlive == false)
            return;
        
        // Clears the action and death type for this step but keeps its victims.
        CurrentAction.Reset(false);

        // The laser check runs first. If it kills, IsAlive becomes false and both later checks
        // return early.
        CheckIfInsideLethalLaserBeam(myFace);
        CheckForFightOnMyTile(myFace);
        if (shouldCheckFrontAttack )
            CheckForAttackInFront(myFace, myFutureExpectedOrientation);
    }

    /// <summary>
    /// Plays the decisions recorded by OnTurnThink for the given step and clears the think flag for
    /// the next step.
    /// </summary>
    public void OnTurnAction( AttackStep attackStep )
    {
        m_AttackStep = attackStep;
        m_WasThinkFunctionCalled = false;
        if (CurrentAction.ActionForThisTurn == ActionType.DIE)
        {
            // before dying, i warn all my aggressor, such that they can play their attack if both me & them should die
            WarnMyAgressorsThatIamReadyToDie();
        }
        // Handshake: whichever of OnTurnAction and OnVictimReadyToDie runs second fires the
        // attack. If the victim acts first, its warning sets m_IsVictimReadyToDie and the attack
        // plays here. If this entity acts first, m_AmIReadyToKill is set and the victim's warning
        // plays the attack.
        if (CurrentAction.IsAttacking )
        {
            // This attack might be suspended until victim confirm it is ready to die
            if (m_IsVictimReadyToDie)
            {
                CallAttackDelegate();
            }
            else
            {
                m_AmIReadyToKill = true;
            }
        }
    }

    /// <summary>
    /// Collects the first enabled skill found on each entity of the face or its children, excluding
    /// this skill. Returns an empty list for an invalid face.
    /// </summary>
    protected List<FightAndDeathSkill> GetOpponents(NavigationCube.Face face)
    {
        List<FightAndDeathSkill> finalList = new List<FightAndDeathSkill>();
        if (face.IsValid)
        {
            var entities = face.GetEntities();
            foreach (var entity in entities)
            {
                // we search a FightAndDeathSkill in the entity AND in the entity's children
                // If an entity has 2 FightAndDeathSkill, one in root, and another one attach to root's childs, this will fail (but could be easily improve with HasMultipleOpponent on entity)
                FightAndDeathSkill opponentSkill = entity.GetComponentsInChildren<FightAndDeathSkill>().FirstOrDefault(arg => arg.enabled);

                // null is possible here if the entity has no FightAndDeathSkill in its childs or root
                if (opponentSkill != null && opponentSkill != this )
                {
                    bool shouldAdd = true;
                    Transform tObj = opponentSkill.transform;
                    // Walks up from the skill's object to the entity root. If any object on the
                    // way owns a face itself, that skill belongs to a separately placed entity and
                    // is skipped. A skill on the root never enters the loop.
                    while( tObj != entity.transform )
                    {
                        if (NavigationCube.GetCubeFaceOwningEntity(tObj.gameObject).IsValid)
                        {
                            shouldAdd = false;
                            break;
                        }

                        tObj = tObj.parent;
                    }

                    if (shouldAdd)
                    {
                        finalList.Add(opponentSkill);
                    }
                }
            }
        }
        return finalList;
    }

    /// <summary>
    /// Key is the aggressor type; the value is the mask of types it can kill. For example, FIRE
    /// against PLAYER gives a non-zero AND, so it can kill. PLAYER's row is NONE, so a player kills
    /// nothing through this check.
    /// </summary>
    private static readonly Dictionary<UnitType, UnitType> m_AttackMatrix = new Dictionary<UnitType, UnitType>
    {
        { UnitType.NONE,				    UnitType.NONE },
        { UnitType.PLAYER,					UnitType.NONE },
        { UnitType.COMPANION,				UnitType.AI },
        { UnitType.AI,						UnitType.PLAYER | UnitType.COMPANION },
        { UnitType.FIRE,					UnitType.PLAYER | UnitType.COMPANION | UnitType.AI | UnitType.POISONOUS_ORGANIC | UnitType.COLLAPSABLE},
        { UnitType.LAVA,					UnitType.PLAYER | UnitType.COMPANION | UnitType.AI | UnitType.POISONOUS_ORGANIC | UnitType.PILLAR_DROP | UnitType.COLLAPSABLE},
        { UnitType.TRIPWIRE_BEAM,			UnitType.PLAYER | UnitType.COMPANION | UnitType.AI | UnitType.POISONOUS_ORGANIC},
        { UnitType.LASER,					UnitType.PLAYER | UnitType.COMPANION | UnitType.AI | UnitType.POISONOUS_ORGANIC | UnitType.BOSS},
        { UnitType.POISONOUS_ORGANIC,		UnitType.PLAYER | UnitType.COMPANION | UnitType.AI | UnitType.COLLAPSABLE},
        { UnitType.PILLAR_DROP,				UnitType.PLAYER | UnitType.COMPANION | UnitType.AI | UnitType.FIRE | UnitType.TRIPWIRE_BEAM | UnitType.POISONOUS_ORGANIC},
        { UnitType.COLLAPSABLE,				UnitType.PLAYER | UnitType.COMPANION | UnitType.AI | UnitType.LAVA | UnitType.POISONOUS_ORGANIC},
        { UnitType.WATER,					UnitType.PLAYER | UnitType.COMPANION | UnitType.AI | UnitType.FIRE | UnitType.LAVA},
        { UnitType.PARTIAL_WATER,			UnitType.FIRE | UnitType.LAVA},
        { UnitType.BOSS,			        UnitType.PLAYER | UnitType.COMPANION },
    };

    /// <summary>
    /// Every overload looks up the aggressor's row and ANDs it with the victim's type.
    /// </summary>
    public static bool CanEntityKillAnotherOne( FightAndDeathSkill aggressor, FightAndDeathSkill victim )
    {
        return aggressor.CanKillAnotherEntity(victim);
    }
    public static bool CanEntityKillAnotherOne(UnitType aggressorType, UnitType victimType)
    {
        return ( (m_AttackMatrix[aggressorType] & victimType) != 0 );
    }

    public bool CanKillAnotherEntity( FightAndDeathSkill victim )
    {
        return CanKillAnotherEntity(victim.m_UnitType);
    }
    public bool CanKillAnotherEntity(UnitType victimType)
    {
        return ( (m_AttackMatrix[m_UnitType] & victimType) != 0 );
    }

    public bool CanBeKilledByAnotherEntity(UnitType aggressorType)
    {
        return ( (m_AttackMatrix[aggressorType] & m_UnitType) != 0 );
    }

    public bool CanBeKilledByAnotherEntity(FightAndDeathSkill aggressor)
    {
        return CanBeKilledByAnotherEntity(aggressor.m_UnitType);
    }

    #endregion

    #region Protected member
    /// <summary>
    /// The victim is recorded even when this entity is already dead, but the action only changes
    /// while it is alive.
    /// </summary>
    protected void Attack( FightAndDeathSkill victim, bool isFrontAttack )
    {
        if (CurrentAction.Victims.Contains(victim) == false)
            CurrentAction.Victims.Add(victim);
        if (IsAlive == false)
            return;
        if (isFrontAttack)
            CurrentAction.ActionForThisTurn = ActionType.ATTACK_IN_FRONT;
        else
            CurrentAction.ActionForThisTurn = ActionType.ATTACK_ON_MY_TILE;
    }

    /// <summary>
    /// The aggressor is recorded even if this entity is already dead, so every attacker still gets
    /// the ready-to-die warning.
    /// </summary>
    protected void Die(FightAndDeathSkill aggressor, DeathType deathType)
    {
        if (aggressor != null && m_Aggressors.Contains(aggressor) == false)
            m_Aggressors.Add(aggressor);
        if (IsAlive == false)
            return;
        // Before the first think of a step, DIE always goes to ActionBeforeMove, whatever the
        // current step is.
        if (m_WasThinkFunctionCalled)
        {
            CurrentAction.ActionForThisTurn 	= ActionType.DIE;
            CurrentAction.DeathType		= deathType;
        }
        else
        {
            m_WasAliveAtTheBeginingOfTurn 	= AliveStatusAtTheBeginingOfTurn.ALIVE_BUT_KILLED_BEFORE_THINK_CALL;
            ActionBeforeMove.ActionForThisTurn = ActionType.DIE;
            ActionBeforeMove.DeathType		= deathType;
        }
        m_IsAlive 						= false;
    }

    /// <summary>
    /// Records the attack on this entity and the death on the victim, using this entity's
    /// m_AttackType.
    /// </summary>
    protected void CombineAttackAndVictimDie(FightAndDeathSkill victim, bool isFrontAttack)
    {
        Attack(victim, isFrontAttack);
        victim.Die(this, m_AttackType);
    }

    /// <summary>
    /// This entity gets priority. The opponent only gets to kill when this entity can't kill it.
    /// For AI against COMPANION, called by the AI, the AI kills and the companion's own kill is
    /// skipped.
    /// </summary>
    protected void CheckForFightOnMyTile( NavigationCube.Face myFace )
    {
        if (IsAlive == false)
            return;
        
        List<FightAndDeathSkill> opponents = GetOpponents(myFace);
        foreach( var opp in opponents )
        {
            if (IsAlive && IsHarmfull && CanKillAnotherEntity(opp) )
            {
                CombineAttackAndVictimDie(opp, false);
            }
            else if (opp.IsAlive && opp.IsHarmfull && opp.CanKillAnotherEntity(this))
            {
                opp.CombineAttackAndVictimDie(this, false);
            }
        }
    }

    /// <summary>
    /// Types whose bit is not in the LASER row are immune. The first lethal beam found kills and
    /// sets PlatformCanMove to false on its source.
    /// </summary>
    public void CheckIfInsideLethalLaserBeam(NavigationCube.Face myFace)
    {
        if (CanBeKilledByAnotherEntity(UnitType.LASER) == false)
            return;
        
        if (IsAlive == false)
            return;
        List<LaserBeam> beams = Singleton<LaserManager>.Instance.GetLaserBeamListAtPosition(myFace.GetGridPositionAwayFromFace());
        foreach (var beam in beams)
        {
            if ( beam.OwnerLaserSource.IsLethal )
            {
                Die( null, DeathType.KILLED_BY_LASER);
                beam.OwnerLaserSource.PlatformCanMove = false;
                return;
            }
        }
    }

    public bool CanAttackInFront		{ get { return m_CanAttackInFront; } }
    public bool CanAttackInVertically		{ get { return m_CanAttackVertically; } }

    /// <summary>
    /// Picks one target cube next to or beside the current face and kills every killable entity on
    /// the face a path link reaches there.
    /// </summary>
    private void CheckForAttackInFront( NavigationCube.Face currentCubeFace, Vector3 attackForward)
    {
        if ( !CanAttackInFront || !IsHarmfull || !IsAlive )
            return;
        if (currentCubeFace.IsValid == false)
            return;

        // Snaps the facing to grid axes; for example, (0.98, 0, 0.17) becomes (1, 0, 0).
        attackForward = new Vector3( Mathf.Round(attackForward.x), Mathf.Round(attackForward.y), Mathf.Round(attackForward.z));

        IEnumerable<NavigationCube.PathLink> links = currentCubeFace.GetPathLinks();

        Vector3 attackableCubeGridPosition = currentCubeFace.Cube.GridPosition;
        // On a top face the target is the next cube forward. With vertical attacks and no link to
        // it, the target moves one cube up if a link reaches that, or otherwise back to the own
        // cube. For example, from (2,0,3) facing (1,0,0) the order tried is (3,0,3), then (3,1,3),
        // then (2,0,3).
        if (currentCubeFace.FaceID == NavigationCube.Direction.UP)
        {
            attackableCubeGridPosition += attackForward;
            if (m_CanAttackVertically && (links.Any(arg => arg.DestinationFace.Cube.GridPosition == attackableCubeGridPosition) == false))
            {
                attackableCubeGridPosition += (links.Any(arg => arg.DestinationFace.Cube.GridPosition == attackableCubeGridPosition + Vector3.up) ? Vector3.up : -attackForward);
            }
        }
        else
        {
            if (m_CanAttackVertically)
            {
                // Keeps only the vertical part of the facing; horizontal facings project to zero.
                attackForward = Vector3.Project(attackForward, Vector3.down);
                if (attackForward == Vector3.down)
                {
                    // Facing down: if a link reaches another cube's top face, the offset is down
                    // plus Cross(down, right) = (0,-1,1); otherwise it is straight down.
                    attackableCubeGridPosition += (links.Any(arg => arg.DestinationFace.FaceID == NavigationCube.Direction.UP &&
                                                                    arg.DestinationFace.Cube != currentCubeFace.Cube) ?
                                                                    Vector3.down + Vector3.Cross(attackForward, Vector3.right) :
                                                                    Vector3.down);
                }
                else
                {
                    // Facing up or level: the own cube if a link reaches its top face, otherwise
                    // the cube above. Without vertical attacks on a side face, the target stays
                    // the own cube.
                    attackableCubeGridPosition += (links.Any(arg => arg.DestinationFace.FaceID == NavigationCube.Direction.UP &&
                                                                    arg.DestinationFace.Cube == currentCubeFace.Cube) ?
                                                                    Vector3.zero :
                                                                    Vector3.up);
                }
            }
        }
        // Takes the first link whose destination cube is the target; an invalid destination face
        // ends the check.
        NavigationCube.PathLink pathLink = links.FirstOrDefault(arg => arg.DestinationFace.Cube.GridPosition == attackableCubeGridPosition);


        NavigationCube.Face destinationFace = pathLink.DestinationFace;
        if (destinationFace.IsValid == false)
            return;

        // if more than one opponent is in the victim cube, currently they will all be attacked. But only the first one will do anything (between Attack/Die/HurtWithoutKilling)
        var entities = destinationFace.GetEntities();
        foreach (var entity in entities)
        {
            // Unlike GetOpponents, this looks only on the entity's root object and does not check
            // enabled.
            FightAndDeathSkill victimSkill = entity.GetComponent<FightAndDeathSkill>();
            if (victimSkill != null && CanKillAnotherEntity(victimSkill))
            {
                CombineAttackAndVictimDie(victimSkill, true);
            }
        }
    }

    #endregion

    #region DeathMecanism

    /// <summary>
    /// Starts the dissolve, polls it once per frame, and hides the on-death child only if the
    /// entity is still dead once it ends.
    /// </summary>
    protected IEnumerator WaitForDissolving(DissolveEntity dissolveEntity)
    {		
		dissolveEntity.DissolveTo(0f, 1f, true);
		
		while (dissolveEntity.IsDissolving)
		{
			yield return null;
		}

        if (m_IsAlive == false)
            CompleteDeathAfterDissolve();
    }

    protected void CompleteDeathAfterDissolve()
    {
		if (m_GameObjectToDisableOnDeath != null)
			m_GameObjectToDisableOnDeath.SetActive(false);
    }

    public void PlayDeathFX()
    {
        // Play FX
        if (m_DeathVFX != null)
            m_DeathVFX.Play();
        if (m_DeathSFX != null)
            m_DeathSFX.SetActive(true);
    }

    /// <summary>
    /// Does nothing for a living entity. The dissolve coroutine needs an active object, so
    /// otherwise the child is hidden at once.
    /// </summary>
    public void OnDeathAnimFinished()
    {
        if (m_IsAlive)
            return;
        PlayDeathFX();
		DissolveEntity dissolve = GetComponentInChildren<DissolveEntity>();
        if (dissolve != null && gameObject.activeInHierarchy)
            StartCoroutine(WaitForDissolving(dissolve));
        else
            CompleteDeathAfterDissolve();
    }

    /// <summary>
    /// Raises the dying delegate, then removes the entity from its face, then sends the death
    /// notification with isDying true.
    /// </summary>
    private void CallDyingDelegate( DeathType deathType,  GameObject killer )
    {
        if (m_DyingDelegate != null)
            m_DyingDelegate( deathType, killer);
        NavigationCube.RemoveEntityFromItsCurrentFace(gameObject, true, true);
        if (m_DeathOrDisableNotificationDelegate != null)
        {
            m_DeathOrDisableNotificationDelegate(gameObject, true);
        }
    }

    /// <summary>
    /// Uses the before-move death type when DIE was recorded there, and the after-move one
    /// otherwise. Clearing the list makes a repeated call do nothing.
    /// </summary>
    public void OnKillVictimEvent()
    {
        foreach( var victim in CurrentAction.Victims )
        {
            DeathType type = ( victim.ActionBeforeMove.ActionForThisTurn == ActionType.DIE ? victim.ActionBeforeMove.DeathType : victim.ActionAfterMove.DeathType );
            victim.CallDyingDelegate(type, gameObject);
        }
        CurrentAction.Victims.Clear();
    }

    /// <summary>
    /// Kills without an aggressor and raises the dying delegate in the same call.
    /// </summary>
    public void	OnKillMeImmediatelyEvent( DeathType deathType, GameObject killer)
    {
        Die(null, deathType);
        CallDyingDelegate(deathType, killer);
    }

    /// <summary>
    /// Only raises the dying delegate for an entity that a think already marked dead.
    /// </summary>
    public void	OnKillMeImmediatelyActionPhase( DeathType deathType, GameObject killer)
    {
        if (IsAlive)
            return;
        
        CallDyingDelegate( deathType, killer);
    }
    #endregion

    #region Attack mecanism

    /// <summary>
    /// Plays attack FX, calls the attack delegate with the current step, then clears both handshake
    /// flags for the next attack.
    /// </summary>
    private void CallAttackDelegate()
    {
        if (m_AttackVFX != null)
            m_AttackVFX.Play();
        if (m_AttackSFX != null)
            m_AttackSFX.SetActive(true);

        if (m_AttackDelegate != null)
            m_AttackDelegate(m_AttackStep);
        m_IsVictimReadyToDie = false;
        m_AmIReadyToKill = false;
    }

    /// <summary>
    /// Called by a victim; fires now if OnTurnAction already marked this entity ready, or remembers
    /// the warning otherwise.
    /// </summary>
    private void OnVictimReadyToDie()
    {
        if (m_AmIReadyToKill)
        {
            CallAttackDelegate();
        }
        else
        {
            m_IsVictimReadyToDie = true;
        }
    }
    /// <summary>
    /// The list is cleared so each aggressor is warned once per death.
    /// </summary>
    private void WarnMyAgressorsThatIamReadyToDie()
    {
        foreach( var aggressor in m_Aggressors )
        {
            aggressor.OnVictimReadyToDie();
        }
        m_Aggressors.Clear();
    }
    #endregion
    #region StateData
    public LevelController.StateData SaveStateData(bool isFirstSaveSinceSectionChange)
    {
        var retVal = new LevelController.StateData();
        retVal["IsHarmfull"] = m_IsHarmfull;
        retVal["IsAlive"] = m_IsAlive;
        return retVal;
    }
    /// <summary>
    /// Reset after loading rebuilds turn flags, actions, visibility and FX from the restored alive
    /// flag.
    /// </summary>
    public void LoadStateData(LevelController.StateData stateData, bool isCurrentSection)
    {
        IsHarmfull = (bool)stateData["IsHarmfull"];
        m_IsAlive = (bool)stateData["IsAlive"];
        Reset(m_IsAlive);
    }
    #endregion

    #region Inspector properties
    /// <summary>
    /// This entity Type. Each type can kill another type of unit, and can be killed by another type.
    /// Please refer to the design doc for a list of each type interaction.
    /// </summary>
    [SerializeField]
    [Tooltip("This entity Type. Each type can kill another type of unit, and can be killed by another type. Please refer to the design doc for a list of each type interaction.")]
    private UnitType 	m_UnitType;
    /// <summary>
    /// The way this Fight skill will kill its victim
    /// </summary>
    [SerializeField]
    [Tooltip("The way this Fight skill will kill its victim.")]
    private DeathType 	m_AttackType;
    /// <summary>
    /// Tell if this entity can attack at distance, one tile away from his current tile, in front of him.
    /// </summary>
    [SerializeField]
    [FormerlySerializedAs("m_IsRangedAttack")]
    [Tooltip("Tell if this entity can attack at distance, one tile away from his current tile, in front of him.")]
    protected bool 	m_CanAttackInFront;
    /// <summary>
    /// Tell if this entity can attack at distance, one tile away from his current tile, on vertical plane.
    /// </summary>
    [SerializeField]
    [Tooltip("Tell if this entity can attack at distance, one tile away from his current tile, on vertical plane.")]
    protected bool 	m_CanAttackVertically;
    /// <summary>
    /// The game object child of this game object, that will be disable when it is dead
    /// </summary>
    [SerializeField]
    [Tooltip("The game object child of this game object, that will be disable when it is dead")]
    private GameObject m_GameObjectToDisableOnDeath;

    [SerializeField]
    [Tooltip("Death VFX prefab")]
	private ParticleSystem m_DeathVFX;
    /// <summary>
    /// Toggled active to play and inactive to stop.
    /// </summary>
    [SerializeField]
    [Tooltip("Death Sound FX prefab")]
	private GameObject m_DeathSFX;
    [FormerlySerializedAs("m_AttackFX")] [SerializeField]
    [Tooltip("The FX that will be played when attack.")]
    private ParticleSystem m_AttackVFX;
    /// <summary>
    /// Toggled active by CallAttackDelegate and deactivated by Reset.
    /// </summary>
    [SerializeField]
    [Tooltip("Attack Sound FX prefab")]
    private GameObject m_AttackSFX;
    #endregion

    #region Declared member
    protected OnAttacking 		m_AttackDelegate;
    protected OnDying 		m_DyingDelegate;
	protected DeathOrDisableNotificationDelegate m_DeathOrDisableNotificationDelegate;

    /// <summary>
    /// Handshake and turn flags, set by the think and action calls and cleared by Reset and
    /// CallAttackDelegate.
    /// </summary>
    protected AttackStep 		m_AttackStep = AttackStep.BEFORE_MOVE;
    protected bool				m_WasThinkFunctionCalled 	= false;
    protected bool 				m_IsVictimReadyToDie 		= false;
    protected bool				m_AmIReadyToKill 			= false;
    protected AliveStatusAtTheBeginingOfTurn m_WasAliveAtTheBeginingOfTurn = AliveStatusAtTheBeginingOfTurn.ALIVE;

    /// <summary>
    /// Entities that killed this one this turn; emptied after they are warned.
    /// </summary>
    protected List<FightAndDeathSkill>	m_Aggressors = new List<FightAndDeathSkill>();

    protected Action			m_ActionBeforeMove 		= new Action();
    protected Action			m_ActionAfterMove 		= new Action();

    protected bool				m_IsAlive = true;
    
    protected bool                      m_IsHarmfull = true;
    #endregion
}
