/*
 * Runs a turn cycle over factions in enum order, with each participant being a delegate whose
 * Target is cast to MonoBehaviour. In the think phase, DoThink calls each faction's eligible think
 * delegates and waits until all report NotifyFinishedThink before the next faction thinks. After
 * the last faction, the DoAction coroutine fires every faction's action delegates and waits on
 * NotifyFinishedAction. DoTurnEndAction then runs turn-end delegates; when they finish, the turn
 * count rises and thinking restarts. Separately, StartInnerTurn walks the InnerFaction order the
 * same way, and DoAction waits for it. The current phase is inferred from which pending delegate
 * fields are non-null.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TurnManager : MonoSingleton<TurnManager>
{
	/// <summary>
	/// Value order is the think and action order. FACTION_COUNT only sizes the per-faction lists
	/// and the modulo wrap.
	/// </summary>
	public enum Faction
	{
		FACTION_ENVIRONMENT,
		FACTION_PLAYER,
		FACTION_TRAP,
		FACTION_NPC,
		FACTION_COUNT
	}

	/// <summary>
	/// GotoNextInnerFaction steps through these in order and stops the inner turn on reaching
	/// FACTION_COUNT.
	/// </summary>
	public enum InnerFaction
	{
		FACTION_USE_ICON_BEFORE_MOVE,
		FACTION_PLATFORM,
		FACTION_WIND,
		FACTION_LASER,
		FACTION_ACTOR,
		FACTION_USE_ICON_AFTER_MOVE,
		FACTION_COUNT
	}
	
	public delegate void ThinkDelegate();

	public delegate void ActionDelegate();

	public delegate void TurnEndDelegate();

	/********************* Variables / Objects *********************/

	// Protected

	protected List<ThinkDelegate> m_ThinkDelegates = new List<ThinkDelegate>();
	protected List<ActionDelegate> m_ActionDelegates = new List<ActionDelegate>();
    protected List<ActionDelegate> m_InnerDelegates = new List<ActionDelegate>();
	protected List<TurnEndDelegate> m_TurnEndDelegates = new List<TurnEndDelegate>();

    /// <summary>
    /// Holds the actor-faction inner delegates whose owners are tagged Player or Companion, so
    /// RegisterInnerTurn can put them back at the end of the actor list.
    /// </summary>
    protected ActionDelegate m_InnerTurnPlayerAndCompanionDelegatesOnlyUsedDuringRegistration;

	
	// Runtime

	// 保存了去重后的 think delegates。 每一个回合 思考阶段时， 会通过以下步骤创建这个相当于指针类型存在的值
	// 1. 遍历当前 faction 所有 think delegate。 
	// 2. 判断委托的拥有者是否处于  active状态
	// 3. 如果是有效对象，那么就把这个 think delegate 加到 m_DuplicateThinkDelegates 中
	protected ThinkDelegate m_DuplicateThinkDelegates;

	// 保存了去重后的 action delegates， 保存消息位置与 think 类似， 是在 action 阶段完成的
	protected ActionDelegate m_DuplicateActionDelegates;
	
	// 保存了因为陷阱导致角色速度变化， 通知的 InnerTurn 触发器， 作为一个回合，要等待此期间的 delegates 执行完毕才能开始下一个回合
	protected ActionDelegate m_DuplicateInnerDelegates;
	
	// 保存了去重后的 turnEnd delegate。 保存位置在 turn end 阶段
	protected TurnEndDelegate m_DuplicateTurnEndDelegate;

	/// <summary>
	/// Raised each time a turn-end phase finishes or finds nothing to run, just before thinking
	/// restarts.
	/// </summary>
	protected int m_TurnCount;

    protected Faction m_CurrentFaction;
    public int TurnCount
    {
        get { return m_TurnCount; }
    }
    public Faction CurrentFaction
    {
        get { return m_CurrentFaction; }
    }

    protected InnerFaction m_CurrentInnerFaction;
    public InnerFaction CurrentInnerFaction
    {
        get { return m_CurrentInnerFaction; }
    }

    [SerializeField, Tooltip("The little delay in second between the start of the action phase of each factions.")]
    private float m_DelayBetweenActionPhaseOFDifferentFactions = 0.2f;

    /********************* Getters & Setters *********************/
    public bool IsThinkPhase
    {
        get { return (m_DuplicateThinkDelegates != null); }
    }

    public bool IsPlayerThinkingPhase
    {
        get { return IsThinkPhase && (m_CurrentFaction == Faction.FACTION_PLAYER); }
    }

    public bool IsActionPhase
    {
        // True whenever no think, inner or turn-end set is pending. This includes idle time before
        // StartFirstTurn, and it ignores pending actions.
        get { return (m_DuplicateThinkDelegates == null) &&
                     (m_DuplicateInnerDelegates == null) &&
                     (m_DuplicateTurnEndDelegate == null); }
    }

    public bool IsInnerPhase
    {
        get { return (m_DuplicateInnerDelegates != null); }
    }
    public bool IsTurnEndPhase
    {
        get { return (m_DuplicateTurnEndDelegate != null); }
    }

    /********************* Methods *********************/

    protected override void Awake()
    {
        base.Awake();

        // One null slot per enum value, so the lists can be indexed by faction and
        // Delegate.Combine can start from null.
        for( int i = 0; i < (int)Faction.FACTION_COUNT; ++i )
		{
			m_ThinkDelegates.Add( null );
			m_ActionDelegates.Add( null );
			m_TurnEndDelegates.Add( null );
		}

        for (int i = 0; i < (int)InnerFaction.FACTION_COUNT; ++i)
        {
            m_InnerDelegates.Add(null);
        }

        
    }

    // Begin shit code

    // This function is a hack to ensure runtime & static trunking placed objects reset all values appropriately when reloading the scene.

    public void ResetRuntime()
    {
        // Drops every registration and pending set and returns to the environment faction at turn
        // 0; entities must register again afterwards.
        for( int i = 0; i < (int)Faction.FACTION_COUNT; ++i )
		{
			m_ThinkDelegates[i] = null;
			m_ActionDelegates[i] = null;
			m_TurnEndDelegates[i] = null;
		}

        for (int i = 0; i < (int)InnerFaction.FACTION_COUNT; ++i)
		{
			m_InnerDelegates[i] = null;
		}

        m_DuplicateThinkDelegates				= null;
        m_DuplicateActionDelegates              = null;
		m_DuplicateInnerDelegates			    = null;
        m_DuplicateTurnEndDelegate              = null;

        m_InnerTurnPlayerAndCompanionDelegatesOnlyUsedDuringRegistration = null;

        m_TurnCount 							= 0;
		m_CurrentFaction						= Faction.FACTION_ENVIRONMENT;
        m_CurrentInnerFaction                   = InnerFaction.FACTION_USE_ICON_BEFORE_MOVE;
    }

    // End shit code

    /********************* Faction Methods *********************/

    protected int GetThinkDelegateCount( Faction faction )
	{
		if( m_ThinkDelegates[(int)faction] == null )
		{
			return 0;
		}

		// Counts every invocation entry, so a delegate added twice counts twice.
		return m_ThinkDelegates[(int)faction].GetInvocationList().Length;
	}

	protected int GetActionDelegateCount( Faction faction )
	{
		if( m_ActionDelegates[(int)faction] == null )
		{
			return 0;
		}

		return m_ActionDelegates[(int)faction].GetInvocationList().Length;
	}
	
    protected int GetTurnEndDelegateCount( Faction faction )
	{
		if( m_TurnEndDelegates[(int)faction] == null )
		{
			return 0;
		}

		return m_TurnEndDelegates[(int)faction].GetInvocationList().Length;
	}

    protected int GetInnerTurnDelegateCount(InnerFaction faction)
    {
        if (m_InnerDelegates[(int)faction] == null)
        {
            return 0;
        }

        return m_InnerDelegates[(int)faction].GetInvocationList().Length;
    }

    // Called at the start of the turn
    protected void DoThink()
	{
		if( m_ThinkDelegates[(int)m_CurrentFaction] != null )
		{
			// A snapshot for this turn only: owners that are destroyed, inactive in the hierarchy
			// or disabled are skipped but stay registered. A static method has a null Target and
			// is skipped; a non-MonoBehaviour target makes the cast throw.
			foreach (System.Delegate thinkDelegate in m_ThinkDelegates[(int)m_CurrentFaction].GetInvocationList())
			{
                MonoBehaviour entity = (MonoBehaviour)thinkDelegate.Target;

				if( entity != null &&
					entity.gameObject.activeInHierarchy &&
					entity.enabled )
				{
                    m_DuplicateThinkDelegates += thinkDelegate as ThinkDelegate;
				}
			}
		}

		// With no eligible thinker, this advances at once and recurses through the following
		// factions.
		if( m_DuplicateThinkDelegates == null )
		{
			GotoNextThinkingFaction();
		}
		else
		{
			// Each thinker must later call NotifyFinishedThink with its own delegate; the faction
			// stays here until the set is empty.
			m_DuplicateThinkDelegates();
		}
	}

    protected IEnumerator DoAction() 
	{
        // Wait for any inner turn to finish
        while (IsInnerPhase)
        {
            yield return new WaitForEndOfFrame();
        }

        List<ActionDelegate> actionDelegateToCallForEachFaction = new List<ActionDelegate>();
        
		
		// Builds one eligible list per faction for ordered firing, plus the combined pending set
		// that NotifyFinishedAction drains.
		for(int faction = 0; faction < (int)Faction.FACTION_COUNT; faction++)
		{
			actionDelegateToCallForEachFaction.Add(null);
            
            if (m_ActionDelegates[faction] != null) 
			{
				foreach (System.Delegate actionDelegate in m_ActionDelegates[faction].GetInvocationList())
				{
					MonoBehaviour entity = (MonoBehaviour)actionDelegate.Target;

					if (entity != null &&
						entity.gameObject.activeInHierarchy &&
						entity.enabled)
					{
						actionDelegateToCallForEachFaction[faction] += actionDelegate as ActionDelegate;
						m_DuplicateActionDelegates += actionDelegate as ActionDelegate;
					}
				}
			}
		}

        // Always wait at least 1 frame
        yield return null;
        
		// Fires in enum order, waiting the delay only after factions that had actions. Entry comes
		// with the counter wrapped to ENVIRONMENT, and the three increments leave it at NPC, the
		// faction NotifyFinishedAction checks for.
		for(int faction = 0; faction < (int)Faction.FACTION_COUNT; faction++)
		{
			if(actionDelegateToCallForEachFaction[faction] != null)
			{
            	actionDelegateToCallForEachFaction[faction]();
            	yield return new WaitForSeconds(m_DelayBetweenActionPhaseOFDifferentFactions);
			}
            if (faction < ((int)Faction.FACTION_COUNT - 1))
            {
                IncreaseCurrentFactionCounter();
            }
		}

		// Covers an action phase with nothing pending, including actions that all reported
		// finished while being called. Otherwise the last NotifyFinishedAction starts the turn
		// end.
		if( m_DuplicateActionDelegates == null && IsActionPhase )
		{
			DoTurnEndAction();
		}
	}

	protected void DoTurnEndAction()
	{
		// Wraps NPC back to ENVIRONMENT so the next DoThink starts with the first faction.
		IncreaseCurrentFactionCounter();

		// Unlike thinking, turn-end delegates of all factions are gathered and started together.
		for( int i = 0; i < (int)Faction.FACTION_COUNT; ++i )
		{
			if( m_TurnEndDelegates[i] != null )
		    {
				foreach (System.Delegate turnEndDelegate in m_TurnEndDelegates[i].GetInvocationList())
			    {
					MonoBehaviour entity = (MonoBehaviour)turnEndDelegate.Target;

					if(entity != null &&
						entity.gameObject.activeInHierarchy &&
						entity.enabled )
					{
                        m_DuplicateTurnEndDelegate += turnEndDelegate as TurnEndDelegate;
				    }
			    }
            }
		}

        if( m_DuplicateTurnEndDelegate != null )
		{
			m_DuplicateTurnEndDelegate();
		}
        else
        {
	        // An empty turn end counts the turn and starts thinking straight away.
	        ++m_TurnCount;
	        DoThink();
		}
	}

    /********************* Register/UnRegister Methods *********************/
	
	public void Register( Faction faction, ThinkDelegate thinkFunc, ActionDelegate actionFunc, bool shouldCallImmediately = false )
	{
		// Remove then Combine keeps a single copy and moves it to the end of the list. A null
		// function leaves the list unchanged.
		m_ThinkDelegates[(int)faction] = (ThinkDelegate)System.Delegate.Remove( m_ThinkDelegates[(int)faction], thinkFunc );
		m_ThinkDelegates[(int)faction] = (ThinkDelegate)System.Delegate.Combine( m_ThinkDelegates[(int)faction], thinkFunc );

		m_ActionDelegates[(int)faction] = (ActionDelegate)System.Delegate.Remove( m_ActionDelegates[(int)faction], actionFunc );
		m_ActionDelegates[(int)faction] = (ActionDelegate)System.Delegate.Combine( m_ActionDelegates[(int)faction], actionFunc );

		// Covers registration after this faction's slot has already come in the current cycle. The
		// think delegate joins the pending set only if its faction is thinking now; otherwise it
		// is called without being awaited. The action joins the pending set only during the action
		// phase.
		if( shouldCallImmediately && (faction <= m_CurrentFaction) )
		{
			if( thinkFunc != null )
			{
				if( m_DuplicateThinkDelegates != null && (faction == m_CurrentFaction) )
				{
					m_DuplicateThinkDelegates += thinkFunc;
				}

				thinkFunc();
			}
			
			if( actionFunc != null && IsActionPhase)
			{
				m_DuplicateActionDelegates += actionFunc;
				actionFunc();
			}
		}
	}
	
	public void UnRegister( Faction faction, ThinkDelegate thinkFunc, ActionDelegate actionFunc )
	{
		if( GetThinkDelegateCount( faction ) != 0 &&
			thinkFunc != null )
		{
			m_ThinkDelegates[(int)faction] = (ThinkDelegate)System.Delegate.Remove( m_ThinkDelegates[(int)faction], thinkFunc );
		}

		if( GetActionDelegateCount( faction ) != 0 &&
			actionFunc != null )
		{
			m_ActionDelegates[(int)faction] = (ActionDelegate)System.Delegate.Remove( m_ActionDelegates[(int)faction], actionFunc );
		}
	}
	
    public void RegisterTurnEndDelegate( Faction faction, TurnEndDelegate turnEndFunc )
	{
		// No Remove first, so registering twice makes the delegate run twice each turn end, and it
		// then needs two NotifyFinishedTurnEnd calls.
		m_TurnEndDelegates[(int)faction] = (TurnEndDelegate)System.Delegate.Combine( m_TurnEndDelegates[(int)faction], turnEndFunc ); 
	}

    public void UnRegisterTurnEndDelegate( Faction faction, TurnEndDelegate turnEndFunc )
	{
		if( GetTurnEndDelegateCount( faction ) != 0 )
		{
			m_TurnEndDelegates[(int)faction] = (TurnEndDelegate)System.Delegate.Remove( m_TurnEndDelegates[(int)faction], turnEndFunc ); 
		}
	}

    /********************* After-Register-General Methods *********************/

    protected void IncreaseCurrentFactionCounter()
    {
        // Wraps by modulo: NPC (3) + 1 = 4, and 4 % 4 = 0 gives ENVIRONMENT.
        m_CurrentFaction = (Faction)(((int)m_CurrentFaction + 1) % (int)(Faction.FACTION_COUNT));
    }

    protected void GotoNextThinkingFaction()
    {
        // After the last faction has thought, the counter wraps and the action coroutine starts;
        // otherwise the next faction thinks.
        if( ((int)m_CurrentFaction + 1) == (int)Faction.FACTION_COUNT )
		{
            IncreaseCurrentFactionCounter();

			StartCoroutine(DoAction());
		}
		else
		{
            IncreaseCurrentFactionCounter();

			DoThink();
		}
    }

    public void NotifyFinishedThink( Faction faction, ThinkDelegate thinkFunc )
	{
		// Notifications outside a think phase are ignored. The -= removes one matching entry.
		if( m_DuplicateThinkDelegates != null )
		{
			m_DuplicateThinkDelegates -= thinkFunc;
			
			if( m_DuplicateThinkDelegates == null )
			{
				GotoNextThinkingFaction();
			}
		}
	}

    public void NotifyFinishedAction(Faction faction, ActionDelegate actionFunc)
    {
        if( m_DuplicateActionDelegates != null )
		{
			m_DuplicateActionDelegates -= actionFunc;
			
			// The turn end starts only once the set is empty and DoAction has reached NPC. Earlier
			// completions are left to the check at the end of DoAction.
			if( m_DuplicateActionDelegates == null &&
				m_CurrentFaction == Faction.FACTION_NPC )
			{
				DoTurnEndAction();
			}
		}
    }

    public void NotifyFinishedTurnEnd( Faction faction, TurnEndDelegate turnEndFunc )
	{
		if( m_DuplicateTurnEndDelegate != null )
		{
			m_DuplicateTurnEndDelegate -= turnEndFunc;

			if( m_DuplicateTurnEndDelegate == null )
			{
				++m_TurnCount;
				DoThink();
			}
		}
	}

    public void StartFirstTurn()
    {
        // Resets only the faction; the turn count and pending sets stay as they are.
        m_CurrentFaction = Faction.FACTION_ENVIRONMENT;
	    DoThink();
    }

    /********************* Register/UnRegister Methods for inner turns*********************/
	
	// The delegate given should be attached to MonoBehaviour scripts so that they are dissociated when the script is disabled or the object destroyed
	public void RegisterInnerTurn( InnerFaction faction, ActionDelegate innerDelegate )
	{
        if (faction == InnerFaction.FACTION_ACTOR)
        {
            MonoBehaviour entity = innerDelegate.Target as MonoBehaviour;
            if (entity != null)
            {
                // Matches on the owning component's game object tag.
                if (entity.tag == "Player" || entity.tag == "Companion") 
                {
                    m_InnerTurnPlayerAndCompanionDelegatesOnlyUsedDuringRegistration += innerDelegate;
                }
            }
        }
		m_InnerDelegates[(int)faction] = (ActionDelegate)System.Delegate.Combine( m_InnerDelegates[(int)faction], innerDelegate );
        if (faction == InnerFaction.FACTION_ACTOR)
        {
            // Moves the recorded player and companion entries to the end of the actor list, so
            // they are called after the other actors.
            m_InnerDelegates[(int)faction] = (ActionDelegate)System.Delegate.Remove(m_InnerDelegates[(int)faction], m_InnerTurnPlayerAndCompanionDelegatesOnlyUsedDuringRegistration);
            m_InnerDelegates[(int)faction] = (ActionDelegate)System.Delegate.Combine(m_InnerDelegates[(int)faction], m_InnerTurnPlayerAndCompanionDelegatesOnlyUsedDuringRegistration);
        }
    }
	
	public void UnRegisterInnerTurn( InnerFaction faction, ActionDelegate innerDelegate )
	{
		if (faction == InnerFaction.FACTION_ACTOR)
		{
			// Keeps the side list in step, so a removed actor is not put back by a later
			// registration.
			m_InnerTurnPlayerAndCompanionDelegatesOnlyUsedDuringRegistration = (ActionDelegate)System.Delegate.Remove(m_InnerTurnPlayerAndCompanionDelegatesOnlyUsedDuringRegistration, innerDelegate);
		}

		// Returning early still leaves the side list updated.
		if( GetInnerTurnDelegateCount( faction ) == 0 )
		{
			return;
		}
		
		m_InnerDelegates[(int)faction] = (ActionDelegate)System.Delegate.Remove( m_InnerDelegates[(int)faction], innerDelegate );
	}

	/********************* After-Register-InnerTurn Methods *********************/
	
	public void NotifyFinishedInnerTurn( ActionDelegate innerDelegate )
	{
		if( m_DuplicateInnerDelegates != null )
		{
			m_DuplicateInnerDelegates -= innerDelegate;
			
			if( m_DuplicateInnerDelegates == null )
			{
				GotoNextInnerFaction();
			}
		}
	}

    protected void StartInnerTurnOfCurrentFaction()
    {
        // A per-faction snapshot using the same active-and-enabled filter as the main phases. It
        // is added to the pending set before being invoked, so synchronous completions find it.
        ActionDelegate innerDelegatesToCall = null;
        if( m_InnerDelegates[(int)m_CurrentInnerFaction] != null )
		{
			foreach (System.Delegate innerDelegate in m_InnerDelegates[(int)m_CurrentInnerFaction].GetInvocationList())
			{
				MonoBehaviour entity = (MonoBehaviour)innerDelegate.Target;

				if( entity != null &&
					entity.gameObject.activeInHierarchy &&
					entity.enabled )
				{
					innerDelegatesToCall += innerDelegate as ActionDelegate;
				}
			}
		}

        if (innerDelegatesToCall != null)
        {
            m_DuplicateInnerDelegates += innerDelegatesToCall;

            innerDelegatesToCall();
        }
        else
        {
            GotoNextInnerFaction();
        }
    }

    protected void GotoNextInnerFaction()
    {
        // Past the last value, the counter wraps to the first and nothing more starts. The pending
        // set stays null, which releases DoAction's wait.
        m_CurrentInnerFaction = (InnerFaction)((int)m_CurrentInnerFaction + 1);
        if (m_CurrentInnerFaction == InnerFaction.FACTION_COUNT)
        {
            // Loop back to the first
            m_CurrentInnerFaction = InnerFaction.FACTION_USE_ICON_BEFORE_MOVE;
        }
        else
        {
            StartInnerTurnOfCurrentFaction();
        }
    }

    // Called by trap: should happen only after thinking phase
    public void StartInnerTurn()
    {
        // Starts only from the first inner faction, with no inner turn pending and outside the
        // action phase. Calls made while an inner turn is running are ignored.
        if( m_CurrentInnerFaction == InnerFaction.FACTION_USE_ICON_BEFORE_MOVE &&
            !IsInnerPhase &&
            !IsActionPhase )
        {
		    StartInnerTurnOfCurrentFaction();
        }
    }
}
