/*
 * Each test starts the program through a Session in a fresh temporary folder, sets up models and
 * fabrics there, scripts waits and clicks with Do, then checks scene objects, their text and mesh
 * textures by path. The using block disposes the Session, which restores the current folder and
 * console output and resets the engine before the next test.
 */
using System.IO;
using Common.EnumTypes;
using TMPro;
using UnityEngine;
using Xunit;
using static Session;

/// <summary>The rules and error paths that the jobs rest on.</summary>
public class RuleTests
{
    [Fact]
    public void MeshNames_SplitTheModelIntoGroups_AnUnmatchedNameJoinsGroupZero()
    {
        using (var s = new Session())
        {
            // Three mesh names give four entries under Groups.
            s.AddModel("dress", "Woman", "1_1_1_front", "plain", "2_1_1_sleeve");
            s.Fabrics("a.bmp");
            // Two clicks with no wait between them load the model, and the 1.2 second wait lets
            // loading finish before the checks.
            s.Do("wait 0.5", $"click {Item("Models", 0)}/0/0", $"click {Item("Models", 0)}/0/0", "wait 1.2");
            Assert.Equal(4, s.At(Panel + "Groups/Viewport/Content").transform.childCount);
            // Clicking the entry at index 2 makes "plain" blink but leaves the sleeve steady.
            s.Do($"click {Item("Groups", 2)}", "wait 0.1");
            Assert.True(s.Blinks("plain"));
            Assert.False(s.Blinks("2_1_1_sleeve"));
        }
    }

    [Fact]
    public void TwoClicksMoreThanAQuarterSecondApart_OnlyMarkTheModel_SelectLoadsIt()
    {
        using (var s = new Session())
        {
            s.AddModel("dress", "Woman", Meshes);
            s.Fabrics("a.bmp");
            // These clicks are 0.3 seconds apart, so the model is only marked (Click state) and
            // stays unloaded until Select is pressed.
            s.Do("wait 0.5", $"click {Item("Models", 0)}/0/0", "wait 0.3", $"click {Item("Models", 0)}/0/0", "wait 0.2");
            Assert.Null(s.At(Model));
            Assert.Equal(eBtnStat.Click, s.At<ModelItem>(Item("Models", 0)).GetButtonStat());
            s.Do($"click {Panel}Select", "wait 0.2");
            Assert.NotNull(s.At(Model));
            Assert.Equal(eBtnStat.Select, s.At<ModelItem>(Item("Models", 0)).GetButtonStat());
        }
    }

    [Fact]
    public void AModelWhoseBundleIsMissing_ShowsTheFailure()
    {
        using (var s = new Session())
        {
            s.AddModel("dress", "Woman");
            s.AddModel("suit", "Man", "1_1_1_a", "2_1_1_b");
            s.Fabrics("a.bmp");
            // The second category's suit loads first, so the later failure has a shown model to
            // remove.
            s.Do("wait 0.5", $"click {Item("Categories", 1)}", "wait 0.2", $"click {Item("Models", 0)}/0/0", $"click {Item("Models", 0)}/0/0", "wait 1.2");
            Assert.NotNull(s.At("suit(Clone)"));
            // The dress was added with no mesh names, so AddModel wrote no .yw3d file for it, and
            // loading it fails.
            s.Do($"click {Item("Categories", 0)}", "wait 0.2", $"click {Item("Models", 0)}/0/0", $"click {Item("Models", 0)}/0/0", "wait 0.2");
            Assert.True(s.At(Panel + "ModelLoading").activeSelf);
            Assert.StartsWith("Failed to load model.", s.Text(Panel + "ModelLoading/Text"));
            Assert.Null(s.At(Model));
            // The model shown before lost its assets with its bundle; it goes, with its groups.
            Assert.Null(s.At("suit(Clone)"));
            Assert.Equal(1, s.At(Panel + "Groups/Viewport/Content").transform.childCount);
        }
    }

    [Fact]
    public void ACategoryWithoutModels_SaysSo()
    {
        using (var s = new Session())
        {
            // No model was added, so the opening category is empty and Select stays disabled.
            s.Do("wait 0.5");
            Assert.True(s.At(Panel + "ModelLoading").activeSelf);
            Assert.StartsWith("Not found model.", s.Text(Panel + "ModelLoading/Text"));
            Assert.False(s.At<UnityEngine.UI.Button>(Panel + "Select").interactable);
        }
    }

    [Fact]
    public void AFabricFolderThatIsMissingOrHoldsNoPictures_SaysSo()
    {
        using (var s = new Session())
        {
            // The saved settings point at a folder that was never created.
            s.Settings(c => c.sFabricFolerPath = Path.Combine(s.Dir, "nowhere"));
            s.Do("wait 0.5");
            Assert.Equal("Fabric folder not found...", s.Text(Panel + "FabricLoading/Text"));

            // Fabrics() with no names creates an empty folder and stores it in the settings. The
            // text file is its only entry, and Restart rereads the settings from the same folder.
            File.WriteAllText(Path.Combine(s.Fabrics(), "notes.txt"), "not a picture");
            s.Restart();
            s.Do("wait 0.5");
            Assert.Equal("Fabric image not found...", s.Text(Panel + "FabricLoading/Text"));
            Assert.Equal("---", s.Text(Panel + "PreviewName"));
            Assert.False(s.At<UnityEngine.UI.Button>(Panel + "Mapping").interactable);
        }
    }

    [Fact]
    public void MappingWithNoModelLoaded_ChangesNothing()
    {
        using (var s = new Session())
        {
            s.AddModel("dress", "Woman", Meshes);
            s.Fabrics("a.bmp", "b.bmp");
            s.Do("wait 0.5");
            // The log length is noted here so the check reads only output written after this
            // point.
            int started = s.Log.ToString().Length;
            // This picks the second fabric, b, and presses Mapping while no model is loaded.
            s.Do($"click {Item("Fabrics", 1)}/0/0", $"click {Panel}Mapping", "wait 0.1");
            Assert.DoesNotContain("Exception", s.Log.ToString().Substring(started));
            Assert.Null(s.At(Model));
            Assert.Equal("b", s.Text(Panel + "PreviewName"));
        }
    }
}
