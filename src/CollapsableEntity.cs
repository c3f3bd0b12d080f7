using UnityEngine;
using System.Linq;


/// <summary>
///
/// This class implements an entity that can obey to a call to its "Collapse" function.
/// It always happen after a players event and inside a turn.
///
/// From a given level entity, the collapse consists in destroying it, more or less fancily
/// depending on the entity. For example, the collapse for a simple pile of wood is to disapear,
/// while the collapse for a bridge is to play the "collapse" animation and
/// deactivate visual, recast the navigation mesh, and deactivate bounding box for physis.
///
/// </summary>
public class CollapsableEntity : MonoBehaviour, LevelController.ILevelEntity
{
    /*************************************/
    /***** Methods for MonoBehaviour *****/
    /*************************************/
    protected bool m_IsCollapsed = false;                   //tell if the entity is collapsed


    /********************************/
    /***** Methods for LevelEntity **/
    /********************************/
    public bool IsCollapsed {
        get {
            return m_IsCollapsed;
        }
    }

    /// <summary>
    /// Collapse cascades to every CollapsableEntity found in this object's children, excluding
    /// itself. The early return on an already collapsed entity stops a link from being collapsed
    /// twice.
    /// </summary>
    public virtual void Collapse()
    {
        if (m_IsCollapsed) {
            return;
        }

        //search for collapsable linked tile and trigger their collapse function
        var collapsables = GetComponentsInChildren<CollapsableEntity>().Where(arg => arg != this);
        foreach (var entity in collapsables) {
            entity.Collapse();
        }

        // DontRequireReceiver keeps the message from logging an error when no component handles
        // it.
        SendMessage("OnEntityCollapsed", SendMessageOptions.DontRequireReceiver);   //for sound sending
    }


    public virtual LevelController.StateData SaveStateData(bool isFirstSaveSinceSectionChange)
    {
        var stateData = new LevelController.StateData {
            { "isCollapsed",     m_IsCollapsed }
        };
        return stateData;
    }

    public virtual void LoadStateData(LevelController.StateData stateData, bool isCurrentSection)
    {
        // The cast throws if the saved data lacks "isCollapsed" or holds a non-bool under that
        // key.
        m_IsCollapsed = (bool)stateData["isCollapsed"];
    }
}
