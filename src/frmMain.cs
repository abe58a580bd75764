/*
 * Fills the lessons list form from gStorage and opens lessons. Start creates the storage, fills
 * the category list and runs the updater. StartShow clears the rows, shows this form through
 * ManagerForms and starts the FillList coroutine, which adds one li_v row per app and one li_h
 * item per lesson into the row's ScrollRectEx content. mItems keeps every li_h_props so that
 * OnFormShow can invalidate them, and OnClick hides this form and hands the chosen lesson to
 * frmCanvas.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using PoqXert.MessageBox;
using SmartLocalization;

/// <summary>
/// Form with the lessons list: one row (li_v) per app, each with its lessons (li_h).
/// </summary>
public class frmMain : MonoBehaviour, IFormManage
{
    public GameObject Container;
    public frmCategory actCategory;
    public frmCanvas actCanvas;
    public gUpdater Updater;

    public bool updatingFinished;

    private List<GameObject> mRows = new List<GameObject>();
    private List<li_h_props> mItems = new List<li_h_props>();

    void Start()
    {
        gStorage.instance.CreateStorage();
        actCategory.FillCategoryList();
        Updater.Run();
    }

    public void OnFormShow()
    {
        // Read before CurrentStage is overwritten, so that only a return from the lesson form,
        // stage 2, can offer the rate box.
        bool fromLesson = Globals.CurrentStage == 2;
        Globals.CurrentStage = 1;

        // Flags may have changed in the lesson (favourite, downloaded, new).
        foreach (li_h_props item in mItems)
            item.Invalidate();

        // The rate box is offered once, when the user comes back from a lesson and has not rated.
        if (fromLesson && !Globals.IsAppRated && PlayerPrefs.GetInt("isAppRated", 0) == 0)
        {
            Globals.IsAppRated = true;
            MsgBox.Show(1, LanguageManager.Instance.GetTextValue("UH2D.RateAppMessage"), LanguageManager.Instance.GetTextValue("UH2D.RateApp"), MsgBoxButtons.YES_NO, MsgBoxStyle.Question, actCategory.OnMsgBox);
        }
    }

    public void OnFormHide()
    {
    }

    public void StartShow(li_cat_props category)
    {
        // FillList is started by name, so this stops a run left from a previous category. That run
        // would otherwise keep adding rows after the lists are cleared.
        StopCoroutine("FillList");
        foreach (GameObject go in mRows)
            Destroy(go);
        mRows.Clear();
        mItems.Clear();

        // ShowForm sets IsOpen and calls OnFormShow, which sets CurrentStage to 1.
        GameObject.Find("ToolBarTop").GetComponent<ManagerForms>().ShowForm(GetComponent<Form>());

        // The new-lessons item lists apps with new lessons, the others the apps of their category.
        H2DApp[] apps;
        if (category.flag == li_h_props.FLAG_NEW)
            apps = gStorage.GetLessonsByFlag(li_h_props.FLAG_NEW);
        else
            apps = gStorage.GetAppsByCategory(category.id);

        if (apps != null)
            StartCoroutine("FillList", apps);
    }

    IEnumerator FillList(H2DApp[] apps)
    {
        foreach (H2DApp app in apps)
        {
            GameObject li_v = (GameObject)Instantiate(Resources.Load("Prefabs/li_v"));
            li_v.transform.SetParent(Container.transform, false);
            li_v.transform.Find("txt").GetComponent<Text>().text = app.Name;
            mRows.Add(li_v);

            li_v_props props = li_v.GetComponent<li_v_props>();
            props.appid = app.ID;
            props.caption = app.Name;
            props.order = app.OrderID;
            props.categoryid = app.CategoryID;

            // When LessonsList is set, as for the new-lessons item, it is used and never fetched.
            // Otherwise the stored lessons are used, and a fetch happens when there are none or
            // Version is 0.
            H2DLesson[] lessons = app.LessonsList ?? gStorage.GetLessonsByAppId(app.ID);
            if (app.LessonsList == null && (lessons == null || app.Version == 0))
            {
                // The app's lessons are not cached yet, or it changed on the server: fetch its lessons list first.
                yield return StartCoroutine(props.UpdateXML());
                lessons = gStorage.GetLessonsByAppId(app.ID);
            }

            // An app that still has no lessons keeps its row, with a caption and no items.
            if (lessons == null)
                continue;

            props.lessons = lessons.Length;
            props.isObjectValid = true;

            RectTransform strip = li_v.GetComponentInChildren<ScrollRectEx>().content;
            foreach (H2DLesson lesson in lessons)
                AddLesson(strip, lesson);
        }
    }

    void AddLesson(RectTransform strip, H2DLesson lesson)
    {
        GameObject li_h = (GameObject)Instantiate(Resources.Load("Prefabs/li_h"));
        li_h.transform.SetParent(strip, false);

        li_h_props props = li_h.GetComponent<li_h_props>();
        props.lessonid = lesson.ID;
        props.appid = lesson.AppID;
        props.caption = lesson.Name;
        props.order = lesson.OrderID;
        props.lockid = lesson.Lock;
        props.flags = lesson.Flags;
        // The diamond shows only for a positive Price; Price 0 keeps it hidden.
        props.iconDiamond.SetActive(lesson.Price > 0);
        props.isObjectValid = true;

        li_h.transform.Find("txt").GetComponent<Text>().text = props.caption;
        // Setting urlIcon starts the icon download at once, from the content host's base address
        // joined to the lesson's IconPath.
        li_h.transform.Find("img").GetComponent<IconDownloader>().urlIcon = "http://content.example/draw" + lesson.IconPath;
        mItems.Add(props);
    }

    public void OnClick(li_h_props item)
    {
        GameObject.Find("ToolBarTop").GetComponent<ManagerForms>().HideForm(GetComponent<Form>());
        // The list is hidden before frmCanvas.StartShow runs.
        actCanvas.StartShow(item.appid, item.lessonid, item.caption);
    }
}
