using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.IO;

public class li_v_props : MonoBehaviour 
{
    public int appid; // Параметры заполняются при создании подкаталогов из списка $CATEGORY
    public string caption;
    public int lessons;
    public int order;
    public int lockid;
    public int categoryid; // Category ID - can be very usefull
    public int version; // Need while setting new htmls list (sort only by newest samples)
    public bool isBlack; // чтобы стрелки переключения были заменены на черные
    public bool isObjectValid;

    protected void Awake()
    {
        isObjectValid = false;

        // назначаем обработчики событий для кнопок выбора страниц
        transform.Find("arrL").GetComponent<Button>().onClick.AddListener(() => {OnArrowClick(1);});
        transform.Find("arrR").GetComponent<Button>().onClick.AddListener(() => {OnArrowClick(-1);});
    }

    /// <summary>
    /// Сдвигает ленту страниц на одну страницу вправо (direction=1) или влево (directions =-1)
    /// </summary>
    void OnArrowClick(int direction)
    {
        if (lessons == 0) return; // защита от деления на ноль

        float val = GetComponentInChildren<ScrollRectEx>().horizontalNormalizedPosition;
        // Each click moves 0.5/lessons of the scroll range. For example, with lessons = 4 it moves
        // 0.125. The result is clamped to [0, 1].
        val -= (0.5f / lessons) * direction;
        if (val < 0f) val = 0f;
        if (val > 1f) val = 1f;
        GetComponentInChildren<ScrollRectEx>().horizontalNormalizedPosition = val;
    }

    public IEnumerator UpdateXML()
    {
        String path = mTools.GetContentPath(appid, -1, -2) + "/listdata.xml";
        // The same relative path is used for the cache file and the URL, so the local cache
        // mirrors the server layout.
        String file_path = Application.temporaryCachePath + path;
        String url = "http://content.example/draw" + path;

        yield return StartCoroutine(DownloadXML(url, file_path));
    }

    IEnumerator DownloadXML(string url, string path)
    {
        WWW www = new WWW(url);

        yield return www;

        if ((www.error == null) && (www.bytesDownloaded > 0))
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));

            File.WriteAllBytes(path, www.bytes);

            // Storage is updated only after a successful write; a failed download leaves it
            // untouched.
            gStorage.UpdateStorage(appid);
        }
    }
}
