/*
 * One fabric thumbnail: it loads an image file into its own texture and sprite, shows the file
 * name, and reports clicks to FabricSV by index. Its background Image starts fully transparent and
 * turns grey on hover only in the Normal state. It turns red in the Click state, and FabricSV
 * drives the state through SetButtonStat.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Common;
using EnumTypes = Common.EnumTypes;
using UnityEngine.EventSystems;

public class FabricItem : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
	private Color hoverItemColor = new Color(188 / 255f, 188 / 255f, 188 / 255f);
	private Color clickItemColor = new Color(255 / 255f, 0 / 255f, 0 / 255f);
	private EnumTypes.eBtnStat btnStat = EnumTypes.eBtnStat.Normal;

	[HideInInspector]
	public FabricSV fabricSV;
	[HideInInspector]
	public int index;
	[HideInInspector]
	public string imgPath;

	// The thumbnail's texture and sprite are made for this item alone and go with it.
	private Texture2D thumbTexture;
	private Sprite thumbSprite;

	private void Start()
	{
		Color c = gameObject.GetComponent<Image>().color;
		c.a = 0 / 255f;
		gameObject.GetComponent<Image>().color = c;
	}

	private void OnDestroy()
	{
		if (thumbSprite != null) Destroy(thumbSprite);
		if (thumbTexture != null) Destroy(thumbTexture);
	}

	public void MakeButton(FabricSV sv, int idx, string imgpath)
	{
		try 
		{
			byte[] b = File.ReadAllBytes(imgpath);
			// LoadImage replaces the 1x1 size with the decoded image's size, and the sprite rect
			// covers all of it, e.g. a 512x256 file gives a 512x256 sprite pivoted at its center.
			Texture2D t = thumbTexture = new Texture2D(1, 1);
			t.LoadImage(b);

			GameObject g = transform.GetChild(0).GetChild(0).gameObject;
			g.GetComponent<Image>().sprite = thumbSprite = Sprite.Create(t, new Rect(0f, 0f, t.width, t.height), new Vector2(0.5f, 0.5f));			
			g = transform.GetChild(0).GetChild(0).GetChild(0).gameObject;
			g.GetComponent<TMP_Text>().text = Path.GetFileNameWithoutExtension(imgpath);

			fabricSV = sv;
			index = idx;
			imgPath = imgpath;
		}
		catch(Exception e) 
		{
			Console.WriteLine(e.ToString());
		}
	}

    public void OnPointerEnter(PointerEventData eventData)
    {
		if(btnStat != EnumTypes.eBtnStat.Normal)
			return;

        hoverItemColor.a = 255 / 255f;
        gameObject.GetComponent<Image>().color = hoverItemColor;
	}

    public void OnPointerExit(PointerEventData eventData)
    {
		// Re-applies the stored state to undo the hover tint: Normal goes back to transparent,
		// Click back to red.
		SetButtonStat(btnStat);
    }

	public void OnClick()
    {
		fabricSV.OnClick(index);
	}

	public EnumTypes.eBtnStat GetButtonStat()
    {
		return btnStat;
	}

	public void SetButtonStat(EnumTypes.eBtnStat stat)
	{
		btnStat = stat;
		
		// Select, set by FabricSV on a double click, has no case here, so the color from the
		// earlier state stays.
		switch(btnStat)
		{
			case EnumTypes.eBtnStat.Normal :
				hoverItemColor.a = 0 / 255f;
				gameObject.GetComponent<Image>().color = hoverItemColor;
				break;
			case EnumTypes.eBtnStat.Click :
				clickItemColor.a = 255 / 255f;
				gameObject.GetComponent<Image>().color = clickItemColor;
				break;
		}
	}
}
