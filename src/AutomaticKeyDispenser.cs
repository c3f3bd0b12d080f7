using UnityEngine;

[RequireComponent(typeof(LockKeyDispenser), typeof(TriggerController))]
public class AutomaticKeyDispenser : MonoBehaviour, LevelController.ILevelEntity {
    private GameObject m_LastTriggerer;

    private void Awake() {
        TriggerController controller = GetComponent<TriggerController>();
        controller.RegisterTriggerEvent(new TriggerController.TriggerEvent(OnTriggerEvent));
    }

    /// <summary>
    /// Triggers alternate: the first one starts watching the triggerer's keys and dispenses, the
    /// next one stops watching and clears, whatever object fired it.
    /// </summary>
    private void OnTriggerEvent(GameObject triggerer) {
        if (m_LastTriggerer == null) {
            m_LastTriggerer = triggerer;

            ToggleWatchOfLockKeysOwner(triggerer, true);
            DispenseKeyToTriggerer(triggerer);
        } else {
            ToggleWatchOfLockKeysOwner(m_LastTriggerer, false);
            m_LastTriggerer = null;
        }
    }

    private void ToggleWatchOfLockKeysOwner(GameObject triggerer, bool shouldWatch) {
        var keysOwner = triggerer.GetComponent<LockKeysOwner>();
        if (keysOwner != null) {
            if (shouldWatch) {
                keysOwner.AddExternalWatcher(this);
            } else {
                keysOwner.RemoveExternalWatcher(this);
            }
        }
    }

    private void DispenseKeyToTriggerer(GameObject triggerer) {
        LockKeyDispenser dispenser = GetComponent<LockKeyDispenser>();

        // NOTE : Have to use the dispenser method to avoid code duplication
        //        As anyway we wait the key is consumed, it should be enough for it to be re-dispensable.
        UsableEntity.UseAttemptParam param = new UsableEntity.UseAttemptParam(triggerer, null, true, false);
        // Goes through the dispenser's own use path, so the empty-hands and stock checks still
        // apply to automatic dispensing.
        dispenser.OnUseAttempt(param);
    }

    /// <summary>
    /// Called by SendMessage name from LockKeysOwner when a key is consumed, so it has no direct
    /// callers and must keep this exact name.
    /// </summary>
    private void KeyConsumed(LockKeysOwner.KeyMessageParameter keyMsgParam) {
        // NOTE : We have to distinguish the source of the event, because unfortunately all of this component's watchers are called through the previously low-level invariant system.
        if (m_LastTriggerer != null && m_LastTriggerer.GetComponent<LockKeysOwner>() == keyMsgParam.ModifiedKeyOwner) {
            DispenseKeyToTriggerer(m_LastTriggerer);
        }
    }

    /// <summary>
    /// Nothing is saved; loading just forgets the triggerer, so the next trigger after a load
    /// starts a fresh watch.
    /// </summary>
    public LevelController.StateData SaveStateData(bool isFirstSaveSinceSectionChange) {
        return null;
    }

    public void LoadStateData(LevelController.StateData stateData, bool isCurrentSection) {
        m_LastTriggerer = null;
    }
}
