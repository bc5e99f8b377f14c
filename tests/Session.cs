using System;
using System.IO;
using System.Linq;
using Common.Classes;
using Common.EnumTypes;
using TMPro;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The program started through player/ in a new temporary folder used as the current folder; the
/// person's actions go through Do.
/// </summary>
public sealed class Session : IDisposable
{
    public const string Panel = "Canvas/ControlP/";
    public const string Model = "dress(Clone)";
    public static readonly string[] Meshes = { "1_1_1_front", "1_2_1_back", "2_1_1_sleeve" };

    readonly string oldDir = Directory.GetCurrentDirectory();
    readonly TextWriter oldOut = Console.Out;
    public readonly string Dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    public readonly StringWriter Log = new StringWriter();
    public Player Player;
    public TexSim3DManager Main;

    public Session()
    {
        Directory.CreateDirectory(Dir);
        Directory.SetCurrentDirectory(Dir);
        Console.SetOut(Log);
        Restart();
    }

    /// <summary>The program anew in the same folder, reading those lines; its first frame runs with the first action.</summary>
    public void Restart(params string[] input)
    {
        Player = new Player(new StringReader(string.Join("\n", input)));
        Player.Build();
        Main = Player.Find("Managers").GetComponent<TexSim3DManager>();
    }

    public void Dispose()
    {
        Console.SetOut(oldOut);
        Directory.SetCurrentDirectory(oldDir);
        Engine.Reset();
        Directory.Delete(Dir, true);
    }

    public void Do(params string[] actions)
    {
        foreach (string a in actions) Player.Act(a);
    }

    public string PathOf(eFolder folder, params string[] names)
    {
        return Path.Combine(new[] { Main.GetPath(folder) }.Concat(names).ToArray());
    }

    public static string Item(string list, int index) { return $"{Panel}{list}/Viewport/Content/{index}"; }
    public GameObject At(string path) { return Player.Find(path); }
    public T At<T>(string path) { return Player.Find(path).GetComponent<T>(); }
    public string Text(string path) { return At<TMP_Text>(path).text; }
    /// <summary>The settings as saved in Config/config.json.</summary>
    public csConfigData Saved { get { return JsonUtility.FromJson<csConfigData>(File.ReadAllText(PathOf(eFolder.Config, "config.json"))); } }

    /// <summary>A one-colour BMP picture.</summary>
    public static void Picture(string path, int size, byte red, byte green = 0, byte blue = 0)
    {
        int row = (size * 3 + 3) & ~3;
        using (var f = new BinaryWriter(File.Create(path)))
        {
            f.Write((byte)'B'); f.Write((byte)'M'); f.Write(54 + row * size); f.Write(0); f.Write(54);
            f.Write(40); f.Write(size); f.Write(size); f.Write((short)1); f.Write((short)24);
            f.Write(0); f.Write(row * size); f.Write(0); f.Write(0); f.Write(0); f.Write(0);
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++) { f.Write(blue); f.Write(green); f.Write(red); }
                f.Write(new byte[row - size * 3]);
            }
        }
    }

    /// <summary>A model's list entry, made by the program, put in a category, and its bundle file.</summary>
    public void AddModel(string name, string category, params string[] meshes)
    {
        string thumb = Path.Combine(Dir, name + ".bmp");
        Picture(thumb, 2, 0, 255);
        Main.MakeModelInfo(name, thumb, 2, 3);
        File.Move(PathOf(eFolder.Temp, name + ".meta"), PathOf(eFolder.Model, category, name + ".meta"));
        if (meshes.Length > 0) File.WriteAllLines(PathOf(eFolder.ModelData, name + ".yw3d"), meshes);
    }

    /// <summary>A fabric folder whose n-th picture (n from 1) is n pixels wide, red n*10; remembered in the settings.</summary>
    public string Fabrics(params string[] names)
    {
        string folder = Path.Combine(Dir, "fabrics");
        Directory.CreateDirectory(folder);
        for (int i = 0; i < names.Length; i++) Picture(Path.Combine(folder, names[i]), i + 1, (byte)(10 * (i + 1)));
        Settings(c => c.sFabricFolerPath = folder);
        return folder;
    }

    public void Settings(Action<csConfigData> change)
    {
        var config = new csConfigData();
        change(config);
        File.WriteAllText(PathOf(eFolder.Config, "config.json"), JsonUtility.ToJson(config));
    }

    /// <summary>The dress model in Woman, fabrics a.bmp and b.bmp, started and the dress loaded.</summary>
    public static Session Loaded()
    {
        var s = new Session();
        s.AddModel("dress", "Woman", Meshes);
        s.Fabrics("a.bmp", "b.bmp");
        s.Do("wait 0.5", $"click {Item("Models", 0)}/0/0", $"click {Item("Models", 0)}/0/0", "wait 1.2");
        return s;
    }

    public Texture2D Shown(string mesh)
    {
        return At<MeshRenderer>($"{Model}/{mesh}").material.GetTexture("_MainTex");
    }

    /// <summary>The red of the fabric on a mesh, waited for while it blinks; -1 for none.</summary>
    public int Fabric(string mesh)
    {
        for (int i = 0; i < 4 && Shown(mesh) == null; i++) Do("wait 0.25");
        return Shown(mesh) == null ? -1 : Shown(mesh).GetRawTextureData()[0];
    }

    /// <summary>Whether a mesh's texture comes and goes over a second, as a chosen part's does.</summary>
    public bool Blinks(string mesh)
    {
        bool shown = false, hidden = false;
        for (int i = 0; i < 5; i++, Do("wait 0.25"))
            if (Shown(mesh) == null) hidden = true; else shown = true;
        return shown && hidden;
    }
}
