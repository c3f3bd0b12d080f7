/*
 * Groups the weapons on one side of a protector. Its EventListener reports the player to the
 * parent ProtectorEntity together with this group's attack direction. The entity's Attack and Rest
 * calls are passed on to every listed weapon.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(EventListener))]
public class ProtectorWeaponGroup : MonoBehaviour
{
    public enum AttackDirection {
        FRONT,
        LEFT,
        RIGHT
    }

    [SerializeField]
    private List<ProtectorWeapon> m_ProtectorWeapons = new List<ProtectorWeapon>();    // The ProtecterWeapons that controlled by this protector.
    
    [Tooltip("The animation attack direction of this ProtectorWeaponGroup.")]
    [SerializeField]
    private AttackDirection m_AttackDirection;
    private ProtectorEntity m_ProtectorEntity;                                         // The parent of the protector weapon.
    private EventListener m_EventListener;                                             // Event listener call OnPlayerTrigger when player trigger this.

    public ProtectorEntity ProtectorEntity 
    {
        get { return m_ProtectorEntity; }
    }

    void Awake()
    {
        // The protector is looked up among the parents, so the group must sit under a
        // ProtectorEntity.
        m_ProtectorEntity = GetComponentInParent<ProtectorEntity>();
        m_EventListener = GetComponent<EventListener>();
        m_EventListener.Register(OnPlayerTrigger);
    } 

    internal void Die() 
    {
        // The death of any one weapon kills the whole protector.
        m_ProtectorEntity.Die(this);
    }

    void Start()
    {
        // Set the ProtectorWeaponGroup of each weapon.
        foreach (ProtectorWeapon weapon in m_ProtectorWeapons)
        {
            // Weapons do not find their group themselves, so only weapons in this serialized list
            // get a group.
            weapon.ProtectorWeaponGroup = this;
        }
    }

    #region TriggerMessage
    void OnPlayerTrigger()
    {
        m_ProtectorEntity.OnPlayerTriggered(this, m_AttackDirection);
    }
    #endregion

    internal void Attack()
    {
        foreach (ProtectorWeapon weapon in m_ProtectorWeapons)
        {
            weapon.Attack();
        }
    }

    internal void Rest()
    {
        foreach (ProtectorWeapon weapon in m_ProtectorWeapons)
        {
            weapon.Rest();
        }
    }
}
