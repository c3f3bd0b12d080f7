/*
 * Receives animation events on an enemy's animated child and forwards them to components on this
 * object or its parents: the death skill, one of the AI movement entities and the sound player.
 * All lookups are cached once in Awake. The private handlers are reached through Unity animation
 * events, which call methods by name.
 */
using UnityEngine;

public class EnemyAnimEventReceiver : MonoBehaviour
{
    private FightAndDeathSkill m_DeathSkill;
    private PatrollingEntity m_PatrollingEntity;
    private StalkerEntity m_StalkerEntity;
    private StraightLineAIEntity m_StraightLineAIEntity;

    private AnimEventSoundPlayer m_SoundPlayer;
    private WaterEffect[] m_WaterEffects;

    void Awake()
    {
        m_DeathSkill = transform.GetComponentInParent<FightAndDeathSkill>();
        m_PatrollingEntity = transform.GetComponentInParent<PatrollingEntity>();
        m_StalkerEntity = transform.GetComponentInParent<StalkerEntity>();
        m_StraightLineAIEntity = transform.GetComponentInParent<StraightLineAIEntity>();
        m_SoundPlayer = transform.GetComponentInParent<AnimEventSoundPlayer>();
        m_WaterEffects = FindObjectsOfType<WaterEffect>();
    }

    private void OnKillEnemy()
    {
        m_DeathSkill.OnKillVictimEvent();
    }

    private void OnDieEnd()
    {
        m_DeathSkill.OnDeathAnimFinished();
    }

    public void OnAttackAnimCompleteEvent()
    {
        // Only the first AI component found is notified, checked in the order patrolling, stalker,
        // straight-line.
        if (m_PatrollingEntity != null)
        {
            m_PatrollingEntity.OnAttackAnimCompleteEvent();
        }
        else if (m_StalkerEntity != null)
        {
            m_StalkerEntity.OnAttackAnimCompleteEvent();
        }
        else if (m_StraightLineAIEntity != null)
        {
            m_StraightLineAIEntity.OnAttackAnimCompleteEvent();
        }
    }

    private void OnPlaySound(string soundId)
    {
        m_SoundPlayer.OnPlaySound(soundId);
    }

    private void OnStepSound()
    {
        // Step events produce a water effect at this object's position.
        MonoSingleton<WaterEffectManager>.Instance.TriggerWaterEffect(transform.position, 0.15f);
    }
}
