/*
 * Handles a use attempt on this object. If the used entity's key requirements include the global
 * void element key, FightAndDeathSkill kills it at once as deadly-attacked. The companion is
 * credited as killer, or null if none exists.
 */
using UnityEngine;

[RequireComponent(typeof(UsableEntity), typeof(UseIconButton), typeof(FightAndDeathSkill))]
public class ShootableByCompanion : MonoBehaviour
{
    FightAndDeathSkill FightAndDeathSkillComponent { get { return GetComponent<FightAndDeathSkill>(); } }

    void OnUseAttempt(UsableEntity.UseAttemptParam param)
    {
        if (param.useable.DoesKeyRequirementContains(MonoSingleton<GlobalParameters>.Instance.VoidElementKey))
        {
            CompanionEntity companion = CompanionEntity.OptionnalInstance;
            FightAndDeathSkillComponent.OnKillMeImmediatelyEvent(FightAndDeathSkill.DeathType.DEADLY_ATTACKED, (companion != null ? companion.gameObject : null));
        }
    }
}
