/*
 * Lists the lesson categories and opens the chosen one in the lesson list. FillCategoryList builds
 * one prefab item per category from gStorage, fills its li_cat_props and totals the new-lesson
 * counts for a badge. Start subscribes UpdateCategories to gStorage.OnInvalidate, so the items are
 * destroyed and rebuilt whenever storage changes. A click hides this form and passes the item's
 * props to frmMain.StartShow. Update maps Escape to a quit confirmation on stage 0 and to the
 * toolbar's OnClick on other stages, and OnMsgBox acts on each dialog's answer by its id.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;
using PoqXert.MessageBox;
using SmartLocalization;

/// <summary>
/// Form for Categories
/// </summary>
public class frmCategory : MonoBehaviour, IFormManage
{
	public GameObject Container;
	public GameObject actMain;
	public gProgress ProgBar;
	public gTooltip ToolTip;
    public GameObject BG;

	private List<GameObject> mList;
	private IEnumerator disabler;
	private float disableLiContainerDelay;

	private float timeInCategory;

	public GameObject btn_li_new;

	public void OnFormShow()
	{
		Globals.CurrentStage = 0;
		// Stops the background-hiding coroutine if one was stored, so the background shown next
		// stays on.
		if( disabler != null ) {
			StopCoroutine( disabler);
		}
        BG.SetActive(true);
    }

	public void OnFormHide()
	{
		if (ToolTip.IsVisible) {
			ToolTip.HideTip ();
		}

        BG.SetActive(false);
    }

	/// <summary>
	/// Id 0 is the quit dialog and id 1 is the rate dialog. Any answer other than YES only closes
	/// the box.
	/// </summary>
	public void OnMsgBox( int id, DialogResult btn)
	{
		MsgBox.Close();
		switch (id) {
		case 0: // quit
			if (btn == DialogResult.YES) {
				// Quit the application
				gStorage.SaveStorage(false);
				Application.Quit();
			}
			break;
		case 1: // Rate App
			if (btn == DialogResult.YES) {
				mTools.RateApp();
				PlayerPrefs.SetInt("isAppRated", 1);
			}
			break;
		}
	}

	void Update()
	{
		// GetKeyDown fires once a press, so a held Escape goes back one screen and asks to quit
		// once; the 0.5 s delay after returning to this screen ignores a quick second press.
		if (Input.GetKeyDown(KeyCode.Escape) && Globals.CurrentStage == 0 && timeInCategory > 0.5f) 
		{
			OnQuit ( true);
		}
		
		if (Input.GetKeyDown(KeyCode.Escape) && Globals.CurrentStage != 0)
		{
			GameObject.Find("ToolBarTop").GetComponent<ManagerForms>().OnClick();
		}

		if (Globals.CurrentStage == 0) {
			timeInCategory += Time.deltaTime;
		} else {
			timeInCategory = 0.0f;
		}
	}

	void Awake()
	{
		// Replaces any value set in the inspector with the object found by name.
		btn_li_new = GameObject.Find("li_cat_new");
        Globals.IsAppRated = false;
    }

	public void OnQuit( bool bConfirmation)
	{
		if (bConfirmation) {
			MsgBox.Show(0, LanguageManager.Instance.GetTextValue("UH2D.LeavingApp"), LanguageManager.Instance.GetTextValue("UH2D.Quit"), MsgBoxButtons.YES_NO, MsgBoxStyle.Question, OnMsgBox);
		}
	}

	void Start()
	{
		Globals.CurrentStage = 0;

		gStorage.OnInvalidate += UpdateCategories;
	}

	void UpdateCategories()
	{
		// mList is created by FillCategoryList, so that method must have run before the first
		// invalidation.
		foreach( GameObject go in mList) {
			Destroy(go);
		}

		FillCategoryList();
	}

	public void FillCategoryList()
	{
		int newCount = 0;

		// A new list is created on each call, and UpdateCategories destroys the old items
		// beforehand.
		mList = new List<GameObject>();

		foreach(H2DCategory cat in gStorage.GetCategories() )
		{
			GameObject li_cat = (GameObject) Instantiate(Resources.Load("Prefabs/li_cat"));
			li_cat.name = Globals.LI_CAT_OBJECT_NAME;
			// After reparenting, each item is reset to unit scale and zero offset under Container.
			li_cat.transform.SetParent(Container.transform, true);
			li_cat.transform.localScale = Vector3.one;
			li_cat.GetComponent<RectTransform>().anchoredPosition3D = Vector3.zero;
			li_cat.GetComponent<Button>().onClick.AddListener( () => { OnClick(li_cat); });

			li_cat_props props = li_cat.GetComponent<li_cat_props>();

			props.id = cat.ID;
			props.caption = cat.Name;
			props.order = cat.OrderID;
			props.new_count = cat.NewCount;
			newCount += props.new_count;

			li_cat.transform.Find("txt").GetComponent<Text>().text = props.caption.ToUpper();

			string sIconURI = mTools.GetIconCategoryPath(props.id);
			
			li_cat.transform.FindChild("img").GetComponent<IconDownloader>().urlIcon = sIconURI;

			li_cat.SetActive(true);

			mList.Add(li_cat);
		}

		// The new-lesson badge follows the total; a total of zero hides it.
		btn_li_new.GetComponent<li_cat_props>().new_count = newCount;
	}
	
	public void OnClick(GameObject go)
	{
		GameObject.Find("ToolBarTop").GetComponent<ManagerForms>().HideForm(this.GetComponent<Form>());
        BG.SetActive(false);

		actMain.GetComponent<frmMain>().StartShow(go.GetComponent<li_cat_props>());
	}

	private IEnumerator DisableContainerCategory()
	{
		// The coroutine waits four times the length of the animator's current state. For example,
		// a 0.5 s state gives a delay of 1.0 and a 2.0 s wait.
		disableLiContainerDelay = GameObject.Find("frmCategory").GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).length * 2.0f;
		yield return new WaitForSeconds(disableLiContainerDelay * 2.0f);
        BG.SetActive(false);
	}
}
