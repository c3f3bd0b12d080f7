/*
 * On menu entry, loads every memory resource, instantiates its representation and hands the list
 * to the sibling Carousel. Locked items get placeholder title and description text. Fog is turned
 * off on entry and restored on exit.
 */
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(Carousel))]
public class MemoriesCarousel : MonoBehaviour
{
    bool m_FogSetting;

    void Init(){
        GetComponent<Carousel>().ItemDataList = Resources.LoadAll<ExplorationItemData>("Memories")
            .Select( arg => {
                GameObject representation = Instantiate(arg.ExplorationItemRepresentation);
                // An item counts as locked when GetSaveState returns false.
                bool isLocked = !arg.GetSaveState(null);
                return new CarouselItem.ItemData {
                    WorldRepresentation = representation,
                    IsLocked = isLocked,
                    Title = isLocked ? LocalizationManager.GetString("UI_Memory_Locked") : arg.ItemName,
                    Description = isLocked ? LocalizationManager.GetString("UI_Memory_Locked_Message") : arg.Description
                };
            })
            .ToList();
    }
    void OnMenuEnter(){
        Init();
        Singleton<AnalyticsManager>.Instance.LogEnterGallery();
        // The fog value is saved before it is disabled so OnMenuExit can put it back.
        m_FogSetting = RenderSettings.fog;
        RenderSettings.fog = false;
    }
    void OnMenuExit(){
        Singleton<AnalyticsManager>.Instance.LogExitGallery();
        RenderSettings.fog = m_FogSetting;
    }
}
