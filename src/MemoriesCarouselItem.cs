/*
 * Handles CarouselItem messages. It spins the representation only while the item is selected,
 * resets its rotation when deselected, and hides the representation of locked items.
 */
using UnityEngine;

[RequireComponent(typeof(CarouselItem))]
public class MemoriesCarouselItem : MonoBehaviour
{
    void OnCarouselItemSelectionChanged(bool isSelected){
        RotateObjectOverTime rotateObjectOverTime = GetComponentInChildren<RotateObjectOverTime>();
        if(rotateObjectOverTime == null){
            return;
        }
        rotateObjectOverTime.enabled = isSelected;
        if(!isSelected){
            // The reset leaves every deselected item at the same orientation.
            rotateObjectOverTime.transform.eulerAngles = Vector3.zero;
        }
    }
    void OnCarouselItemDataValueChanged(CarouselItem.ItemData itemData){
        GetComponent<CarouselItem>().ItemRepresentationContainer.gameObject.SetActive(!itemData.IsLocked);
    }
}
