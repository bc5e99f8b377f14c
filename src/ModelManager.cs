/*
 * Runs the model viewer. At start it restores the saved toggles and lists the categories. Picking
 * a category builds the model list through ModelSV, and a double click on an item loads that model
 * from its bundle file in LoadModelAsync, then builds its group and part buttons. Each frame,
 * Update applies auto-rotation and the mouse and keyboard controls to the loaded model. The fields
 * model, c3dModel and loadedModelBundle describe one loaded model at a time; each new load unloads
 * the previous bundle and replaces the model.
 */
using Common.Classes;
using Common.EnumTypes;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

//-----------------------------------------------------------------------
public class ModelManager : MonoBehaviour
{
    /// <summary>
    /// Records the category folder and list position of the loaded model, so that returning to that
    /// category can highlight it again.
    /// </summary>
    public struct LoadedModelInfo
    {
        public string category;
        public int index;
    }
    public struct stSceneInfo
    {
        public string name;
        public Sprite sprite;
    }

    //-----------------------------------------------------------------------
    [SerializeField]
    TexSim3DManager mainManager;
    [SerializeField]
    FabricManager fabricManager;
    [SerializeField]
    ToolManager toolManager;

    [SerializeField]
    CategorySV categorySV;
    [SerializeField]
    ModelSV modelSV;

    [SerializeField]
    GroupSV groupSV;
    [SerializeField]
    PartsSV partsSV;

    [SerializeField]
    Toggle toggleActiveScene;
    [SerializeField]
    Toggle toggleIntro;

    [SerializeField]
    GameObject loadingProgress;

    [SerializeField]
    TMP_Text modelname;
    [SerializeField]
    TMP_Text groupcount;
    [SerializeField]
    TMP_Text partcount;

    [SerializeField]
    Button buttonSelect;

    AssetBundle loadedModelBundle;
    GameObject model;
    cs3DModel c3dModel;

    /// <summary>
    /// Holds the running intro animation so that the next load can stop it before replacing the
    /// model.
    /// </summary>
    Coroutine AniCoroutine;

    List<CategoryItem> categoryItemList;
    List<ModelItem> modelItemList;

    Transform mainCam;

    string curFolder; // category folder
    /// <summary>
    /// Position in modelItemList of the item last clicked. It equals the item's own index because
    /// ModelSV numbers items in list order.
    /// </summary>
    int curModelIndex = 0;
    LoadedModelInfo loadedModelInfo;

    //-----------------------------------------------------------------------
    /// Use this for initialization
    void Start()
    {
        Debug.Log("=====>>>>> ModelManager Start...");

        // Shows the program-loading message on the overlay until a later Hide request clears it.
        StartCoroutine(SetLoadingProgress(eLoading.Init));

        mainCam = Camera.main.transform;
        mainCam.GetComponent<Camera>().fieldOfView = mainManager.pFoV;

        // 저장된 Scene Active Data
        if (mainManager.HaveScene())
        {
            // The toggle can only be used when a saved scene exists; otherwise it is forced off.
            toggleActiveScene.isOn = mainManager.pActiveScene;
            toggleActiveScene.interactable = true;
        }
        else
        {
            toggleActiveScene.isOn = false;
            toggleActiveScene.interactable = false;
        }

        // 저장된 Intro Ani Data
        toggleIntro.isOn = mainManager.pIntroAni;

        // Category List 만들기
        categoryItemList = categorySV.MakeCategoryList(mainManager.GetPath(eFolder.Model));
    }

    //-----------------------------------------------------------------------
    /// Update is called once per frame
    void Update()
    {
        // Rotate takes degrees, so pRotationSpeed is in degrees per frame and the spin speed
        // follows the frame rate.
        if (mainManager.pRotation)
        {
            if (model != null)
            {
                model.transform.Rotate(0, mainManager.pRotationSpeed, 0);
            }
        }

        SelectObject(); // 원점 중간 확인용
        MoveObject();
        DragObject();
        ZoomObject();
    }

    //-----------------------------------------------------------------------
    void LoadModel(string modelname)
    {
        string path = Path.Combine(mainManager.GetPath(eFolder.ModelData), modelname + ".yw3d");
        loadedModelBundle = AssetBundle.LoadFromFile(path);

        if (loadedModelBundle != null)
        {
            // Model
            GameObject prefab = loadedModelBundle.LoadAsset<GameObject>(loadedModelBundle.name.Replace(".yw3d", ""));

            if (prefab != null)
            {
                if (model != null) Destroy(model);
                model = Instantiate(prefab, new Vector3(-23, -21, 40), Quaternion.identity);
                StartCoroutine(IntroAnimation(model, 1.0f, 180.0f));
            }

            loadedModelBundle.Unload(false);
        }
    }

    //-----------------------------------------------------------------------
    IEnumerator LoadModelAsync(ModelItem modelItem)
    {
        // Resets the tools and stops any intro animation, unloads the previous bundle, then loads
        // the new bundle and its prefab asynchronously before replacing the model and rebuilding
        // its data and buttons. A failure at either load step drops the current model and shows
        // the failure message.
        toolManager.ResetModel();
        if (AniCoroutine != null) StopCoroutine(AniCoroutine);

        // Unload(true) also frees assets from the previous bundle, so the old model loses its
        // meshes and materials until it is destroyed below, or by DropModel on a failed load.
        if (loadedModelBundle != null) loadedModelBundle.Unload(true);

        string path = Path.Combine(mainManager.GetPath(eFolder.ModelData), modelItem.modelname + ".yw3d");
        AssetBundleCreateRequest bundleLoadRequest = AssetBundle.LoadFromFileAsync(path);
        // Waits across frames until the file is read; a missing or unreadable file gives a null
        // assetBundle.
        yield return bundleLoadRequest;

        loadedModelBundle = bundleLoadRequest.assetBundle;
        if (loadedModelBundle == null)
        {

            Debug.Log("Failed to load Model Bundle!");
            DropModel();
            StartCoroutine(SetLoadingProgress(eLoading.Fail));
            yield break;
        }


        // The prefab is looked up by the bundle's name without the ".yw3d" suffix, so a bundle
        // named "chair.yw3d" must hold an asset named "chair".
        AssetBundleRequest assetLoadRequest = loadedModelBundle.LoadAssetAsync<GameObject>(loadedModelBundle.name.Replace(".yw3d", ""));
        yield return assetLoadRequest;

        GameObject prefab = assetLoadRequest.asset as GameObject;

        if (prefab != null)
        {
            if (model != null) Destroy(model);
            
            // The bundle stays loaded after this; it is unloaded together with its assets only at
            // the start of the next load.
            model = Instantiate(prefab, new Vector3(-27, 0, 55), Quaternion.identity);

            // Runs before the intro animation, so the reset pose saved here is the spawn position
            // with identity rotation rather than a mid-animation pose.
            SetInitState(modelItem);

            // Remembered so that OnCategorySelect can restore the highlight when this category is
            // opened again.
            loadedModelInfo.category = curFolder;
            loadedModelInfo.index = modelItem.index;

            if (MakeModelData(modelItem))
            {
                // Part buttons start with group 0.
                groupSV.MakeButtons(GetGroupCount());
                partsSV.MakeButtons(GetPartsCount(0));
            }

            StartCoroutine(SetLoadingProgress(eLoading.Hide));
            // The overlay is hidden before the animation starts. The coroutine is kept so that the
            // next load can stop it.
            if (mainManager.pIntroAni) AniCoroutine = StartCoroutine(IntroAnimation(model, 1f, 180f));
        }
        else
        {
            DropModel();
            StartCoroutine(SetLoadingProgress(eLoading.Fail));
        }
    }

    //-----------------------------------------------------------------------
    public int GetGroupCount()
    {
        // Both counts need c3dModel, which is only created once a model has loaded.
        return c3dModel.GetGroupCount();
    }
    public int GetPartsCount(int nGrpIdx)
    {
        return c3dModel.GetPartsCount(nGrpIdx);
    }

    /// <summary>
    /// Rebuilds the part buttons for the chosen group before telling the model which group is
    /// selected.
    /// </summary>
    public void UpdateGroup(int nGrpIdx)
    {
        partsSV.MakeButtons(GetPartsCount(nGrpIdx));
        c3dModel.selectGroup(nGrpIdx);
    }
    public void UpdateParts(int nPartIdx)
    {
        c3dModel.selectParts(nPartIdx);
    }
    #region INTRO ANIMATION

    /// <summary>
    /// Turns the model while scaling it from zero to full size over duration seconds. For a model
    /// spawned with identity rotation and yAngle 180, it starts facing -Z and ends facing +Z.
    /// </summary>
    IEnumerator IntroAnimation(GameObject obj, float duration, float yAngle)
    {
        Vector3 orgScale = obj.transform.localScale;

        Vector3 startForward = obj.transform.forward * -1;
        Vector3 targetForward = Quaternion.Euler(0.0f, yAngle, 0.0f) * startForward;

        float ratio = 0.0f;
        float vel = 1 / duration;

        while (ratio < 1.0f)
        {
            obj.transform.forward = Vector3.Slerp(startForward, targetForward, ratio);
            obj.transform.localScale = orgScale * ratio;

            yield return null;
            // ratio advances by elapsed time divided by duration. At 60 fps with duration 1, the
            // loop takes about 60 frames, and ratio usually ends slightly past 1.
            ratio += Time.deltaTime * vel;
        }

        // Snaps to the exact end pose, because the loop stops at a ratio at or past 1 without
        // drawing that frame.
        obj.transform.forward = targetForward;
        obj.transform.localScale = orgScale;
    }

    #endregion

    //-----------------------------------------------------------------------
    public void OnActiveScene()
    {
        // Saves the toggle to the config, then asks the main manager to change scene for the
        // current category with the new setting.
        mainManager.pActiveScene = toggleActiveScene.isOn;
        mainManager.Save(eSave.Config);

        mainManager.ChangeScene(curFolder, true);
    }

    public void OnIntroAnimation()
    {
        mainManager.pIntroAni = toggleIntro.isOn;
        mainManager.Save(eSave.Config);
    }

    //-----------------------------------------------------------------------
    public void OnCategorySelect(string root, string folder)
    {
        Debug.Log(folder);
        curFolder = folder;
        // A list position is only valid for the list it came from.
        curModelIndex = 0;
        string path = Path.Combine(root, folder);

        // ModelSV builds the item list before its first yield, so the list is already filled when
        // this returns and the Count check below is accurate.
        modelItemList = modelSV.MakeModelList(path);

        // Applies when this is the loaded model's category (compared case-insensitively) and that
        // position still exists. The loaded item is then queued to be shown as selected one frame
        // later, without loading it again.
        if (loadedModelInfo.category != null && loadedModelInfo.index > -1)
        {
            if (loadedModelInfo.category.ToLower() == curFolder.ToLower())
            {
                if (modelItemList.Count > loadedModelInfo.index)
                {
                    curModelIndex = loadedModelInfo.index;
                    modelSV.setCurIndex(curModelIndex);
                }
            }
        }

        mainManager.ChangeScene(curFolder, false);
    }

    public void OnModelSelect()
    {
        // Acts like a double click on the current item: the item is marked Select and its model is
        // loaded. Does nothing when the list is empty.
        if (modelItemList.Count > 0) modelSV.SetModelItem(modelItemList[curModelIndex].index, eMouseStat.LBtnDblClick, true);
    }
    public void OnModelClick(int modelIndex)
    {
        Debug.Log("Click Button Index :" + modelIndex);
        // Only remembers the position; loading waits for a double click.
        curModelIndex = modelIndex;
    }

    public void OnModelDblClick()
    {
        // Loads whichever item was last clicked. ModelSV's double-click path marks the item before
        // calling this.
        StartCoroutine(LoadModelAsync(modelItemList[curModelIndex]));
    }

    //-----------------------------------------------------------------------
    // 원점 중간 체크용
    public void SelectObject()
    {
        if (Input.GetMouseButtonDown(1))
        {
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;

            if (Physics.Raycast(ray, out hit))
            {
                Debug.Log("hit object ::: " + hit.transform.name);
            }
        }
    }

    bool _isDrag = false;
    /// <summary>
    /// True only on the frame the button goes down and the ray hits an object whose name matches a
    /// MeshRenderer object in the model, inactive ones included. Matching is by name, so any scene
    /// object with such a name also counts.
    /// </summary>
    bool IsModelHit(int nMouseButton)
    {
        if (model == null) return false;
        if (Input.GetMouseButtonDown(nMouseButton))
        {
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;

            if (Physics.Raycast(ray, out hit))
            {
                MeshRenderer[] curRendArr = model.GetComponentsInChildren<MeshRenderer>(true);
                foreach (MeshRenderer subRend in curRendArr)
                {
                    if (subRend.gameObject.name == hit.transform.name) return true;
                }
            }
        }
        return false;
    }

    private Vector3 _Offset;
    private float _ZCoord;

    /// <summary>
    /// Projects the mouse onto the depth _ZCoord from the camera, a value stored when a drag
    /// begins.
    /// </summary>
    private Vector3 GetMouseWorldPosition()
    {
        Vector3 mouseScreenPos = Input.mousePosition;
        mouseScreenPos.z = _ZCoord;
        return Camera.main.ScreenToWorldPoint(mouseScreenPos);
    }

    public void MoveObject()
    {
        if (model == null) return;

        // When the middle button is pressed over the model, its screen depth and its offset from
        // the mouse are stored, so it moves with the pointer without jumping to it.
        if (!_isDrag && Input.GetMouseButtonDown(2) && IsModelHit(2))
        {
            _isDrag = true;
            _ZCoord = Camera.main.WorldToScreenPoint(model.transform.position).z;
            _Offset = model.transform.position - GetMouseWorldPosition();
        }
        else if (Input.GetMouseButtonUp(2))
        {
            _isDrag = false;
        }

        if (_isDrag)
        {
            // Keeps the grab offset, so the point that was under the pointer stays under it.
            model.transform.position = GetMouseWorldPosition() + _Offset;
        }

        // keyboard
        if (Input.GetKey(KeyCode.A))
        {
            // The else-if chain moves along one axis per frame, with A taking priority over D,
            // then W, then S when several keys are held. Speed is pMoveSensitivity units per
            // second.
            model.transform.localPosition += Vector3.left * Time.deltaTime * mainManager.pMoveSensitivity;
        }
        else if (Input.GetKey(KeyCode.D))
        {
            model.transform.localPosition += Vector3.right * Time.deltaTime * mainManager.pMoveSensitivity;
        }
        else if (Input.GetKey(KeyCode.W))
        {
            model.transform.localPosition += Vector3.up * Time.deltaTime * mainManager.pMoveSensitivity;
        }
        else if (Input.GetKey(KeyCode.S))
        {
            model.transform.localPosition += Vector3.down * Time.deltaTime * mainManager.pMoveSensitivity;
        }
    }

    public void DragObject()
    {
        // No rotation while the pointer is over the control panel, so dragging its widgets leaves
        // the model alone.
        if (IsPointerOverUI()) return;
        if (model == null) return;

        // 드래그 오브젝트 회전 
        if (!Application.isMobilePlatform && Input.GetMouseButton(0))
        {
            float xAxis = Input.GetAxis("Mouse X") * mainManager.pDragSensitivity * Mathf.Deg2Rad;
            float yAxis = Input.GetAxis("Mouse Y") * mainManager.pDragSensitivity * Mathf.Deg2Rad;

            // Holding Q limits the drag to turning about the vertical axis and E to tilting;
            // otherwise both apply.
            if (Input.GetKey(KeyCode.Q))
            {
                model.transform.Rotate(Vector3.up, -xAxis);
            }
            else if (Input.GetKey(KeyCode.E))
            {
                model.transform.Rotate(Vector3.left, -yAxis);
            }
            else
            {
                model.transform.Rotate(Vector3.up, -xAxis);
                model.transform.Rotate(Vector3.left, -yAxis);
            }
        }
    }

    public void ZoomObject()
    {
        if (IsPointerOverUI()) return;
        if (model == null) return;

        // Only the sign of the wheel counts: each frame with scroll input is one zoom step in or
        // out, whatever the scroll amount.
        float axis = Input.GetAxis("Mouse ScrollWheel");

        if (axis < 0)
            toolManager.runZoom(-1);
        else if (axis > 0)
            toolManager.runZoom(1);
    }

    #region LOADING

    // LoadModel 정보 초기화
    public void SetInitState(ModelItem modelItem)
    {
        // Saves the spawn pose as the reset pose used by ResetModel, and shows the item's name,
        // group and part on the info panel.
        if (model != null)
        {
            mainManager.pResetPosition = model.transform.position;
            mainManager.pResetRotation = model.transform.rotation;

            modelname.text = modelItem.modelname;
            groupcount.text = modelItem.group.ToString();
            partcount.text = modelItem.part.ToString();
        }
    }

    public void ResetModel()
    {
        if (model != null)
        {
            model.transform.position = mainManager.pResetPosition;
            model.transform.rotation = mainManager.pResetRotation;
        }
    }

    // Scale
    public void SetScale()
    {
        if (model != null)
            model.transform.localScale = new Vector3(mainManager.pModelScale, mainManager.pModelScale, mainManager.pModelScale);
    }

    /// <summary>
    /// Casts the pointer into the UI and returns true only when an object named "ControlP" is among
    /// the hits.
    /// </summary>
    bool IsPointerOverUI()
    {
        PointerEventData eventData = new PointerEventData(EventSystem.current);
        eventData.position = Input.mousePosition;

        List<RaycastResult> raycastResults = new List<RaycastResult>();
        EventSystem.current.RaycastAll(eventData, raycastResults);

        for (int i = 0; i < raycastResults.Count; i++)
        {
            if (raycastResults[i].gameObject.name == "ControlP")
                return true;
        }

        return false;
    }

    // Loading Progress
    public void SetLoadingStatus(eLoading loading)
    {
        StartCoroutine(SetLoadingProgress(loading));
    }
    /// <summary>
    /// Finishes within the same call: StartCoroutine runs it up to yield break at once, so the
    /// overlay changes immediately.
    /// </summary>
    IEnumerator SetLoadingProgress(eLoading flag)
    {
        if (flag == eLoading.Init)
        {
            loadingProgress.transform.GetChild(0).gameObject.GetComponent<TMP_Text>().text = "Loading program data.\r\nPlease wait...";
            loadingProgress.transform.gameObject.SetActive(true);
        }
        else if (flag == eLoading.Start)
        {
            loadingProgress.transform.GetChild(0).gameObject.GetComponent<TMP_Text>().text = "Loading 3D model.\r\nPlease wait...";
            loadingProgress.transform.gameObject.SetActive(true);
        }
        else if (flag == eLoading.Fail)
        {
            loadingProgress.transform.GetChild(0).gameObject.GetComponent<TMP_Text>().text = "Failed to load model.\r\nPlease check if the model file is in the folder.";
            loadingProgress.transform.gameObject.SetActive(true);
        }
        else if (flag == eLoading.Empty)
        {
            loadingProgress.transform.GetChild(0).gameObject.GetComponent<TMP_Text>().text = "Not found model.\r\nPlease check if the model file is in the folder.";
            loadingProgress.transform.gameObject.SetActive(true);
        }
        else if (flag == eLoading.Hide)
        {
            // Hide keeps the overlay up with the not-found message when there is no model and the
            // list is empty.
            if (model != null || modelItemList.Count > 0)
            {
                loadingProgress.transform.gameObject.SetActive(false);
            }
            else
            {
                loadingProgress.transform.GetChild(0).gameObject.GetComponent<TMP_Text>().text = "Not found model.\r\nPlease check if the model file is in the folder.";
                loadingProgress.transform.gameObject.SetActive(true);
            }
        }
        yield break;
    }

    #endregion

    #region MODEL OBJECT

    /// <summary>
    /// Resets the previous model wrapper, builds one for the new model with the current fabric
    /// texture, then applies the mapping scale. Returns false when there is no model.
    /// </summary>
    bool MakeModelData(ModelItem modelItem)
    {
        if (model == null) return false;

        if (c3dModel != null)
        {
            c3dModel.ResetModel();
        }

        c3dModel = new cs3DModel(model, modelItem.modelname, fabricManager.GetCurTexture());
        SetModelScale();
        return true;
    }

    /// <summary>
    /// A failed load leaves no model: the old one lost its assets with its bundle, so it goes, as
    /// a loaded model's successor would retire it, and its group buttons with it.
    /// </summary>
    void DropModel()
    {
        if (model == null) return;
        c3dModel.ResetModel();
        Destroy(model);
        groupSV.MakeButtons(GetGroupCount());
    }

    public void SetModelScale()
    {
        // Applies the same mapping scale on both axes.
        if (c3dModel != null) c3dModel.setScale(new Vector2(mainManager.pMappingScale, mainManager.pMappingScale));
    }

    public void SetModelTexture()
    {
        if (c3dModel != null) c3dModel.setTexture(fabricManager.GetCurTexture());
    }

    #endregion

    public void OnExit()
    {
        Application.Quit();
    }
}
