/*
 * A numbered button shared by the group and part lists: index 0 is labelled All and any other
 * index shows its number. Clicks go to the GroupSV or PartsSV three parents up, chosen by
 * modelStruct. SetButtonStat switches the background between the normal and selected tints.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Common;
using EnumTypes = Common.EnumTypes;

public class GpItem : MonoBehaviour
{
	private Color normalBgColor = new Color(215 / 255f, 230 / 255f, 190 / 255f);
	private Color selectBgColor = new Color(160 / 255f, 240 / 255f, 30 / 255f);

	private EnumTypes.eBtnStat btnStat = EnumTypes.eBtnStat.Normal;

	[HideInInspector]
	public EnumTypes.eModelStruct modelStruct;
	[HideInInspector]
	public int index;
	
	private void Start()
	{
		gameObject.GetComponent<Image>().color = normalBgColor;
	}

	public void MakeButton(EnumTypes.eModelStruct eMS, int idx)
	{
		try 
		{
			modelStruct = eMS;
			index = idx;

			GameObject g = transform.GetChild(0).gameObject;

			if(index == 0)
				g.GetComponent<TMP_Text>().text = "All";
			else
				g.GetComponent<TMP_Text>().text = index.ToString();
		}
		catch(Exception e) 
		{
			Console.WriteLine(e.ToString());
		}
	}

	public void OnClick()
    {
		GameObject g = transform.parent.parent.parent.gameObject;

		// A modelStruct other than Group or Parts sends the click nowhere.
		if(modelStruct == EnumTypes.eModelStruct.Group)
			g.GetComponent<GroupSV>().OnClick(index);
		else if(modelStruct == EnumTypes.eModelStruct.Parts)
			g.GetComponent<PartsSV>().OnClick(index);
    }

	public EnumTypes.eBtnStat GetButtonStat()
	{
		return btnStat;
	}

	public void SetButtonStat(EnumTypes.eBtnStat stat)
	{
		btnStat = stat;

		// States other than Normal and Click leave the color unchanged.
		switch(btnStat) 
		{
			case EnumTypes.eBtnStat.Normal :
				gameObject.GetComponent<Image>().color = normalBgColor;
				break;
			case EnumTypes.eBtnStat.Click :
				gameObject.GetComponent<Image>().color = selectBgColor;
				break;
		}
	}
}
