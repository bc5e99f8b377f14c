/*
 * Runs each job of the program end to end, one Session per test. A test puts models, fabric
 * pictures, scene pictures or settings in place, then feeds Do command strings such as click,
 * hover, leave, slide, scroll, key, mouse, down, up, call and wait. It then asserts on scene
 * objects found by path, on the settings read back through Saved, and on the log. Paths come from
 * Item, Panel and Model through the static import of Session. Engine is reached only through
 * static members, so its state belongs to no single session object.
 */
using System.IO;
using System.Linq;
using Common.Classes;
using Common.EnumTypes;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Session;

/// <summary>One test a job of the program, acting through the scene's controls as a person does.</summary>
public class JobTests
{
    [Fact]
    public void Start_MakesTheSettingsAndListsTheFirstCategory()
    {
        using (var s = new Session())
        {
            s.AddModel("dress", "Woman", Meshes);
            // AddModel comes before the first wait so dress is in place when the lists are
            // checked. Its label 2-3 pairs the group count 2 and the part count 3 that the loaded
            // dress later shows in GroupCount and PartCount.
            s.Do("wait 0.5");
            Assert.Equal(new[] { "Woman", "Man", "Child", "Shoes" }, s.Saved.folderList);
            Assert.Equal(new[] { "Woman", "Man", "Child", "Shoes" }, Enumerable.Range(0, 4).Select(i => s.Text(Item("Categories", i) + "/Label")));
            Assert.Equal(eBtnStat.Click, s.At<CategoryItem>(Item("Categories", 0)).GetButtonStat());
            Assert.Equal("dress", s.At<ModelItem>(Item("Models", 0)).modelname);
            Assert.Equal("2-3", s.Text(Item("Models", 0) + "/0/0/Label"));
            Assert.False(s.At(Panel + "ModelLoading").activeSelf);
            Assert.NotNull(s.At<Image>("Canvas/BG").sprite);
        }
    }

    [Fact]
    public void ChooseCategory_ListsItsModelsAndMarksTheLoadedOneOnReturn()
    {
        using (var s = Loaded())
        {
            s.AddModel("suit", "Man", "1_1_1_a");
            // A list just shown marks suit Normal. Back on Woman, dress comes up as Select.
            s.Do($"click {Item("Categories", 1)}", "wait 0.2");
            Assert.Equal(eBtnStat.Click, s.At<CategoryItem>(Item("Categories", 1)).GetButtonStat());
            Assert.Equal("suit", s.At<ModelItem>(Item("Models", 0)).modelname);
            Assert.Equal(eBtnStat.Normal, s.At<ModelItem>(Item("Models", 0)).GetButtonStat());

            s.Do($"click {Item("Categories", 0)}", "wait 0.2");
            Assert.Equal("dress", s.At<ModelItem>(Item("Models", 0)).modelname);
            Assert.Equal(eBtnStat.Select, s.At<ModelItem>(Item("Models", 0)).GetButtonStat());

            // A model clicked further down another category's list leaves Select to this list.
            s.AddModel("hat", "Child");
            s.AddModel("bag", "Child");
            s.Do($"click {Item("Categories", 2)}", "wait 0.2", $"click {Item("Models", 1)}/0/0", $"click {Item("Categories", 1)}", "wait 0.2");
            // Select then has to bring up suit, the model of the Man list on screen, not the Child
            // model clicked before the switch. The clone is found by the name Instantiate gives
            // it: the model's name plus (Clone).
            s.Do($"click {Panel}Select", "wait 0.2");
            Assert.NotNull(s.At("suit(Clone)"));
        }
    }

    [Fact]
    public void LoadModel_ShowsItWithItsLabelsButtonsAndTheCurrentFabric()
    {
        using (var s = new Session())
        {
            s.AddModel("dress", "Woman", Meshes);
            s.Fabrics("a.bmp", "b.bmp");
            s.Do("wait 0.5", $"hover {Item("Models", 0)}");
            // Hovering a model row lifts its frame to alpha 0.3. The first click on the row only
            // marks it Click, and a second click on the same row loads the model.
            Assert.Equal(0.3f, s.At<Image>(Item("Models", 0) + "/Frame").color.a);
            s.Do($"leave {Item("Models", 0)}", $"click {Item("Models", 0)}/0/0");
            Assert.Equal(eBtnStat.Click, s.At<ModelItem>(Item("Models", 0)).GetButtonStat());

            s.Do($"click {Item("Models", 0)}/0/0", "wait 0.5");
            // The model grows in: half a second after the loading click its scale lies between 0.1
            // and 0.9, and 0.7 s later it is exactly 1.
            Assert.InRange(s.At(Model).transform.localScale.x, 0.1f, 0.9f);
            s.Do("wait 0.7");
            Assert.Equal(1f, s.At(Model).transform.localScale.x);
            // Groups holds 3 rows against GroupCount 2 and Parts holds 4 against PartCount 3, so
            // each list has one row beyond its count. Every mesh reads 10, the value these tests
            // see for the first of the two fabrics; the second reads 20.
            Assert.Equal(new[] { "dress", "2", "3" }, new[] { "ModelName", "GroupCount", "PartCount" }.Select(n => s.Text(Panel + n)));
            Assert.Equal(3, s.At(Panel + "Groups/Viewport/Content").transform.childCount);
            Assert.Equal(4, s.At(Panel + "Parts/Viewport/Content").transform.childCount);
            Assert.All(Meshes, m => Assert.Equal(10, s.Fabric(m)));
        }
    }

    [Fact]
    public void ChooseGroup_ListsItsPartsAndBlinksIt()
    {
        using (var s = Loaded())
        {
            s.Do($"click {Item("Groups", 2)}", "wait 0.1");
            // Group row 2 holds only the sleeve, and its parts list has 2 rows: again one beyond
            // the single part.
            Assert.Equal(2, s.At(Panel + "Parts/Viewport/Content").transform.childCount);
            Assert.True(s.Blinks("2_1_1_sleeve"));
            Assert.False(s.Blinks("1_1_1_front"));
        }
    }

    [Fact]
    public void ChoosePart_BlinksThatPartAlone()
    {
        using (var s = Loaded())
        {
            s.Do($"click {Item("Groups", 1)}", "wait 0.1", $"click {Item("Parts", 2)}");
            Assert.True(s.Blinks("1_2_1_back"));
            Assert.False(s.Blinks("1_1_1_front"));
        }
    }

    [Fact]
    public void ChoosePartUnderAll_BlinksThatPartAlone()
    {
        using (var s = Loaded())
        {
            s.Do($"click {Item("Parts", 2)}");
            Assert.True(s.Blinks("1_2_1_back"));
            Assert.False(s.Blinks("1_1_1_front"));
            Assert.False(s.Blinks("2_1_1_sleeve"));
        }
    }

    [Fact]
    public void ChoosePartUnderAll_TheLastPartIsTheLastGroups()
    {
        using (var s = Loaded())
        {
            // Part rows count that extra row too. Under all groups, row 2 is 1_2_1_back and row 3,
            // the last, is 2_1_1_sleeve from the last group.
            s.Do($"click {Item("Parts", 3)}");
            Assert.True(s.Blinks("2_1_1_sleeve"));
            Assert.False(s.Blinks("1_2_1_back"));
        }
    }

    [Fact]
    public void FabricFolder_TheDialogsPictureListsItsFolderSorted()
    {
        using (var s = new Session())
        {
            // The pictures are written in the order c, a, b, so a sorted a, b, c list can't come
            // from write order. notes.txt checks that a file that is not a picture gets no row.
            string folder = Path.Combine(s.Dir, "picked");
            Directory.CreateDirectory(folder);
            Picture(Path.Combine(folder, "c.bmp"), 3, 30);
            Picture(Path.Combine(folder, "a.bmp"), 1, 10);
            Picture(Path.Combine(folder, "b.bmp"), 2, 20);
            File.WriteAllText(Path.Combine(folder, "notes.txt"), "not a picture");
            s.Fabrics("x.bmp");
            s.Restart(Path.Combine(folder, "missing.bmp"), Path.Combine(folder, "b.bmp"), "c.bmp");
            s.Do("wait 0.5");
            Sprite remembered = s.At<Image>(Item("Fabrics", 0) + "/0/0").sprite;
            s.Do($"click {Panel}FolderOpen", "wait 0.5");
            Assert.True(remembered == null, "the remembered folder's thumbnails go with its list");
            Assert.Contains("missing.bmp\" does not exist", s.Log.ToString());
            Assert.Equal(new[] { "a", "b", "c" }, Enumerable.Range(0, 3).Select(i => s.Text(Item("Fabrics", i) + "/0/0/Name")));
            Assert.Equal(3, s.At(Panel + "Fabrics/Viewport/Content").transform.childCount);
            // The picked b sits at row 1 of the sorted list and is marked Click. The folder, not
            // the file, goes to FolderPath and to the saved sFabricFolerPath.
            Assert.Equal(eBtnStat.Click, s.At<FabricItem>(Item("Fabrics", 1)).GetButtonStat());
            Assert.Equal("b", s.Text(Panel + "PreviewName"));
            Assert.Equal(folder, s.At<TMP_InputField>(Panel + "FolderPath").text);
            Assert.Equal(folder, s.Saved.sFabricFolerPath);
            s.Do($"click {Panel}FolderOpen", "wait 0.5");
            Assert.Equal("c", s.Text(Panel + "PreviewName"));
        }
    }

    [Fact]
    public void ClickFabric_MarksItAndShowsItInThePreview()
    {
        using (var s = Loaded())
        {
            s.Do($"hover {Item("Fabrics", 1)}");
            // Hover turns a fabric row gray at 188 of 255 in each channel. Alpha stays at 1, the
            // Color constructor's default, and the struct compares exactly.
            Assert.Equal(new Color(188 / 255f, 188 / 255f, 188 / 255f), s.At<Image>(Item("Fabrics", 1)).color);
            s.Do($"leave {Item("Fabrics", 1)}", $"click {Item("Fabrics", 1)}/0/0");
            Assert.Equal(eBtnStat.Click, s.At<FabricItem>(Item("Fabrics", 1)).GetButtonStat());
            Assert.Equal(eBtnStat.Normal, s.At<FabricItem>(Item("Fabrics", 0)).GetButtonStat());
            Assert.Equal("b", s.Text(Panel + "PreviewName"));
            Assert.Contains("sprite 2x2", Engine.Show(s.At(Panel + "Preview")));
        }
    }

    [Fact]
    public void Mapping_PutsTheFabricOnTheChosenGroupAndItStays()
    {
        using (var s = Loaded())
        {
            // Fabric row 1, which reads 20, goes onto group 2 by Mapping. Switching to group 0
            // afterwards checks that the sleeve keeps 20 while front and back keep 10.
            s.Do($"click {Item("Groups", 2)}", "wait 0.1", $"click {Item("Fabrics", 1)}/0/0", "wait 0.5", $"click {Panel}Mapping");
            s.Do($"click {Item("Groups", 0)}", "wait 0.1");
            Assert.Equal(20, s.Fabric("2_1_1_sleeve"));
            Assert.Equal(10, s.Fabric("1_1_1_front"));
            Assert.Equal(10, s.Fabric("1_2_1_back"));
        }
    }

    [Fact]
    public void DoubleClickFabric_PutsItOnTheChosenPartAlone()
    {
        using (var s = Loaded())
        {
            s.Do($"click {Item("Groups", 1)}", "wait 0.1", $"click {Item("Parts", 2)}");
            // The two clicks on one fabric row make the double click. The group switch after it
            // checks that only 1_2_1_back changed.
            s.Do($"click {Item("Fabrics", 1)}/0/0", $"click {Item("Fabrics", 1)}/0/0", $"click {Item("Groups", 0)}", "wait 0.1");
            Assert.Equal(20, s.Fabric("1_2_1_back"));
            Assert.Equal(10, s.Fabric("1_1_1_front"));
            Assert.Equal(10, s.Fabric("2_1_1_sleeve"));
        }
    }

    [Fact]
    public void ShowFileName_HidesAndShowsTheNames()
    {
        using (var s = Loaded())
        {
            s.Do($"click {Panel}ShowFileName");
            Assert.False(s.At(Item("Fabrics", 0) + "/0/0/Name").activeSelf);
            Assert.False(s.At(Item("Fabrics", 1) + "/0/0/Name").activeSelf);
            s.Do($"click {Panel}ShowFileName");
            Assert.True(s.At(Item("Fabrics", 1) + "/0/0/Name").activeSelf);
        }
    }

    [Fact]
    public void MappingScale_SetsTheTilingAndIsSavedOnRelease()
    {
        using (var s = Loaded())
        {
            s.Do($"slide {Panel}MappingScale 2");
            Assert.All(Meshes, m => Assert.Equal(2f, s.At<MeshRenderer>($"{Model}/{m}").material.mainTextureScale.x));
            Assert.Equal(2f, s.Saved.fMappingScale);
        }
    }

    [Fact]
    public void Zoom_ButtonsAndWheelScaleTheModelWithinLimits()
    {
        using (var s = Loaded())
        {
            // A step of 0.1: ZoomIn takes 1 to 1.1, and two wheel notches down give 0.9. Ten
            // ZoomOut clicks would reach -0.1 but stop at 0.1.
            s.Do($"click {Panel}ZoomIn");
            Assert.Equal(1.1f, s.At(Model).transform.localScale.x, 3);
            s.Do("scroll -1", "scroll -1");
            Assert.Equal(0.9f, s.At(Model).transform.localScale.x, 3);
            for (int i = 0; i < 10; i++) s.Do($"click {Panel}ZoomOut");
            Assert.Equal(0.1f, s.At(Model).transform.localScale.x, 3);
            // With ZoomLevel at 1, eleven ZoomIn clicks from 0.1 would reach 11.1 but stop at 10.
            s.Do($"slide {Panel}ZoomLevel 1");
            for (int i = 0; i < 11; i++) s.Do($"click {Panel}ZoomIn");
            Assert.Equal(10f, s.At(Model).transform.localScale.x, 3);
        }
    }

    [Fact]
    public void Rotation_SpinsTheModelUntilTurnedOff()
    {
        using (var s = Loaded())
        {
            // spun is read while the model still turns. After the second click and another half
            // second, exact Quaternion equality (struct Equals, no tolerance) shows that no
            // further turn happened.
            s.Do($"click {Panel}Rotation", "wait 0.5");
            Quaternion spun = s.At(Model).transform.rotation;
            Assert.NotEqual(0f, spun.y);
            s.Do($"click {Panel}Rotation", "wait 0.5");
            Assert.Equal(spun, s.At(Model).transform.rotation);
        }
    }

    [Fact]
    public void Reset_PutsTheModelBackAsLoaded()
    {
        using (var s = Loaded())
        {
            Transform t = s.At(Model).transform;
            // Zoom, spin and half a second of the D key all move the model first. After Reset and
            // 0.5 s it must be back at scale 1, at (-27, 0, 55) and at identity, all compared
            // exactly.
            s.Do($"click {Panel}ZoomIn", $"click {Panel}Rotation", "key D 0.5", $"click {Panel}Reset", "wait 0.5");
            Assert.Equal(1f, t.localScale.x);
            Assert.Equal(new Vector3(-27, 0, 55), t.position);
            Assert.Equal(Quaternion.identity, t.rotation);
        }
    }

    [Fact]
    public void SettingsSliders_TakeTheValueAndAreSavedOnRelease()
    {
        using (var s = Loaded())
        {
            // ZoomLevel is the zoom step. With 0.5 saved as fZoomStepSize, one ZoomIn from 1 gives
            // 1.5.
            s.Do($"slide {Panel}ZoomLevel 0.5", $"slide {Panel}RotationSpeed 2", $"slide {Panel}DragSensitivity 100", $"slide {Panel}MoveSensitivity 5");
            var saved = s.Saved;
            Assert.Equal(new[] { 0.5f, 2, 100, 5 }, new[] { saved.fZoomStepSize, saved.fRotationSpeed, saved.fDragSensitivity, saved.fMoveSensitivity });
            s.Do($"click {Panel}ZoomIn");
            Assert.Equal(1.5f, s.At(Model).transform.localScale.x);

            // After Restart the four sliders must read the saved values back.
            s.Restart();
            s.Do("wait 0.1");
            Assert.Equal(new[] { 0.5f, 2, 100, 5 }, new[] { "ZoomLevel", "RotationSpeed", "DragSensitivity", "MoveSensitivity" }.Select(n => s.At<Slider>(Panel + n).value));
        }
    }

    [Fact]
    public void MoveAndTurnByHand()
    {
        using (var s = Loaded())
        {
            Transform t = s.At(Model).transform;
            // A button 1 click at (500, 540) is expected to hit 1_1_1_front and log it.
            s.Do("mouse 500 540", "down 1", "up 1");
            Assert.Contains("hit object ::: 1_1_1_front", s.Log.ToString());

            // Dragging 100 pixels right with button 2 moves the model from x -27 to about -21.
            // Half a second of D then moves it about 10 further, to about -11.
            s.Do("down 2", "mouse 600 540", "up 2");
            Assert.InRange(t.position.x, -21.5f, -20.5f);
            s.Do("key D 0.5");
            Assert.InRange(t.position.x, -11.5f, -10.5f);

            // A button 0 drag turns only about y, leaving the rotation's x at exactly 0. With Q
            // held, even a diagonal drag leaves x at 0, while with E held the drag changes x.
            s.Do("down 0", "mouse 700 540", "up 0");
            Assert.NotEqual(0f, t.rotation.y);
            Assert.Equal(0f, t.rotation.x);
            Quaternion turned = t.rotation;
            s.Do("down Q", "down 0", "mouse 600 440", "up 0", "up Q");
            Assert.NotEqual(turned.y, t.rotation.y);
            Assert.Equal(0f, t.rotation.x);
            turned = t.rotation;
            s.Do("down E", "down 0", "mouse 500 340", "up 0", "up E");
            Assert.NotEqual(turned.x, t.rotation.x);
        }
    }

    /// <summary>The scene pictures made by MakeSceneData, in place for the next start; settings as changed.</summary>
    static void MakeScene(Session s, System.Action<csConfigData> settings)
    {
        Directory.CreateDirectory(s.PathOf(eFolder.Temp, "Scene"));
        string[] names = { "Woman", "Man", "Child", "Shoes", "Default" };
        // Sides 3 + i give Woman 3x3 and Man 4x4, up to Default 7x7: the background sprites the
        // scene tests expect.
        for (int i = 0; i < names.Length; i++) Picture(s.PathOf(eFolder.Temp, "Scene", names[i] + ".png"), 3 + i, 0);
        s.Do("wait 0.1", "call Managers MakeSceneData");
        // The packed file is moved and the settings are changed before Restart, so the restarted
        // program starts with both.
        File.Move(s.PathOf(eFolder.Temp, "Scene", "Scene.dat"), s.PathOf(eFolder.Scene, "scene.dat"));
        s.Settings(settings);
        s.Restart();
    }

    [Fact]
    public void MakeSceneData_PacksThePicturesThatTheNextStartShows()
    {
        using (var s = new Session())
        {
            MakeScene(s, c => { });
            s.Do("wait 0.5");
            Assert.True(s.At<Toggle>(Panel + "ActiveScene").interactable);
            // Once scene data exists, the ActiveScene toggle is interactable and the first
            // category's 3x3 picture is the background.
            Assert.Contains("sprite 3x3", Engine.Show(s.At("Canvas/BG")));
        }
    }

    [Fact]
    public void SceneAndIntroToggles_ShowOrHideTheCategoryPictureAndAreSaved()
    {
        using (var s = new Session())
        {
            s.AddModel("dress", "Woman", Meshes);
            s.Fabrics("a.bmp");
            MakeScene(s, c => { c.bActiveScene = false; c.sFabricFolerPath = Path.Combine(s.Dir, "fabrics"); });
            // bActiveScene starts false here, so the first click turns it on and Woman's 3x3
            // shows. Man then shows 4x4, and turning the toggle off brings back the 7x7 Default
            // picture.
            s.Do("wait 0.5", $"click {Panel}ActiveScene");
            Assert.True(s.Saved.bActiveScene);
            Assert.Contains("sprite 3x3", Engine.Show(s.At("Canvas/BG")));
            s.Do($"click {Item("Categories", 1)}", "wait 0.1");
            Assert.Contains("sprite 4x4", Engine.Show(s.At("Canvas/BG")));
            s.Do($"click {Panel}ActiveScene");
            Assert.Contains("sprite 7x7", Engine.Show(s.At("Canvas/BG")));
            Assert.False(s.Saved.bActiveScene);

            // With the intro off, the model loaded by the second click is already at scale 1 after
            // only 0.1 s. With the intro on, it is still growing after 0.5 s.
            s.Do($"click {Panel}Intro", $"click {Item("Categories", 0)}", "wait 0.1");
            Assert.False(s.Saved.bIntroAni);
            s.Do($"click {Item("Models", 0)}/0/0", $"click {Item("Models", 0)}/0/0", "wait 0.1");
            Assert.Equal(1f, s.At(Model).transform.localScale.x);
        }
    }

    [Fact]
    public void Exit_EndsTheProgram()
    {
        using (var s = new Session())
        {
            // The commands go to Restart and are played by Player.Run. show Canvas/BG comes after
            // Exit, so a log without BG image means the command after the quit did not run.
            s.Restart("wait 0.5", $"click {Panel}Exit", "show Canvas/BG");
            s.Player.Run();
            Assert.True(Engine.QuitRequested);
            Assert.DoesNotContain("BG image", s.Log.ToString());
        }
    }

    [Fact]
    public void MakeModelInfo_WritesAnEntryThatTheModelListReads()
    {
        using (var s = new Session())
        {
            string thumb = Path.Combine(s.Dir, "coat.bmp");
            Picture(thumb, 5, 1);
            // MakeModelInfo gets the name coat, the 5x5 thumbnail and the counts 4 and 5. Once the
            // .meta is moved under Model/Man, the Man list shows coat labelled 4-5 with a 5x5
            // sprite.
            s.Do("wait 0.5", $"call Managers MakeModelInfo coat {thumb} 4 5");
            File.Move(s.PathOf(eFolder.Temp, "coat.meta"), s.PathOf(eFolder.Model, "Man", "coat.meta"));
            s.Do($"click {Item("Categories", 1)}", "wait 0.2");
            Assert.Equal("coat", s.At<ModelItem>(Item("Models", 0)).modelname);
            Assert.Equal("4-5", s.Text(Item("Models", 0) + "/0/0/Label"));
            Assert.Contains("sprite 5x5", Engine.Show(s.At(Item("Models", 0) + "/0/0")));
        }
    }
}
