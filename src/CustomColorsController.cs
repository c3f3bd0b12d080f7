/*
 * Applies eye, skin and hair colours to a list of CustomColors components, passing each RGB triple
 * unchanged to every entry.
 */
using UnityEngine;
using System.Collections.Generic;

public class CustomColorsController : MonoBehaviour
{

    public List<CustomColors> ColorizableObjects = new List<CustomColors>();

    // Use this for initialization
    void Start()
    {
        // Only a list left empty in the inspector is filled with the CustomColors components on
        // this object and its children; a non-empty list is kept as it is.
        if (ColorizableObjects.Count == 0)
         
            // get the components
            ColorizableObjects.AddRange(GetComponentsInChildren<CustomColors>());
    }

    public void SetEyeColor(float r, float g, float b)
    {
        foreach (CustomColors Colorizable in ColorizableObjects)
        {
            Colorizable.SetEyeColor(r, g, b);
        }
    }

    public void SetSkinColor(float r, float g, float b)
    {
        foreach (CustomColors Colorizable in ColorizableObjects)
        {
            Colorizable.SetSkinColor(r, g, b);
        }
    }

    public void SetHairColor(float r, float g, float b)
    {
        foreach (CustomColors Colorizable in ColorizableObjects)
        {
            Colorizable.SetHairColor(r, g, b);
        }
    }

}
