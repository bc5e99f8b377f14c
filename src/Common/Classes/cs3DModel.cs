/*
 * Splits a Unity model's mesh renderers into groups and parts by their object names, then lets
 * callers highlight, retexture or hide them. cs3DModel collects every MeshRenderer under the model
 * and reads group, part and sub-part numbers from names shaped like 1_2_3_front. It files each
 * mesh as a csMesh into the csMeshGroup with that group number. Selection takes 1-based group and
 * part numbers where 0 means all, and each group turns this into a 0-based part index, with -1 for
 * the whole group. Selected parts blink through a CoroutineHandler that swaps their main texture
 * off and on until StopBlink restores it.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Text.RegularExpressions;

using Common.EnumTypes;
using Common;

namespace Common.Classes
{
    /// <summary>
    /// One mesh renderer of the model, with the numbers and text read from its object name; the
    /// numbers stay 0 when the name does not match the pattern.
    /// </summary>
    internal class csMesh
    {
        public Vector2 vScale;
        public Vector2 vOffset;
        /// <summary>
        /// Texture this part shows; Blink and StopBlink put it back onto the material after hiding
        /// it.
        /// </summary>
        public Texture2D texture;
        public MeshRenderer renderer;
        /// <summary>
        /// Marks the part as chosen; Blink toggles only chosen parts, and cs3DModel.setTexture
        /// retextures only groups that have one.
        /// </summary>
        public bool bSelected = false;
        public string sMeshName = "";
        public string sDesc = "";
        public int nGrpIdx = 0;
        public int nPartIdx = 0;
        public int nSubPartIdx = 0;
    }

    /// <summary>
    /// Parts that share one group number from their mesh names; nCurPartIdx picks which part
    /// selectPart, setTexture and enablePart act on.
    /// </summary>
    internal class csMeshGroup
    {
        /// <summary>
        /// Handler of the running Blink coroutine, or null when the group is not blinking.
        /// </summary>
        CoroutineHandler  hrCoBlinkMesh;
        List<csMesh> listParts = new List<csMesh>();
        /// <summary>
        /// Group number taken from the mesh names, which parse3DModel uses to find the group; it is
        /// not the group's position in cs3DModel's list.
        /// </summary>
        public int nGroupIdx = -1;
        /// <summary>
        /// 0-based index into listParts of the current part, or -1 while the whole group is
        /// current.
        /// </summary>
        int nCurPartIdx = -1;

        public csMeshGroup() { }
        public csMeshGroup(int groupIdx)
        {
            this.nGroupIdx = groupIdx;
        }

        public int GetPartsCount()
        {
            return listParts.Count;
        }

        public void addPart(csMesh part)
        {
            listParts.Add(part);
        }

        public void removePartsAll()
        {
            listParts.Clear();
            // Returns to whole-group mode so that no index points past the emptied list.
            nCurPartIdx = -1;
        }

        /// <summary>
        /// Stores the texture on the part as well as on its material, so that blinking and
        /// StopBlink restore the new texture rather than the old one.
        /// </summary>
        public void setTexture(Texture2D _texture)
        {
            if (nCurPartIdx == -1)
            {
                for (int i = 0; i < listParts.Count; ++i)
                {
                    listParts[i].texture = _texture;
                    listParts[i].renderer.material.SetTexture("_MainTex", _texture);
                }
            }
            else
            {
                // An index past the end of the list, kept from selectPart, changes nothing.
                if (listParts.Count > nCurPartIdx)
                {
                    listParts[nCurPartIdx].texture = _texture;
                    listParts[nCurPartIdx].renderer.material.SetTexture("_MainTex", _texture);
                }
            }
        }

        public bool isSelected()
        {
            return listParts.Exists(x => x.bSelected);
        }

        public void enablePart(bool bEnable)
        {
            if (nCurPartIdx == -1)
            {
                for (int i = 0; i < listParts.Count; ++i)
                    listParts[i].renderer.enabled = bEnable;
            }
            else
            {
                if (listParts.Count > nCurPartIdx)
                {
                    listParts[nCurPartIdx].renderer.enabled = bEnable;
                }
            }
        }

        /// <summary>
        /// Selects the whole group (nPartIdx -1) or one part while clearing the rest, then blinks
        /// if asked. For example, selectPart(1, true, true) on three parts leaves only listParts[1]
        /// selected and blinking.
        /// </summary>
        public void selectPart(int nPartIdx, bool bSelected, bool bBlink)
        {
            // Stops any earlier blink first and restores every texture, so the old handler is gone
            // before a new one starts.
            StopBlink();

            nCurPartIdx = nPartIdx;

            if (nCurPartIdx == -1)
            {
                for (int i = 0; i < listParts.Count; ++i)
                    listParts[i].bSelected = bSelected;
            }
            else
            {
                // A part index past the list leaves every flag as it was, though nCurPartIdx still
                // keeps that index.
                if (listParts.Count > nCurPartIdx)
                {
                    for (int i = 0; i < listParts.Count; ++i)
                        listParts[i].bSelected = false;
                    listParts[nCurPartIdx].bSelected = bSelected;
                }
            }

            if (bBlink) StartBlink();
            else StopBlink();
        }

        /// <summary>
        /// Every 0.5 seconds, flips each selected part's main texture between its stored texture
        /// and none, and keeps unselected parts on their stored texture. The loop never ends by
        /// itself; StopBlink ends it through the handler.
        /// </summary>
        System.Collections.IEnumerator Blink()
        {
            while (true)
            {
                for (int i = 0; i < listParts.Count; ++i)
                {
                    if (listParts[i].bSelected)
                    {
                        // A null texture means the part is in its off phase, so it is switched
                        // back on.
                        if (listParts[i].renderer.material.GetTexture("_MainTex") == null)
                            listParts[i].renderer.material.SetTexture("_MainTex", listParts[i].texture);
                        else
                            listParts[i].renderer.material.SetTexture("_MainTex", null);
                    }
                    else
                    {
                        listParts[i].renderer.material.SetTexture("_MainTex", listParts[i].texture);
                    }
                }

                yield return new WaitForSeconds(0.5f);
            }
        }

        public void StartBlink()
        {
            // Each call makes a new handler object and replaces the stored reference.
            hrCoBlinkMesh = CoroutineHandler.Start_Coroutine(Blink());
        }

        public void StopBlink()
        {
            if (hrCoBlinkMesh != null)
            {
                hrCoBlinkMesh.Stop();
            }
            hrCoBlinkMesh = null;

            // Restores every part, not only the selected ones, so no part stays blank from an off
            // phase.
            for (int i = 0; i < listParts.Count; ++i)
            {
                listParts[i].renderer.material.SetTexture("_MainTex", listParts[i].texture);
            }
        }
    }

    /// <summary>
    /// Wraps a loaded model GameObject and its mesh groups, and maps 1-based group and part
    /// numbers, where 0 means all, onto those groups.
    /// </summary>
    public class cs3DModel
    {
        public string sModelName;
        GameObject g3dModel;

        List<csMeshGroup> listMeshGroup = new List<csMeshGroup>();
        
        /// <summary>
        /// Current group number: 0 means all groups, n means listMeshGroup[n - 1], and -1 means
        /// none yet.
        /// </summary>
        int nCurGrpIdx = -1;
        /// <summary>
        /// Current part number within the chosen group or groups, 1-based, with 0 meaning all.
        /// </summary>
        int nCurPartIdx = -1;
        int nCurSubPartIdx = -1;

        public cs3DModel() { }
        public cs3DModel(GameObject model, string name, Texture2D _texture = null)
        {
            g3dModel = model;
            sModelName = name;

            // nCurGrpIdx 0 is the all-groups value, though parsing highlights only the first
            // listed group.
            parse3DModel(_texture);
            if(listMeshGroup.Count > 0)
                nCurGrpIdx = 0;
        }

        public int GetGroupCount()
        {
            return listMeshGroup.Count;
        }

        /// <summary>
        /// 0 sums the parts of every group; any other n counts listMeshGroup[n - 1], so an n above
        /// GetGroupCount() throws.
        /// </summary>
        public int GetPartsCount(int nGrpIdx)
        {
            int count = 0;
            if (nGrpIdx == 0)
            {
                foreach (var x in listMeshGroup)
                    count += x.GetPartsCount();
            }
            else
                count = listMeshGroup[nGrpIdx-1].GetPartsCount();
            return count;
        }

        /// <summary>
        /// Deselects every group, which stops its blinking and restores its textures, before
        /// dropping the groups; the model object and the stored indices stay as they are.
        /// </summary>
        public void ResetModel()
        {
            foreach (var x in listMeshGroup)
                x.selectPart(-1, false, false);
            listMeshGroup.Clear();
        }

        /// <summary>
        /// Clears every group's selection first, then selects and blinks all parts of all groups
        /// (0) or of listMeshGroup[n - 1]. For example, selectGroup(2) with three groups highlights
        /// only the second listed group.
        /// </summary>
        public void selectGroup(int nGrpIdx)
        {
            nCurGrpIdx = nGrpIdx;

            foreach (var x in listMeshGroup)
            {
                x.selectPart(-1, false, false);
            }

            if (nCurGrpIdx == 0)
            {
                foreach (var x in listMeshGroup)
                {
                    x.selectPart(-1, true, true);
                }
            }
            else
            {
                listMeshGroup[nCurGrpIdx - 1].selectPart(-1, true, true);
            }
        }

        /// <summary>
        /// Reads nPartIdx against the group chosen by selectGroup: 0 selects the whole of that
        /// choice, and n selects its nth part, counted across all groups when the group number is
        /// 0.
        /// </summary>
        public void selectParts(int nPartIdx)
        {
            nCurPartIdx = nPartIdx;

            foreach (var x in listMeshGroup)
            {
                x.selectPart(-1, false, false);
            }

            if (nCurPartIdx == 0)
            {
                if (nCurGrpIdx == 0)
                {
                    foreach (var x in listMeshGroup)
                    {
                        x.selectPart(-1, true, true);
                    }
                }
                else
                {
                    listMeshGroup[nCurGrpIdx - 1].selectPart(-1, true, true);
                }
            }
            else
            {
                int nCurGroupIndex = 0;
                int nCurPartIndex = 0;

                if (nCurGrpIdx == 0)
                {
                    // Under all groups, part n counts on through the groups in list order, as
                    // GetPartsCount(0) sums them. For example, with groups of 2 and 1 parts, part 3
                    // becomes the second group's listParts[0].
                    nCurPartIndex = nPartIdx - 1;
                    // A part number above GetPartsCount(0) runs this loop past the last group, and
                    // the list index throws.
                    while (nCurPartIndex >= listMeshGroup[nCurGroupIndex].GetPartsCount())
                        nCurPartIndex -= listMeshGroup[nCurGroupIndex++].GetPartsCount();
                    // Turns the 0-based list position into the 1-based group number used below.
                    nCurGroupIndex++;
                }
                else
                {
                    nCurGroupIndex = nCurGrpIdx;
                    // Under one group, part n is simply that group's listParts[n - 1].
                    nCurPartIndex = nPartIdx - 1;
                }

                listMeshGroup[nCurGroupIndex - 1].selectPart(
                    nCurPartIndex, true, true);
            }
        }

        public void setTexture(Texture2D _texture)
        {
            // Only the groups that selectGroup or selectParts chose take the texture; each puts it
            // on its current part, or on every part while the whole group is current.
            foreach (var x in listMeshGroup)
            {
                if (x.isSelected()) x.setTexture(_texture);
            }
        }

        /// <summary>
        /// Sets the texture tiling on every renderer under the model, inactive ones included,
        /// whatever is selected.
        /// </summary>
        public void setScale(Vector2 scale)
        {
            MeshRenderer[] renderers = g3dModel.GetComponentsInChildren<MeshRenderer>(true);
            foreach (var renderer in renderers)
            {
                renderer.material.mainTextureScale = scale;
            }
        }

        /// <summary>
        /// Builds the groups from the model's renderers and highlights the first group. It returns
        /// false when an exception occurs or no renderer was found, keeping any groups built before
        /// the exception.
        /// </summary>
        bool parse3DModel(Texture2D _texture = null)
        {
            try
            {
                // 모델에 포함된 렌더러 목록 획득
                MeshRenderer[] renderers = g3dModel.GetComponentsInChildren<MeshRenderer>(true);

                foreach (var renderer in renderers)
                {
                    csMesh part = new csMesh();

                    // With no texture passed, this sets each renderer's main texture to null.
                    renderer.material.SetTexture("_MainTex", _texture);

                    // 1. MeshName으로 마디 구분
                    // 2. MeshName으로 마디간 색입히기 구분

                    part.sMeshName = renderer.gameObject.name;
                    part.texture = _texture;

                    // Three numbers of one or two digits each, then a word, as in 1_2_3_front.
                    Regex regex = new Regex(@"^[0-9]{1,2}_[0-9]{1,2}_[0-9]{1,2}_(\w+)$");
                    Match match = regex.Match(part.sMeshName);

                    if (match.Success)
                    {
                        Console.WriteLine("Pattern Match");
                        // The pattern is anchored, so the match is the whole name and splitting it
                        // yields the three numbers first.
                        var parts = match.Value.Split('_');
                        part.nGrpIdx    = int.Parse(parts[0]);
                        part.nPartIdx   = int.Parse(parts[1]);
                        part.nSubPartIdx= int.Parse(parts[2]);
                        part.sDesc      = parts[3];
                        part.renderer   = renderer;
                    }
                    else
                    {
                        // Unmatched meshes keep group number 0 and join the group whose number is
                        // 0.
                        Console.WriteLine("Pattern Miss Match");

                        part.renderer = renderer;
                    }

                    // Groups are listed in the order their first mesh is found, not sorted by
                    // number, so the position that selectGroup uses can differ from the number in
                    // the names.
                    csMeshGroup group = listMeshGroup.Find(x => x.nGroupIdx == part.nGrpIdx);
                    if (group == null)
                    {
                        csMeshGroup _group = new csMeshGroup(part.nGrpIdx);
                        _group.addPart(part);
                        listMeshGroup.Add(_group);
                    }
                    else
                    {
                        group.addPart(part);
                    }
                }
            }
            catch(Exception e)
            {
                Console.WriteLine(e.ToString());
                return false;
            }

            if (listMeshGroup.Count>0)
            {
                // Starts with every part of the first listed group selected and blinking.
                listMeshGroup[0].selectPart(-1, true, true);

                return true;
            }
            else
                return false;

        }
    }
}
