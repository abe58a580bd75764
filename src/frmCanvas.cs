/*
 * Shows a lesson as a series of step images, and downloads the lesson's zip of step pictures when
 * no local copy exists. StartShow stores the lesson ids, opens the form and syncs the favorite
 * toggle. It then calls LoadStepsSprites, which either starts the DownloadZipLesson coroutine or
 * marks the lesson as downloaded and lists its step files in numeric order. The coroutine extracts
 * the zip and then calls LoadStepsSprites again. ShowStep alternates the current step between two
 * animated image slots, and the next and previous handlers move curStep between 0 and maxStep.
 * Lesson state is kept as bit flags that are read and written through gStorage.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine.UI;
using Ionic.Zip;
using SmartLocalization;

/// <summary>
/// Form showing the steps of a lesson
/// </summary>
public class frmCanvas : MonoBehaviour, IFormManage
{
	/// <summary>
	/// Bit masks within one per-lesson integer from gStorage. They are tested with &amp;, set with
	/// | and cleared with &amp; ~.
	/// </summary>
	private const int LF_FAVORITE = 2;
	private const int LF_DOWNLOADED = 4;
	private const int LF_NEW = 8;

	public ProgressBar.ProgressRadialBehaviour progress;
	public frmMain actListView;
	public gTooltip ToolTip;

    private List<string> mStepsList = new List<string>();

	private GameObject btn_next;
	private GameObject btn_prev;
	private GameObject btn_fav;
	private GameObject btn_undo;
	private GameObject btn_redo;
	private GameObject txt_steps;
	private GameObject txt_title;
	private Image imgStep1;
	private Image imgStep2;

	private int curStep;
	private int maxStep;
	private int appID;
	private int lessonID;

	/// <summary>
	/// Set just before code changes the favorite toggle, so that ToollBar_OnFav ignores that change
	/// and then clears the flag.
	/// </summary>
	private bool toggleChangeFromCode = false;

	public void OnFormShow()
	{
		Globals.CurrentStage = 2;
		btn_prev.SetActive (true);
		btn_next.SetActive (true);
	}

	public void OnFormHide()
	{
		// Closing both slot animators hides the step images. The download is stopped by name,
		// which matches because LoadStepsSprites starts it with the same string.
		imgStep1.gameObject.GetComponent<Animator> ().SetBool ("IsOpen", false);
		imgStep2.gameObject.GetComponent<Animator> ().SetBool ("IsOpen", false);
		StopCoroutine ("DownloadZipLesson");

		if (ToolTip.IsVisible) {
			ToolTip.HideTip ();
		}
	}

	void Awake ()
	{
		btn_next  = GameObject.Find("pnlBottom/tl_next");
		btn_prev  = GameObject.Find("pnlBottom/tl_back");
		btn_fav   = GameObject.Find("pnlBottom/tl_fav");

		btn_undo  = GameObject.Find("pnlBottom/Undo");
		btn_redo  = GameObject.Find("pnlBottom/Redo");

		imgStep1 = GameObject.Find("imgStep1").GetComponent<Image>();
		imgStep2 = GameObject.Find("imgStep2").GetComponent<Image>();

		txt_steps = GameObject.Find("pnlCaption/txtSteps");
		txt_title = GameObject.Find("pnlCaption/txtTitle");

		btn_next.GetComponent<Button>().onClick.AddListener(() => { ToollBar_OnNext(); });
		btn_prev.GetComponent<Button>().onClick.AddListener(() => { ToollBar_OnPrev(); });
		btn_fav.GetComponent<Toggle>().onValueChanged.AddListener((bool value) => { ToollBar_OnFav(value); });
	}

	public void StartShow(int appid, int lessonid, string title)
	{
        appID = appid;
        lessonID = lessonid;

		// A zero in either id returns before the form opens, but the ids have already been stored.
		if( appID == 0 ) {
            return;
        }

		if( lessonID == 0 ) {
			return;
		}

		Globals.CurrentStage = 2;
		GameObject.Find("ToolBarTop").GetComponent<ManagerForms>().ShowForm(this.GetComponent<Form>());

		// Assigning isOn fires onValueChanged only when the value actually changes, so the flag is
		// raised only in that case. Otherwise it would stay set and swallow the user's next click.
		if (( (gStorage.GetLessonFlags( appid, lessonid) & LF_FAVORITE) == LF_FAVORITE) != btn_fav.GetComponent<Toggle>().isOn) {
			toggleChangeFromCode = true;
		}
			
		btn_fav.GetComponent<Toggle>().isOn = ( ( gStorage.GetLessonFlags( appid, lessonid) & LF_FAVORITE) == LF_FAVORITE ); 

		txt_title.GetComponent<Text>().text = title;
		txt_steps.GetComponent<Text>().text = String.Empty;

		// The navigation buttons stay hidden until ShowStep displays a step.
		btn_next.SetActive(false);
		btn_prev.SetActive(false);
		btn_undo.SetActive(false);
		btn_redo.SetActive(false);
		btn_fav.SetActive(false);

		progress.gameObject.SetActive(false);

		LoadStepsSprites();
	}

	/// <summary>
	/// The URL, the zip save path and the extraction folder arrive in one array because
	/// StartCoroutine by name passes a single argument.
	/// </summary>
	IEnumerator DownloadZipLesson( object[] strs)
	{
		string url   = strs[0] as String;
		string path  = strs[1] as String;
        string dirTo = strs[2] as String;

		progress.gameObject.SetActive(true);
		progress.Value = 5.0f;

		WWW www = new WWW(url);

        while (!www.isDone)
        {
			// If the stage returns to 1 during the download, the download is abandoned and nothing
			// is written.
			if (Globals.CurrentStage == 1) {
				www = null;
				yield break;
			}
			progress.Value = (www.progress * 100.0f) - 5.0f;
			yield return null;
		}

		progress.Value = 100.0f;

		// If there is an error or an empty body, nothing is written, extracted or loaded.
		if (www.error == null && www.bytesDownloaded > 0)
        {
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
            System.IO.File.WriteAllBytes(path, www.bytes);

			using (ZipFile zip = ZipFile.Read(path)) {
				foreach (ZipEntry e in zip) {
					// Entries whose path resolves outside dirTo are skipped, and files that
					// already exist are left as they are.
					if (!IsInsideFolder(dirTo, e.FileName)) {
						continue;
					}
					e.Extract(dirTo, ExtractExistingFileAction.DoNotOverwrite);
				}
			}

			// Only the unpacked files remain after this. LoadStepsSprites is then called again to
			// find them on disk.
			System.IO.File.Delete(path);

			progress.gameObject.SetActive(false);
			progress.Value = 0.0f;
            LoadStepsSprites();
        }
	}

	private void LoadStepsSprites()
	{
		// Whether pathLocalFile exists decides if the lesson is already unpacked. The -2 form
		// names the lesson folder, and the zip file is that name plus .zip.
		String pathLocalFile = mTools.GetContentPath(appID, lessonID);
		String pathRemoteZipFile = mTools.GetContentPath(appID, lessonID, -2) + ".zip";
		String dirTo = mTools.GetContentPath(appID, lessonID, -2);
		if (!File.Exists(Application.temporaryCachePath + pathLocalFile))
        {
            object[] strs = { "http://content.example/draw" + pathRemoteZipFile, Application.temporaryCachePath + pathRemoteZipFile, Application.temporaryCachePath + dirTo };
            StartCoroutine("DownloadZipLesson", strs);
        } 
        else
        {
			// Mark lesson as downloaded
			int b = gStorage.GetLessonFlags( appID, lessonID);
			bool changed = false;

			// Example: flags 8 (new only) become 12 and then 4, so downloaded is set and new is
			// cleared. Storage is written only if a bit changed.
			if ( ( b & LF_DOWNLOADED) != LF_DOWNLOADED) {
				b = b | LF_DOWNLOADED;
				changed = true;
			}

			if ( ( b & LF_NEW) == LF_NEW) {
				b = b &  ~LF_NEW;
				changed = true;
			}

			if (changed) {
				gStorage.SetLessonFlags( appID, lessonID, b);
			}
			
            mStepsList.Clear();
        	
			// Files come back in file-system order, so they are sorted by the step number in the
			// name: step0, step1, ... step10.
			string[] stepFiles = Directory.GetFiles(Application.temporaryCachePath + dirTo, "step*.png", System.IO.SearchOption.TopDirectoryOnly);
			// Substring(4) drops the "step" prefix, so "step10" compares as 10 and sorts after
			// "step9". A name whose remainder is not a number makes int.Parse throw.
			Array.Sort(stepFiles, (x, y) => int.Parse(Path.GetFileNameWithoutExtension(x).Substring(4)).CompareTo(int.Parse(Path.GetFileNameWithoutExtension(y).Substring(4))));
			foreach (string stepFile in stepFiles)
			{
				mStepsList.Add(stepFile);
			}

			curStep = 0;
            // maxStep is the last index, so three files give 2 and an empty folder gives -1.
            // ShowStep runs only when there are at least two steps.
            maxStep = getStepsMaxIndex();

			GameObject.Find("DrawManager").GetComponent<DrawManager>().Initiate(false);

			if (maxStep > 0) {
				ShowStep();
			}
		}
	}

	private static bool IsInsideFolder(string baseDir, string entryName)
	{
		// Both paths are full paths and the root ends in a separator. As a result, ".." segments
		// are resolved before the prefix test, and a sibling folder such as "lesson1x" does not
		// count as inside "lesson1".
		string root = Path.GetFullPath(baseDir);
		if (!root.EndsWith(Path.DirectorySeparatorChar.ToString())) {
			root += Path.DirectorySeparatorChar;
		}
		string target = Path.GetFullPath(Path.Combine(root, entryName));
		return target.StartsWith(root, StringComparison.Ordinal);
	}

	private Sprite LoadSpriteFromFile(string fname)
	{
		byte[] filedata = File.ReadAllBytes(fname);
		 
		// The 2x2 size is replaced when LoadImage decodes the file and resizes the texture.
		Texture2D tex = new Texture2D(2, 2);
		tex.LoadImage(filedata);

		return Sprite.Create(tex, new Rect(0,0,tex.width,tex.height), new Vector2(0.5f, 0.5f));
	}

	// The texture and sprite loaded for an earlier step are freed before the slot takes the next.
	private void ReleaseStepSprite(Image img)
	{
		if (img.sprite != null) {
			Destroy(img.sprite.texture);
			Destroy(img.sprite);
		}
	}

	private int getStepsMaxIndex ()
	{
		return mStepsList.Count - 1;
	}

	private void OnHideForm ()
	{
		GameObject.Find("ToolBarTop").GetComponent<ManagerForms>().HideForm(GetComponent<Form>());
	}

	private void ShowStep()
	{
		Animator anim1 = imgStep1.gameObject.GetComponent<Animator>();
		Animator anim2 = imgStep2.gameObject.GetComponent<Animator>();

		// Steps alternate slots by parity: step 0 loads into imgStep2 and step 1 into imgStep1.
		// The outgoing image closes while the other opens.
		if ((curStep % 2) != 0) {
			anim2.SetBool("IsOpen", false);
			ReleaseStepSprite(imgStep1);
			imgStep1.sprite = LoadSpriteFromFile(mStepsList[curStep]);
			anim1.SetBool("IsOpen", true);
		} else {
			anim1.SetBool("IsOpen", false);
			ReleaseStepSprite(imgStep2);
			imgStep2.sprite = LoadSpriteFromFile(mStepsList[curStep]);
			anim2.SetBool("IsOpen", true);
		}

        // Step 3 with maxStep 10 reads "3 / 10", while step 0 shows no counter.
        string str = curStep.ToString() + " / " + maxStep.ToString();
        if (curStep == 0) {
            str = String.Empty;
        }
        txt_steps.GetComponent<Text>().text = str;
        
        if (btn_next.activeSelf == false)
			btn_next.SetActive(true);
        
        if (btn_prev.activeSelf == false)
            btn_prev.SetActive(true);
        
		if (btn_undo.activeSelf == false)
			btn_undo.SetActive(true);
        
		if (btn_redo.activeSelf == false)
			btn_redo.SetActive(true);

		if (btn_fav.activeSelf == false)
			btn_fav.SetActive(true);
    }
    
    private void ToollBar_OnPrev ()
    {
        curStep--;
        // Going back from step 0 leaves the lesson: the form is hidden and the toolbar's OnClick
        // is invoked.
        if (curStep < 0)
		{
			OnHideForm();
			GameObject.Find("ToolBarTop").GetComponent<ManagerForms>().OnClick();
            btn_prev.SetActive(false);
		}
        else
        {
            ShowStep();
            // Shows next again if it was hidden at the last step.
            if (btn_next.activeSelf == false)
                btn_next.SetActive(true);
        }
    }
    
    private void ToollBar_OnNext ()
    {
        curStep++;
        ShowStep();
		// A banner is requested on every forward move, because curStep is at least 1 after the
		// increment.
		if (curStep >= 1)
			mTools.ADS_RequestBanner();		

        // Hiding next at maxStep stops curStep from going past the last index.
        if (curStep >= maxStep)
            btn_next.SetActive(false);            
    }

	private void ToollBar_OnFav (bool value)
	{
		// Only changes made by the user get here. The handler reads the toggle's isOn rather than
		// value. Example: flags 4 with favorite turned on become 6, and turning it off clears bit
		// 2 again.
		if (!toggleChangeFromCode) {
			
			PlayerPrefs.SetInt("OPENCATEGORIES", 1);

			String message = String.Empty;
			int b = gStorage.GetLessonFlags( appID, lessonID);
			if (btn_fav.GetComponent<Toggle>().isOn) {
				
				if ((b & LF_FAVORITE) != LF_FAVORITE) {
					b = b | LF_FAVORITE;
				}

				message = LanguageManager.Instance.GetTextValue("UH2D.AddedToFavorites");

			} else {

				b = b & ~LF_FAVORITE;

				message = LanguageManager.Instance.GetTextValue("UH2D.RemovedFromFavorites");
			}

			ToolTip.ShowTip( message, 0);

			gStorage.SetLessonFlags(appID, lessonID, b);
		}
		toggleChangeFromCode = false;
	}
}
