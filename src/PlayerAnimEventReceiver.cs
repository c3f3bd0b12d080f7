/*
 * Receives the player rig's animation events by method name and forwards each one to the matching
 * component. Start finds a PlayerController, PlayerEntity and AnimEventSoundPlayer on this object
 * or a parent, and a RootMovementController on this object itself. Item, teleporter and use events
 * go to the entity or controller, root motion modes go to the movement controller, and push, pull
 * and climb endings go to the companion. Step sounds also spawn a water effect at the character's
 * feet.
 */
using UnityEngine;

public class PlayerAnimEventReceiver : MonoBehaviour {


	private PlayerController m_PlayerController;
    private PlayerEntity m_PlayerEntity;
	private AnimEventSoundPlayer m_SoundPlayer;
    private RootMovementController m_RootMovementController;

    private WaterEffect[] m_WaterEffects;

	// Use this for initialization
	void Start () {
		// If no PlayerController is found, Start returns before the other references are looked
		// up, so they stay null and the handlers that use them cannot work on such an object.
		m_PlayerController = transform.GetComponentInParent<PlayerController>();
		if(m_PlayerController == null) {
			return;
		}

        m_PlayerEntity = transform.GetComponentInParent<PlayerEntity>();
        m_SoundPlayer = transform.GetComponentInParent<AnimEventSoundPlayer>();
        // Only this object is searched here, not its parents, unlike the lookups above.
        m_RootMovementController = transform.GetComponent<RootMovementController>();

        m_WaterEffects = FindObjectsOfType<WaterEffect>();
	}

	void OnDecelerate() {
		m_PlayerController.OnDecelerate();
	}

    void OnGrabbedByCompanion(int isGrabbed) {
        m_PlayerController.OnGrabbedByCompanion(isGrabbed);
    }

    void OnTriggerUseUsable() {
        m_PlayerController.OnUseUsable();
    }

    void OnPickItemToHand(string side) {
        // The use step on the controller runs before the entity moves the item into the given
        // hand.
        m_PlayerController.OnUseUsable();
        m_PlayerEntity.OnPickItemToHand(side);
    }

    void MoveItemFromHandToBag(string side) {
        // "bag" and "pocket" are passed as container names; the pocket variants further down are
        // the ones used for the teleporter.
        m_PlayerEntity.MoveItemFromHandToBag(side, "bag");
    }

    void MoveItemFromBagToHand(string side) {
        m_PlayerEntity.MoveItemFromBagToHand("bag", side);
    }

    void PutPickedItemOnFloor(string side) {
        m_PlayerEntity.PutPickedItemOnFloor(side);
    }

    void GivePickedItemToItemReceiver(string handSide) {
        m_PlayerEntity.GivePickedItemToItemReceiver(handSide);
    }

    void OnPutItemInPocket(string side) {
        m_PlayerEntity.MoveItemFromHandToBag(side, "pocket");
    }

    void OnTakeTeleporterFromPocket(string side) {
        m_PlayerEntity.MoveItemFromBagToHand("pocket", side);
    }
  
    void OnExpandTeleporter(string side) {
        m_PlayerEntity.ExpandTeleporter(side);
    }

    void OnTeleportCompanion() {
        m_PlayerEntity.ActivateTeleporter();
        m_PlayerController.OnTeleportCompanion();
    }

    void OnRootRotationMode(int rotationMode) {
        // The event's integer is cast directly to the enum, so the animation must pass the enum's
        // underlying value; nothing checks the range.
        m_RootMovementController.RotationModeValue = (RootMovementController.RotationMode)rotationMode;
    }

    void OnRootTranslationMode(int translationMode) {
        m_RootMovementController.TranslationModeValue = (RootMovementController.TranslationMode)translationMode;
    }

    private void OnMoveInWater() {
        // The effect is placed half a unit above this object's position, with 0.25 as the second
        // argument.
        MonoSingleton<WaterEffectManager>.Instance.TriggerWaterEffect(transform.position + new Vector3(0, 0.5f, 0), 0.25f);
    }

    void NotifyEndOfPush() {
        // The companion may not exist in the scene; in that case the end-of-push notification is
        // simply dropped.
        CompanionEntity comp = CompanionEntity.OptionnalInstance;
        if(comp != null) {
            comp.NotifyPlayerFinishedToPush();
        }
    }

    void NotifyEndOfPull() {
        CompanionEntity comp = CompanionEntity.OptionnalInstance;
        if (comp != null) {
            comp.NotifyPlayerFinishedToPull();
        }
    }

    void NotifyEndOfClimb() {
        CompanionEntity comp = CompanionEntity.OptionnalInstance;
        if (comp != null) {
            comp.NotifyPlayerFinishedToClimb();
        }
    }

    
    #region Sound

    private void OnPlaySound(string soundId) {
        m_SoundPlayer.OnPlaySound(soundId);
    }

    private void OnStepSound() {
        // Each footstep also triggers the water effect.
        m_SoundPlayer.OnStepSound();
        OnMoveInWater();
    }

    #endregion
    
}
