/*
 * Hides the teleporter's meshes and plays its one-shot FX when activated. Loading level state
 * shows the meshes again with the FX off.
 */
using System.Collections.Generic;
using static LevelController;
using UnityEngine;

public class TeleporterEntity : MonoBehaviour, ILevelEntity
{
	[Tooltip( "The meshes that compose that teleporter.")]
	[SerializeField]
	protected List<GameObject> m_Meshes = null;

	[SerializeField]
	[Tooltip( "FX that will be played when the teleporter is activated. Use Non looping FX please." )]
	protected ParticleSystem m_OnActivateTeleporterFX = null;


	public void ActivateTeleporter()
	{
		EnableDisableMeshes( false );
	}

	
	private void EnableDisableMeshes( bool isEnabled, bool playVFX = true )
	{
		if( m_Meshes != null )
		{
			foreach( GameObject go in m_Meshes )
			{
				go.SetActive( isEnabled );
			}
		}

		if( m_OnActivateTeleporterFX != null )
		{
			// The FX plays only when the meshes are being hidden and playVFX is set; otherwise its
			// object is deactivated and stopped.
			bool showParticles = playVFX && !isEnabled;
			m_OnActivateTeleporterFX.gameObject.SetActive( showParticles );
			if( showParticles )
			{
				m_OnActivateTeleporterFX.Play();
			}
			else
			{
				m_OnActivateTeleporterFX.Stop();
			}
		}
	}


	#region ILevelEntity implementation

	public StateData SaveStateData( bool isFirstSaveSinceSectionChange )
	{
		return null;
	}

	public void LoadStateData( StateData stateData, bool isCurrentSection )
	{
		// With playVFX false, both calls leave the FX off, and the meshes end enabled.
		EnableDisableMeshes( false, false );
		EnableDisableMeshes( true, false );
	}

	#endregion
}
