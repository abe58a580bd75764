// The scene the engine would load: every object, name, prefab and field the scripts look up, with
// the buttons wired as the scene's inspector would. Built under an inactive root, then activated,
// so that every object exists before any Awake. Screen 800x1280; pictures are blank placeholders.
using System.Collections.Generic;
using ProgressBar;
using SmartLocalization.Editor;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static class LessonsScene
{
    /// <summary>
    /// Returns the inactive-then-activated root. Fields on the scripts are assigned while the root
    /// is still inactive, so each script sees its references already set when it wakes.
    /// </summary>
    public static GameObject Build()
    {
        // Runs first so that Resources.Load("Prefabs/line") below, and frmMain's later loads of
        // Prefabs/li_v and Prefabs/li_h, find registered objects.
        BuildPrefabs();

        GameObject root = new GameObject("Canvas");
        root.SetActive(false);
        // 400,640 is half of the 800x1280 size set on the next line.
        root.transform.localPosition = new Vector3(400, 640, 0);
        ((RectTransform)root.transform).sizeDelta = new Vector2(800, 1280);
        Canvas canvas = root.AddComponent<Canvas>();
        // The tag lets Camera.main resolve to this camera, which UIEvents.IsPointerOver uses to
        // turn slider and draw-area corners into screen points.
        Add(root, "Main Camera").AddComponent<Camera>().gameObject.tag = "MainCamera";
        // Handed to the draw layer as its line camera further down.
        Camera lineCamera = Add(root, "LineCamera").AddComponent<Camera>();

        GameObject game = Add(root, "Game");
        // The Game object holds gStorage, gUpdater, UIEvents and FPS. UIEvents looks up the
        // DrawManager in its Start, which works because the whole tree below exists before
        // activation.
        game.AddComponent<gStorage>();
        gUpdater updater = game.AddComponent<gUpdater>();
        game.AddComponent<UIEvents>();
        game.AddComponent<FPS>();

        GameObject pnlProgress = Add(root, "pnlProgress");
        // The same gProgress is given to the updater here and to the category form near the end.
        // It is hidden until gProgress.Show activates it.
        updater.ProgBar = pnlProgress.AddComponent<gProgress>();
        updater.ProgBar.txtCaption = Txt(pnlProgress, "txt");
        pnlProgress.SetActive(false);

        GameObject toolbar = Add(root, "ToolBarTop");
        ManagerForms forms = toolbar.AddComponent<ManagerForms>();
        // The back button steps back one stage according to Globals.CurrentStage: 2 goes to the
        // lessons list, 1 goes to categories, and any other value does nothing.
        Btn(toolbar, "btnBack", forms.OnClick);

        // Categories
        GameObject goCategory = Form(root, "frmCategory");
        // Only the category form is opened here. frmMain and frmCanvas are opened later through
        // ManagerForms.ShowForm.
        goCategory.GetComponent<Animator>().SetBool("IsOpen", true);
        frmCategory category = goCategory.AddComponent<frmCategory>();
        category.BG = Img(goCategory, "BG").gameObject;
        category.Container = Add(goCategory, "Container");
        // The button is found by name at click time and passed to frmCategory.OnClick.
        GameObject liNew = Btn(goCategory, "li_cat_new", () => category.OnClick(GameObject.Find("li_cat_new"))).gameObject;
        // FLAG_NEW makes frmMain.StartShow list apps through gStorage.GetLessonsByFlag instead of
        // by category id.
        liNew.AddComponent<li_cat_props>().flag = li_h_props.FLAG_NEW;
        Txt(liNew, "txt").gameObject.AddComponent<LocalizedText>().localizedKey = "UH2D.NewLessons";
        // The badge and its text are built but start hidden.
        GameObject badge = Img(liNew, "btnNew").gameObject;
        Txt(badge, "txt");
        badge.SetActive(false);

        // Lessons list
        GameObject goMain = Form(root, "frmMain");
        frmMain main = goMain.AddComponent<frmMain>();
        main.Container = Add(goMain, "Container");
        // Wires the forms both ways: the list knows the category form and updater, and the
        // category form knows the list's object.
        main.actCategory = category;
        main.Updater = updater;
        category.actMain = goMain;

        // Lesson
        GameObject goCanvas = Form(root, "frmCanvas");
        frmCanvas lesson = goCanvas.AddComponent<frmCanvas>();
        // The list opens lessons through frmCanvas.StartShow, and the lesson form keeps a link
        // back to the list.
        main.actCanvas = lesson;
        lesson.actListView = main;
        GameObject caption = Add(goCanvas, "pnlCaption");
        Txt(caption, "txtTitle");
        Txt(caption, "txtSteps");
        lesson.progress = Add(goCanvas, "progress").AddComponent<ProgressRadialBehaviour>();

        // Each field takes the Form marker added by the Form helper. ManagerForms needs that
        // object's Animator and its IFormManage script to show or hide it.
        forms.formCategory = goCategory.GetComponent<Form>();
        forms.formMain = goMain.GetComponent<Form>();
        forms.formCanvas = goCanvas.GetComponent<Form>();

        // Drawing layer
        GameObject goDraw = Add(goCanvas, "DrawManager");
        DrawManager dm = goDraw.AddComponent<DrawManager>();
        dm.mainCanvas = canvas;
        dm.lineRenderingCamera = lineCamera;
        // Loads the Line prefab registered as "Prefabs/line" in BuildPrefabs.
        dm.linePrefab = (GameObject)Resources.Load("Prefabs/line");
        dm.defaultMaterial = new Material();
        dm.defaultDotSprite = Blank(8, 8);
        dm.zoomDragMode = Blank(8, 8);
        dm.drawMode = Blank(8, 8);
        dm.undoneLines = new List<Line>();

        // The picture area is 800x1000 and scrollable. Templates, DrawArea and DrawContents under
        // it share that size.
        GameObject area = Add(goDraw, "PictureArea", 0, 0, 800, 1000);
        area.AddComponent<ScrollRect>();
        dm.showPictureArea = (RectTransform)area.transform;
        dm.templatesParent = (RectTransform)Add(area, "Templates", 0, 0, 800, 1000).transform;
        GameObject pictures = Add(dm.templatesParent.gameObject, "Pictures");
        // The CanvasGroup on Pictures is what the draw layer gets as backgroundImageCG.
        dm.backgroundImageCG = pictures.AddComponent<CanvasGroup>();
        // Each step picture carries its own Animator.
        Img(pictures, "imgStep1").gameObject.AddComponent<Animator>();
        Img(pictures, "imgStep2").gameObject.AddComponent<Animator>();
        dm.drawArea = Img(area, "DrawArea").gameObject;
        ((RectTransform)dm.drawArea.transform).sizeDelta = new Vector2(800, 1000);
        dm.drawContents = (RectTransform)Add(area, "DrawContents", 0, 0, 800, 1000).transform;
        dm.blockImage = Img(goDraw, "BlockImage").gameObject;

        GameObject bottom = Add(goCanvas, "pnlBottom");
        // No listener is added, so tapping these invokes an empty onClick.
        Btn(bottom, "tl_back", null);
        Btn(bottom, "tl_next", null);
        // A Toggle, so Program's tap flips isOn instead of clicking.
        Add(bottom, "tl_fav").AddComponent<Toggle>();
        Btn(bottom, "Undo", dm.Undo);
        Btn(bottom, "Redo", dm.Redo);

        GameObject tools = Add(goDraw, "Tools");
        Button mode = Btn(tools, "Mode", dm.ChangeMode);
        dm.changeModeImage = mode.gameObject.AddComponent<Image>();
        // Width and Colour are the buttons passed as showInPaintMode. Width opens slider 0, and
        // Background below opens slider 1.
        dm.showInPaintMode = new[] { Btn(tools, "Width", () => dm.ShowSlider(0)).gameObject, Btn(tools, "Colour", dm.PickColorWindowControl).gameObject };
        Btn(tools, "Background", () => dm.ShowSlider(1));
        Btn(tools, "Clear", () => dm.Initiate(false));
        dm.ShareButton = Btn(tools, "Share", dm.ShareButtonOnClick).gameObject;
        // Both sliders sit 580 below the centre at 600x40 and start hidden. UIEvents treats an
        // inactive slider as never under the pointer.
        dm.toolWidthSlider = Add(goDraw, "WidthSlider", 0, -580, 600, 40).AddComponent<Slider>();
        dm.toolWidthSlider.gameObject.SetActive(false);
        dm.backgroundTransperencySlider = Add(goDraw, "BackgroundSlider", 0, -580, 600, 40).AddComponent<Slider>();
        dm.backgroundTransperencySlider.gameObject.SetActive(false);

        dm.shareButtonsParent = Add(goDraw, "ShareButtons");
        // The index passed to SavePicture is the button's position: Save is 0, Mail is 1.
        dm.shareButtons = new[] { Btn(dm.shareButtonsParent, "Save", () => dm.SavePicture(0)), Btn(dm.shareButtonsParent, "Mail", () => dm.SavePicture(1)) };
        dm.shareButtonsParent.SetActive(false);

        // The colour window covers the full 800x1280 screen. OK and the Colour tool both call
        // PickColorWindowControl.
        GameObject window = Add(goDraw, "ColorWindow", 0, 0, 800, 1280);
        dm.pickColorDialogueWindow = (RectTransform)window.transform;
        dm.pickColorCanvasGroup = window.AddComponent<CanvasGroup>();
        // The 64x64 palette texture is shown in a 600x600 rect placed 100 above the window's
        // centre.
        dm.colorPalette = (RectTransform)Img(window, "Palette", Palette()).transform;
        dm.colorPalette.localPosition = new Vector3(0, 100, 0);
        dm.colorPalette.sizeDelta = new Vector2(600, 600);
        // Unlike the width and background sliders, this one is left active; only the window around
        // it controls whether it shows.
        dm.transperencySlider = Add(window, "TransparencySlider", 0, -600, 600, 40).AddComponent<Slider>();
        Btn(window, "OK", dm.PickColorWindowControl);
        GameObject presets = Add(window, "Presets");
        // Five presets. Preset0 is black, and Preset4 has red 1, green 0.8 and blue 0.
        Color[] colors = { new Color(0, 0, 0), new Color(1, 0, 0), new Color(0, 0.6f, 0), new Color(0, 0, 1), new Color(1, 0.8f, 0) };
        dm.colorPresets = new Image[colors.Length];
        for (int i = 0; i < colors.Length; i++)
        {
            // The loop variable is shared by every closure. Without this copy, each preset button
            // would call PickColorPreset(5), which is past the end of the array.
            int index = i;
            dm.colorPresets[i] = Btn(presets, "Preset" + i, () => dm.PickColorPreset(index)).gameObject.AddComponent<Image>();
            dm.colorPresets[i].color = colors[i];
        }

        dm.snapshotBackground = Add(goDraw, "snapshotBackground");
        // The snapshot background holds a nested BottomText label and starts hidden.
        Txt(Add(dm.snapshotBackground, "SnapshotBackground"), "BottomText");
        dm.snapshotBackground.SetActive(false);

        GameObject tip = Add(root, "tooltip");
        tip.AddComponent<Animator>();
        gTooltip tooltip = tip.AddComponent<gTooltip>();
        Txt(Img(tip, "backgroud").gameObject, "txt");
        // One gTooltip is shared by the category form, the lesson form and the draw layer.
        category.ToolTip = lesson.ToolTip = dm.tooltip = tooltip;
        category.ProgBar = updater.ProgBar;

        // Activation is the moment the scene's scripts wake; nothing before this line runs their
        // Awake.
        root.SetActive(true);
        return root;
    }

    static void BuildPrefabs()
    {
        GameObject cat = Prefab("li_cat", "Prefabs/li_cat");
        // A null name puts the Button on the prefab root, with no listener here.
        Btn(cat, null, null);
        cat.AddComponent<li_cat_props>();
        Txt(cat, "txt");
        // The icon child carries an IconDownloader, so setting its urlIcon on an instance starts
        // the download.
        Img(cat, "img").gameObject.AddComponent<IconDownloader>();
        GameObject badge = Img(cat, "btnNew").gameObject;
        Txt(badge, "txt");

        GameObject row = Prefab("li_v", "Prefabs/li_v");
        row.AddComponent<li_v_props>();
        Txt(row, "txt");
        Btn(row, "arrL", null);
        Btn(row, "arrR", null);
        GameObject strip = Add(row, "strip");
        // frmMain.FillList finds this ScrollRectEx and uses its content as the strip that receives
        // li_h items.
        strip.AddComponent<ScrollRectEx>().content = (RectTransform)Add(strip, "content").transform;

        GameObject item = Prefab("li_h", "Prefabs/li_h");
        Btn(item, null, null);
        li_h_props props = item.AddComponent<li_h_props>();
        Txt(item, "txt");
        Img(item, "img").gameObject.AddComponent<IconDownloader>();
        // frmMain.AddLesson reads these four icon objects from li_h_props. The diamond starts
        // hidden and is shown only for a lesson with Price above 0.
        props.iconFav = Img(item, "fav").gameObject;
        props.iconNew = Img(item, "new").gameObject;
        props.iconDown = Img(item, "down").gameObject;
        props.iconDiamond = Img(item, "diamond").gameObject;
        props.iconDiamond.SetActive(false);

        // The "Prefabs/line" path must match the Resources.Load in Build.
        GameObject line = Prefab("Line", "Prefabs/line");
        line.AddComponent<LineRenderer>();
        line.AddComponent<Line>();
    }

    // Registered first, so that nothing in a prefab wakes up.
    static GameObject Prefab(string name, string path)
    {
        // The prefab is a parentless object outside the scene root and is stored in Resources
        // under path.
        GameObject go = new GameObject(name);
        Resources.Add(path, go);
        return go;
    }

    static GameObject Form(GameObject parent, string name)
    {
        // Adds only the Form marker and the Animator. The IFormManage script is added by the
        // caller, as ManagerForms expects one on the same object.
        GameObject go = Add(parent, name);
        go.AddComponent<Form>();
        go.AddComponent<Animator>();
        return go;
    }

    /// <summary>
    /// Position and size default to zero. SetParent with false keeps the local values set next
    /// instead of recomputing from world space.
    /// </summary>
    static GameObject Add(GameObject parent, string name, float x = 0, float y = 0, float width = 0, float height = 0)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        go.transform.localPosition = new Vector3(x, y, 0);
        ((RectTransform)go.transform).sizeDelta = new Vector2(width, height);
        return go;
    }

    // A null name puts the button on the parent itself.
    static Button Btn(GameObject parent, string name, UnityAction onClick)
    {
        Button button = (name == null ? parent : Add(parent, name)).AddComponent<Button>();
        // A null onClick leaves the button with no listener, as tl_back and the prefab roots have.
        if (onClick != null)
            button.onClick.AddListener(onClick);
        return button;
    }

    static Text Txt(GameObject parent, string name)
    {
        // New Text objects start with whatever text the engine gives, until a script sets it.
        return Add(parent, name).AddComponent<Text>();
    }

    static Image Img(GameObject parent, string name, Sprite sprite = null)
    {
        Image image = Add(parent, name).AddComponent<Image>();
        // With a null sprite, Program.Print reports no image tag for this object.
        image.sprite = sprite;
        return image;
    }

    static Sprite Blank(int width, int height)
    {
        // The sprite covers the whole texture with a centre pivot.
        return Sprite.Create(new Texture2D(width, height), new Rect(0, 0, width, height), new Vector2(0.5f, 0.5f));
    }

    // Placeholder palette: an opaque white disc on a transparent square.
    static Sprite Palette()
    {
        // A pixel is set white when its squared distance from (32,32) is under 900. (32,32) gives
        // 0 and is set, while (0,0) gives 2048 and is not.
        Sprite sprite = Blank(64, 64);
        for (int x = 0; x < 64; x++)
            for (int y = 0; y < 64; y++)
                if ((x - 32) * (x - 32) + (y - 32) * (y - 32) < 30 * 30)
                    sprite.texture.SetPixel(x, y, Color.white);
        return sprite;
    }
}
