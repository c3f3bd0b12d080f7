/*
 * Holds game-wide tuning values and event names in one serialized component, with fixed cube grid
 * constants alongside. Designers set the protected and private fields in the Unity inspector, and
 * other code reads them only through the read-only properties and the getter methods near the end.
 * The companion ability methods build event names by appending a configured suffix to an ability
 * key. The unlock lookup falls back to zero for unknown keys. Nothing here writes to the fields at
 * runtime, so values stay as serialized.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class GlobalParameters : MonoSingleton<GlobalParameters> {
	/// <summary>
	/// Maps an ability key to a cube count. It is read only by GetCompanionAbilityUnlockCubeCount,
	/// which returns 0 for keys missing here.
	/// </summary>
	[SerializeField]
	[Tooltip("The maximum distance the Companion is able to use it's void shoot")]
	protected StringIntDictionary m_CompanionAbilityUnlockCubeCount;

	/// <summary>
	/// Grid cells are 2 units wide, deep and tall. The derived vectors below are built from these
	/// constants, so they follow any change here.
	/// </summary>
	public const float CubeSize = 2f;
	public const float CubeHeight = 2f;
	public const float CubeHalfHeight = 1f; //cubeHeight / 2
	public static readonly Vector3 CubeDimensions = new Vector3(CubeSize, CubeHeight, CubeSize);
	/// <summary>
	/// Componentwise reciprocals of CubeDimensions: scaling a world offset by this gives cube
	/// units, e.g. (4, 2, 6) becomes (2, 1, 3).
	/// </summary>
	public static readonly Vector3 InversedCubeDimensions = new Vector3(1f /CubeSize , 1f / CubeHeight, 1f /CubeSize);

	/// <summary>
	/// Each string is returned unchanged by a matching property below, so an inspector edit changes
	/// the event name every reader of that property gets.
	/// </summary>
	[Header("Events Used by Code")]
	[Tooltip("The event that is going to send to EventManager when curtain starts to fade out")]
	[SerializeField]
	protected string m_FadingOutStartEvent = "FadingOutStart";
	[Tooltip("The event that is going to send to EventManager when curtain starts to fade in")]
	[SerializeField]
	protected string m_FadingInStartEvent = "FadingInStart";
	[Tooltip("The event that is going to send to EventManager when curtain completed fading out")]
	[SerializeField]
	protected string m_FadingOutEndEvent = "FadingOutEnd";
	[SerializeField]
	[Tooltip("The event that is going to send to EventManager when curtain completed fading in")]
	protected string m_FadingInEndEvent = "FadingInEnd";
	[SerializeField]
	[Tooltip("The event that is sent to the EventManager just after the level intro animation is finished.")]
	protected string m_LevelStartedEvent = "LevelStarted";
	[Tooltip("The event that is sent to the EventManager when a level is completed.")]
	[SerializeField]
	protected string m_LevelEndedEvent = "LevelEnded";
	[Tooltip("The event that is sent to the EventManager when a section is successfully completed.")]
	[SerializeField]
	protected string m_SectionCompletedEvent = "SectionCompleted";
	[Tooltip("The event that the AI (well only stalker for now) will listen to, and if received will wait for MC to finish moving before moving.")]
	[SerializeField]
	protected string m_WaitForMCtoStopMovingEvent = "WaitForMCtoStopMoving";




	/// <summary>
	/// The three suffixes below are appended to an ability key by the GetCompanionAbility...Event
	/// methods, giving one event name per ability and stage.
	/// </summary>
	[SerializeField]
	[Header("Companion Abilities")]
	[Tooltip("The maximum distance the Companion is able to use it's void shoot")]
	protected int m_VoidShootDistance = 4;
	[Tooltip("Event sent as soon as we click the ability icon")]
	[SerializeField]
	protected string m_CompanionAbilityIconClickedEventSuffix = "_Clicked";
	[SerializeField]
	[Tooltip("Event sent when the anim of the ability starts")]
	protected string m_CompanionAbilityAnimStartedEventSuffix = "_Started";
	[SerializeField]
	[Tooltip("Event sent when the useable of the ability is used")]
	protected string m_CompanionAbilityUseableUsedEventSuffix = "_Used";


	/// <summary>
	/// Element keys are plain strings returned exactly as set, including case.
	/// </summary>
	[Header("Elemental Keys")]
	[SerializeField]
	[Tooltip("Water Element Key string used by the charging plates and the companion.")]
	protected string m_WaterElementKey = "water";
	[SerializeField]
	[Tooltip("Fire Element Key string used by the charging plates and the companion.")]
	protected string m_FireElementKey = "fire";
	[Tooltip("Wind Element Key string used by the charging plates and the companion.")]
	[SerializeField]
	protected string m_WindElementKey = "wind";
	[Tooltip("Earth Element Key string used by the charging plates and the companion.")]
	[SerializeField]
	protected string m_EarthElementKey = "earth";
	[SerializeField]
	[Tooltip("Void Element Key string used by the charging plates and the companion.")]
	protected string m_VoidElementKey = "void";
	[SerializeField]
	[Tooltip("Teleporter key string used by the player and the companion.")]
	protected string m_TeleporterKey = "Teleporter";


	/// <summary>
	/// With CubeHeight 2, the default -16 lies eight cube heights below y = 0.
	/// </summary>
	[Tooltip("Entities will be disabled if they fall below this value")]
	[SerializeField]
	protected float m_DieIfLowerThanThisAltitude = -16;

	
	
	[Header("Exploration")]
	[SerializeField]
	[Tooltip("The distance the Exploration Item will be from the camera after pickup.")]
	protected float m_DistanceFromCamera = 4f;
	[Tooltip("The smooth time of the pickup animation")]
	[SerializeField]
	protected float m_SmoothTime = 0.5f;

	/// <summary>
	/// Exposed unchanged through LaserMaxPowerLevel; default 5.
	/// </summary>
	[Header("Laser")]	[SerializeField]	[Tooltip("Color of this object according to the required power level")]	protected int m_LaserMaxPowerLevel = 5;






	//Use Button Parameters
	[Header("Use Icon Button Common Parameters")]
	[SerializeField]
	[Range(30, 60)]
	[FormerlySerializedAs("m_Angle")]
	private int m_IconButtonLineAngle = 45;

	/// <summary>
	/// Both line lengths default to 100 and, unlike the angle, have no inspector range.
	/// FormerlySerializedAs makes Unity load values saved under the listed names into these fields.
	/// </summary>
	[SerializeField]
	[FormerlySerializedAs("m_FirstLength")]
	private float m_IconButtonLineFirstLength = 100;

	[SerializeField]
	[FormerlySerializedAs("m_SecondLength")]
	private float m_IconButtonLineSecondLength = 100;

	

	/// <summary>
	/// Getters only: the values come from serialization and callers cannot change them.
	/// </summary>
	public string FadingOutStartEvent {
		get { return m_FadingOutStartEvent;}
	}
	public string FadingInStartEvent {
		get { return m_FadingInStartEvent;}
	}
	public string FadingOutEndEvent {
		get { return m_FadingOutEndEvent;}
	}
	public string FadingInEndEvent {
		get { return m_FadingInEndEvent;}
	}
	public string LevelStartedEvent {
		get { return m_LevelStartedEvent;}	}
	public string LevelEndedEvent {
		get { return m_LevelEndedEvent;}
	}
	public string SectionCompletedEvent {
		get { return m_SectionCompletedEvent;}
	}
	public string WaitForMCtoStopMovingEvent {
		get { return m_WaitForMCtoStopMovingEvent;}
	}
	public int VoidShootDistance { get {return m_VoidShootDistance;} }
	public string VoidElementKey {get {return m_VoidElementKey;}}
	public string WaterElementKey {get {return m_WaterElementKey;}}
	public string FireElementKey {get {return m_FireElementKey;}}
	public string WindElementKey {get {return m_WindElementKey;}}
	public string EarthElementKey {get {return m_EarthElementKey;}}
	public string TeleporterKey {get {return m_TeleporterKey;}}
	/// <summary>
	/// Reports how many cubes an ability needs to unlock; a key absent from the map yields 0.
	/// </summary>
	public int GetCompanionAbilityUnlockCubeCount(string abilityKey)
	{
		// ContainsKey guards the indexer so an unknown key returns 0 rather than reaching the
		// lookup.
		if (m_CompanionAbilityUnlockCubeCount.ContainsKey(abilityKey))
			return m_CompanionAbilityUnlockCubeCount[abilityKey];
		return 0;
	}
	public string GetCompanionAbilityClickedEvent(string abilityKey)
	{
		// Example: key "water" with the default suffix gives "water_Clicked"; a null key gives
		// just "_Clicked" because C# concatenation treats null as empty.
		return abilityKey + m_CompanionAbilityIconClickedEventSuffix;
	}
	public string GetCompanionAbilityStartedEvent(string abilityKey)
	{
		// Same pattern with the started suffix, e.g. "fire" gives "fire_Started".
		return abilityKey + m_CompanionAbilityAnimStartedEventSuffix;
	}
	public string GetCompanionAbilityUsedEvent(string abilityKey)
	{
		// Same pattern with the used suffix, e.g. "void" gives "void_Used".
		return abilityKey + m_CompanionAbilityUseableUsedEventSuffix;
	}
	public float DieIfLowerThanThisAltitude { 
		get { return m_DieIfLowerThanThisAltitude;} 
	}
	/// <summary>
	/// Exploration pickup distance and smoothing time, returned as serialized (defaults 4 and 0.5).
	/// </summary>
	public float DistanceFromCamera {get {return m_DistanceFromCamera;}}
	public float SmoothTime {get {return m_SmoothTime;}}
	public int LaserMaxPowerLevel { get { return m_LaserMaxPowerLevel; } }
	/// <summary>
	/// The angle stays within 30 to 60 only when edited through the inspector's Range slider; Range
	/// does not clamp values assigned by other means.
	/// </summary>
	public int IconButtonLineAngle { get { return m_IconButtonLineAngle; } }
	public float IconButtonLineFirstLength { get { return m_IconButtonLineFirstLength; } }
	public float IconButtonLineSecondLength { get { return m_IconButtonLineSecondLength; } }
	
}
