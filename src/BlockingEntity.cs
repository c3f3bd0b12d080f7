using System;
using UnityEngine;


/**
 * \brief   Class used by both BlockingAutomationEntity and BlockingNpcEntity.
 */
public class BlockingEntity : MonoBehaviour, LevelController.ILevelEntity
{
    /**
     * \brief   Enum representing the different type of element that can be blocked
     *          by the BlockingEntity.
     * \details These element can ONLY be block if the direction of the sent ray is
     * facing aways from the BlockingEntity because of the way it's being computed.
     * See the IsBlocking method for more details.
     */
    [Flags]
    public enum BlockingType
    {
        /// <summary>
        /// One bit per element, so several can be OR-ed into a single field.
        /// </summary>
        BLOCK_NONE              = 0,
        BLOCK_WIND              = 1 << 0,
        BLOCK_LINE_OF_SIGHT     = 1 << 1,
        BLOCK_VOID_SHOOT        = 1 << 2,
        BLOCK_TILE              = 1 << 3,
        BLOCK_LASER             = 1 << 4
    }

    /** Represent an axe on which the entity can be blocking. */
    public enum BlockingDirection
    {
        AXE_NONE,
        AXE_NORTH_SOUTH,
        AXE_WEST_EAST,
        AXE_UP_DOWN
    }
    
    [SerializeField]
    [BitField(typeof(BlockingType))]
    [Tooltip("List of elements this entity can block")]
    private BlockingType m_BlockingType = BlockingType.BLOCK_NONE;

    [SerializeField]
    [Tooltip("Axe on which this blocking entity is blocking")]
    private BlockingDirection m_BlockingDirection = BlockingDirection.AXE_NONE;


    public delegate bool BlockingEntityExtraConditionDelegate(BlockingEntity blockingEntity, bool isBlocking);
    private BlockingEntityExtraConditionDelegate m_ExtraCondition = null;

    private BlockingType m_InitialBlockingType = BlockingType.BLOCK_NONE;

    /// <summary>
    /// cos 45°, about 0.707. A ray within 45° of the blocking axis, in either direction, counts as
    /// blocked.
    /// </summary>
    float m_MinDotProduct = Vector3.Dot(Vector3.left, (Vector3.forward + Vector3.left).normalized);
    
    
    /**
     * \brief   Computes if the blocking entity is colliding with a ray using the
     *          dot product.
     * 
     * \param   type        Type of the element trying to move around the entity.
     * \param   direction   The ray we're using to determines if the entity is blocking.
     * 
     * \return  Whether the blocking entity is blocking the path of the ray.
     * 
     * \details How it works:
     *
     * Each blocking entity moving woth the tilemap has two axis (for the moment, the diagonal ignored).
     * Imagine a line going through the middle of the tile upwards. Because the tilemap turns clockwise,
     * we can say that the opposed line going through the middle of the tile is going north.
     * "Down" is considered the east direction.
     *
     * We can compute the closest direction by doing a simple dot product between the ray that is
     * tracing the tile's path and the up-down and left-right vectors. For example :
     * 
     * Vector3.Dot(Vector3.right, -this.transform.right);
     *
     * If both vectors are facing the same way then the result will be +1. If the direction is parallel to the up-down direction
     * the result will be -1 (same angle but opposite direction). The same applies for the left-right
     * direction.
     
     * But because the world is turning clockwise & the script will evaluate counter clockwise, the North-West and East-South axis are
     * facing the opposite direction at all time, hence the final -1.
     
     *
     * Also, some tile might be pointing into a corner (North-East / North-East). In this
     * case we consider the axis pointing in the middle direction (North / South for example).
     */
    public bool IsBlocking(BlockingType type, Vector3 direction)
    {
        bool result = IsSupposedToBlock(type);

        if (result == true)
        {
            float dotProduct = 0f;

            switch(m_BlockingDirection)
            {
                case BlockingDirection.AXE_NORTH_SOUTH:
                    // Abs makes both senses of the axis match: a ray along -right or +right gives
                    // 1, and one at 90° gives 0.
                    dotProduct = Mathf.Abs(Vector3.Dot(-this.transform.right, direction.normalized));
                    break;
                case BlockingDirection.AXE_WEST_EAST:
                    dotProduct = Mathf.Abs(Vector3.Dot(this.transform.forward, direction.normalized));
                    break;
                case BlockingDirection.AXE_UP_DOWN:
                    dotProduct = Mathf.Abs(Vector3.Dot(this.transform.up, direction.normalized));
                    break;
                default:
                    // AXE_NONE is treated as fully aligned, so the entity blocks from every
                    // direction.
                    dotProduct = 1f;
                    break;
            }

            // A zero direction normalizes to zero and would give a dot of 0, so it is accepted
            // explicitly as blocking.
            result = (dotProduct >= m_MinDotProduct || direction == Vector3.zero);
        }

        // Runs even when the type is not supported, so it can turn a false into a true.
        if (m_ExtraCondition != null)       
        {
            result = m_ExtraCondition(this, result);
        }
       
        return result;
    }

    public void ToggleBlockingType(BlockingType type)
    {
        // XOR flips each given bit: set bits are cleared and cleared bits are set.
        m_BlockingType ^= type;
    }

    public void SetBlockingType(BlockingType type, bool enable)
    {
        if (enable)
        {
            EnableBlockingType(type);
        }
        else
        {
            DisableBlockingType(type);
        }
    }

    public void EnableBlockingType(BlockingType type)
    {
        m_BlockingType |= type;
    }

    public void DisableBlockingType(BlockingType type)
    {
        // Clears only the given bits and leaves the others as they are.
        m_BlockingType &= ~type;
    }

    public void DisableAllBlockingTypes()
    {
        m_BlockingType = BlockingType.BLOCK_NONE;
    }

    public void ResetAllBlockingTypes()
    {
        // Restores the flags captured in Awake, before any toggling.
        m_BlockingType = m_InitialBlockingType;
    }

    public void Register(BlockingEntityExtraConditionDelegate extraCondition)
    {
        // += builds a multicast delegate. Every handler receives the same isBlocking value, and
        // only the last handler's return value is used.
        m_ExtraCondition += extraCondition;
    }

    public bool IsSupposedToBlock(BlockingType type)
    {
        // True if any of the given flags is set, so a combined mask tests "any", not "all".
        return ((m_BlockingType & type) != BlockingType.BLOCK_NONE);
    }

    public bool IsBlockingWind(Vector3 direction)
    {
        return IsBlocking(BlockingType.BLOCK_WIND, direction);
    }

    public bool IsBlockingLineOfSight(Vector3 direction)
    {
        return IsBlocking(BlockingType.BLOCK_LINE_OF_SIGHT, direction);
    }

    public bool IsBlockingVoidShoot(Vector3 direction)
    {
        return IsBlocking(BlockingType.BLOCK_VOID_SHOOT, direction);
    }

    public bool IsBlockingTile(Vector3 direction)
    {
        return IsBlocking(BlockingType.BLOCK_TILE, direction);
    }

    public bool IsBlockingLaser(Vector3 direction)
    {
        return IsBlocking(BlockingType.BLOCK_LASER, direction);
    }

    private void Awake()
    {
        // Snapshot of the inspector value, used by ResetAllBlockingTypes.
        m_InitialBlockingType = m_BlockingType;
    }

    public LevelController.StateData SaveStateData(bool isFirstSaveSinceSectionChange)
    {
        var stateData = new LevelController.StateData();
        // Only the flags are saved; LoadStateData casts this key back.
        stateData["BlockingType"] = m_BlockingType;
        return stateData;
    }

    public void LoadStateData(LevelController.StateData stateData, bool isCurrentSection)
    {
        m_BlockingType = (BlockingType) stateData["BlockingType"];
    }
}
