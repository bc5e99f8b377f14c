/*
 * Holds serializable settings and per-scene and per-model records. csConfigData keeps the folder
 * list, scene and intro switches, the 3D view tuning values and a fabric folder path, each with a
 * default. csSceneInfo and csModelInfo pair a folder name with image bytes.
 */
using System;
using System.Collections.Generic;

namespace Common.Classes
{
    [Serializable()]
    public class csConfigData
    {
        public List<string> folderList = new List<string>();
        public bool bActiveScene = true;
        public bool bIntroAni = true;

        // 3D View Mode
        public float fFoV = 60.0f;
        public float fMappingScale = 1f;
        public float fZoomStepSize = 0.1f;
        public float fRotationSpeed = 0.5f;
        public float fDragSensitivity = 250;
        public float fMoveSensitivity = 20;

        // csFileManager
        public string sFabricFolerPath = "c:\\";

        /// <summary>
        /// Each new instance starts with these four folder names, in this order.
        /// </summary>
        public csConfigData()
        {
            folderList.Add("Woman");
            folderList.Add("Man");
            folderList.Add("Child");
            folderList.Add("Shoes");
        }
    }

    [Serializable()]
    public class csSceneInfo
    {
        public string sSceneName = "Woman"; // Folder Name
        public byte[] byteImg;
    }

    [Serializable()]
    public class csModelInfo
    {
        public string sModelName = "model"; // Folder Name
        /// <summary>
        /// Group and part counts of the model.
        /// </summary>
        public int nGroup;
        public int nPart;
        public byte[] byteThumpImg;
    }
}
