using UnityEngine;
using System.Linq;

/// <summary>
/// Sound name and audio source key value pair for inspector serialization purpose
/// </summary>
[System.Serializable]
public class StringAudioSourceDictionary : MonoDictionary<string, AudioSource>
{
}

/// <summary>
/// Sound name and random sound pitcher key value pair for inspector serialization purpose
/// </summary>
[System.Serializable]
public class StringRandomSoundPitcherDictionary : MonoDictionary<string, RandomSoundPitcher>
{
}

/// <summary>
/// Class used to play sound via animation events
/// </summary>
public class AnimEventSoundPlayer : MonoBehaviour, LevelController.ILevelEntity
{
    [Header("Sounds for 'OnPlaySound' Event")]
    [SerializeField]
    [Tooltip("The list of Audio source, associated with a sound id sent in the anim event.")]
    StringAudioSourceDictionary m_SimpleSound;

    [SerializeField]
    [Tooltip("The list of randomized Audio Source, associated with a sound id sent in the anim event.")]
    StringRandomSoundPitcherDictionary m_RandomizedSound;

    [Header("Sounds for 'OnStepSound' Event")]
    [SerializeField]
    [Tooltip("The sounds played when the player make a step on a stone material.")]
    RandomSoundPitcher m_StepOnStone;

    [SerializeField]
    [Tooltip("The sounds played when the player make a step on a vine material.")]
    RandomSoundPitcher m_StepOnVine;

    [SerializeField]
    [Tooltip("The sounds played when the player make a step into water.")]
    RandomSoundPitcher m_StepIntoWater;

    /// <summary>
    /// Starts muted. Only a state load for the current section unmutes it, so nothing plays before
    /// that.
    /// </summary>
    bool m_IsMuted = true;

    /// <summary>
    /// Method called on animation event, plays a sound
    /// depending on the key value in the parameter
    /// </summary>
    public void OnPlaySound(string soundId)
    {
        if (m_IsMuted)
            return;

        AudioSource simpleSound = null;
        // Simple sounds are checked first. An id in both dictionaries plays only the simple one,
        // and an unknown id plays nothing.
        if ( m_SimpleSound.TryGetValue(soundId, out simpleSound) )
        {
            simpleSound.Play();
        }
        else
        {
            RandomSoundPitcher randomSoundPitcher = null;
            if (m_RandomizedSound.TryGetValue(soundId, out randomSoundPitcher))
            {
                randomSoundPitcher.Play();
            }
        }
    }

    //------------------------------------------------------
    /// <summary>
    /// Method called on animation event, play a footstep sound
    /// depending on the ground it steps on.
    /// </summary>
    public void OnStepSound()
    {
        if (m_IsMuted)
            return;

        // Water is probed one unit above the actor and takes priority over the ground material.
        var waterEntity = MonoSingleton<WaterEffectManager>.Instance.GetWaterEntityAtWorldPosition(this.transform.position + Vector3.up, false);
        if (waterEntity != null)
        {
            m_StepIntoWater.Play();
        }
        else
        {
            // The material is read from the UP face of the cube below. With no cube, or with a
            // material other than stone or vine, no step sound plays.
            var downFace = NavigationCubeConnector.FindNearestCubeFace(this.gameObject.transform, NavigationCube.Direction.DOWN);
            var cube = downFace.Cube;
            
            if (cube != null)
            {
                switch (cube.GetMaterialByFaceID(NavigationCube.Direction.UP))
                {
                    case NavigationCube.MaterialType.STONE:
                        m_StepOnStone.Play();
                        break;
                    case NavigationCube.MaterialType.VINE:
                        m_StepOnVine.Play();
                        break;
                } 
            }
        }
    }

    #region Level Entity Function
    //Since these sounds are played from animation events, we can't stop these sounds with a transition correctly
    //therefore when we use the rewind / swap function, we need to mute these sounds.
    void OnBeforeLoadLevelEntitiesState(bool isCurrentSection)
    {
        //We also need to mute these sounds from a script or an event.
        m_IsMuted = true;
    }
    //------------------------------------------------------

    public LevelController.StateData SaveStateData(bool isFirstSaveSinceSectionChange)
    {
        // Returns null because there is no state to save; this entity only uses the load callbacks
        // to mute itself.
        return null;
    }

    public void LoadStateData(LevelController.StateData stateData, bool isCurrentSection)
    {

    }

    void OnLevelEntitiesStateDataLoaded(bool isCurrentSection)
    {
        // Entities outside the current section stay muted after a load.
        m_IsMuted = !isCurrentSection;
    }
    #endregion
}
