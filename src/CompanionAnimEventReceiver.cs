/*
 * Relays animation events from the companion's animated model to the components that act on them.
 * Start looks these up once: the death skill, companion entity and sound player on a parent, and
 * the root movement controller on this same object.
 */
using UnityEngine;

public class CompanionAnimEventReceiver : MonoBehaviour 
{
	private CompanionEntity m_Companion;
    private FightAndDeathSkill m_DeathSkill;
    private AnimEventSoundPlayer m_SoundPlayer;
    private RootMovementController m_RootMovementController;
    private WaterEffect[] m_WaterEffects = null;

	void Start()
	{
		m_Companion = transform.GetComponentInParent<CompanionEntity>();
        m_DeathSkill = transform.GetComponentInParent<FightAndDeathSkill>();
        m_SoundPlayer = transform.GetComponentInParent<AnimEventSoundPlayer>();
        m_RootMovementController = transform.GetComponent<RootMovementController>();
        m_WaterEffects = FindObjectsOfType<WaterEffect>();
	}

    #region AnimController Called

    void OnKillEnemy() 
    {
        m_DeathSkill.OnKillVictimEvent();
    }

	void OnUseUsable()
	{
		m_Companion.OnUseUsable();
	}

    void OnRootRotationMode(int rotationMode)
    {
        // The event's integer is cast straight to the enum, so it must equal the underlying value
        // of a RotationMode member.
        m_RootMovementController.RotationModeValue = (RootMovementController.RotationMode)rotationMode;
    }

    void OnRootTranslationMode(int translationMode) 
    {
        m_RootMovementController.TranslationModeValue = (RootMovementController.TranslationMode)translationMode;
    }

    void OnPlaySound(string soundId)
    {
        m_SoundPlayer.OnPlaySound(soundId);
    }

    void OnMoveInWater()
    {
        MonoSingleton<WaterEffectManager>.Instance.TriggerWaterEffect(transform.position, 0.15f);
    }
    
    // Combine step and on move in water effects.
    void OnStepSound()
    {
        m_SoundPlayer.OnStepSound();

        OnMoveInWater();

    }

    #endregion
    // Companion VFXs.

    void OnUseAbilityVFX() 
    {
        m_Companion.OnUseAbilityVFX();
    }

    void TriggerAbilityVFX(int elementIndex) 
    {
        // The index follows Element's declaration order: 0 is NONE, 1 FIRE, 2 WATER, 3 EARTH, 4
        // WIND, 5 VOID, 6 HOVER.
        CompanionAbilityController.Element element = (CompanionAbilityController.Element)elementIndex;
        m_Companion.TriggerAbilityVFX(element);
    }

    void TriggerGlideVFX(int step) 
    {
        m_Companion.TriggerGlideVFX(step);
    }
}
