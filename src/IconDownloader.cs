using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Downloads the icon at urlIcon and shows it on this object's Image.
/// </summary>
public class IconDownloader : MonoBehaviour
{
    private string m_urlIcon;

    public string urlIcon
    {
        get { return m_urlIcon; }
        set
        {
            m_urlIcon = value;
            StartCoroutine(DownloadIcon(value));
        }
    }

    IEnumerator DownloadIcon(string url)
    {
        WWW www = new WWW(url);

        yield return www;

        if ((www.error == null) && (www.bytesDownloaded > 0))
        {
            Texture2D tex = www.texture;
            GetComponent<Image>().sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
        }
    }
}
