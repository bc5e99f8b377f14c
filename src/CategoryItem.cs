/*
 * Draws one category button and hands its clicks back to the owning CategorySV by index. The owner
 * fills the label and index through MakeButton, then switches the look through SetButtonStat. Each
 * state pairs a background tint on this object's Image with a text color on the label in its first
 * child.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Common;
using EnumTypes = Common.EnumTypes;

public class CategoryItem : MonoBehaviour
{
	private Color normalTextColor = Color.white;
	private Color normalBgColor = new Color(200 / 255f, 180 / 255f, 100 / 255f);

	private Color selectTextColor = Color.black;
	private Color selectBgColor = new Color(160 / 255f, 240 / 255f, 30 / 255f);

	private EnumTypes.eBtnStat btnStat = EnumTypes.eBtnStat.Normal;

	[HideInInspector]
	public CategorySV categorySV;
	[HideInInspector]
	public int index;
	
	private void Start()
	{
		// The normal background is drawn at 200/255 alpha, about 0.78, and the Normal case of
		// SetButtonStat applies the same value.
		normalBgColor.a = 200 / 255f;
		gameObject.GetComponent<Image>().color = normalBgColor;

		GameObject g = transform.GetChild(0).gameObject;
		g.GetComponent<TMP_Text>().color = normalTextColor;
	}

	public void MakeButton(CategorySV sv, int idx, string btnText)
	{
		try 
		{
			GameObject g = transform.GetChild(0).gameObject;
			g.GetComponent<TMP_Text>().text = btnText;

			categorySV = sv;
			index = idx;
		}
		catch(Exception e) 
		{
			// If the label child is missing, the exception lands here before sv and idx are
			// stored, so categorySV stays null and index stays 0.
			Console.WriteLine(e.ToString());
		}
	}

	public void OnClick()
    {
		categorySV.OnClick(index);
    }

	public EnumTypes.eBtnStat GetButtonStat()
	{
		return btnStat;
	}

	public void SetButtonStat(EnumTypes.eBtnStat stat)
	{
		btnStat = stat;
		GameObject g;

		// States other than Normal and Click have no case, so for them only btnStat changes.
		switch(btnStat) 
		{
			case EnumTypes.eBtnStat.Normal :
				normalBgColor.a = 200 / 255f;
				gameObject.GetComponent<Image>().color = normalBgColor;

				g = transform.GetChild(0).gameObject;
				g.GetComponent<TMP_Text>().color = normalTextColor;

				break;
			case EnumTypes.eBtnStat.Click :
				selectBgColor.a = 0.9f;
				gameObject.GetComponent<Image>().color = selectBgColor;

				g = transform.GetChild(0).gameObject;
				g.GetComponent<TMP_Text>().color = selectTextColor;

				break;
		}
	}
}
