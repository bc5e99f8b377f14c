/*
 * Central settings and asset store for the viewer. At start it reads the JSON configuration,
 * writing a default file when none exists, then decrypts the scene list into sprites and shows the
 * first configured scene as the background. Most public properties read and write fields of the
 * loaded configuration and reach disk only when Save(eSave.Config) is called. Scene lists and
 * model metadata are written with BinaryFormatter through a Rijndael CryptoStream keyed by the
 * static key and IV and read back the same way, with DataFileBinder limiting which types may be
 * created.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using UnityEngine.UI;

using Common.EnumTypes;
using Common.Classes;
using TMPro;
using System.Text;
using System.Text.RegularExpressions;
using System.Runtime.CompilerServices;

public class TexSim3DManager : MonoBehaviour
{
    /// <summary>
    /// Shared by every encrypt and decrypt call here; a file written with one key and IV can be
    /// read only with the same pair.
    /// </summary>
    public static byte[] encrypt_key = System.Text.Encoding.UTF8.GetBytes("YOUR_16BYTE_KEY_");
    public static byte[] encrypt_IV = System.Text.Encoding.UTF8.GetBytes("YOUR_16BYTE_IV__");
    /*==========================================================================================*/
    [SerializeField] Sprite defaultScene;
    /// <summary>
    /// Appended directly to the program name in GetPath, so these three strings fix the data
    /// folder.
    /// </summary>
    private string _PROGRAM_VER_ = "1.0";
    private string _PROGRAM_NAME_ = "TexSim3D";
    private string _PROGRAM_ROOT_PATH_ = @"C:\ObnoRel";

    /// <summary>
    /// Filled by LoadScene; GetScene searches it by name.
    /// </summary>
    private List<ModelManager.stSceneInfo> sceneList;
    /// <summary>
    /// The fade currently driving the background, kept so a new fade can stop it first.
    /// </summary>
    private Coroutine ActiveSceneCoroutine;

    public csConfigData configData;    

    private void Start()
    {
        Debug.Log("=====>>>>> Start TexSim3DManager");

        // LoadData returns null when the file is missing, so a first run writes a default
        // configuration to disk.
        configData = this.LoadData<csConfigData>(GetPath(eFolder.Config), "config.json");
        if( configData == null ) 
        {
            configData = new csConfigData();
            this.SaveData<csConfigData>(configData, GetPath(eFolder.Config), "config.json");
        }
        
        // Runs after the configuration exists, since LoadScene reads folderList and ChangeScene
        // reads pActiveScene from it.
        LoadScene();
    }
    #region :: External point
    public void Save(eSave save)
    {
        Debug.Log("SaveScheduler :: Now Save()...");

        switch (save)
        {
            case eSave.All:
                break;

            case eSave.Model:
                break;        
            
            case eSave.Config:
                // Skipped before Start has loaded the configuration, so nothing is written from a
                // null object.
                if (configData != null)
                    this.SaveData<csConfigData>(configData, GetPath(eFolder.Config), "config.json");
                break;        
        }
    }
    #endregion

    /// <summary>
    /// Held only in memory, unlike the configuration-backed properties, which persist through Save.
    /// </summary>
    private Vector3 vInitPosition;
    public Vector3 pResetPosition // 디폴트 위치
    {
        get { return vInitPosition; }
        set { vInitPosition = value; }
    }

    private Quaternion qInitRotation;
    public Quaternion pResetRotation // 디폴트 회전
    {
        get { return qInitRotation; }
        set { qInitRotation = value; }
    }
    
    /// <summary>
    /// Setting this and the other configData-backed properties changes memory only; the file
    /// changes on the next Save(eSave.Config).
    /// </summary>
    public float pFoV { get { return configData.fFoV; } set { configData.fFoV = value; } } // 시아각

    /// <summary>
    /// 관련 설정
    /// </summary>
    public bool pActiveScene { get { return configData.bActiveScene; } set { configData.bActiveScene = value; } } // 씬보여주기
    public bool pIntroAni { get { return configData.bIntroAni; } set { configData.bIntroAni = value; } } // 인트로 애니메이션 사용

    public float pMappingScale //매핑 스케일 조정
    { 
        get { return configData.fMappingScale; } 
        set { configData.fMappingScale = value; } 
    }

    public float pZoomStepSize //줌인 스텝
    {
        get { return configData.fZoomStepSize; }
        set { configData.fZoomStepSize = value; }
    }

    public float pRotationSpeed //자동 회전 스피드
    {
        get { return configData.fRotationSpeed; }
        set { configData.fRotationSpeed = value; }
    }

    public float pDragSensitivity //드레그 감도
    {
        get { return configData.fDragSensitivity; }
        set { configData.fDragSensitivity = value; }
    }

    public float pMoveSensitivity //이동 감도
    {
        get { return configData.fMoveSensitivity; }
        set { configData.fMoveSensitivity = value; }
    }

    public string pFabricFolerPath //직물 폴더 경로
    {
        get { return configData.sFabricFolerPath; }
        set { configData.sFabricFolerPath = value; }
    }

    /// <summary>
    /// Zoom factor kept outside the configuration, so it starts at 1 on each run.
    /// </summary>
    public float pModelScale
    {
        get { return fScale; }
        set { fScale = value; }
    }

    private bool bRotation = false;
    public bool pRotation
    {
        get { return bRotation; }
        set { bRotation = value; }
    }

    #region :: Save & Load
    private void SaveData<T>(T obj, string path, string fileName)
    {
        string jsonData = JsonUtility.ToJson(obj);
        // Writes path/fileName with a forward slash, overwriting any earlier file; the directory
        // must already exist.
        File.WriteAllText(string.Format("{0}/{1}", path, fileName), jsonData);
    }

    private T LoadData<T>(string path, string fileName)
    {
        string filePath = System.IO.Path.Combine(path, fileName);
        if( File.Exists(filePath) )
        {
            string jsonData = File.ReadAllText(filePath);

            // Fields absent from the JSON keep the values the type's initializers give them.
            T obj = JsonUtility.FromJson<T>(jsonData);
            return obj;
        }
        else return default(T);
    }
    #endregion

    #region :: Scene
    /// <summary>
    /// Packs one entry per configured folder plus a Default entry, each with its PNG from
    /// Temp/Scene, into Temp/Scene/Scene.dat.
    /// </summary>
    public void MakeSceneData()
    {
        List<csSceneInfo> templist = new List<csSceneInfo>();

        try
        {
            for (int i = 0; i < configData.folderList.Count; i++)
            {
                csSceneInfo scene = new csSceneInfo();
                scene.sSceneName = configData.folderList[i];
                // Every image is read before the output file is opened, so a missing PNG throws
                // here and leaves any existing Scene.dat untouched.
                scene.byteImg = System.IO.File.ReadAllBytes(Path.Combine(GetPath(eFolder.Temp),"Scene",  $"{scene.sSceneName}.png"));
                templist.Add(scene);
            }
            
            csSceneInfo newScene = new csSceneInfo();
            newScene.sSceneName = "Default";
            newScene.byteImg = System.IO.File.ReadAllBytes(Path.Combine(GetPath(eFolder.Temp), "Scene", $"{newScene.sSceneName}.png"));
            templist.Add(newScene);

            // FileMode.Create replaces any existing file.
            using (FileStream fileStream = new FileStream(Path.Combine(GetPath(eFolder.Temp), "Scene", "Scene.dat"), FileMode.Create))
            {
                RijndaelManaged RM = new RijndaelManaged();
                RM.Key = encrypt_key;
                RM.IV = encrypt_IV;

                // Disposing the CryptoStream writes the final padded block and closes the file
                // stream; RM.Clear then releases the key material.
                using (CryptoStream cryptoStream = new CryptoStream(fileStream, RM.CreateEncryptor(), CryptoStreamMode.Write))
                {

                    BinaryFormatter bFormatter = new BinaryFormatter();
                    bFormatter.Serialize(cryptoStream, templist);

                }
                RM.Clear();
            }

        }
        catch (Exception e)
        {
            Console.WriteLine(e.ToString());
        }
    }

    /// <summary>
    /// Always starts from an empty list, so a failed decrypt leaves no scenes and HaveScene returns
    /// false.
    /// </summary>
    private void LoadScene()
    {
        sceneList = new List<ModelManager.stSceneInfo>();

        List<csSceneInfo> templist = GetSceneData();
        if (templist != null)
        {
            foreach (csSceneInfo sceneInfo in templist)
            {
                ModelManager.stSceneInfo st = new ModelManager.stSceneInfo();
                // The 1x1 texture is a placeholder; LoadImage resizes it to the decoded PNG or
                // JPG, and the sprite covers the whole texture with a centred pivot.
                Texture2D tex = new Texture2D(1, 1);
                ImageConversion.LoadImage(tex, sceneInfo.byteImg); 
                st.sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                st.name = sceneInfo.sSceneName;
                sceneList.Add(st);
            }
        }

        // The name default matches the Default entry written by MakeSceneData because GetScene
        // compares names case-insensitively.
        if (configData.folderList.Count > 0) ChangeScene(configData.folderList[0]);
        else ChangeScene("default");
    }

    List<csSceneInfo> GetSceneData()
    {
        // Reads scene.dat from the Scene data folder.
        return LoadSceneData(System.IO.Path.Combine(GetPath(eFolder.Scene), "scene.dat"));
    }

    private List<csSceneInfo> LoadSceneData(string path)
    {
        List<csSceneInfo> returnData = new List<csSceneInfo>();

        try
        {
            using (FileStream fileStream = new FileStream(path, FileMode.Open))
            {
                RijndaelManaged RM = new RijndaelManaged();
                RM.Key = encrypt_key;
                RM.IV = encrypt_IV;


                using (CryptoStream crypto = new CryptoStream(fileStream, RM.CreateDecryptor(), CryptoStreamMode.Read))
                {
                    BinaryFormatter formatter = new BinaryFormatter();
                    formatter.Binder = new DataFileBinder();
                    // The binder rejects any type outside the scene and model classes, and that
                    // exception, like a missing file or wrong key, makes the method return null.
                    returnData = (List<csSceneInfo>)formatter.Deserialize(crypto);
                }
                RM.Clear();
            }
        }
        catch (Exception e)
        {
            Console.WriteLine(e.ToString());
            return null;
        }

        return returnData;
    }

    private Sprite GetScene(string sceneName)
    {
        // Names compare case-insensitively; a null sprite falls back to defaultScene.
        Sprite scene = sceneList.Find(x => x.name.ToLower() == sceneName.ToLower()).sprite;
        if (scene == null) return defaultScene;
        else return scene;
    }

    public bool HaveScene()
    {
        return sceneList.Count > 0;
    }

    /// <summary>
    /// Finds the background by the object name BG and does nothing without one. With scenes active
    /// it shows the folder's scene; otherwise it changes the background only when bOnlyOne asks for
    /// the default scene.
    /// </summary>
    public void ChangeScene(string curFolder, bool bOnlyOne = false)
    {
        GameObject bg = GameObject.Find("BG");
        if (bg != null)
        {
            if(pActiveScene)
            {
                bg.GetComponent<Image>().sprite = GetScene(curFolder.ToLower());
                // Alpha rises from 0.2 to 1 over one second.
                FadeIn(bg.GetComponent<Image>(), 0.2f, 1f, 1f);
            }
            else
            {
                if(bOnlyOne)
                {
                    bg.GetComponent<Image>().sprite = GetScene("default");
                    FadeIn(bg.GetComponent<Image>(), 0.2f, 1f, 1f);
                }
            }
            
        }
    }

    private void FadeIn(Image _image, float start, float end, float fadeTime)
    {
        // Stopping the running fade first keeps two coroutines from fighting over the same alpha.
        if( ActiveSceneCoroutine != null ) StopCoroutine( ActiveSceneCoroutine );

        ActiveSceneCoroutine = StartCoroutine(Fade(_image, start, end, fadeTime));
    }

    private void FadeOut(Image _image, float start, float end, float fadeTime)
    {
        // Not stored in ActiveSceneCoroutine, so FadeIn cannot stop it.
        StartCoroutine(Fade(_image, start, end, fadeTime));
    }

    private IEnumerator Fade(Image _image, float start, float end, float _fadeTime)
    {
        float currentTime = 0f;
        float percent = 0f;

        while (percent < 1)
        {
            currentTime += Time.deltaTime;
            // Lerp clamps percent above 1, so the last frame lands exactly on end. Example: start
            // 0.2, end 1, time 1; after 0.25 s alpha is 0.4.
            percent = currentTime / _fadeTime;

            Color color = _image.color;
            color.a = Mathf.Lerp(start, end, percent);
            _image.color = color;

            yield return null;
        }
    }
    #endregion

    /// <summary>
    /// Writes name.meta into Temp holding the name, group, part and thumbnail bytes, encrypted like
    /// the scene file.
    /// </summary>
    public void MakeModelInfo(string name, string thumbPath, int group, int part)
    {
        try
        {
            csModelInfo modelInfo = new csModelInfo();
            modelInfo.sModelName = name;
            modelInfo.nGroup = group;
            modelInfo.nPart = part;

            // Read before the output file is created, so a missing thumbnail writes nothing.
            modelInfo.byteThumpImg = System.IO.File.ReadAllBytes(thumbPath);

            using (FileStream fileStream = new FileStream(Path.Combine(GetPath(eFolder.Temp), name + ".meta"), FileMode.Create))
            {
                RijndaelManaged RM = new RijndaelManaged();
                RM.Key = encrypt_key;
                RM.IV = encrypt_IV;


                using (CryptoStream cryptoStream = new CryptoStream(fileStream, RM.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    BinaryFormatter bFormatter = new BinaryFormatter();
                    bFormatter.Serialize(cryptoStream, modelInfo);
                }
                RM.Clear();
            }

        }
        catch (Exception e)
        {
            Console.WriteLine(e.ToString());
        }

    }

    /// <summary>
    /// Returns null on any failure: missing file, wrong key or a type the binder rejects.
    /// </summary>
    public csModelInfo LoadModelInfo(string path)
    {
        csModelInfo returnData = new csModelInfo();

        try
        {
            
            using (FileStream fileStream = new FileStream(path, FileMode.Open))
            {
                RijndaelManaged RM = new RijndaelManaged();
                RM.Key = encrypt_key;
                RM.IV = encrypt_IV;


                using (CryptoStream crDecryptStream = new CryptoStream(fileStream, RM.CreateDecryptor(), CryptoStreamMode.Read))
                {
                    BinaryFormatter formatter = new BinaryFormatter();
                    formatter.Binder = new DataFileBinder();
                    returnData = (csModelInfo)formatter.Deserialize(crDecryptStream);

                }
                RM.Clear();
            }
        }
        catch (Exception e)
        {
            Console.WriteLine(e.ToString());
            return null;
        }

        return returnData;
    }

    /// <summary>
    /// The model and scene files hold only these types; the formatter makes no other. Names are
    /// compared without their assembly versions.
    /// </summary>
    sealed class DataFileBinder : SerializationBinder
    {
        static readonly Type[] types = { typeof(csModelInfo), typeof(csSceneInfo), typeof(List<csSceneInfo>) };

        static string Bare(string typeName) { return Regex.Replace(typeName, @", [^\[\]]*", ""); }

        public override Type BindToType(string assemblyName, string typeName)
        {
            foreach (Type type in types)
                if (Bare(type.FullName) == Bare(typeName)) return type;
            // The loaders catch this and return null.
            throw new SerializationException("Not a type of the program's data files: " + typeName);
        }
    }
    #region ::Path
    public string GetPath(eFolder folderName)
    {
        // The version is appended with no separator, so Config resolves to
        // <root>\TexSim3D1.0\Config; an unlisted folder value returns that base path.
        string path = System.IO.Path.Combine(_PROGRAM_ROOT_PATH_, _PROGRAM_NAME_) + _PROGRAM_VER_;
        switch( folderName )
        {
            case eFolder.Bin:
                path = System.IO.Path.Combine(path, "Bin");
                break;
            case eFolder.Config:
                path = System.IO.Path.Combine(path, "Config");
                break;
            case eFolder.Fabric:
                path = System.IO.Path.Combine(path, "Fabric");
                break;
            case eFolder.Model:
                path = System.IO.Path.Combine(path, "Model");
                break;
            case eFolder.ModelData:
                path = System.IO.Path.Combine(path, "ModelData");
                break;
            case eFolder.Scene:
                path = System.IO.Path.Combine(path, "Scene");
                break;
            case eFolder.Temp:
                path = System.IO.Path.Combine(path, "Temp");
                break;
        }

        return path;
    }
    #endregion

    #region ::UI_Function
    public void enableButton(Button btn, bool bEnable)
    {
        if (btn == null) return;
        btn.interactable = bEnable;

        // Expects the first child to be the label with a TMP_Text; enabled text is black and
        // disabled grey.
        GameObject textObj = btn.transform.GetChild(0).gameObject;
        if (textObj != null)
        {
            if (bEnable) textObj.GetComponent<TMP_Text>().color = Color.black;
            else textObj.GetComponent<TMP_Text>().color = Color.gray;
        }
    }

    #endregion

    #region::Custom
    private float fScale = 1.0f;
    #endregion
}
