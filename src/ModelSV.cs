/*
 * Builds the list of model tiles from the metadata files in a category folder, and turns clicks on
 * the tiles into single or double clicks that set each tile's state and notify ModelManager.
 * LoadModel creates the tiles before its first yield, so MakeModelList returns a filled list. One
 * frame later it applies any position queued by setCurIndex, enables the select button when there
 * are tiles, and asks for the loading overlay to be hidden.
 */
using Common.Classes;
using Common.EnumTypes;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

//-----------------------------------------------------------------------
public class ModelSV : MonoBehaviour
{
    [SerializeField]
    TexSim3DManager mainManager;

    [SerializeField]
    ModelManager modelManager;

    [SerializeField]
    ModelItem modelItemPref;
    [SerializeField]
    Transform modelItemParent;

    [SerializeField]
    Button buttonSelect;

    //----[ Private ]----
    List<ModelItem> modelItemList = new List<ModelItem>();

    /// <summary>
    /// A list position queued by ModelManager; -1 means none is queued.
    /// </summary>
    int curIndex = -1;

    //-----------------------------------------------------------------------
    private float interval = 0.25f;
    /// <summary>
    /// Time of the last single click; -1 makes the next click count as a single one.
    /// </summary>
    private float dblClickTime = -1f;

    //-----------------------------------------------------------------------
    void Start()
    {

    }

    //-----------------------------------------------------------------------
    private void ClearItem()
    {
        // Tiles are children of modelItemParent. Destroying them immediately makes the list's
        // entries compare equal to null at once, so RemoveAll empties the list before new tiles
        // are added.
        Transform[] childs = modelItemParent.Cast<Transform>().ToArray();
        foreach (Transform child in childs)
        {
            DestroyImmediate(child.gameObject);
        }

        for (int i = 0; i < modelItemList.Count; i++)
        {
            Destroy(modelItemList[i]);
        }
        modelItemList.RemoveAll(s => s == null);
    }

    public List<ModelItem> MakeModelList(string path)
    {
        StartCoroutine(LoadModel(path));
        return modelItemList;
    }

    IEnumerator LoadModel(string path)
    {
        string[] filesPath = Directory.GetFiles(path, "*.meta");
        ClearItem();

        int index = 0;

        foreach (string fpath in filesPath)
        {
            csModelInfo modelInfo = mainManager.LoadModelInfo(fpath);
            // Files whose info loads as null are skipped without using up an index, so each tile's
            // index equals its list position.
            if (modelInfo == null) continue;

            ModelItem item = Instantiate(modelItemPref, modelItemParent);
            item.MakeButton(this, index++, modelInfo);
            modelItemList.Add(item);
        }
        modelItemList.TrimExcess();

        // After one frame the new tiles have run Start, so its clearing of their colours can no
        // longer undo the Select highlight applied below. Passing false marks the tile without
        // reloading the model.
        yield return null;

        if (curIndex > -1)
        {
            SetModelItem(curIndex, eMouseStat.LBtnDblClick, false);
            curIndex = -1;
        }

        bool haveContext = modelItemList.Count > 0;
        mainManager.enableButton(buttonSelect, haveContext);

        modelManager.SetLoadingStatus(eLoading.Hide);
    }

    public void setCurIndex(int index)
    {
        curIndex = index;
    }

    //-----------------------------------------------------------------------
    /// <summary>
    /// Called when the button is clicked.
    /// </summary>
    public void OnClick(int index)
    {
        // Two clicks less than interval seconds apart make a double click; for example, clicks at
        // 10.0 and 10.2 give 0.2 < 0.25. The timer is shared by all tiles, and resetting it to -1
        // makes a third click start a new pair.
        if (Time.time - dblClickTime < interval)
        {
            // Call Button Double Click
            Debug.Log("[ModelSV] =====>>>>> Double Clicked !!! " + index);
            dblClickTime = -1f;
            SetModelItem(index, eMouseStat.LBtnDblClick, true);
        }
        else
        {
            dblClickTime = Time.time;
            SetModelItem(index, eMouseStat.LBtnClick, true);
        }
    }

    //-----------------------------------------------------------------------
    public void SetModelItem(int index, eMouseStat mouseStat, bool bLoading = true)
    {
        // The clicked tile becomes Click, or Select on a double click, unless it is already
        // Select. On a single click, other Select tiles keep their state and the rest turn Normal.
        // On a double click, all other tiles turn Normal, leaving the clicked tile as the only
        // Select tile.
        foreach (ModelItem item in modelItemList)
        {
            if (item.index == index)
            {
                if (item.GetButtonStat() == eBtnStat.Select)
                {
                    continue;
                }
                else if (mouseStat == eMouseStat.LBtnClick)
                {
                    item.SetButtonStat(eBtnStat.Click);
                    modelManager.OnModelClick(item.index);
                }
                else if (mouseStat == eMouseStat.LBtnDblClick)
                {
                    item.SetButtonStat(eBtnStat.Select);
                    if (bLoading) modelManager.OnModelDblClick();
                }
            }
            else
            {
                if (item.GetButtonStat() == eBtnStat.Select && mouseStat == eMouseStat.LBtnClick)
                {
                    continue;
                }
                item.SetButtonStat(eBtnStat.Normal);
            }
        }
    }
}
