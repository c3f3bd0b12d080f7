using UnityEngine;
using System.Collections;
using System.Linq;
using UnityEngine.Serialization;
using System.Collections.Generic;

/// <summary>
/// The tile class that can collapse when players stay on them (standing, jumping or whatever else).
/// Each tag in the "Tags of trigerrer" array is associated to a particular "mode" of trigger.
/// Each last trigger is recorded to know if we need to trigger the collapse environmental animation.
/// </summary>
[RequireComponent(typeof(BoxCollider))]
[RequireComponent(typeof(NavigationCube))]
public class CollapsableTile : CollapsableEntity
{
    public enum TriggerMode
    {
        ENTER = 0,
        EXIT  = 1
    }

    [Tooltip("The sound when this entity is collapsing.")]
    [SerializeField]
    private AudioSource m_CollapseSound;

    [SerializeField]
    [Tooltip("The sound when this entity is triggerred.")]
    private AudioSource m_TriggerSound;

    /// <summary>
    /// This is true between Collapse and FinishCollapse, while the animation plays. The tile is
    /// then unreachable but not yet marked collapsed.
    /// </summary>
    private bool m_IsAboutToCollapse;  //to know wether or not this entity collapsed and is playing its animation of collapsing

    [SerializeField]
    [Tooltip("The face that is supposed to collapse")]
    private NavigationCube.Direction m_FaceSupposedToCollapse = NavigationCube.Direction.UP;

    [Tooltip("The tile on which the actor will land after that this tile has collapsed. This is mainly for vertical collapsable tile, as for horizaontl one, it usually kills the actor.")]
    [SerializeField]
    private NavigationCube m_TileToFallOn;


    [SerializeField]
    [Tooltip("The FX that will be played when collapse.")]
    private ParticleSystem m_OnCollapseFX;


    [Tooltip("A list of other collapsable tiles that will collapse when this one collapse. Can be used for a vine bridge, or an area of earthquake tiles.")]
    [SerializeField]
    protected List<CollapsableTile> m_LinkedCollapsableTiles = new  List<CollapsableTile>();


    /// <summary>
    /// Fight and death implementation
    /// </summary>
    private FightAndDeathSkill m_CollapsableFightAndDeathSkill;


    /// <summary>
    /// Animation parameters
    /// </summary>
    public const string COLLAPSING_ANIM_NAME = "Collapsing";
    private System.Action m_OnPlayCollapsingAnimCallback;
    private bool m_HasStartedCollapsingAnim;


    /// <summary>
    /// Other parameters
    /// </summary>
    private bool m_ReachabilityUpdateDisabled;


    [FormerlySerializedAs("m_TagOfTriggerer")]
    [Tooltip("Enter Trigger Tags: Only the entities tagged with this parameter will trigger this collapsable tile by Enter.")]
    [TagSelector]
    [SerializeField]
    protected List<string> m_TagsOfEnterTriggerer;          //the list of tag that enable the collapse by Enter

    [TagSelector]
    [SerializeField]
    [Tooltip("Exit Trigger Tags: Only the entities tagged with this parameter will trigger this collapsable tile by Exit.")]
    protected List<string> m_TagsOfExitTriggerer;           //the list of tag that enable the collapse by Exit

    [SerializeField]
    [Tooltip("How many times an entity must enter (TriggerMode.ENTER) or exit (TriggerMode.Exit) before the tile collapses")]
    private int m_NumEntriesExitsBeforeCollapse = 1;        //the number of enter or exit before the collapse triggers

    [SerializeField]
    [Tooltip("Tell if the array of linked collapsable tiles, are collapsing simultaneously or one after the other.")]
    protected bool  m_AreLinkedTilesCollapsingSimultaneously = false;   //linked collapsable tile can collapse at the same time or one after the other

    private List<GameObject> m_EntitiesThatWillTriggerTheCollapse = new List<GameObject>();
    private List<GameObject> m_EntitiesThatWillActuallyCollapse = new List<GameObject>();

    private int m_NumEntries;                               //the number of time an entity collided with us after last collapse
    /// <summary>
    /// Each toggle marks the first event of a player/companion pair. That first event is not
    /// counted, so the pair counts as one trigger.
    /// </summary>
    private bool m_WaitForPairedEntity;     //for the case of character with companion, we re sure that we avoid to double trigger ENTER (one for each character)
    private GameObject m_LastEntity;        //for the case of character with companion, to know which one triggered last
    /********************************/
    /***** Methods for MonoBehaviour *****/
    /********************************/

    public bool IsAboutToCollapse {
        get {
            return m_IsAboutToCollapse;
        }
    }

    private NavigationCube NavigationCube {
        get {
            return GetComponent<NavigationCube>();
        }
    }

    protected virtual void Awake()
    {

        var skillArray = GetComponentsInChildren<FightAndDeathSkill>();
        if (skillArray.Length > 0) {
            // Only the skill whose unit type is COLLAPSABLE is used. Other FightAndDeathSkills in
            // the children are ignored.
            this.m_CollapsableFightAndDeathSkill = skillArray.FirstOrDefault(arg => arg.UnitTypeValue == FightAndDeathSkill.UnitType.COLLAPSABLE);
        }
        if (this.m_CollapsableFightAndDeathSkill != null) {
            this.m_CollapsableFightAndDeathSkill.RegisterAttackingDelegate(Attack);   // nothing happen when collapse, but it would be a need for an earthquake boss
        }
    }

    private void OnTurnThink()
    {

        if (this.m_CollapsableFightAndDeathSkill != null) {
            this.m_CollapsableFightAndDeathSkill.OnTurnThink(FightAndDeathSkill.AttackStep.BEFORE_MOVE, Vector3.zero, true);
        }
        // The think callback is re-registered after every turn. This keeps the tile in the trap
        // faction for every later turn.
        MonoSingleton<TurnManager>.Instance.NotifyFinishedThink(TurnManager.Faction.FACTION_TRAP, OnTurnThink);
    }


    private void OnTurnAction()
    {
        DoActionTurn();
    }

    private void OnInnerTurn()
    {
        DoActionTurn();
    }

    private void DoActionTurn()
    {
        if (m_IsAboutToCollapse) {
            StartCoroutine(WaitForEntityToComeAndFinishTurnAfterPlayCollapsing());
        }
        else {
            NotifyTurnManagerForEndAction();
        }
    }

    private void NotifyTurnManagerForEndAction()
    {
		// The turn manager expects the completion call that matches the current phase. Notifying
		// the wrong one would leave that phase waiting.
		if(MonoSingleton<TurnManager>.Instance.IsInnerPhase)
			MonoSingleton<TurnManager>.Instance.NotifyFinishedInnerTurn(OnInnerTurn);
		else
			MonoSingleton<TurnManager>.Instance.NotifyFinishedAction(TurnManager.Faction.FACTION_TRAP, OnTurnAction);
    }

	/**
	 * get and register the delegate to call after the collpasing animation
	 * note that the Inner and turn action delegate can only be called once, so
	 * this delegate must be called inside them just before calling TurnManager.NotifyFinishedAction
	 */

    private Animator Animator {
        get {
            return GetComponentInChildren<Animator>();
        }
    }

    public void RegisterOnPlayCollapsingAnimCallback(System.Action callback)
    {
        m_OnPlayCollapsingAnimCallback = callback;
    }

    private void PlayCollapsingAnim()
    {
        if (m_HasStartedCollapsingAnim || m_IsCollapsed) {
            return;
        }
        m_HasStartedCollapsingAnim = true;
        // The guard flag makes this run once per collapse, so the callback, the effect and the
        // simultaneous links all fire only once.
        Animator.Play(COLLAPSING_ANIM_NAME);

        if (null != m_OnPlayCollapsingAnimCallback) {
            m_OnPlayCollapsingAnimCallback();
        }

        if (null != m_OnCollapseFX) {
            m_OnCollapseFX.Play();
        }

        // Linked tiles start their own collapse and timers here. The sequential case is handled
        // instead in FinishCollapse.
        if (m_AreLinkedTilesCollapsingSimultaneously) {
            foreach (var collapsableTile in m_LinkedCollapsableTiles) {
                collapsableTile.Collapse();
                StartCoroutine(collapsableTile.FinishCollapseAfterPlayCollapsing());
            }
        }
    }



    private IEnumerator WaitForEntityToComeAndFinishTurnAfterPlayCollapsing()
    {
        //if trigger by an actor entity, we need to move the entity before starting anim => SEE TONGUE's
        if (m_EntitiesThatWillTriggerTheCollapse.Count > 0) {
            // Each triggering entity must finish its move before the animation starts. Setting
            // IsGoingToMove then holds it while the tile collapses.
            yield return new WaitForEndOfFrame();  // this one avoids a race condition when the look at tween is executed right after having called this function

            foreach (var entity in m_EntitiesThatWillTriggerTheCollapse) {
                var moveMonitor = entity.GetComponent<MovingEntityMonitor>();
                if (moveMonitor != null) {
                    while(moveMonitor.IsMoving){
                        yield return null;
                    }
                    moveMonitor.IsGoingToMove = true;
                }
            }
        }

        PlayCollapsingAnim();

        // Wait one frame so the collapsing state is current, then wait for its length in seconds.
        yield return null;
        float clipDuration = Animator.GetCurrentAnimatorStateInfo(0).length;
        yield return new WaitForSeconds(clipDuration);
        FinishCollapse();

        NotifyTurnManagerForEndAction();

    }

    private IEnumerator FinishCollapseAfterPlayCollapsing()
    {
        PlayCollapsingAnim();

        yield return null;
        float clipDuration = Animator.GetCurrentAnimatorStateInfo(0).length;
        yield return new WaitForSeconds(clipDuration);
        FinishCollapse();
    }

    private void SetIsHarmfull(bool isHarmfull)
    {
        if (this.m_CollapsableFightAndDeathSkill != null) {
            this.m_CollapsableFightAndDeathSkill.IsHarmfull = isHarmfull;
        }
    }

    private void Attack(FightAndDeathSkill.AttackStep currentStep)
    {
        if (this.m_CollapsableFightAndDeathSkill != null) {
            this.m_CollapsableFightAndDeathSkill.OnKillVictimEvent();
        }
    }

    private void OnCollapsableKillVictimEvent()
    {
        MakeEntityOnMeFall();

        if (this.m_CollapsableFightAndDeathSkill != null) {
            this.m_CollapsableFightAndDeathSkill.OnTurnAction(FightAndDeathSkill.AttackStep.BEFORE_MOVE);
		}
    }

    public void DisableReachabilityUpdateWhenRestart()
    {
        m_ReachabilityUpdateDisabled = true;
    }

    public void CollapsePlayAnimAndFinishCollapseImmediately()
    {
        Collapse();
        PlayCollapsingAnim();

        FinishCollapse();
    }

    public void CollapseAndStartAnim()
    {
        Collapse();
        // Clearing the flag lets linked tiles collapse later without being blocked by the guard in
        // Collapse.
        m_IsAboutToCollapse = false;      // in order for the FinishCollapseAfterPlayAnim to work

        StartCoroutine(FinishCollapseAfterPlayCollapsing());
    }


    public override void Collapse()
    {
        // The two flags make Collapse idempotent. A second trigger during the animation has no
        // effect.
        if (m_IsAboutToCollapse || m_IsCollapsed) {
            return;
        }

        m_IsAboutToCollapse = true;
        base.Collapse();

        var mainCube = this.NavigationCube;

        if (m_FaceSupposedToCollapse == NavigationCube.Direction.UP) {
            // The tile only becomes harmful if its top was walkable before it was made unreachable
            // just below.
            if (NavigationCube.ReachabilityType.WALK_OR_CLIMB == mainCube.GetReachabilityByFaceID(NavigationCube.Direction.UP) ) {
                SetIsHarmfull(true);
            }
        }

        mainCube.SetReachabilityByFaceID(m_FaceSupposedToCollapse, NavigationCube.ReachabilityType.NOT_REACHABLE);
        // A collapsed top face is hidden from detection. A collapsing side face stays detectable.
        mainCube.CanBeDetected = m_FaceSupposedToCollapse != NavigationCube.Direction.UP;
    }

    private void FinishCollapse()
    {
        if (m_IsCollapsed) {
            return;
        }

        m_IsCollapsed = true;
        SendMessageUpwards("OnEntityCollapseEnded", SendMessageOptions.DontRequireReceiver);


        // In sequential mode each linked tile collapses instantly here, and its own FinishCollapse
        // then cascades further down the chain.
        if (!m_AreLinkedTilesCollapsingSimultaneously) {
            foreach (var linkedTile in m_LinkedCollapsableTiles) {
                linkedTile.CollapsePlayAnimAndFinishCollapseImmediately();
            }
        }

        if (m_CollapseSound != null) {
            m_CollapseSound.Play();
        }
        // Cleared last, so the tile is already marked collapsed when this flag drops.
        m_IsAboutToCollapse = false;
    }

    private void MakeEntityOnMeFall()
    {

        var mainCube = this.NavigationCube;

        if (mainCube.GetReachabilityByFaceID(m_FaceSupposedToCollapse) == NavigationCube.ReachabilityType.WALK_OR_CLIMB) {
            var entities = mainCube.GetEntitiesByFace(m_FaceSupposedToCollapse);
            foreach (var entity in entities) {
                if (!m_EntitiesThatWillActuallyCollapse.Contains(entity)) {
                    m_EntitiesThatWillActuallyCollapse.Add(entity);
                }
            }

        }

        if (m_EntitiesThatWillActuallyCollapse.Count > 0) {

            // The fall target is the configured tile if set, otherwise the cube directly below.
            // With neither, entities fall to the bottom.
            NavigationCube tileToAddEntityOn = m_TileToFallOn ?? NavigationCube.GetCubeByCubeAndDir(mainCube, NavigationCube.Direction.DOWN);

            foreach (var entity in m_EntitiesThatWillActuallyCollapse) {
                var fallingEntity = entity.GetComponentInChildren<FallingEntity>();
                if (null != fallingEntity) {

                    if (tileToAddEntityOn != null) {

                        var objectivePosition = new NavigationCube.Face(tileToAddEntityOn, NavigationCube.Direction.UP);

                        var localPosition = Vector3.zero;
                        var connector = entity.GetComponentInChildren<NavigationCubeConnector>();
                        if (connector != null) {
                            localPosition = connector.LocalPositionOnFace;
                        }

                        fallingEntity.StartFallToFace(objectivePosition, localPosition);

                        // The entity is registered on the landing face at once, before its fall
                        // animation ends.
                        tileToAddEntityOn.AddEntityToFace(fallingEntity.gameObject, NavigationCube.Direction.UP);
                    } else {
                        fallingEntity.StartFallToBottom();
                    }
                }
            }
        }
    }

    private bool CanEntityTriggerTile(GameObject gameObject, TriggerMode mode)
    {
        var tag = (TriggerMode.ENTER == mode) ? m_TagsOfEnterTriggerer : m_TagsOfExitTriggerer;
        return tag.Contains(gameObject.tag);
    }

    public void ResetForVinesBridge()
    {
        if (null != m_OnCollapseFX) {
            m_OnCollapseFX.Stop();
        }
        m_IsCollapsed = false;
        m_IsAboutToCollapse = false;
        m_HasStartedCollapsingAnim = false;
        m_EntitiesThatWillActuallyCollapse.Clear();
        m_EntitiesThatWillTriggerTheCollapse.Clear();
        var cube = this.NavigationCube;
        cube.CanBeDetected = !IsCollapsed;
        cube.SetReachabilityByFaceID(m_FaceSupposedToCollapse, NavigationCube.ReachabilityType.WALK_OR_CLIMB);
    }

    /**************************************/
    /***** Methods for CollapsableEntity **/
    /**************************************/
    public int NumEntries {
        get {
            return m_NumEntries;
        }
        set {
            m_NumEntries = value;
        }
    }

    private void OnAddRemoveFaceEntity(NavigationCube.AddRemoveFaceEntityMessageArgs messageArgs, CollapsableTile.TriggerMode eventType)
    {
        // Face add and remove events raised while the level reloads must not count as entries.
        if (MonoSingleton<LevelController>.Instance.IsRestarting) // Don't care if created by reload
            return;

        if (m_IsCollapsed) {
            return;
        }

        GameObject entity = messageArgs.Entity;

        bool canTrigger = CanEntityTriggerTile(entity, eventType);

        if (!canTrigger) {
            return;
        }

        if (messageArgs.Face.FaceID != m_FaceSupposedToCollapse) {
            return;
        }


        var entityFight = entity.GetComponent<FightAndDeathSkill>();
        if ((entityFight != null) && !entityFight.IsAlive) {
            return;
        }

        var player = PlayerController.OptionnalInstance;
        var companion = CompanionEntity.OptionnalInstance;

        //This is to workaround the NavMesh issue, where two characters enter the tile at nearly the same time, when no Actions happens in the same frame
        bool isPlayer = player != null && player.gameObject.Equals(entity);
        bool isCompanion = companion != null && companion.gameObject.Equals(entity);
        bool playerWithCompanion = isPlayer && player.IsFollowedByCompanion;
        bool companionWhenFollowing = isCompanion && companion.IsFollowing() && player != null;
        bool entityChanged = m_LastEntity != entity;
        bool needPairedEntity = playerWithCompanion || companionWhenFollowing;
        m_LastEntity = entity;

        // Only a change of entity between the player and a following companion toggles the
        // pairing. For an exit, the first of the pair is ignored.
        if (entityChanged && needPairedEntity) {
            // each time we enter, jump will we don't wait for the second entity, but for exit, we will wait
            m_WaitForPairedEntity = !m_WaitForPairedEntity;
            if (m_WaitForPairedEntity && eventType == TriggerMode.EXIT) {
                return;
            }
        }


        if (eventType == TriggerMode.EXIT) {

            //check if we exit to linked collapsable
            var face = NavigationCube.GetCubeFaceOwningEntity(entity);
            CollapsableTile entityOwningTile = null;
            if (face.IsValid) {
                entityOwningTile =  face.Cube.GetComponent<CollapsableTile>();
            }
            if (entityOwningTile != null) {
                if (m_LinkedCollapsableTiles.Contains(entityOwningTile)) {
                    return;
                }
            }
        }



        if (m_NumEntriesExitsBeforeCollapse == 0) {
            AddEntityToCollapseListAndCollapseIfNeeded(entity, eventType);
        }
        else {

            //number of times we entered this tile
            int curNumEntries = NumEntries + 1;
            if (m_WaitForPairedEntity == false) {
                // prevents adding the different entities after each entered together, allowing reset of pair entitie for multiple trigger and
                NumEntries = curNumEntries;
            }


            // curNumEntries-1 counts the events before this one. With the default 1, the first
            // entry only plays the trigger sound and the second collapses the tile.
            if ((curNumEntries-1) >= m_NumEntriesExitsBeforeCollapse && messageArgs.Face.FaceID == m_FaceSupposedToCollapse) {
                AddEntityToCollapseListAndCollapseIfNeeded(entity, eventType);
            }
            else if (m_WaitForPairedEntity == false && (null != m_TriggerSound)) {
                m_TriggerSound.Play();
            }
            if (!m_WaitForPairedEntity) {
                // When the player and companion move as a pair, listeners always receive the
                // companion.
                SendMessage("OnCollaspasbleTileNewEntityEntering", (playerWithCompanion || companionWhenFollowing) ? companion.gameObject
                            :  entity, SendMessageOptions.DontRequireReceiver);
            }

        }

    }

    void AddEntityToCollapseListAndCollapseIfNeeded(GameObject entity, TriggerMode eventType)
    {
        m_EntitiesThatWillTriggerTheCollapse.Add(entity);
        // Only entities parented under this tile on entry are queued to fall with it.
        if (eventType == TriggerMode.ENTER && entity.transform.parent == transform) {
            m_EntitiesThatWillActuallyCollapse.Add(entity);
        }
        if (m_WaitForPairedEntity == false) {
            Collapse();
        }
    }

    private void OnEntityAddedToFace(NavigationCube.AddRemoveFaceEntityMessageArgs messageArgs)
    {
        OnAddRemoveFaceEntity(messageArgs, TriggerMode.ENTER);
    }

    private void OnEntityRemovedFromFace(NavigationCube.AddRemoveFaceEntityMessageArgs messageArgs)
    {
        OnAddRemoveFaceEntity(messageArgs, TriggerMode.EXIT);
    }


    /*******************************/
    /******* State management knowledge *****/
    /*******************************/
    public override LevelController.StateData SaveStateData(bool isFirstSaveSinceSectionChange)
    {
        var stateData = base.SaveStateData(isFirstSaveSinceSectionChange);
        stateData.Add("numEntries", m_NumEntries);

        stateData.Add("reachabilityType", NavigationCube.GetReachabilityByFaceID(m_FaceSupposedToCollapse));

        return stateData;
    }

    public override void LoadStateData(LevelController.StateData stateData, bool isCurrentSection)
    {
        // Registration happens on every load, so the turn manager must tolerate repeated
        // registration of the same callbacks.
        MonoSingleton<TurnManager>.Instance.Register(TurnManager.Faction.FACTION_TRAP, OnTurnThink, OnTurnAction);
        MonoSingleton<TurnManager>.Instance.RegisterInnerTurn(TurnManager.InnerFaction.FACTION_ACTOR, OnInnerTurn);

        base.LoadStateData(stateData, isCurrentSection);

        // Parsing through ToString accepts the saved number whatever boxed numeric type it comes
        // back as.
        m_NumEntries = int.Parse(stateData["numEntries"].ToString());

        // Stay call to Awake for in case the collapsabletile is dynamically created
        gameObject.SetActive(false);
        gameObject.SetActive(true);

        m_IsAboutToCollapse = false;
        m_HasStartedCollapsingAnim = false;
        m_LastEntity = null;
        m_EntitiesThatWillActuallyCollapse.Clear();
        m_EntitiesThatWillTriggerTheCollapse.Clear();

        var mainCube = this.NavigationCube;
        mainCube.CanBeDetected = !m_IsCollapsed;

        // Skipped when DisableReachabilityUpdateWhenRestart was called, so the face keeps its
        // current reachability instead of the saved one.
        if (!m_ReachabilityUpdateDisabled) {
            var reach = (NavigationCube.ReachabilityType)stateData["reachabilityType"];
            mainCube.SetReachabilityByFaceID(m_FaceSupposedToCollapse, reach);
        }
    }

    private void OnLevelEntitiesStateDataLoaded(bool isCurrentSection)
    {
        // This runs after all entities load, so a restored tile never starts out harmful.
        SetIsHarmfull(false);
    }

}
