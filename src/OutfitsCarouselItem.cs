/*
 * Handles CarouselItem messages: it animates the outfit only while selected and draws locked
 * outfits black without rim light. IsEquipped shows or hides the equipped icon.
 */
using UnityEngine;

[RequireComponent(typeof(CarouselItem))]
public class OutfitsCarouselItem : MonoBehaviour
{
    [SerializeField,Tooltip("Equipped icon to be shown when this item is equipped")]
    GameObject m_EquippedIcon;

    void OnCarouselItemSelectionChanged(bool isSelected){
        GetComponentInChildren<Animator>().enabled = isSelected;
    }
    void OnCarouselItemDataValueChanged(CarouselItem.ItemData itemData){
        foreach(SkinnedMeshRenderer r in GetComponentsInChildren<SkinnedMeshRenderer>()){
            // Reading .material gives each renderer its own material instance, so the tint changes
            // only this item.
            r.material.SetColor("_Color", itemData.IsLocked ? new Color (0f, 0f, 0f, 1f) : new Color (1f, 1f, 1f, 1f));
            if(itemData.IsLocked)
            {
                r.material.DisableKeyword("RIM_LIGHT");
            }
            else
            {
                r.material.EnableKeyword("RIM_LIGHT");
            }
        }
    }

    public bool IsEquipped{
        get {
            // The equipped state is read back from the icon's active flag and is not stored
            // anywhere else.
            return m_EquippedIcon.activeSelf;
        }
        set {
            m_EquippedIcon.SetActive(value);
        }
    }
}
