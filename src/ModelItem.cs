/*
 * A thumbnail tile in the model list. MakeButton loads the thumbnail, labels the tile and stores
 * the model's identity. A click is passed on to its ModelSV by index, and ModelSV sets the tile's
 * look through SetButtonStat. Two Image layers carry the state: the one on this object and the one
 * on its first child. Hover lightens the child layer only while the tile is Normal, and leaving
 * reapplies whatever state the tile holds.
 */
using Common.EnumTypes;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

//-----------------------------------------------------------------------
public class ModelItem : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    /// <summary>
    /// Each state pairs a colour for this object's Image with one for its first child's Image.
    /// SetButtonStat overwrites the alpha before applying them, so only their RGB values matter
    /// here.
    /// </summary>
    private Color normalItemColor = new Color(188 / 255f, 188 / 255f, 188 / 255f);
    private Color normalBgColor = new Color(200 / 255f, 200 / 255f, 200 / 255f);
    private Color clickItemColor = Color.black;
    private Color clickBgColor = Color.white;
    private Color selectItemColor = new Color(1F, 0F, 0F);
    private Color selectBgColor = Color.green;
    /// <summary>
    /// Only SetButtonStat changes this; the hover handlers read it but leave it alone.
    /// </summary>
    private eBtnStat btnStat = eBtnStat.Normal;

    //----[ Public ]----
    [HideInInspector]
    public ModelSV modelSV;
    [HideInInspector]
    public int index;
    [HideInInspector]
    public int group;
    [HideInInspector]
    public int part;
    [HideInInspector]
    public string modelname;

    // The thumbnail's texture and sprite are made for this item alone and go with it.
    Texture2D thumbTexture;
    Sprite thumbSprite;

    //-----------------------------------------------------------------------
    void Start()
    {
        // Both layers start fully transparent, so a new tile shows just its thumbnail and label
        // until a state is set.
        Color tempColor = GetComponent<Image>().color;
        tempColor.a = 0f;
        GetComponent<Image>().color = tempColor;

        GameObject obj = transform.GetChild(0).gameObject;
        tempColor = obj.GetComponent<Image>().color;
        tempColor.a = 0f;
        obj.GetComponent<Image>().color = tempColor;
    }

    void OnDestroy()
    {
        // Sprites and textures built at runtime are not released with the GameObject, so they are
        // destroyed here.
        if (thumbSprite != null) Destroy(thumbSprite);
        if (thumbTexture != null) Destroy(thumbTexture);
    }

    //-----------------------------------------------------------------------
    public void MakeButton(ModelSV sv, int idx, Common.Classes.csModelInfo modelInfo)
    {
        try
        {
            // The 1x1 size is a placeholder; LoadImage resizes the texture to the encoded image's
            // own dimensions.
            thumbTexture = new Texture2D(1, 1);
            thumbTexture.LoadImage(modelInfo.byteThumpImg);

            // For nGroup 3 and nPart 12 the label reads "3-12".
            string groupInfo = $"{modelInfo.nGroup}-{modelInfo.nPart}";

            // image texture
            GameObject obj = transform.GetChild(0).GetChild(0).gameObject;
            // The sprite covers the whole loaded texture, with its pivot at the centre.
            obj.GetComponent<Image>().sprite = thumbSprite = Sprite.Create(thumbTexture, new Rect(0.0f, 0.0f, thumbTexture.width, thumbTexture.height), new Vector2(0.5f, 0.5f));

            // grop name
            obj = transform.GetChild(0).GetChild(0).GetChild(0).gameObject;
            obj.GetComponent<TMP_Text>().text = groupInfo;

            // model data
            modelSV = sv;
            index = idx;
            group = modelInfo.nGroup;
            part = modelInfo.nPart;
            modelname = modelInfo.sModelName;
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.ToString());
        }
    }

    //-----------------------------------------------------------------------
    #region POINTER
    public void OnPointerEnter(PointerEventData eventData)
    {
        // Hover feedback is shown only on Normal tiles, so it never covers the Click or Select
        // colours.
        if (btnStat != eBtnStat.Normal) return;

        Color tempColor = GetComponent<Image>().color;
        tempColor.a = 0f;
        GetComponent<Image>().color = tempColor;

        GameObject obj = transform.GetChild(0).gameObject;
        tempColor = obj.GetComponent<Image>().color;
        // Keeps the child layer's current RGB and sets it to 30% opacity.
        tempColor.a = 0.3f;
        obj.GetComponent<Image>().color = tempColor;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        // Reapplying the held state undoes the hover tint; a Normal tile goes back to fully
        // transparent.
        SetButtonStat(btnStat);
    }

    #endregion

    //-----------------------------------------------------------------------
    /// <summary>
    /// Called when the button is clicked.
    /// </summary>
    public void OnClick()
    {
        // Relies on MakeButton having set modelSV and index.
        modelSV.OnClick(index);
    }

    //-----------------------------------------------------------------------
    public eBtnStat GetButtonStat()
    {
        return btnStat;
    }
    public void SetButtonStat(eBtnStat stat)
    {
        btnStat = stat;
        GameObject obj;
        // Normal hides both layers. Click hides the top layer and shows an opaque white child
        // layer. Select shows red at 0.8 alpha over green at 0.6.
        switch (btnStat)
        {
            case eBtnStat.Normal:
                normalItemColor.a = 0f;
                GetComponent<Image>().color = normalItemColor;

                normalBgColor.a = 0f;
                obj = transform.GetChild(0).gameObject;
                obj.GetComponent<Image>().color = normalBgColor;
                break;

            case eBtnStat.Click:
                clickItemColor.a = 0f;
                GetComponent<Image>().color = clickItemColor;

                clickBgColor.a = 1f;
                obj = transform.GetChild(0).gameObject;
                obj.GetComponent<Image>().color = clickBgColor;
                break;

            case eBtnStat.Select:
                selectItemColor.a = 0.8f;
                GetComponent<Image>().color = selectItemColor;

                selectBgColor.a = 0.6f;
                obj = transform.GetChild(0).gameObject;
                obj.GetComponent<Image>().color = selectBgColor;
                break;
        }
    }
}
