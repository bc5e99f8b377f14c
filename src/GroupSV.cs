/*
 * Builds the group buttons for a model and keeps one selected, telling the ModelManager which
 * group was chosen. Buttons are created before LoadButton's first yield, so the list returned by
 * MakeButtons is already filled, and button 0 is selected a frame later.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Common;
using EnumTypes = Common.EnumTypes;

public class GroupSV : MonoBehaviour
{
	[SerializeField]
	private TexSim3DManager mainManager;
	[SerializeField]
	private ModelManager modelManager;
	[SerializeField]
	private GpItem groupItemPref;
	[SerializeField]
	private Transform groupItemParent;

	private List<GpItem> groupItemList = new List<GpItem>();

	void Start()
	{
		
	}

	private void ClearItem()
    {		
		Transform[] a = groupItemParent.Cast<Transform>().ToArray();

		foreach(Transform t in a)
			DestroyImmediate(t.gameObject);

		for(int i = 0 ; i < groupItemList.Count ; i++)
			Destroy(groupItemList[i]);

        groupItemList.RemoveAll(s => s == null);
    }

	public List<GpItem> MakeButtons(int btnNum)
	{
		StartCoroutine(LoadButton(btnNum));
		return groupItemList;
	}

	private IEnumerator LoadButton(int btnNum)
    {
		ClearItem();
	
		// The loop runs up to btnNum inclusive, so btnNum 3 gives four buttons: All, 1, 2 and 3.
		for(int i=0; i <= btnNum; i++) {
			GpItem groupBtnObj = Instantiate(groupItemPref, groupItemParent);
			groupBtnObj.MakeButton(EnumTypes.eModelStruct.Group, i);
			groupItemList.Add(groupBtnObj);
        }

        groupItemList.TrimExcess();
		yield return null;

		OnClick(0);
	}

	public void OnClick(int index)
    {
		Debug.Log("[GroupSV] =====>>>>> Clicked !!! " + index);

		SetGroupItem(index);
	}

	public void SetGroupItem(int index)
	{
		foreach(GpItem s in groupItemList)
		{
			if(s.index == index)
			{	
				if(s.GetButtonStat() == EnumTypes.eBtnStat.Click) {
                    // Skips instead of returning, so the rest of the list is still set to Normal,
                    // and UpdateGroup is not repeated for the group already selected.
                    continue;
                }
				s.SetButtonStat(EnumTypes.eBtnStat.Click);

				modelManager.UpdateGroup(index);
			}
			else
				s.SetButtonStat(EnumTypes.eBtnStat.Normal);
		}
	}
}
