/*
 * Passes a click on this button to the ModelItem two levels up the hierarchy.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

//-----------------------------------------------------------------------
public class ModelItemButton : MonoBehaviour
{
    public void OnClick()
    {
        GameObject obj = transform.parent.parent.gameObject;
        obj.GetComponent<ModelItem>().OnClick();
    }
}
