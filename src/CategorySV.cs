/*
 * Builds one CategoryItem per folder name in the main manager's config and keeps at most one
 * selected, passing the model folder path and the chosen folder name to the ModelManager.
 * LoadCategory clears and builds the buttons before its first yield, so the list returned by
 * MakeCategoryList is already filled.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Common;
using EnumTypes = Common.EnumTypes;

public class CategorySV : MonoBehaviour
{
	[SerializeField]
	private TexSim3DManager mainManager;
	[SerializeField]
	private ModelManager modelManager;
	[SerializeField]
	private CategoryItem categoryItemPref;
	[SerializeField]
	private Transform categoryItemParent;

	private List<CategoryItem> categoryItemList = new List<CategoryItem>();

	void Start()
	{
		
	}

	private void ClearItem()
    {		
		Transform[] a = categoryItemParent.Cast<Transform>().ToArray();

		foreach(Transform t in a)
			DestroyImmediate(t.gameObject);

		for(int i = 0 ; i < categoryItemList.Count ; i++)
			Destroy(categoryItemList[i]);

        categoryItemList.RemoveAll(s => s == null);
    }

	public List<CategoryItem> MakeCategoryList(string path)
	{
		StartCoroutine(LoadCategory(path));
		return categoryItemList;
	}

	private IEnumerator LoadCategory(string path)
    {
		ClearItem();
	
		for(int i = 0 ; i < mainManager.configData.folderList.Count ; i++) {
			CategoryItem categoryBtnObj = Instantiate(categoryItemPref, categoryItemParent);
			categoryBtnObj.MakeButton(this, i, mainManager.configData.folderList[i]);
			categoryItemList.Add(categoryBtnObj);
        }

        categoryItemList.TrimExcess();
		yield return null;

		// Runs a frame later, after each new button's Start has applied its normal colors; with no
		// folders, no button matches.
		OnClick(0);

	}

	public void OnClick(int index)
    {
		Debug.Log("[CategorySV] =====>>>>> Clicked !!! " + index);

		SetCategoryItem(index);
	}

	public void SetCategoryItem(int index)
	{
		foreach(CategoryItem s in categoryItemList)
		{
			if(s.index == index)
			{	
				// Clicking the selected button again returns early: earlier passes left every
				// other button Normal, so the ModelManager is not called again.
				if(s.GetButtonStat() == EnumTypes.eBtnStat.Click)
					return;
				s.SetButtonStat(EnumTypes.eBtnStat.Click);

				modelManager.OnCategorySelect(mainManager.GetPath(EnumTypes.eFolder.Model), mainManager.configData.folderList[index]);
			}
			else
				s.SetButtonStat(EnumTypes.eBtnStat.Normal);
		}
	}
}
