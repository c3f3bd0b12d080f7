/*
 * Exposes a checkpoint's inspector-set kind and display face, and tracks whether the checkpoint
 * has been reached, saving and loading only that flag through the level's state data.
 */
using UnityEngine;

/// <summary>
/// Handle display and checkpoint positionning on checkpointss
/// </summary>
[RequireComponent(typeof(NavigationCube))]
public class CheckpointTrigger : MonoBehaviour, LevelController.ILevelEntity 
{
	public enum Sequence
	{
		SECTION_START,
		SECTION_END_FINISH_LEVEL,
		SECTION_END,
		NONE
	} 

	[SerializeField]
	[Tooltip( "Type of checkpoint (level start, end...)" )]
	private Sequence m_Type;
	public Sequence Type
	{
		get
		{
			return m_Type;
		}
	}

	[SerializeField]
	[Tooltip( "Face this checkpoint should be displayed on" )]
	private NavigationCube.Direction m_Face = NavigationCube.Direction.UP;
	public NavigationCube.Direction Face
	{
		get
		{
			return m_Face;
		}
	}

	private bool m_HasBeenReached = false;
	public bool HasBeenReached
	{
		get { return m_HasBeenReached; }
		set { m_HasBeenReached = value; }
	}

	/// <summary>
	/// The section-change argument is not read; the same single entry is written on every call.
	/// </summary>
	public LevelController.StateData SaveStateData( bool isFirstSaveSinceSectionChange )
	{
		return new LevelController.StateData() 
		{ 
			{ "m_HasBeenReached", m_HasBeenReached}  
		};
	}
	
	public void LoadStateData( LevelController.StateData stateData, bool isCurrentSection )
	{
		// Reads back the key written by SaveStateData and casts it to bool, so both key names must
		// stay identical.
		m_HasBeenReached = ( bool )stateData[ "m_HasBeenReached" ];
	}
}
