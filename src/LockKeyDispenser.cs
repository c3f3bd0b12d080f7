/*
 * Gives lock keys to a LockKeysOwner when a successful use attempt reaches OnUseAttempt, tracks a
 * stock for each key, and drives two particle effects that show whether keys remain. Each
 * dispensed key name maps to a Quantity holding three values: how many keys go out per use, how
 * many remain in stock (negative means unlimited), and whether the key is exclusive. After
 * dispensing, a coroutine waits for the giving effect to finish. It then either restarts the idle
 * loop, or deactivates the GameObject when stock ran out and m_DestroyOnOutOfStock is set.
 * SaveStateData and LoadStateData persist the transform and each key's stock so the level can
 * restore them.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Serializable dictionary from key name to Quantity, used both for a dispenser's catalogue and for
/// the keys a LockKeysOwner holds.
/// </summary>
[System.Serializable]
public class StringQuantityDictionary : MonoDictionary<string, LockKeyDispenser.Quantity> {
    public StringQuantityDictionary(MonoDictionary<string, LockKeyDispenser.Quantity> other) : base(other) { }

    public StringQuantityDictionary() { }
    public StringQuantityDictionary(StringQuantityDictionary other) : base(other) { }
}

[RequireComponent(typeof(NavigationCubeConnector))]
public class LockKeyDispenser : MonoBehaviour, LevelController.ILevelEntity {
    [System.Serializable]
    public class Quantity {
        [SerializeField] [Tooltip("True if that key is exclusive, indicating that it will replace any other exclusive key possessed by the LockKeyOwner.")]
        protected bool m_IsExclusive = false;
        [SerializeField] [Tooltip("The quantity of keys gifted each time an entity successfully use this dispenser.")]
        protected int m_QuantityDispensedOnUse = 1;
        [SerializeField] [Tooltip("The quantity of keys the dispenser has in stock. To set an unlimited amount of key for a type, set its quantity to a negative integer.")]
        protected int m_QuantityInStock = -1;

        public Quantity() {}
        /// <summary>
        /// Copies all three fields, so a saved or owned quantity no longer shares state with its
        /// source.
        /// </summary>
        public Quantity(Quantity quanlity) {
            m_QuantityDispensedOnUse = quanlity.m_QuantityDispensedOnUse;
            m_QuantityInStock = quanlity.m_QuantityInStock;
            m_IsExclusive = quanlity.m_IsExclusive;
        }

        public int QuantityDispensedOnUse { get { return m_QuantityDispensedOnUse; } set { m_QuantityDispensedOnUse = value; } }
        /// <summary>
        /// QuantityOwned reads and writes the same field as QuantityDispensedOnUse; in an owner's
        /// dictionary that field counts the keys held.
        /// </summary>
        public int QuantityOwned { get { return m_QuantityDispensedOnUse; } set { m_QuantityDispensedOnUse = value; } }
        public int QuantityInStock { get { return m_QuantityInStock; } set { m_QuantityInStock = value; } }
        public bool IsExclusive { get { return m_IsExclusive; } set { m_IsExclusive = value; } }
    }

    [SerializeField] [Tooltip("if TRUE, destroy this dispenser when out of stock.")]
    private bool m_DestroyOnOutOfStock = false;
    [Tooltip("The FX that will be played when dispenser is giving key to owner. The play once charging FX.")]
    [SerializeField] private ParticleSystem m_GivingKeyFX = null;
    [Tooltip("The FX that will be played when dispenser still have key to giving. The loop idle FX.")]
    [SerializeField] private ParticleSystem m_HavingKeyFX = null;
    [Tooltip("The list of keys gifted each time an entity successfully use this dispenser")]
    [SerializeField] private StringQuantityDictionary m_KeysDispensedOnUse = new StringQuantityDictionary();
    [Tooltip("If TRUE, an attempt of using this dispenser will succeed only if caller doesn't already own any of the dispensed keys")]
    [SerializeField] private bool m_isDispensingToEmptyHandsOnly = true;

    /// <summary>
    /// The entries are copied into a new Dictionary, but Quantity is a reference type, so changes
    /// made through the returned values reach this dispenser's stock.
    /// </summary>
    public Dictionary<string, Quantity> KeysDispensedOnUse {
        get { return new Dictionary<string, Quantity>(m_KeysDispensedOnUse); }
    }

    private void Awake() {
        NavigationCubeConnector navCube = GetComponent<NavigationCubeConnector>();
        navCube.WillResetMyTransformDuringLoading = true;
    }

    public void OnUseAttempt(UsableEntity.UseAttemptParam useParam) {
        if (!useParam.hasSucceeded) { return; }
        LockKeysOwner keysOwner = useParam.user.GetComponent<LockKeysOwner>();
        if (!keysOwner) { return; }

        // If dispense to empty hands only is enabled...
        if (m_isDispensingToEmptyHandsOnly && keysOwner.OwnedKeys.Any(arg => m_KeysDispensedOnUse.Any(arg2 => arg2.Key == arg.Key))) {
            // Refused when the user already holds any key whose name this dispenser hands out,
            // whatever its count.
            return;
        }

        // If out of stock...
        if (IsOutOfStock()) {
            return;
        }

        // Starts true and stays true only if every entry's stock ends at exactly zero; any
        // unlimited (negative) entry keeps it false.
        bool isOutOfStock = true;
        foreach (KeyValuePair<string, Quantity> item in m_KeysDispensedOnUse) {
            string key = item.Key;
            Quantity quantity = item.Value;
            int quantityToDispense = quantity.QuantityDispensedOnUse;
            // AddKey receives this dispenser's own Quantity object; LockKeysOwner copies it when
            // the key is new to the owner.
            keysOwner.AddKey(this, key, quantity);

            // Manage stock if applicable
            if (quantity.QuantityInStock > 0) {
                // Positive stock is reduced by at most what remains: stock 3 with 2 per use leaves
                // 1, which IsOutOfStock then reports as too few for the next use. Zero or negative
                // stock is not touched here.
                quantityToDispense = Mathf.Min(quantity.QuantityInStock, quantityToDispense);
                quantity.QuantityInStock -= quantityToDispense;
            }

            // Check if out of stock...
            isOutOfStock &= quantity.QuantityInStock == 0;
        }

        // Play fx...
        if (m_HavingKeyFX != null) { m_HavingKeyFX.Stop(true); }
        if (m_GivingKeyFX != null) { m_GivingKeyFX.Play(true); }
        // Once the giving effect has played out, the coroutine either resumes the idle effect or
        // deactivates the dispenser.
        StartCoroutine(WaitForGivingFXToStop(isOutOfStock));
    }

    // NOTE : This method allows the player to add quantity to a dispenser (does not completely support infinite stock like : -1 + 100 = 99)
    public void AddToStock(string key, Quantity quantity) {
        // A known key with finite stock gains the argument's QuantityOwned, while unlimited stock
        // stays as it is; an unknown key is added with one key per use and that amount as its
        // stock.
        Quantity existingStock = null;
        if (m_KeysDispensedOnUse.TryGetValue(key, out existingStock)) {
            if (existingStock.QuantityInStock >= 0) {
                existingStock.QuantityInStock += quantity.QuantityOwned;
            }
        } else {
            var q = new Quantity();
            q.QuantityDispensedOnUse = 1;
            q.QuantityInStock = quantity.QuantityOwned;
            q.IsExclusive = quantity.IsExclusive;

            m_KeysDispensedOnUse.Add(key, q);
        }
    }

    /// <summary>
    /// Returns true as soon as one finite entry has fewer keys in stock than it gives per use, so a
    /// single exhausted key blocks the whole dispenser; an empty catalogue is never out of stock.
    /// </summary>
    private bool IsOutOfStock() {
        foreach (var kvPair in m_KeysDispensedOnUse) {
            if (kvPair.Value.QuantityInStock < 0) { continue; }
            if (kvPair.Value.QuantityInStock < kvPair.Value.QuantityDispensedOnUse) { return true; }
        }
        return false;
    }

    private System.Collections.IEnumerator WaitForGivingFXToStop(bool isOutOfStock) {
        // First, wait for the FX to stop playing.
        if (m_GivingKeyFX != null) {
            // Polls every half second until the effect, children included, has no live particles.
            while (m_GivingKeyFX.particleCount > 0 || m_GivingKeyFX.IsAlive(true)) {
                yield return new WaitForSeconds(0.5f);
            }
        }

        if (!isOutOfStock) {
            // Then, play 'having key' loop FX
            if (m_HavingKeyFX != null) { m_HavingKeyFX.Play(true); }
        } else if (m_DestroyOnOutOfStock) {
            // Deactivating runs OnDisable, which stops both effects.
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Restarts the idle loop if stock remains, for example after LoadStateData reactivates the
    /// dispenser.
    /// </summary>
    public void OnEnable() {
        ResetFX();
    }

    public void OnDisable() {
        if (m_GivingKeyFX != null) { m_GivingKeyFX.Stop(true); }
        if (m_HavingKeyFX != null) { m_HavingKeyFX.Stop(true); }
    }

    private void ResetFX() {
        if (m_GivingKeyFX != null) { m_GivingKeyFX.Stop(true); }
        if (!IsOutOfStock()) {
            if (m_HavingKeyFX != null) { m_HavingKeyFX.Play(true); }
        }
    }

    /// <summary>
    /// Stores each key's current stock under "startQuantity_" plus the key name, along with the
    /// transform.
    /// </summary>
    public LevelController.StateData SaveStateData(bool isFirstSaveSinceSectionChange) {
        LevelController.StateData data = new LevelController.StateData();
        data.RecordTransformData("transform", transform);

        foreach (var key in m_KeysDispensedOnUse) {
            data["startQuantity_" + key.Key] = key.Value.QuantityInStock;
        }
        return data;
    }

    public void LoadStateData(LevelController.StateData stateData, bool isCurrentSection) {
        stateData.ApplyToNativeTransform("transform", transform);
        // ToList snapshots the entries so the loop can remove keys from the dictionary while
        // iterating.
        foreach (var key in m_KeysDispensedOnUse.ToList()) {
            object quantityInStock;
            if (stateData.TryGetValue("startQuantity_" + key.Key, out quantityInStock)) {
                key.Value.QuantityInStock = (int)quantityInStock;
            } else {
                // A key type added through AddToStock after the save was not in stock then.
                m_KeysDispensedOnUse.Remove(key.Key);
            }
        }

        // If we're gonna really reset the dispenser, activate it.
        if (!gameObject.activeSelf && m_DestroyOnOutOfStock) { gameObject.SetActive(true); }
    }

    /* Wait for player place to be correctly positioned before updating FX */
    private void OnLevelEntitiesStateDataLoaded(bool isCurrentSection) {
        // Inactive dispensers are skipped; OnEnable resets their effects when they are
        // reactivated.
        if (!gameObject.activeSelf) { return; }
        ResetFX();
    }
}
