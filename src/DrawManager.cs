/*
 * Runs a painting screen. Each press inside the draw area spawns a Line prefab that collects
 * points while the pointer is held, and the finished line is moved under a zoomable container.
 * Every frame, Update clamps and applies the zoom, reads the width and transparency sliders, then
 * sends input to colour picking, drawing or pinch zoom depending on the mode flags. Lines are kept
 * in two lists that act as undo and redo stacks, and drawing a new line destroys the redo stack. A
 * separate camera renders the lines, with its viewport and projection cut down to the picture
 * area. For a capture it is widened to the whole canvas and rendered to an 800x1280 texture, which
 * is saved or mailed through Java calls on Android, or written to disk in the editor.
 */
using System; //action
using System.IO; //file操作写入操作等
using System.Collections; //coroutine
using System.Collections.Generic; //lists, array
using UnityEngine.UI; //slider, image
using UnityEngine;
using UnityEngine.SceneManagement;

using System.Xml.Linq;

public class DrawManager : MonoBehaviour
{
    //游戏视角下设置一些工具控制
    [Header("模式")]
    public Sprite zoomDragMode;//缩放拖拽
    public Sprite drawMode;//画
    public Image changeModeImage;
    public GameObject blockImage;
    public GameObject[] showInPaintMode;//画的时候显示
    public GameObject ShareButton;

    [Header("提示")]
    public gTooltip tooltip;//小提示器
    public GameObject snapshotBackground;//截图背景

    [Header("画板区域：手指操作的要素")]
    public RectTransform showPictureArea;//设置的可视区域
    //panle 1
    [Header("工具宽度")]
    public Slider toolWidthSlider;
    //panle 2 
    [Header("背景色透明度")]
    public Slider backgroundTransperencySlider;
    public Slider transperencySlider;//画笔颜色透明度

    [Header("截图分享父物体")]
    public GameObject shareButtonsParent;
    public Button[] shareButtons; //workspace/share/shareButtons/clear/…
    /// <summary>
    /// The index order matches the API enum and the shareButtons array. ShareButtonOnClick reads
    /// one flag per button, so shareButtons must not hold more than six entries.
    /// </summary>
    bool[] shareAPIsImplemented; //每个分享平台是否已实现 0:save 1:mail 2:facebook 3:VK 4:twitter 5:instagram

    Image currentColorImage;

    //PANEL 1
    [Header("颜色板")]
    public RectTransform pickColorDialogueWindow;//第一个弹窗
    public CanvasGroup pickColorCanvasGroup;//检测上面of点击事件
    public CanvasGroup backgroundImageCG;//背景透明度Alpha
    public RectTransform colorPalette;//颜色板
    /// <summary>
    /// PickColor reads pixels from this sprite's texture with GetPixel, so the texture has to be
    /// readable on the CPU.
    /// </summary>
    Sprite colorPalletSprite;//color pallet在start的时候存sprite所有颜色像素值
    float colorPalletScale = 0.85f;
    Color drawColor;//用什么颜色
    public Image[] colorPresets; //默认颜色Template container ； 4templates x 5 = 20itemtemplates
    
    /// <summary>
    /// Update checks pickColor before this flag, so an open colour palette overrides both drawing
    /// and zooming.
    /// </summary>
    bool shouldDraw = true; //false=pan zoom mode
    public GameObject drawArea;//draw area

    /// <summary>
    /// Holds the visible lines in drawing order. The last entry is the one Undo removes, and Scale
    /// rescales every entry each frame.
    /// </summary>
    public List<Line> lines;//线条列表
    /// <summary>
    /// A stack of undone lines, kept inactive rather than destroyed. Its last entry is the next one
    /// Redo restores.
    /// </summary>
    public List<Line> undoneLines; //撤销的线条列表
    public RectTransform templatesParent;

    /// <summary>
    /// Each frame of a pinch that changes by more than 20 pixels adds or subtracts this step. Scale
    /// then keeps the result between 1 and 5.
    /// </summary>
    float scaleFactor = 0.1f;//放大的幅度
    public float scale = 1f; //初始值
    public Rect LineRenderingRect; //渲染矩形LineRenderingFrame
    public Material defaultMaterial; //每条线最后使用的材料
    public Sprite defaultDotSprite;//默认的笔刷 笔刷非常重要
    public Canvas mainCanvas; //主画布
    bool pickColor;
    public Camera lineRenderingCamera;
    int linesCount;
    public GameObject linePrefab;//每条线prefab
    Line currentLine;//当前的线--每条线
    Vector3 clickPosition;
    public float lineWidth = 0.5f;//tools下的宽度；-->线条宽度
    public RectTransform drawContents; //线条容器
    public static bool interactable;
    /// <summary>
    /// While this is false, Update calls DrawFinished every frame, which closes the current line.
    /// </summary>
    public static bool clickDownOnDrawArea;
    //事件处理
    public static UIEvents uiEvents;
    /// <summary>
    /// The dot size at zoom 1. Draw multiplies it by the current scale, so 0.42 becomes 0.84 at
    /// scale 2.
    /// </summary>
    float initialDotSize = 0.42f;

    /// <summary>
    /// Incremented for each new line so that later lines sort above earlier ones. CleanScreen sets
    /// it back to 0.
    /// </summary>
    int currentSortingOrder;
    /// <summary>
    /// Finger distance in screen pixels. Zoom compares it with previousDistance, which is carried
    /// over from the last frame.
    /// </summary>
    float currentDistance;//手指放缩判定
    float previousDistance;
    float dotScaleFactor; //临时放大笔刷 

    //Calculates position for picking the color
    Vector2 colorPaletteMin;
    Vector2 colorPaletteMax;
    Vector2 colorPaletteSize;
    float coordX;
    float coordY;
    float Xpart;
    float Ypart;
    int posX;
    int posY;
    
    void Awake()
    {
        // Looked up in Awake so the static reference exists before Update reads
        // pointerOverSliders.
        uiEvents = FindObjectOfType<UIEvents>();    
    }
    
    //INIT
    // Use this for initialization
    void Start()
    {
        interactable = false;
        clickDownOnDrawArea = false;
        linesCount = 0;
        currentSortingOrder = 0;
        // Initiate reads currentColorImage, so a swatch must be selected before it runs.
        currentColorImage = colorPresets[0]; //第一个颜色
        //屏幕渲染范围
        LineRenderingRect = CalculateCameraview(showPictureArea);
        SetScissorRect(lineRenderingCamera, LineRenderingRect);
        // Created before Initiate because CleanScreen reads lines.Count.
        lines = new List<Line>();
        //颜色相关
        colorPalletSprite = colorPalette.GetComponent<Image>().sprite;
        Initiate(true);
        //缩放颜色板
        colorPalette.localScale = new Vector3(colorPalletScale, colorPalletScale, 1);
        shareAPIsImplemented = new bool[6];
        shareAPIsImplemented[0] = Application.platform == RuntimePlatform.Android || Application.isEditor; //save to disk: the gallery on Android, the Assets folder in the editor
        shareAPIsImplemented[1] = true;
        shareAPIsImplemented[2] = false;//facebook
        shareAPIsImplemented[3] = false;//VK
        shareAPIsImplemented[4] = false;//twitter
        shareAPIsImplemented[5] = false; 
        
        // Mail (index 1) is offered only on Android, where the Java calls in UsePicture can run.
        if (Application.platform != RuntimePlatform.Android)
            shareAPIsImplemented[1] = false;
        
        // The flags do not change after Start, so if none is set the share button stays hidden for
        // the whole session.
        bool oneShareMethodImplemented = false;//所有方法都没实现
        foreach (bool b in shareAPIsImplemented)
        {
            if (b == true) //只要有一个实现了，就可以分享true
            {
                oneShareMethodImplemented = true;
            }
        }

        if (!oneShareMethodImplemented)
        {
            ShareButton.SetActive(false);
        }

        // The product name is written onto the background that appears behind captures.
        snapshotBackground.transform.FindChild("SnapshotBackground/BottomText").GetComponent<Text>().text = Application.productName;
    }

    /// <summary>
    /// PreInitiating - clean screen, cancel zoom, deactivate all panels, deactivate color picker, hide floating tooltip, reset all variables using during drawing
    /// </summary>
    public void Initiate(bool start = false)
    {        
        CleanScreen();//清除画布
        CancelScale();//重置缩放
        
        lineRenderingCamera.gameObject.SetActive(true);
        //设置绘图颜色
        drawColor = currentColorImage.color;
        //关闭取色
        pickColor = false;
        //取色窗口的状态
        pickColorCanvasGroup.alpha = 0f;
        pickColorCanvasGroup.interactable = false;
        pickColorCanvasGroup.blocksRaycasts = false;
        //默认线宽 0.5
        lineWidth = 0.5f;
        toolWidthSlider.value = 0.5f;
        transperencySlider.value = 1f;//透明度alpha 0全透明 1不透明
        currentColorImage.color = new Color(currentColorImage.color.r, currentColorImage.color.g, currentColorImage.color.b, transperencySlider.value);
        //背景透明度设置为1
        backgroundTransperencySlider.value = 1f;
        backgroundImageCG.alpha = backgroundTransperencySlider.value; 
        // pickColor is cleared above, so ChangeMode is not stopped by its palette guard. It
        // switches back to draw mode and shows its tooltip.
        if (shouldDraw == false)
        {
            ChangeMode();
        }
        else
        {
             //picture interface滚动系统关闭
            showPictureArea.GetComponent<ScrollRect>().enabled = false;
            drawArea.SetActive(true);
            changeModeImage.sprite = drawMode;
            foreach (GameObject go in showInPaintMode)
            {
                go.SetActive(true);

            }
        }
        // Start passes true and leaves blockImage as it is; every other call hides it.
        if (start == false)
        {
            blockImage.SetActive(false);//全局屏幕blockImage
        }
    }
       
    //calculating view space of camera for only draw area - origin - canvas
    Rect CalculateCameraview(RectTransform origin)
    {
        float x, y, width, height;

        // Each value is a screen coordinate divided by the screen size, because 1/(W/sx) equals
        // sx/W. For example, a lower-left corner at 108 px on a 1080 px wide screen gives 0.1. A
        // corner at exactly 0 gives W/0, which is infinity, and 1 divided by infinity is 0.
        x = 1f / (Screen.width / (Camera.main.WorldToScreenPoint(origin.TransformPoint(origin.rect.position)).x));
        y = 1f / (Screen.height / (Camera.main.WorldToScreenPoint(origin.TransformPoint(origin.rect.position)).y));

        width = 1f / (Screen.width / (Camera.main.WorldToScreenPoint(origin.TransformPoint(new Vector2(origin.rect.xMax, origin.rect.yMax))).x));
        height = 1f / (Screen.height / (Camera.main.WorldToScreenPoint(origin.TransformPoint(new Vector2(origin.rect.xMax, origin.rect.yMax))).y));
        
        // The upper-right values are converted into a size. For example, an upper-right corner at
        // 972 px on a 1080 px screen gives 0.9, so the width is 0.9 - 0.1 = 0.8.
        return new Rect(x, y, width - x, height - y);//归一化视口矩形
    }

    //restricts camera only in bounds of draw area
    void SetScissorRect(Camera cam, Rect r)
    {
        // The rectangle is clamped to the 0..1 viewport. For example, x -0.1 with width 1.2
        // becomes x 0 with width 1.1, and the Min below cuts the width to 1.
        if (r.x < 0)
        {
            r.width += r.x;
            r.x = 0;
        }

        if (r.y < 0)
        {
            r.height += r.y;
            r.y = 0;
        }

        r.width = Mathf.Min(1 - r.x, r.width);
        r.height = Mathf.Min(1 - r.y, r.height);

        // The rect is reset and the projection rebuilt first, so m1 is the projection of the
        // full-screen view.
        cam.rect = new Rect(0, 0, 1, 1);//cam: lineRenderingCamera
        cam.ResetProjectionMatrix();
        Matrix4x4 m1 = cam.projectionMatrix;

        cam.rect = r;
      
        Matrix4x4 aspectMatrix = UnityEngine.Matrix4x4.TRS(new Vector3(r.x, r.y, 0),
                                  Quaternion.identity, new Vector3(r.width, r.height, 1));//平移，旋转，缩放

        // m2 and m3 map the part of full-screen clip space that lies inside r onto the whole
        // viewport. Lines therefore keep the size and place they would have at full screen and are
        // only cut at r's edges, not squeezed. For example, with r.x 0.25 and width 0.5, a
        // full-view x of -0.5 becomes 0 after m2 and -1 after m3, which is the viewport's left
        // edge.
        Matrix4x4 m2 = UnityEngine.Matrix4x4.TRS(new Vector3(1 / r.width - 1, 1 / r.height - 1, 0), Quaternion.identity, new Vector3(1 / r.width, 1 / r.height, 1));

        Matrix4x4 m3 = UnityEngine.Matrix4x4.TRS(new Vector3(-r.x * 2 / r.width, -r.y * 2 / r.height, 0), Quaternion.identity, Vector3.one);
        // The product is applied right to left: m1 first, then m2, then m3.
        cam.projectionMatrix = m3 * m2 * m1;//合并
    }

    // Update is called once per frame
    void Update()
    {
        //点击滑块以外时隐藏滑块
        if (Input.GetMouseButtonDown(0))
        {
            // A press that is not over a slider closes both sliders and the share panel through
            // ShowSlider(-1).
            if (uiEvents.pointerOverSliders)
            {

            }
            else
            {
                ShowSlider(-1);
            }
        }

        // Scaling, tool width and colour run every frame in every mode, so slider changes take
        // effect at once.
        Scale();
        SetToolWidth();//工具宽度
        ColorOperations();//颜色
        
        // Colour picking returns early. While the palette is open, drawing, zooming and
        // DrawFinished are all skipped.
        if (pickColor == true)
        {
            PickColor();
            return;
        }
        else if (shouldDraw == true)
        {
            Draw();
        }
        else
        {
            Zoom();
        }
        
        // The current line stays open across frames while clickDownOnDrawArea is true.
        if (clickDownOnDrawArea == false)
        {
            DrawFinished();
        }
    }

    void ColorOperations()
    {
        backgroundImageCG.alpha = backgroundTransperencySlider.value;
        // The transparency slider writes its alpha into the selected swatch itself, so each swatch
        // keeps the alpha it was last used with. drawColor then copies that swatch.
        currentColorImage.color = new Color(currentColorImage.color.r, currentColorImage.color.g, currentColorImage.color.b, transperencySlider.value);
        drawColor = currentColorImage.color;
    }

    //截图-png
    public void SavePicture(int choise)
    {
        // The work runs as a coroutine because the capture must wait until the end of the frame.
        StartCoroutine(UsePicture(choise));
    }

    //截图后保存或分享
    IEnumerator UsePicture(int operation)
    {
        // The scissor is widened to the whole canvas for the capture. It is set back to
        // showPictureArea after the switch.
        LineRenderingRect = CalculateCameraview(mainCanvas.GetComponent<RectTransform>());
        SetScissorRect(lineRenderingCamera, LineRenderingRect);
        // The zoom is saved and set to 1 for the capture, then restored as the last step.
        float tempScale = scale;
        scale = 1f;
        snapshotBackground.SetActive(true);
        snapshotBackground.transform.position = new Vector3(0, 0, 1);
        //等待一帧
        yield return new WaitForEndOfFrame();
        // The capture size is fixed at 800x1280 whatever the screen size. ReadPixels copies from
        // RenderTexture.active, which is set just below.
        Texture2D snapShot = new Texture2D(800, 1280, TextureFormat.RGB24, false);//准备截图（800*1280
        RenderTexture snapShotRT = new RenderTexture(800, 1280, 24, RenderTextureFormat.ARGB32);
        RenderTexture.active = snapShotRT;
        lineRenderingCamera.targetTexture = snapShotRT;
        lineRenderingCamera.Render();
        snapShot.ReadPixels(new Rect(0f, 0f, 800f, 1280f), 0, 0);
        snapShot.Apply();
        // Clearing the active texture and the camera target makes the camera render to the screen
        // again. The render texture is destroyed here, while the snapshot lives until the switch
        // is done.
        RenderTexture.active = null;
        lineRenderingCamera.targetTexture = null;
        Destroy(snapShotRT);
        snapshotBackground.transform.position = new Vector3(0, 50f, 0f);
        snapshotBackground.SetActive(false);
        //快照计数器
        int pictureCount = PlayerPrefs.GetInt("SNAPSHOT_COUNT", 0);
        pictureCount = pictureCount + 1;
        PlayerPrefs.SetInt("SNAPSHOT_COUNT", pictureCount);

        // Only operations 0 and 1 are handled. Any other value still captures, counts and restores
        // the view.
        switch (operation)
        {
            case 0://保存到相册
                if (Application.platform == RuntimePlatform.Android)
                {
                    byte[] snapShotData = snapShot.EncodeToJPG(100);//质量High
                    string base64SnapShotData = System.Convert.ToBase64String(snapShotData);
                    int maxSize = 1024;//分辨率
                    int mode = 0;
                    int format = 0;
                    AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");//unity的类
                    AndroidJavaObject ajoActivity = unity.GetStatic<AndroidJavaObject>("currentActivity");
                    AndroidJavaObject bridge = new AndroidJavaObject("com.androidnative.AN_Bridge");//android本地
                    //安卓类	                
                    ajoActivity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
                    {
                        bridge.CallStatic("InitCameraAPI", "UH2D", maxSize.ToString(), mode.ToString(), format);
                    }));
                  //安卓类	
                    ajoActivity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
                    {
                        // The file name joins the day, the month and the counter with no separator
                        // between them.
                        bridge.CallStatic("SaveToGalalry", base64SnapShotData, "Picture" + DateTime.Now.Day.ToString() + DateTime.Now.Month.ToString() + pictureCount);//存到手机上			
                    }));
                }

                //editor
                if(Application.isEditor)
                {
                    byte[] snapShotData = snapShot.EncodeToJPG(100);
                    // dataPath has no trailing separator, so one is added to write inside it.
                    File.WriteAllBytes(Application.dataPath + "/Picture" + DateTime.Now.Day.ToString() + DateTime.Now.Month.ToString() + pictureCount + ".jpg", snapShotData);
                }

                // This tip appears on every platform, including ones where neither branch above
                // saved anything.
                tooltip.ShowTip(SmartLocalization.LanguageManager.Instance.GetTextValue("UH2D.SnapshotTaken"), 2);
                break;
            case 1://通过邮件分享
                if (Application.platform == RuntimePlatform.Android)
                {
                    //截图分享功能
                    byte[] snapShotData = snapShot.EncodeToJPG(100);//质量High
                    string caption = "Send Mail";
                    string message = SmartLocalization.LanguageManager.Instance.GetTextValue("UH2D.EmailMessage");
                    string subject = SmartLocalization.LanguageManager.Instance.GetTextValue("UH2D.EmailTopic");
                    string email = "email@mail.example";
                    string media = System.Convert.ToBase64String(snapShotData);
                    bool saveImageToGallery = false;
                    AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");//unity的类
                    AndroidJavaObject ajoActivity = unity.GetStatic<AndroidJavaObject>("currentActivity");
                    AndroidJavaObject bridge = new AndroidJavaObject("com.androidnative.features.social.common.SocialGate");//android本地
                    //安卓类	                
                    ajoActivity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
                    {
                        bridge.CallStatic("SendMailWithImage", caption, message, subject, email, media, saveImageToGallery);
                    }));
                    

                    // The mail tip appears only on Android, inside this branch.
                    tooltip.ShowTip(SmartLocalization.LanguageManager.Instance.GetTextValue("UH2D.SendingEmail"), 2);
                }

                break;
        }
        // The capture is freed once it is saved or shared.
        Destroy(snapShot);

        // The scissor is returned to the picture area for normal drawing.
        LineRenderingRect = CalculateCameraview(showPictureArea);
        SetScissorRect(lineRenderingCamera, LineRenderingRect);

        scale = tempScale;
    }

    //copy screen 截图
    Texture2D TakeSnapshot()
    {
        //取出content 左下角和右上角的屏幕坐标
        Vector2 content_lowerleftcorner = Camera.main.WorldToScreenPoint(drawContents.TransformPoint(drawContents.rect.position));//左下角
        Vector2 content_rightupcorner = Camera.main.WorldToScreenPoint(drawContents.TransformPoint(drawContents.rect.max));//右上角

        Vector2 leftdownCorner = new Vector2(Mathf.Min(content_lowerleftcorner.x, content_rightupcorner.x), Mathf.Min(content_lowerleftcorner.y, content_rightupcorner.y));//min（x1，x2）//min（y1，y2）
        Vector2 rightupCorner = new Vector2(Mathf.Max(content_lowerleftcorner.x, content_rightupcorner.x), Mathf.Max(content_lowerleftcorner.y, content_rightupcorner.y));//max（x1，x2）//max（y1，y2）
        Rect rectScreen = new Rect(leftdownCorner.x, leftdownCorner.y, rightupCorner.x - leftdownCorner.x, rightupCorner.y - leftdownCorner.y);
        Rect VariableCameraView = new Rect(rectScreen.xMin, rectScreen.yMin, rectScreen.width, rectScreen.height);
        snapshotBackground.transform.position = new Vector3(0, 0, 1);
        // The line camera is rendered into a screen-sized ARGB texture, and that texture is
        // returned to the caller.
        Texture2D snap = new Texture2D(Screen.width, Screen.height, TextureFormat.ARGB32, false);
        RenderTexture rt = new RenderTexture(Screen.width, Screen.height, 24, RenderTextureFormat.ARGB32);
        RenderTexture.active = rt;
        lineRenderingCamera.targetTexture = rt;
        lineRenderingCamera.Render();
        snap.ReadPixels(new Rect(0f, 0f, Screen.width, Screen.height), 0, 0);
        snap.Apply();
        RenderTexture.active = null;
        lineRenderingCamera.targetTexture = null;

      
        // The background is in view only while the render runs, then it is moved back to y 50.
        snapshotBackground.transform.position = new Vector3(0, 50, 0);

        return snap;

    }

    /// <summary>
    /// zooming for mobile with two fingers
    /// </summary>
    void Zoom()
    {
        Touch[] touches = Input.touches;

        // At least two touches are needed; with fewer, or with a mouse, nothing changes.
        if (touches.Length >= 2)
        {
            //防止缩放时画面滚动
            showPictureArea.GetComponent<ScrollRect>().enabled = false;
            //current distance and previous distance
            currentDistance = Vector2.Distance(touches[0].position, touches[1].position);             
            // For example, fingers moving from 300 to 325 pixels apart (25 > 20) add 0.1 to scale.
            // A change of only 15 leaves scale as it is.
            if (currentDistance > previousDistance && currentDistance - previousDistance > 20f)
            {
                scale += scaleFactor;
            }
            else if (currentDistance < previousDistance && previousDistance - currentDistance > 20f)
            {
                scale -= scaleFactor;
            }
            // The distance is stored every frame, so each comparison is against the previous
            // frame.
            previousDistance = currentDistance;
            showPictureArea.GetComponent<ScrollRect>().enabled = true;

        }
    }

    /// <summary>
    /// drawing for desktop and mobile but only if draw area is tapped
    /// </summary>
    void Draw()
    {
       
       // Only the frame of the press can start a line, and only when the press is inside the draw
       // area.
       if (Input.GetMouseButtonDown(0))
       {

            //画板区域的左下/右上
            RectTransform cameraview = drawArea.GetComponent<RectTransform>();
            //转为屏幕像素位置
            Vector2 min = Camera.main.WorldToScreenPoint(cameraview.TransformPoint(cameraview.rect.min));
            Vector2 max = Camera.main.WorldToScreenPoint(cameraview.TransformPoint(cameraview.rect.max));
            //像素之间作差 
            Vector2 size = max - min;
           
            //手指下点对的像素值 
            float coordX = Input.mousePosition.x - min.x;
            // coordY is measured from the top edge, so inside the area Ypart runs from 0 at the
            // top to -1 at the bottom. For example, with max.y 1500, a height of 1200 and the
            // pointer at 900, coordY is -600 and Ypart is -0.5.
            float coordY = Input.mousePosition.y - max.y;
            //当前的点真实所在的位置 
            float Xpart = 1 / (size.x / coordX);
            float Ypart = 1 / (size.y / coordY);
            //不在画板内则不画
            if ( Xpart < 0 ||  Xpart > 1 || Ypart > 0 || Ypart < -1)
                return;
            
            //每按一次左键加载line prefab
            GameObject lineGO = (GameObject)Instantiate(linePrefab, Vector3.zero, Quaternion.identity);
            lineGO.transform.SetParent(drawContents);
            lineGO.name = "Line";
            currentLine = lineGO.GetComponent<Line>();

            linesCount++;
            // Each new line sorts above every earlier one.
            currentSortingOrder++;

            currentLine.SetSortingOrder(currentSortingOrder);
            currentLine.SetMaterial(defaultMaterial);
            currentLine.SetDotSprite(defaultDotSprite);
            currentLine.createPaintLines = false;            
            currentLine.SetColor(drawColor);
            // The brush dot grows with the zoom, so a stroke made while zoomed in matches the
            // unzoomed size once the container is scaled.
            dotScaleFactor = (initialDotSize * scale); //按缩放调整笔刷大小
            currentLine.SetDotScaleFactors(new Vector2(dotScaleFactor, dotScaleFactor));
            currentLine.SetWidth(lineWidth, lineWidth);

            lineGO.transform.localPosition = lineGO.transform.position;
            lines.Add(currentLine);          

            // Starting a new line empties the redo stack and destroys the undone lines, since they
            // can no longer be restored.
            if (undoneLines.Count > 0)
            {
                foreach (Line line in undoneLines)
                {
                    Destroy(line.gameObject);
                }
                undoneLines.Clear();
            }
        }
        
        //按住拖动时往线条上添加点
       if (currentLine != null)
        {
            
            clickPosition = Camera.main.ScreenPointToRay(Input.mousePosition).GetPoint(mainCanvas.planeDistance);
            currentLine.AddPoint(clickPosition);
        }
        
    }

    /// <summary>
    /// Returns hit.point, which stays the zero vector when the ray misses drawContents' collider
    /// within planeDistance.
    /// </summary>
    Vector3 GetWorldPositionOnPlane(Vector3 screenPosition, float z)
    {
        Ray ray = Camera.main.ScreenPointToRay(screenPosition);
        float dis = mainCanvas.planeDistance;
        RaycastHit hit;//平面碰撞检测
        drawContents.GetComponent<Collider>().Raycast(ray, out hit, dis);
        return hit.point;
    }

    /// <summary>
    /// Moving the line under templatesParent puts it inside the container that Scale zooms.
    /// Clearing currentLine stops Draw from adding points until the next press.
    /// </summary>
    public void DrawFinished()//手指松开
    {
        if (currentLine != null)
        {
            currentLine.transform.SetParent(templatesParent);
            currentLine = null;
        }
    }

    /// <summary>
    /// Changing interaction mode - if zoom/drag is active disable Scroll Rect on Image, deactivate draw area, deactivate draw buttons and undoredo buttons - vice versa
    /// </summary>
    public void ChangeMode()
    {
        // Mode changes are ignored while the colour palette is open.
        if (pickColor)
        {
            return;//啥都不干
        }

        if (shouldDraw == true)
        {
            showPictureArea.GetComponent<ScrollRect>().enabled = true;
            drawArea.SetActive(false);
            shouldDraw = false;
            changeModeImage.sprite = zoomDragMode;
            foreach (GameObject go in showInPaintMode)
            {
                go.SetActive(false);
            }
            tooltip.ShowTip(SmartLocalization.LanguageManager.Instance.GetTextValue("UH2D.ZoomDragMode"), 2);
        }
        else
        {
            showPictureArea.GetComponent<ScrollRect>().enabled = false;
            drawArea.SetActive(true);
            shouldDraw = true;
            changeModeImage.sprite = drawMode;
            foreach (GameObject go in showInPaintMode)
            {
                go.SetActive(true);
            }
             tooltip.ShowTip(SmartLocalization.LanguageManager.Instance.GetTextValue("UH2D.YouCanNowDraw"), 2);
        }      
     }

    //clamps scale and applies it to the templates parent and every line
    void Scale()
    {
        // The zoom is clamped to 1..5. The result is applied to the container scale and to every
        // line's width each frame.
        if (scale < 1) //current value
        {
            scale = 1f;
        }

        if (scale > 5f) //current value
        {
            scale = 5f;
        }

        templatesParent.localScale = new Vector3(scale, scale, 1);
        foreach (Line line in lines)
        {
            line.ScaleWidth(scale, scale);
        }       
    }

    //set zoom back to 1
    public void CancelScale()
    {
        scale = 1f;
        // The container is also moved back to the origin, which removes any drag offset. The next
        // Update's Scale applies the new scale.
        templatesParent.localPosition = new Vector3(0, 0, 0);
    }

    //active tool width slider and set his value to lineWidth
    void SetToolWidth()
    {
        // A hidden slider leaves lineWidth as it is. Initiate sets both to 0.5.
        if (toolWidthSlider.gameObject.activeInHierarchy)
        {
            lineWidth = toolWidthSlider.value;
        }
    }

    /// <summary>
    /// Showing and hiding sliders
    /// </summary>
    /// enum SliderType { toolWidth, backgroundTransperency};
    public void ShowSlider(int value)
    {
        // Case 0 or 1 toggles its slider and shows a tip when opening it. Case -1 hides both
        // sliders and the share panel. Other values do nothing.
        switch (value)
        {
            case 0://工具宽度
                if (toolWidthSlider.gameObject.activeInHierarchy == true)
                {
                    toolWidthSlider.gameObject.SetActive(false);
                }
                else
                {
                    toolWidthSlider.gameObject.SetActive(true);
                    tooltip.ShowTip(SmartLocalization.LanguageManager.Instance.GetTextValue("UH2D.ToolWidth"), 2);
                }

                break;
            case 1: //背景透明度
                if (backgroundTransperencySlider.gameObject.activeInHierarchy == true)
                {
                    backgroundTransperencySlider.gameObject.SetActive(false);
                }
                else
                {
                    backgroundTransperencySlider.gameObject.SetActive(true);
                    tooltip.ShowTip(SmartLocalization.LanguageManager.Instance.GetTextValue("UH2D.BackgroundTransperency"), 2);
                }
                break;

            case -1://exit everything
                toolWidthSlider.gameObject.SetActive(false);
                backgroundTransperencySlider.gameObject.SetActive(false);
                
                if (shareButtonsParent.gameObject.activeInHierarchy)
                {
                    shareButtonsParent.gameObject.SetActive(false);
                }
                break;
        }
   }

    //active or deactive color picker window
    public void PickColorWindowControl()
    {
        
        // Lines are hidden while the palette is open. Undone lines are already inactive and stay
        // that way when it closes.
        if (pickColor == false)
        {
            //打开调色板时隐藏线条
            foreach (Line lineGO in lines)
            {
                lineGO.gameObject.SetActive(false);
            }

            pickColor = true;
            pickColorCanvasGroup.interactable = true;
            pickColorCanvasGroup.alpha = 1f;
            pickColorCanvasGroup.blocksRaycasts = true;
        }
        else//关掉调色板
        {
            foreach (Line lineGO in lines)
            {
                lineGO.gameObject.SetActive(true);
            }

            pickColor = false;
            pickColorCanvasGroup.interactable = false;
            pickColorCanvasGroup.alpha = 0f;
            pickColorCanvasGroup.blocksRaycasts = false;
        }

    }

    //Picking the color  
	void PickColor()
    {
        
        // The check is for a held button, not just a press, so dragging keeps picking colours.
        if (Input.GetMouseButton(0))
        {
            //Calculates position for picking the color
            colorPaletteMin = Camera.main.WorldToScreenPoint(colorPalette.TransformPoint(colorPalette.rect.min));//左下角
            colorPaletteMax = Camera.main.WorldToScreenPoint(colorPalette.TransformPoint(colorPalette.rect.max));//右上角
            colorPaletteSize = colorPaletteMax - colorPaletteMin;

            coordX = Input.mousePosition.x - colorPaletteMin.x;
            coordY = Input.mousePosition.y - colorPaletteMin.y;

            //单元化处理
            Xpart = 1 / (colorPaletteSize.x / coordX);
            Ypart = 1 / (colorPaletteSize.y / coordY);

            //不在颜色板内则返回
            if (Xpart < 0 || Xpart > 1 || Ypart < 0 || Ypart > 1)
                return;
            
            //贴图上的像素位置
            posX = (int)(colorPalletSprite.texture.width * Xpart);
            posY = (int)(colorPalletSprite.texture.height * Ypart);
            
            //点在贴图内部，且该像素不透明
            if (posX > 0 && posY > 0 && posX < colorPalletSprite.texture.width && posY < colorPalletSprite.texture.height)
            {
                // Fully transparent pixels are ignored, so touches on the palette's transparent
                // areas keep the previous colour.
                if (colorPalletSprite.texture.GetPixel(posX, posY).a != 0)
                {
                    // The colour goes into the selected swatch. On the next frame, ColorOperations
                    // replaces its alpha with the slider value, and drawColor follows.
                    currentColorImage.color = colorPalletSprite.texture.GetPixel(posX, posY);
                }
            }                         
        }       
    }

    //choosing any of 20 templates stretches color containers与之对应
    public void PickColorPreset(int value)
    {
        // value indexes colorPresets. The slider takes the swatch's own alpha, so the next
        // ColorOperations keeps that alpha instead of applying the old slider value.
        currentColorImage = colorPresets[value];
        transperencySlider.value = currentColorImage.color.a;
    }

    //显示/不显示分享
    public void ShareButtonOnClick()
    {
        if (shareButtonsParent.gameObject.activeInHierarchy == false)
        {
            shareButtonsParent.gameObject.SetActive(true);

            // Buttons for platforms without support are hidden each time the panel opens. They are
            // never shown again, since the flags are fixed after Start.
            for (int i = 0; i < shareButtons.Length; i++)
            {
                if (shareAPIsImplemented[i] == false)
                {
                    shareButtons[i].gameObject.SetActive(false);
                }
            }
        }
        else
        {
            shareButtonsParent.gameObject.SetActive(false);
        }
    }
    /// <summary>
    /// undoing and redoing lines operation supports only backward undo or redo changes only after achieving any one of them
    /// </summary>
    public void Undo()
    {

        // The newest line moves to the redo stack and is deactivated rather than destroyed, so
        // Redo can bring it back.
        if (lines.Count > 0)
        {
            //every line we are storing in the list
            Line undoLine = lines[lines.Count - 1];
            //move lastline to anothe list as undone colors
            undoneLines.Add(undoLine);//从Line的列表 转移到undoneline列表
            lines.Remove(undoLine);
            undoLine.gameObject.SetActive(false);
        }       
        
    }

    public void Redo()
    {

        if (undoneLines.Count > 0)
        {
            // The most recently undone line returns first. Undoing lines [A, B] twice gives undone
            // [B, A], and Redo restores A, then B.
            Line redoLine = undoneLines[undoneLines.Count - 1];
            lines.Add(redoLine);
            undoneLines.Remove(redoLine);
            redoLine.gameObject.SetActive(true);
        }
    }
    /// <summary>
    /// Cleaning screen - destroy every line during the drawing
    /// </summary>
    public void CleanScreen()
    {
        // When both lists are empty there is nothing to destroy, and the counters are left as they
        // are.
        if (lines.Count == 0 && undoneLines.Count==0)
        {
            return;            
        }
        //清除所有线条和撤销的线条
        foreach (Line lineGO in lines)
        {
            Destroy(lineGO.gameObject);
        }
        lines.Clear();

        foreach (Line lineGO in undoneLines)
        {
            Destroy(lineGO.gameObject);
        }
        undoneLines.Clear();

        // Both counters restart, so the next line is drawn at sorting order 1.
        linesCount = 0;
        currentSortingOrder = 0;
    }

    /// <summary>
    /// The member order matches the indices of shareAPIsImplemented and shareButtons.
    /// </summary>
    enum API { saveToDisc, mail, faceBook, VK, twitter, instagram }; //Steady API choice method
    /// <summary>
    /// The member order matches cases 0 and 1 of ShowSlider.
    /// </summary>
    enum SliderType { toolWidth, backgroundTransperency };

}
