/*
 * Lists the image files of one folder as FabricItem thumbnails, shows a loading or empty-state
 * message over the list, and tells single clicks from double clicks. LoadFabric shows the loading
 * message and waits a frame, then clears and rebuilds the list in place. Because of that wait, the
 * list returned by MakeFabricList fills in on the next frame. After building, it selects one item.
 * Only when an image was found does it save the folder as the fabric path and enable the mapping
 * button. Selection runs through SetFabricItem, which calls back into FabricManager.
 */
using System.IO;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using Common;
using EnumTypes = Common.EnumTypes;

public class FabricSV : MonoBehaviour
{
	[SerializeField]
	private TexSim3DManager mainManager;
	[SerializeField]
	private ModelManager modelManager;
	[SerializeField]
	private FabricManager fabricManager;
	[SerializeField]
	private FabricItem fabricItemPref;
	[SerializeField]
	private Transform fabricItemParent;
	[SerializeField]
	private GameObject loadingProgress;
	[SerializeField]
	private Image preview;
	[SerializeField]
	private Sprite noImageList;
	[SerializeField]
	private Sprite noImage;
	[SerializeField]
	private TMP_Text preview_filename;
	[SerializeField]
	private Button buttonMapping;

	private List<FabricItem> fabricItemList = new List<FabricItem>();

	float interval = 0.25f;
	/// <summary>
	/// Time of the last single click, or -1 after a double click; starting at -1 keeps the first
	/// click from counting as a double.
	/// </summary>
	float dblClickTime = -1f;

	void Start()
	{
		StartCoroutine(SetLoadingProgress(EnumTypes.eLoading.Init));
	}

	private void ClearItem()
    {		
		Transform[] a = fabricItemParent.Cast<Transform>().ToArray();

		foreach(Transform t in a)
			DestroyImmediate(t.gameObject);

		for(int i = 0 ; i < fabricItemList.Count ; i++)
			Destroy(fabricItemList[i]);

        fabricItemList.RemoveAll(s => s == null);
    }

	public List<FabricItem> MakeFabricList(bool bHasFile, string path)
	{
		StartCoroutine(LoadFabric(bHasFile, path));
		return fabricItemList;
	}

	private IEnumerator LoadFabric(bool bHasFile, string fullpath)
    {
		StartCoroutine(SetLoadingProgress(EnumTypes.eLoading.Start));
		yield return null;

        ClearItem();

		List<string> ext = new List<string>();
		ext.Add("jpg");
		ext.Add("jpeg");
		ext.Add("gif");
		ext.Add("bmp");
		ext.Add("png");
	
		int idx = 0;
		int preSelectIdx = 0;

		// With bHasFile the path names a file: its folder is listed and its name is kept for
		// preselection; otherwise the path is the folder itself.
		string curFolderPath = bHasFile ? Path.GetDirectoryName(fullpath) : fullpath;
		string curFileName = bHasFile ? Path.GetFileName(fullpath) : "";

		if(!Directory.Exists(curFolderPath)) 
		{
			StartCoroutine(SetLoadingProgress(EnumTypes.eLoading.End, -1));
			yield break;
		}

		// Keeps names whose lowercased end matches an extension, so photo.PNG is kept, and sorts
		// them by file name, which fixes each item's index.
		foreach (var f in Directory.GetFiles(curFolderPath, "*.*").Where(s => ext.Any(e => s.ToLower().EndsWith(e))).OrderBy(f => new FileInfo(f).Name))
		{	
			if(bHasFile)
			{	
				// If the chosen file is not among the matches, preSelectIdx stays 0 and the first
				// item is selected.
				if(Path.GetFileName(f) == curFileName)
					preSelectIdx = idx;
			}
		
			FabricItem fabricObj = Instantiate(fabricItemPref, fabricItemParent);
			fabricObj.MakeButton(this, idx++, f);
			fabricItemList.Add(fabricObj);
		}
		
		fabricItemList.TrimExcess();

        yield return null;
        // With no images this matches no item, and the End message with a count of 0 reports that
        // none were found.
        OnClick(preSelectIdx);		
		StartCoroutine(SetLoadingProgress(EnumTypes.eLoading.End, fabricItemList.Count));

    #region fabric folder path, file name save
		if(fabricItemList.Count > 0)
        {
			mainManager.pFabricFolerPath = curFolderPath;
			mainManager.Save(EnumTypes.eSave.Config);
		}
	#endregion

		bool state = fabricItemList.Count > 0;
		mainManager.enableButton(buttonMapping, state);

	}

	IEnumerator SetLoadingProgress(EnumTypes.eLoading flag, int length = 0)
	{
		loadingProgress.transform.GetChild(0).gameObject.GetComponent<TMP_Text>().fontSize = 17;

		if(flag == EnumTypes.eLoading.Init) {
			preview.sprite = noImage;
			loadingProgress.transform.GetChild(0).gameObject.GetComponent<TMP_Text>().text = "No folder has been selected.\r\nPlease select a folder first.";
			loadingProgress.gameObject.SetActive(true);
		}
		else if(flag == EnumTypes.eLoading.Start) {
			loadingProgress.transform.GetChild(0).gameObject.GetComponent<TMP_Text>().text = "Loading fabric image.\r\nPlease wait...";
			loadingProgress.gameObject.SetActive(true);
		}
		else
		{
			// A length of -1 marks a missing folder and 0 an empty one; both keep the overlay
			// visible with a message and reset the preview, and only a positive count hides it.
			if(length == -1) {
				loadingProgress.transform.GetChild(0).gameObject.GetComponent<TMP_Text>().text = "Fabric folder not found...";
				preview.sprite = noImage;
				preview_filename.text = "---";
				yield break;
			}

			if(length == 0) {
				loadingProgress.transform.GetChild(0).gameObject.GetComponent<TMP_Text>().text = "Fabric image not found...";
				preview.sprite = noImage;
				preview_filename.text = "---";
				yield break;
			}

			loadingProgress.gameObject.SetActive(false);
		}

		yield break;
	}

	public void OnClick(int index)
    {
		// Clicks under 0.25 s apart make a double click: a click at 10.0 s stores 10.0; one at
		// 10.2 s gives 0.2 < 0.25 and resets the time to -1, so a third at 10.3 s counts as single
		// again.
		if (Time.time - dblClickTime < interval)
        {
			dblClickTime = -1;
			SetFabricItem(index, EnumTypes.eMouseStat.LBtnDblClick);
		}
		else
		{	
			dblClickTime = Time.time;
			SetFabricItem(index, EnumTypes.eMouseStat.LBtnClick);
		}
	}

    public void SetFabricItem(int index, EnumTypes.eMouseStat mouseStat)
    {
		foreach(FabricItem s in fabricItemList)
		{
			if(s.index == index)
			{	
				if(mouseStat == EnumTypes.eMouseStat.LBtnClick)
                {
					s.SetButtonStat(EnumTypes.eBtnStat.Click);
					fabricManager.OnFabricClick(s.index, s.imgPath);
				}
                else if(mouseStat == EnumTypes.eMouseStat.LBtnDblClick)
                {
					s.SetButtonStat(EnumTypes.eBtnStat.Select);
					fabricManager.OnFabricDblClick();
				}
			}
			else
				s.SetButtonStat(EnumTypes.eBtnStat.Normal);
		}
	}

	public void ShowFabricName(bool bShow)
	{
		foreach(FabricItem s in fabricItemList)
		{
			s.transform.GetChild(0).GetChild(0).GetChild(0).gameObject.SetActive(bShow);
		}
	}
}
