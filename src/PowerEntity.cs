using UnityEngine;

/// <summary>
/// Controls the visibility of an object depending on if its parent usable entity has a power.
/// Use the objects as child of the usable.
///   - PowerOn is active when power is on
///   - PowerOff is active when power is off
/// </summary>
[RequireComponent ( typeof ( EventListener ) )]
public class PowerEntity : MonoBehaviour, LevelController.ILevelEntity
{
    #region INTERNAL
    private const string PROPERTY_IS_POWER_ON = "isPowerOn";

    [SerializeField]
    [TooltipAttribute ( "The GO or FX that is enabled when the power is on." )]
    [UnityEngine.Serialization.FormerlySerializedAs ( "m_PowerVisualGO" )]
    private GameObject m_PowerOnVFX;

    [SerializeField]
    [TooltipAttribute ( "The GO or FX that is enabled when the power is off." )]
    private GameObject m_PowerOffVFX;

    [SerializeField]
    [TooltipAttribute ( "If this PowerEntity is a generator, it doesn't need power itself to work (i.e. to be used)" )]
    private bool m_IsGenerator;

    [SerializeField]
    [TooltipAttribute ( "Sound that will be played when power is on" )]
    protected AudioSource m_OnPowerOnSound;

    [SerializeField]
    [TooltipAttribute ( "Sound that will be played when power is off" )]
    protected AudioSource m_OnPowerOffSound;

    [TooltipAttribute ( "The State of the power,it's Power On by default,you should change it to Off to take effect" )]
    [SerializeField]
    private bool m_IsPowerOn = true;

    #endregion INTERNAL

    #region Property

    public bool IsPowerOn
    {
        get { return m_IsPowerOn; }
    }

    #endregion Property

    #region Unity Methods

    public void Awake ()
    {
        // Applies the serialized power state to visuals at load; it also plays the matching sound
        // if one is set.
        OnPowerToggle ();
        if ( !m_IsGenerator )
        {
          UsableEntity owningUsable = transform.parent.GetComponent<UsableEntity>();
          if (owningUsable != null)
          {
              // A non-generator can only be used while powered; generators skip this so they can
              // turn power on.
              owningUsable.RegisterExtraCondition(() => {
                  return m_IsPowerOn;
              });
          }
        }

        // Listen to events
        EventListener eventListener = GetComponent<EventListener>();
        // The pre-alert flips the flag before OnPowerToggle runs, so visuals show the new state on
        // the same frame.
        eventListener.Register ( OnPowerToggle, OnPowerTogglePreEventAlert );
    }

    // Just changes in order to display correctly the GO, but informs on the same frame that the power changed.
    private void OnPowerTogglePreEventAlert ()
    {
        // A plain toggle: each event flips the state, so a missed or doubled event leaves it
        // inverted.
        m_IsPowerOn = !m_IsPowerOn;
    }

    /// <summary>
    /// Update visual depending on powered value
    /// </summary>
    private void OnPowerToggle ()
    {
        if ( m_PowerOnVFX != null )
        {
            m_PowerOnVFX.SetActive ( m_IsPowerOn );
        }

        if ( m_PowerOffVFX != null )
        {
            m_PowerOffVFX.SetActive ( !m_IsPowerOn );
        }

        if ( m_IsPowerOn )
        {
            if ( m_OnPowerOnSound != null )
            {
                m_OnPowerOnSound.Play ();
            }
        }
        else
        {
            if ( m_OnPowerOffSound != null )
            {
                m_OnPowerOffSound.Play ();
            }
        }
    }

    #endregion Unity Methods

    #region ILevelEntity

    public LevelController.StateData SaveStateData ( bool isFirstSaveSinceSectionChange )
    {
        return new LevelController.StateData {
            { PROPERTY_IS_POWER_ON, m_IsPowerOn }
        };
    }

    public void LoadStateData ( LevelController.StateData stateData, bool isCurrentSection )
    {
        // Throws if the key is missing; the state is reapplied to visuals right after loading.
        m_IsPowerOn = (bool) stateData[PROPERTY_IS_POWER_ON];
        OnPowerToggle ();
    }

    #endregion ILevelEntity
}
