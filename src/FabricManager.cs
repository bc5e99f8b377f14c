/*
 * Connects the fabric list to its preview, the model and the saved settings in TexSim3DManager. At
 * Start it fills the list from the saved fabric folder. The file dialog instead passes a chosen
 * file, whose folder is listed with that file preselected. FabricSV reports single clicks here to
 * load the preview and double clicks to texture the model, and the mapping button replays a double
 * click on the current item.
 */
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class FabricManager : MonoBehaviour
{
	[SerializeField]
    private TexSim3DManager mainManager;
	[SerializeField]
    private ModelManager modelManager;
	[SerializeField]
	private TMP_InputField folderPath;
	[SerializeField]
	private FabricSV fabricSV;
	[SerializeField]
	private UnityEngine.UI.Image preview;
	[SerializeField]
	private TMP_Text preview_filename;
	[SerializeField]
	private Toggle toggleShowFileName;

	[SerializeField]
	private Slider sliderMappingScale;
	[SerializeField]
	private UnityEngine.UI.Button buttonMapping;

	private List<FabricItem> fabricItemList;

	/// <summary>
	/// Reused across clicks: LoadImage resizes it to each new image, so the preview and
	/// GetCurTexture follow the most recently clicked file.
	/// </summary>
	private Texture2D curTexture = null;
	private int curFabricIndex = 0;

	void Start()
	{
		Debug.Log("=====>>>>> FabricManager Start...");

		sliderMappingScale.value = mainManager.pMappingScale;
		folderPath.text = mainManager.pFabricFolerPath;
		fabricItemList = fabricSV.MakeFabricList(false, mainManager.pFabricFolerPath);
	}

	public void OnFolderOpen()
	{
		OpenFileDialog dlg = new OpenFileDialog();
    	dlg.Filter = "Image Files (*.jpg; *.jpeg; *.gif; *.bmp; *.png)|*.jpg;*.jpeg;*.gif;*.bmp;*.png";
    	dlg.Title = "Image Select Dialog";
     	dlg.InitialDirectory = mainManager.pFabricFolerPath;

        if(dlg.ShowDialog() == DialogResult.OK)
		{
			Debug.Log(dlg.FileName);
			folderPath.text = Path.GetDirectoryName(dlg.FileName);

			// Passing true tells FabricSV that the path names a file, not a folder.
			fabricItemList = fabricSV.MakeFabricList(true, dlg.FileName);
		}
	}

	public void OnFabricMapping()
	{
        fabricSV.SetFabricItem(curFabricIndex, Common.EnumTypes.eMouseStat.LBtnDblClick);
	}

	public Texture2D GetCurTexture()
	{
		// Builds a separate texture from curTexture's raw data, so later clicks that reload
		// curTexture do not change what the caller received.
		Texture2D t = new Texture2D(curTexture.width, curTexture.height, curTexture.format, true);
		t.LoadRawTextureData(curTexture.GetRawTextureData());
		t.Apply();

		return t;
	}

	public void OnFabricClick(int fabricIndex, string imgpath)
	{
		Debug.Log("[FabricSV] =====>>>>> Clicked!!! ::: " + fabricIndex);

		curFabricIndex = fabricIndex;
		if(curTexture == null)
			curTexture = new Texture2D(1, 1);

		byte[] b = File.ReadAllBytes(imgpath);
		curTexture.LoadImage(b);
				
		preview.sprite = Sprite.Create(curTexture, new Rect(0f, 0f, curTexture.width, curTexture.height), new Vector2(0.5f, 0.5f));
		preview_filename.text = Path.GetFileNameWithoutExtension(imgpath);
	}

	public void OnFabricDblClick()
	{
		Debug.Log("[FabricSV] =====>>>>> Double Clicked!!! ::: " + curFabricIndex);

		modelManager.SetModelTexture();
	}

	public void OnShowFileName()
	{
		fabricSV.ShowFabricName(toggleShowFileName.isOn);
	}

	public void MappingScaleChanged()
	{
		mainManager.pMappingScale = sliderMappingScale.value;
	
		modelManager.SetModelScale();
	}
}
