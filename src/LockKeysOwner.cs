/*
 * Holds the lock keys an entity owns, keyed by name with a Quantity each, and reports every change
 * by message. AddKey merges or inserts a key; for an exclusive key it first discards every other
 * exclusive key. ConsumeKey lowers a count and drops the key once it reaches zero or below. Each
 * change sends KeyAdded, KeyDiscarded or KeyConsumed with a KeyMessageParameter to this GameObject
 * and to the GameObject of each registered external watcher, such as AutomaticKeyDispenser. Owned
 * keys are saved as copied Quantity objects plus a list of names, and loading rebuilds the
 * dictionary from them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LockKeysOwner : MonoBehaviour, LevelController.ILevelEntity {
    /// <summary>
    /// Payload of every key message; ModifiedKeyDispenser is null for discards and consumptions.
    /// </summary>
    public struct KeyMessageParameter {
        public LockKeysOwner               ModifiedKeyOwner;
        public LockKeyDispenser            ModifiedKeyDispenser;
        public string                      KeyValue;
        public LockKeyDispenser.Quantity   KeyQuantity;

        public KeyMessageParameter(LockKeysOwner owner, LockKeyDispenser dispenser, string value, LockKeyDispenser.Quantity quantity) {
            ModifiedKeyOwner = owner;
            ModifiedKeyDispenser = dispenser;
            KeyValue = value;
            KeyQuantity = quantity;
        }
    }

    /// <summary>
    /// Stays null until the first AddExternalWatcher call creates it.
    /// </summary>
    private List<MonoBehaviour> m_ExternalWatcherForOwnedKeysChange = default;
    [Tooltip("Represents the list of lock-keys owned by this entity")]
    [SerializeField]
    private StringQuantityDictionary m_OwnedKeys = new StringQuantityDictionary();

    public StringQuantityDictionary OwnedKeys {
        get { return m_OwnedKeys; }
    }

    public void ClearAllOwnedKeys() {
        m_OwnedKeys.Clear();
    }

    public void AddKey(LockKeyDispenser dispenser, string key, int amount = 1) {
        // Wraps amount as the per-use count of a non-exclusive Quantity with default stock.
        AddKey(dispenser, key, new LockKeyDispenser.Quantity { QuantityDispensedOnUse = amount });
    }
    public void AddKey(LockKeyDispenser dispenser, string key, LockKeyDispenser.Quantity quantity) {
        // If it's an exclusive key, we need to remove other exclusive keys
        if (quantity.IsExclusive) {
            // Names are queued first because the dictionary cannot be modified while it is
            // enumerated. A key already owned as exclusive is discarded too: owning exclusive "A"
            // at 2 and adding exclusive "A" at 1 leaves 1.
            Queue<string> keysToRemove = new Queue<string>();
            foreach (var pair in m_OwnedKeys) {
                if (pair.Value.IsExclusive) {
                    keysToRemove.Enqueue(pair.Key);
                }
            }

            while (keysToRemove.Count > 0) {
                string otherKey = keysToRemove.Dequeue();
                var keyQuantity = m_OwnedKeys[otherKey];
                m_OwnedKeys.Remove(otherKey);
                NotifyOwnedKeysChange("KeyDiscarded", otherKey, null, keyQuantity);
            }
        }

        if (!m_OwnedKeys.ContainsKey(key)) {
            // A new key gets its own copy, so later changes to the dispenser's Quantity do not
            // alter what the owner holds; the KeyAdded message still carries the caller's
            // Quantity.
            m_OwnedKeys.Add(key, new LockKeyDispenser.Quantity { QuantityDispensedOnUse = quantity.QuantityDispensedOnUse, QuantityInStock = quantity.QuantityInStock, IsExclusive = quantity.IsExclusive});
        } else {
            m_OwnedKeys[key].QuantityOwned += quantity.QuantityDispensedOnUse;
        }
        NotifyOwnedKeysChange("KeyAdded", key, dispenser, quantity);
    }

    public void ConsumeKey(string key, int quantity = 1) {
        if (!m_OwnedKeys.ContainsKey(key)) { return; }
        // Owning 1 and consuming 1 leaves 0, so the key is removed, yet KeyConsumed is still sent
        // with that Quantity; an unknown key sends nothing.
        m_OwnedKeys[key].QuantityOwned -= quantity;
        var keyQuantity = m_OwnedKeys[key];
        if (m_OwnedKeys[key].QuantityOwned <= 0) { m_OwnedKeys.Remove(key); }
        NotifyOwnedKeysChange("KeyConsumed", key, null, keyQuantity);
    }

    public bool HasKey(string key) {
        return m_OwnedKeys.ContainsKey(key);
    }

    private void NotifyOwnedKeysChange(string methodName, string key, LockKeyDispenser dispenser, LockKeyDispenser.Quantity quantity) {
        var keyMsgParams = new KeyMessageParameter(this, dispenser, key, quantity);
        // SendMessage reaches every MonoBehaviour on the target GameObject, so all components on a
        // watcher's object get the message, not only the watcher.
        SendMessage(methodName, keyMsgParams, SendMessageOptions.DontRequireReceiver);
        if (m_ExternalWatcherForOwnedKeysChange != null) {
            foreach (var watcher in m_ExternalWatcherForOwnedKeysChange) {
                watcher.SendMessage(methodName, keyMsgParams, SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    public void AddExternalWatcher(MonoBehaviour watcher) {
        if (m_ExternalWatcherForOwnedKeysChange == null) { m_ExternalWatcherForOwnedKeysChange = new List<MonoBehaviour>(1); }
        // A watcher added twice is notified twice, and each RemoveExternalWatcher call removes one
        // entry.
        m_ExternalWatcherForOwnedKeysChange.Add(watcher);
    }

    public void RemoveExternalWatcher(MonoBehaviour watcher) {
        if (m_ExternalWatcherForOwnedKeysChange != null) {
            m_ExternalWatcherForOwnedKeysChange.Remove(watcher);
        }
    }

    public LevelController.StateData SaveStateData(bool isFirstSaveSinceSectionChange) {
        LevelController.StateData data = new LevelController.StateData();
        var keyList = new List<string>();
        foreach (var item in m_OwnedKeys) {
            // Copies are stored so later consumption does not change the saved data.
            data["key_" + item.Key] = new LockKeyDispenser.Quantity(item.Value);
            keyList.Add(item.Key);
        }

        data["keyslist"] = keyList;
        return data;
    }

    public void LoadStateData(LevelController.StateData stateData, bool isCurrentSection) {
        // Replaces every owned key: names come from "keyslist", and each Quantity is copied again
        // so the saved data stays unchanged.
        var keyList = (List<string>)stateData["keyslist"];
        m_OwnedKeys.Clear();
        foreach (var item in keyList) {
            var quantity = new LockKeyDispenser.Quantity((LockKeyDispenser.Quantity)stateData["key_" + item]);
            m_OwnedKeys.Add(item, quantity);
        }
    }
}
