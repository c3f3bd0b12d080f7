using UnityEngine;
using System.Collections;
using System.Linq;

/// <summary>
/// The tile that is cracked and wait for
/// </summary>
[RequireComponent(typeof(Animator))]
[RequireComponent(typeof(CollapsableTile))]

public class CrackedTile : MonoBehaviour, LevelController.ILevelEntity
{

    [Tooltip("An Earthquake tile can only be cracked by an earthquake.")]
    [SerializeField]
    private bool m_IsEarthquakeTile;

    [SerializeField]
    [Tooltip("Should the tile only crack an not collapse when triggered by an earthquake")]
    private bool m_IsEarthquakeCrackOnlyTile;

    private Coroutine m_WaitToCrackCoroutineHandle;

    private bool m_IsInManualCrackMode;

    public bool IsInManualCrackMode
    {
        get { return this.m_IsInManualCrackMode; }
        set { this.m_IsInManualCrackMode = value; }
    }

    private int m_NumTurnBeforeEarthquakeCollapse = -1;
    private int m_GotCrackedByEarthquakeTurnCount = -1;


    void Start()
    {
        if ( this.m_IsEarthquakeTile ) {
            this.IsInManualCrackMode = true;
        }
    }

    void OnCollaspasbleTileNewEntityEntering(GameObject entity)
    {
        // currently, crossing a cracked tile do not crack it again
        if (TileNumEntries != 1) {
            return;
        }

        // CASE 1 : An entity enters inside the crackable tile that is not broken.
        if (IsInManualCrackMode && !m_IsCracked) {
            // In manual mode an intact tile ignores entries. The count goes back to 0 so a later
            // Crack call decides.
            TileNumEntries = 0;
        }

        // CASE 2 : The animation needs to be played, wait for correct actor to do that.
        else {
            this.m_IsCracked = true;
            if (m_WaitToCrackCoroutineHandle != null) {
                StopCoroutine(m_WaitToCrackCoroutineHandle);
            }
            this.m_WaitToCrackCoroutineHandle = StartCoroutine(WaitForEntityToStopMovingAndPlayAnim(entity));
        }

    }

	// The crack might have to wait for the entity to be still before playing and at the same time notify the turn manager.
    private IEnumerator WaitForEntityToStopMovingAndPlayAnim(GameObject entity)
    {
        yield return new WaitForEndOfFrame();  // this one avoids a race condition when the look at tween is executed right after having called this function

        //Wait for entity to finish its move
        var moveMonitor = entity.GetComponent<MovingEntityMonitor>();
        if (moveMonitor != null) {
            while (moveMonitor.IsMoving) {
                yield return null;
            }
        }

        PlayCrackTileAnim();
        this.m_WaitToCrackCoroutineHandle = null;

        if ( ! this.m_IsEarthquakeTile) {
            // A normal crack ends the trap action once the animation starts. Earthquake tiles wait
            // for the wave's turn count.
            MonoSingleton<TurnManager>.Instance.NotifyFinishedAction(TurnManager.Faction.FACTION_TRAP, OnNormalCrackTileTurnAction );
        }
        // else wait for the per tile earthquake wave propagation (TurnCount == turnInWhichTileGotCracked + m_NumTurnBeforeEarthquakeCollapse)

    }

    public void PlayCrackTileAnim()
    {
        this.GetComponent<Animator>().Play("Cracked");
    }



    /// <summary>
    /// This is static, shared by every CrackedTile. It holds the last turn in which an environment
    /// action ran.
    /// </summary>
    private static int m_LastActionTurnCount = -1;

    public bool IsCracked
    {
        //When multiple earthquake per level there might be an issue there
        get { return this.m_IsCracked || this.TileNumEntries == 1; }
    }

    public void Crack(bool isEarthquake = false)
    {
        if (isEarthquake) {
            if (m_GotCrackedByEarthquakeTurnCount >= 0) {
                return; // do not crack a tile that is already marked cracked
            }

            int turnCount = this.TurnCount;
            // If an action already ran in this turn, the collapse is delayed one extra turn. So a
            // tile cracked now collapses 2 turns later instead of 1.
            m_NumTurnBeforeEarthquakeCollapse = (turnCount == m_LastActionTurnCount) ? 2 : 1; // In case no action happend between the last

            m_GotCrackedByEarthquakeTurnCount = turnCount;
        }

        this.m_IsCracked = true;
        // Setting the count to 1 makes the next qualifying entry collapse the tile under the
        // default threshold.
        this.TileNumEntries = 1;
    }

    private bool m_IsCracked = false;                   //because cannot track number of entry when using physic to stave on the tile

    private CollapsableTile CollapsableTile { get { return GetComponent<CollapsableTile>(); } }
    private int TileNumEntries
    {
        get { return this.CollapsableTile.NumEntries; }
        set { this.CollapsableTile.NumEntries = value; }
    }

    private int TurnCount
    {
        get { return MonoSingleton<TurnManager>.Instance.TurnCount; }
    }

    /// <summary>
    /// Gets called for every tile with crack ability by the turn manager
    /// </summary>
    private void OnEarthquakeTurnThink()
    {
        // The tile acts only on the exact turn that is its crack turn plus its delay. On that turn
        // it cracks its uncracked earthquake neighbours, which then collapse on their own later
        // turns.
        if (m_GotCrackedByEarthquakeTurnCount < 0 || TurnCount != (m_GotCrackedByEarthquakeTurnCount + m_NumTurnBeforeEarthquakeCollapse)) {
            // The crack tile has just been cracked or is too far from last tile cracked (avoid immediate next crack and far crack

        } else {

            // propagate to the tile in 4 directions (even though the player cannot go through walls, it is more consequent looking from code view than from gameplay point of view)

            var pathLinks = GetComponent<NavigationCube>().GetPathLinks(NavigationCube.PathLinksSearchMask.NOT_REACHABLE);

            var earthquakeCrackPropagationTiles =
                pathLinks
                .Where(arg => ((arg.DestinationFace.Cube.gameObject != this.gameObject))) // we have an included dimension that would break the logic
                .Select(arg => arg.DestinationFace.Cube.GetComponent<CrackedTile>() )
                .Where(arg => arg != null && arg.m_IsEarthquakeTile && ! arg.IsCracked);

            foreach (var crackTile in earthquakeCrackPropagationTiles) {
                crackTile.Crack(true);
                crackTile.PlayCrackTileAnim();
            }

            if (!this.m_IsEarthquakeCrackOnlyTile) {
                this.CollapsableTile.CollapsePlayAnimAndFinishCollapseImmediately();

                var player = PlayerController.OptionnalInstance;
                if (null != player) {
                    player.PleaseStartAnInnerTurnWhenPossible();
                }

            }
        }

        // Recursive call while the level is alive
        MonoSingleton<TurnManager>.Instance.NotifyFinishedThink(TurnManager.Faction.FACTION_ENVIRONMENT, OnEarthquakeTurnThink);
    }

    private void OnEarthquakeTurnAction()
    {
        m_LastActionTurnCount = TurnCount;
        MonoSingleton<TurnManager>.Instance.NotifyFinishedAction(TurnManager.Faction.FACTION_ENVIRONMENT, OnEarthquakeTurnAction );

    }


    private void OnNormalCrackTileTurnAction()
    {
        if (null == m_WaitToCrackCoroutineHandle) {
            MonoSingleton<TurnManager>.Instance.NotifyFinishedAction(TurnManager.Faction.FACTION_TRAP, OnNormalCrackTileTurnAction);
        }
        // otherwise wait for the animation to be displayed before taking another action
    }


    /*******************************/
    /******* State management knowledge *****/
    /*******************************/
    public LevelController.StateData SaveStateData(bool isFirstSaveSinceSectionChange)
    {
        // A crack is not saved. Loading always restores the tile as uncracked.
        return null;
    }

    public void LoadStateData(LevelController.StateData data, bool isCurrentSection)
    {
        if (m_IsEarthquakeTile) {
            MonoSingleton<TurnManager>.Instance.Register(TurnManager.Faction.FACTION_ENVIRONMENT, OnEarthquakeTurnThink, OnEarthquakeTurnAction);
        } else {
            MonoSingleton<TurnManager>.Instance.Register(TurnManager.Faction.FACTION_TRAP, null, OnNormalCrackTileTurnAction);
        }

        if (this.m_WaitToCrackCoroutineHandle != null) {
            StopCoroutine(this.m_WaitToCrackCoroutineHandle);
            this.m_WaitToCrackCoroutineHandle = null;
        }

        this.m_IsCracked = false;
        this.m_GotCrackedByEarthquakeTurnCount = -1;
        this.m_NumTurnBeforeEarthquakeCollapse = -1;
        // Resetting the shared static here affects every CrackedTile.
        m_LastActionTurnCount = -1;
    }

    private void OnLevelEntitiesStateDataLoaded(bool isCurrentSection)
    {
        // Stay call to Awake for in case the collapsabletile is dynamically created
        gameObject.SetActive(false);
        gameObject.SetActive(true);
    }
}
