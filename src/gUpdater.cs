/*
 * Checks for a content update once Run starts the CheckUpdate coroutine: it downloads
 * maindatalist.xml into the temporary cache, reads the version from the XML that mTools.GetXML
 * returns for "maindatalist", and compares it with gStorage.Version. When the server is newer it
 * also downloads categorylist.xml, invalidates gStorage and raises OnUpdate. The progress bar is
 * shown and hidden only when Run was called with show true, and frmMain is told when the check
 * ends.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Xml.Linq;
using System.IO;

public class gUpdater : MonoBehaviour
{
    public delegate void gUpdaterEvent();
    /// <summary>
    /// Static, so subscribers hear it from any instance; it fires only after gStorage has been
    /// invalidated.
    /// </summary>
    public static event gUpdaterEvent OnUpdate; // в этом событии клиент может быть оповещен об обновлении

    public gProgress ProgBar;
    bool showProgBar = true;

    public void Run(bool show = true)
    {
        UnityEngine.Debug.Log("Update started...");
        showProgBar = show;
        StartCoroutine(CheckUpdate());
    }

    IEnumerator CheckUpdate()
    {
        yield return new WaitForSeconds(0.1f);

        if(showProgBar)
            ProgBar.Show(true, SmartLocalization.LanguageManager.Instance.GetTextValue("UH2D.Updating"));

        // Load actual data list
        String file_path = Application.temporaryCachePath + "/maindatalist.xml";
        String url = "http://content.example/draw/maindatalist.xml";
        yield return StartCoroutine(DownloadXML(url, file_path));

        // Check the maindatalist version
        XDocument xml = XDocument.Parse(mTools.GetXML("maindatalist", 0));
        int my_version = gStorage.Version;
        int server_version = (int)xml.Element("apps").Element("version");
        // With a local version of 3 and a server version of 5, the category list is fetched and
        // storage is refreshed; an equal or lower server version skips both.
        if (my_version < server_version) // Updating the storage here
        {
            file_path = Application.temporaryCachePath + "/categorylist.xml";
            url = "http://content.example/draw/categorylist.xml";
            yield return StartCoroutine(DownloadXML(url, file_path));

            gStorage.InvalidateStorage(); // Refreshing the storage
            if (OnUpdate != null) OnUpdate();
        } // else everything is okay

        if(showProgBar)
            ProgBar.Hide();

        // Set on both branches, and this needs a scene object named frmMain.
        GameObject.Find("frmMain").GetComponent<frmMain>().updatingFinished = true;
        UnityEngine.Debug.Log("Update finished.");
    }

    IEnumerator DownloadXML(string url, string path)
    {
        WWW www = new WWW(url);

        while (!www.isDone)
        {
            yield return null;
        }

        // On an error or an empty response nothing is written, so any file already cached at this
        // path stays in use.
        if ((www.error == null) && (www.bytesDownloaded > 0))
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, www.bytes);
        }
    }
}
