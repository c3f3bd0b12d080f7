/*
 * Holds a serialized reference to another HoverPlate, exposed read-only through LinkedHoverPlate;
 * it requires UsableEntity and UseIconButton, and Awake does nothing.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(UsableEntity), typeof(UseIconButton))]
public class HoverPlate : MonoBehaviour {
    [Tooltip("The Hover plate linked to this one.")]
    [SerializeField] private HoverPlate m_LinkedHoverPlate = default;
    public HoverPlate LinkedHoverPlate { get { return m_LinkedHoverPlate; } }

    private void Awake() {
    }
}
