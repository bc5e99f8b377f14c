/*
 * Builds part-selection buttons under one parent and keeps at most one of them clicked. Rebuilding
 * clears the old buttons, creates new ones from the prefab, and a frame later selects index 0,
 * which marks that button, resets the others and asks the model manager to show that part.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PartsSV : MonoBehaviour
{
    [SerializeField] private TexSim3DManager mainManager;
    [SerializeField] private ModelManager modelManager;
    [SerializeField] private GpItem partsItemPref;
    [SerializeField] private Transform partsItemParent;

    private List<GpItem> partsItemList = new List<GpItem>();

    private void Start()
    {
    }

    private void ClearItem()
    {
        // Copied to an array first, since destroying children while iterating the Transform
        // changes it.
        var tempList = partsItemParent.Cast<Transform>().ToArray();
        foreach (var child in tempList)
        {
            DestroyImmediate(child.gameObject);
        }

        for (int i = 0; i < partsItemList.Count; i++)
            Destroy(partsItemList[i]);
        
        partsItemList.RemoveAll(s => s == null);
    }

    /// <summary>
    /// The coroutine runs synchronously up to its yield, so the returned list already holds the new
    /// buttons.
    /// </summary>
    public List<GpItem> MakeButtons(int btnNum)
    {
        StartCoroutine(LoadButton(btnNum));

        return partsItemList;
    }

    IEnumerator LoadButton(int btnNum)
    {
        ClearItem();
        
        // Inclusive bound: btnNum 3 makes four buttons, indexes 0 to 3.
        for( int i = 0; i <= btnNum; i++ )
        {
            GpItem partsBtnObj = Instantiate(partsItemPref, partsItemParent);

            partsBtnObj.MakeButton(Common.EnumTypes.eModelStruct.Parts, i);
            partsItemList.Add(partsBtnObj);
        }

        partsItemList.TrimExcess();

        yield return null;

        OnClick(0);
    }

    public void OnClick( int index )
    {
        Debug.Log("[PartsSV] =====>>>>> Clicked !!! " + index);
        SetPartsItem(index);
    }

    public void SetPartsItem(int index)
    {
        foreach (GpItem itemSource in partsItemList)
        {
            if (itemSource.index == index)
            {
                // Skipping an already clicked button avoids reloading the same part.
                if (itemSource.GetButtonStat() == Common.EnumTypes.eBtnStat.Click) continue;
                
                itemSource.SetButtonStat(Common.EnumTypes.eBtnStat.Click);
                modelManager.UpdateParts(index);

            }
            else itemSource.SetButtonStat(Common.EnumTypes.eBtnStat.Normal);
        }
    }

}
