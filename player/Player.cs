// The start: plays the engine's part for the program's scripts. It makes the program's folders,
// builds the scene that the engine's scene file would (with every [SerializeField] set and every
// control wired to its handler), then runs frames and takes a person's actions, one a line.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Common.Classes;
using Common.EnumTypes;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Forms = System.Windows.Forms;

public class Player
{
    TextReader input;

    [STAThread]
    public static void Main()
    {
        var player = new Player(Console.In);
        player.Build();
        player.Run();
    }

    /// <summary>Actions are read from input; while the folder dialog is open, its next line is the file name typed into it.</summary>
    public Player(TextReader input)
    {
        this.input = input;
    }

    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    #region :: Scene

    static GameObject Make(string name, Transform parent, params Type[] components)
    {
        var g = new GameObject(name);
        if (parent != null) g.transform.SetParent(parent);
        foreach (Type t in components) typeof(GameObject).GetMethod("AddComponent").MakeGenericMethod(t).Invoke(g, null);
        return g;
    }

    static T Make<T>(string name, Transform parent) where T : Component
    {
        return Make(name, parent, typeof(T)).GetComponent<T>();
    }

    static Sprite Placeholder()
    {
        return Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));
    }

    /// <summary>A list panel with Viewport/Content, holding its script; returns the script.</summary>
    static T List<T>(string name, Transform parent, Dictionary<string, object> fields, string contentField) where T : Component
    {
        T sv = Make<T>(name, parent);
        fields[contentField] = Make("Content", Make("Viewport", sv.transform).transform).transform;
        return sv;
    }

    static Button Button(string name, Transform parent, Forms.MethodInvoker handler)
    {
        var b = Make<Button>(name, parent);
        Make<TMP_Text>("Label", b.transform).text = name;
        b.onClick.AddListener(() => handler());
        return b;
    }

    static Toggle Toggle(string name, Transform parent, Forms.MethodInvoker handler)
    {
        var t = Make<Toggle>(name, parent);
        t.onValueChanged.AddListener(on => handler());
        return t;
    }

    static Slider Slider(string name, Transform parent, Forms.MethodInvoker handler)
    {
        var s = Make(name, parent, typeof(Slider), typeof(SliderController)).GetComponent<Slider>();
        s.onValueChanged.AddListener(v => handler());
        return s;
    }

    /// <summary>Makes the program's folders where missing, then the scene, as the engine's scene file does.</summary>
    public void Build()
    {
        Engine.Reset();
        Make("Main Camera", null, typeof(Camera));
        Make("EventSystem", null, typeof(EventSystem));
        GameObject managers = Make("Managers", null, typeof(TexSim3DManager), typeof(ModelManager), typeof(FabricManager), typeof(ToolManager));
        var main = managers.GetComponent<TexSim3DManager>();
        var model = managers.GetComponent<ModelManager>();
        var fabric = managers.GetComponent<FabricManager>();
        var tool = managers.GetComponent<ToolManager>();

        // An installer's part: without these folders Start cannot save the settings.
        foreach (eFolder f in Enum.GetValues(typeof(eFolder))) Directory.CreateDirectory(main.GetPath(f));
        foreach (string folder in new csConfigData().folderList)
            Directory.CreateDirectory(Path.Combine(main.GetPath(eFolder.Model), folder));

        var fields = new Dictionary<string, object>
        {
            ["mainManager"] = main, ["modelManager"] = model, ["fabricManager"] = fabric, ["toolManager"] = tool,
            ["defaultScene"] = Placeholder(), ["noImage"] = Placeholder(), ["noImageList"] = Placeholder(),
        };

        Transform canvas = Make("Canvas", null).transform;
        Make<Image>("BG", canvas);
        Transform panel = Make("ControlP", canvas).transform;
        fields["categorySV"] = List<CategorySV>("Categories", panel, fields, "categoryItemParent");
        fields["modelSV"] = List<ModelSV>("Models", panel, fields, "modelItemParent");
        fields["groupSV"] = List<GroupSV>("Groups", panel, fields, "groupItemParent");
        fields["partsSV"] = List<PartsSV>("Parts", panel, fields, "partsItemParent");
        fields["fabricSV"] = List<FabricSV>("Fabrics", panel, fields, "fabricItemParent");
        GameObject modelLoading = Make("ModelLoading", panel);
        Make<TMP_Text>("Text", modelLoading.transform);
        GameObject fabricLoading = Make("FabricLoading", panel);
        Make<TMP_Text>("Text", fabricLoading.transform);
        fields["modelname"] = Make<TMP_Text>("ModelName", panel);
        fields["groupcount"] = Make<TMP_Text>("GroupCount", panel);
        fields["partcount"] = Make<TMP_Text>("PartCount", panel);
        fields["buttonSelect"] = Button("Select", panel, model.OnModelSelect);
        fields["toggleActiveScene"] = Toggle("ActiveScene", panel, model.OnActiveScene);
        fields["toggleIntro"] = Toggle("Intro", panel, model.OnIntroAnimation);
        Button("Exit", panel, model.OnExit);
        fields["folderPath"] = Make<TMP_InputField>("FolderPath", panel);
        Button("FolderOpen", panel, fabric.OnFolderOpen);
        fields["preview"] = Make<Image>("Preview", panel);
        fields["preview_filename"] = Make<TMP_Text>("PreviewName", panel);
        fields["toggleShowFileName"] = Toggle("ShowFileName", panel, fabric.OnShowFileName);
        fields["sliderMappingScale"] = Slider("MappingScale", panel, fabric.MappingScaleChanged);
        fields["buttonMapping"] = Button("Mapping", panel, fabric.OnFabricMapping);
        Button("ZoomIn", panel, tool.ZoomIn);
        Button("ZoomOut", panel, tool.ZoomOut);
        Button("Rotation", panel, tool.Rotation);
        Button("Reset", panel, tool.ResetModel);
        fields["sliderZoomLevel"] = Slider("ZoomLevel", panel, tool.ZoomLevelChanged);
        fields["sliderRotationSpeed"] = Slider("RotationSpeed", panel, tool.RotationSpeedChanged);
        fields["sliderDragSensitivity"] = Slider("DragSensitivity", panel, tool.DragSensitivityChanged);
        fields["sliderMoveSensitivity"] = Slider("MoveSensitivity", panel, tool.MoveSensitivityChanged);

        // The item templates that the lists copy; their buttons call the template's own scripts,
        // which a copy points at itself.
        GameObject prefabs = Make("Prefabs", null);
        prefabs.SetActive(false);
        GameObject category = Make("CategoryItem", prefabs.transform, typeof(Image), typeof(Button), typeof(CategoryItem));
        category.GetComponent<Button>().onClick.AddListener(category.GetComponent<CategoryItem>().OnClick);
        Make<TMP_Text>("Label", category.transform);
        fields["categoryItemPref"] = category.GetComponent<CategoryItem>();
        GameObject gp = Make("GpItem", prefabs.transform, typeof(Image), typeof(Button), typeof(GpItem));
        gp.GetComponent<Button>().onClick.AddListener(gp.GetComponent<GpItem>().OnClick);
        Make<TMP_Text>("Label", gp.transform);
        fields["groupItemPref"] = fields["partsItemPref"] = gp.GetComponent<GpItem>();
        fields["modelItemPref"] = Item<ModelItem, ModelItemButton>("ModelItem", prefabs.transform, "Label", b => b.OnClick);
        fields["fabricItemPref"] = Item<FabricItem, FabricItemButton>("FabricItem", prefabs.transform, "Name", b => b.OnClick);

        foreach (MonoBehaviour script in Engine.Roots.SelectMany(r => r.GetComponentsInChildren<MonoBehaviour>(true)))
            foreach (FieldInfo f in script.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
            {
                if (f.GetCustomAttribute<SerializeField>() == null) continue;
                object value = f.Name != "loadingProgress" ? fields[f.Name] : script is FabricSV ? fabricLoading : modelLoading;
                f.SetValue(script, value);
            }
    }

    /// <summary>A model or fabric item template: Frame / Thumb (the button) / a text label.</summary>
    static T Item<T, TButton>(string name, Transform parent, string label, Func<TButton, UnityEngine.Events.UnityAction> click)
        where T : Component where TButton : Component
    {
        GameObject item = Make(name, parent, typeof(Image), typeof(T));
        Transform frame = Make<Image>("Frame", item.transform).transform;
        GameObject thumb = Make("Thumb", frame, typeof(Image), typeof(Button), typeof(TButton));
        thumb.GetComponent<Button>().onClick.AddListener(click(thumb.GetComponent<TButton>()));
        Make<TMP_Text>(label, thumb.transform);
        return item.GetComponent<T>();
    }

    #endregion

    #region :: Actions

    /// <summary>Runs frames and takes actions until quit, the end of input, or the program's Exit.</summary>
    public void Run()
    {
        Engine.RunFrame();
        string line;
        while (!Engine.QuitRequested && (line = input.ReadLine()) != null)
            if (!Act(line)) break;
    }

    /// <summary>An object by its path from a scene root: names, or a child's number, joined by '/'.</summary>
    public static GameObject Find(string path)
    {
        string[] parts = path.Split('/');
        GameObject g = Engine.Roots.FirstOrDefault(r => r.name == parts[0]);
        foreach (string part in parts.Skip(1))
        {
            if (g == null) return null;
            Transform t = g.transform;
            if (int.TryParse(part, out int i)) g = i >= 0 && i < t.childCount ? t.GetChild(i).gameObject : null;
            else g = t.Cast<Transform>().Select(c => c.gameObject).FirstOrDefault(c => c.name == part);
        }
        return g;
    }

    /// <summary>One action; false when it is quit.</summary>
    public bool Act(string line)
    {
        string[] w = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0) return true;
        GameObject target = w.Length > 1 ? Find(w[1]) : null;
        try
        {
            switch (w[0])
            {
                case "quit": return false;
                case "wait": Engine.Run(Number(w[1])); return true;
                case "key":
                    KeyCode key = Key(w[1]);
                    Input.SetKey(key, true);
                    Engine.Run(Number(w[2]));
                    Input.SetKey(key, false);
                    return true;
                case "mouse": Input.MoveMouse(new Vector3(Number(w[1]), Number(w[2]), 0)); break;
                case "down":
                case "up":
                    // A mouse button's number, or a key held across the actions between, as for a drag with Q.
                    if (int.TryParse(w[1], out int button)) Input.SetMouseButton(button, w[0] == "down");
                    else Input.SetKey(Key(w[1]), w[0] == "down");
                    break;
                case "scroll": Input.Scroll(Number(w[1])); break;
                case "show":
                    if (w.Length > 1 && target == null) return Nowhere(w[1]);
                    foreach (GameObject g in target != null ? new[] { target } : Engine.Roots.Where(r => r.name != "Prefabs"))
                        Console.Write(Engine.Show(g));
                    break;
                case "click":
                case "slide":
                case "hover":
                case "leave":
                case "call":
                    if (target == null) return Nowhere(w.Length > 1 ? w[1] : "");
                    if (!Do(w, target)) return true;
                    break;
                default:
                    Console.WriteLine("Unknown action: " + line);
                    return true;
            }
        }
        catch (Exception e)
        {
            Console.WriteLine($"Cannot do \"{line}\": {e.Message}");
            return true;
        }
        Engine.RunFrame();
        return true;
    }

    static bool Nowhere(string path)
    {
        Console.WriteLine("Nothing at " + path);
        return true;
    }

    static float Number(string s) { return float.Parse(s, Inv); }
    static KeyCode Key(string s) { return (KeyCode)Enum.Parse(typeof(KeyCode), s, true); }

    /// <summary>An action on an object; false when the object has nothing for it.</summary>
    bool Do(string[] w, GameObject target)
    {
        var pointer = new PointerEventData(EventSystem.current);
        Button button = target.GetComponent<Button>();
        Toggle toggle = target.GetComponent<Toggle>();
        Slider slider = target.GetComponent<Slider>();
        switch (w[0])
        {
            case "click" when button != null:
                if (button.interactable) AnsweringDialogs(button.onClick.Invoke);
                return true;
            case "click" when toggle != null:
                if (toggle.interactable) Handle(() => toggle.isOn = !toggle.isOn);
                return true;
            case "slide" when slider != null:
                Handle(() => slider.value = Number(w[2]));
                foreach (var h in Own<IPointerUpHandler>(target)) Handle(() => h.OnPointerUp(pointer));
                return true;
            case "hover":
                foreach (var h in Own<IPointerEnterHandler>(target)) Handle(() => h.OnPointerEnter(pointer));
                return true;
            case "leave":
                foreach (var h in Own<IPointerExitHandler>(target)) Handle(() => h.OnPointerExit(pointer));
                return true;
            case "call":
                object[] args = w.Skip(3).ToArray();
                foreach (Component c in Own<Component>(target))
                {
                    MethodInfo m = c.GetType().GetMethods().FirstOrDefault(x => x.Name == w[2] && x.GetParameters().Length == args.Length);
                    if (m == null) continue;
                    object[] values = m.GetParameters().Select((p, i) => Convert.ChangeType(args[i], p.ParameterType, Inv)).ToArray();
                    Handle(() => m.Invoke(c, values));
                    return true;
                }
                break;
        }
        Console.WriteLine($"Nothing to {w[0]} at {w[1]}");
        return false;
    }

    static IEnumerable<T> Own<T>(GameObject g)
    {
        return g.GetComponentsInChildren<T>(true).Where(c => ((Component)(object)c).gameObject == g);
    }

    /// <summary>A handler's exception is printed and the program goes on, as in the engine.</summary>
    static void Handle(Action handler)
    {
        try { handler(); }
        catch (TargetInvocationException e) { Console.WriteLine(e.InnerException); }
        catch (Exception e) { Console.WriteLine(e); }
    }

    /// <summary>Runs a click's handler; a folder dialog that it opens is answered from the input.</summary>
    void AnsweringDialogs(Action click)
    {
        // The dialog needs a display; without one no dialog can open.
        if (Environment.GetEnvironmentVariable("DISPLAY") == null)
        {
            Handle(click);
            return;
        }
        // The timer ticks only while a dialog's own loop runs.
        using (var timer = new Forms.Timer { Interval = 100 })
        {
            timer.Tick += (s, e) => AnswerDialog();
            timer.Start();
            Handle(click);
        }
    }

    /// <summary>A picture's full path, typed once the dialog has moved to its folder.</summary>
    string typed;

    /// <summary>While the folder dialog is open: the next line is typed as its file name, a full path once the
    /// dialog is in its folder; an empty line cancels it. A message box that the dialog shows is closed and reported.</summary>
    void AnswerDialog()
    {
        var forms = Forms.Application.OpenForms.Cast<Forms.Form>().ToList();
        Forms.Form box = forms.LastOrDefault(f => f.GetType().DeclaringType == typeof(Forms.MessageBox));
        if (box != null)
        {
            object text = box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(box);
            Console.WriteLine(text ?? "The folder dialog refused the name");
            box.DialogResult = Forms.DialogResult.OK;
            return;
        }
        Forms.Form dialog = forms.LastOrDefault(f => f.GetType().DeclaringType == typeof(Forms.CommonDialog));
        if (dialog == null) return;
        object thumbnailLock = Listed(dialog);
        if (thumbnailLock == null) return;
        Forms.IButtonControl button = dialog.AcceptButton;
        string answer = typed;
        typed = null;
        if (answer == null)
        {
            answer = input.ReadLine();
            if (string.IsNullOrEmpty(answer)) button = dialog.CancelButton;
            else if (Path.IsPathRooted(answer) && Directory.Exists(Path.GetDirectoryName(answer)))
            {
                typed = answer;
                answer = Path.GetDirectoryName(answer);
            }
        }
        if (button == dialog.AcceptButton) dialog.ActiveControl.Text = answer;
        // Clicked after this tick: the timer does not tick while its handler runs, and it must answer a message box.
        dialog.BeginInvoke((Forms.MethodInvoker)(() =>
        {
            try { button.PerformClick(); }
            finally { Monitor.Exit(thumbnailLock); }
        }));
    }

    /// <summary>Mono's dialog lists its folder on one thread, then makes the thumbnails of its pictures on another, which
    /// holds a lock while it waits for the dialog's thread; a click that stops it meanwhile waits for that lock for ever.
    /// So the dialog is answered once it has listed its folder and made the thumbnail of every picture that it can read:
    /// then that lock is taken here, and held through the click. Null while the dialog is busy.</summary>
    static object Listed(Forms.Form dialog)
    {
        Forms.ListView view = dialog.Controls.OfType<Forms.ListView>().First();
        object maker = Hidden(view, "thumbCreator");
        if (maker == null) return null;
        object thumbnailLock = Hidden(maker, "lockobject");
        if (!Monitor.TryEnter(thumbnailLock)) return null;
        foreach (object entry in view.Items.Cast<object>().Select(item => Hidden(item, "FSEntry")))
        {
            if ((bool)Hidden(entry, "IsImageFile") && Hidden(entry, "Image") == null && Readable((string)Hidden(entry, "FullName")))
            {
                Monitor.Exit(thumbnailLock);
                return null;
            }
        }
        return thumbnailLock;
    }

    /// <summary>Whether Mono reads the picture, as the dialog does to make its thumbnail.</summary>
    static bool Readable(string path)
    {
        try { new System.Drawing.Bitmap(path).Dispose(); return true; }
        catch (Exception) { return false; }
    }

    /// <summary>A field, property or method without arguments of Mono's that it does not make public.</summary>
    static object Hidden(object owner, string name)
    {
        const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
        Type type = owner.GetType();
        FieldInfo field = type.GetField(name, flags);
        if (field != null) return field.GetValue(owner);
        PropertyInfo property = type.GetProperty(name, flags);
        return property != null ? property.GetValue(owner) : type.GetMethod(name, flags).Invoke(owner, null);
    }

    #endregion
}
