using System.IO;
using System.Xml.Linq;
using UnityEngine;

/// <summary>
/// Content paths, the downloaded or bundled lists, application params, rating and ads.
/// </summary>
public static class mTools
{
    private static XDocument xmlParams;

    public static void Init()
    {
        xmlParams = XDocument.Parse(Resources.Load<TextAsset>("params").text);
    }

    /// <summary>
    /// "listdata" is the app's downloaded lessons list; any other list is read from the cache when
    /// it was downloaded, else from the bundled resources. Nothing found gives an empty string.
    /// </summary>
    public static string GetXML(string name, int appid = 0)
    {
        string path = Application.temporaryCachePath + (name == "listdata" ? GetContentPath(appid, -1) + "/listdata.xml" : "/" + name + ".xml");
        if (File.Exists(path))
            return File.ReadAllText(path);

        TextAsset asset = Resources.Load<TextAsset>(name);
        return asset != null ? asset.text : string.Empty;
    }

    /// <summary>
    /// "/apps/A" when lessonid is -1, the lesson folder "/apps/A/L" when step is -2, else that
    /// folder's "/stepS.png".
    /// </summary>
    public static string GetContentPath(int appid, int lessonid, int step = 0)
    {
        string path = "/apps/" + appid.ToString();
        if (lessonid == -1)
            return path;

        path += "/" + lessonid.ToString();
        if (step == -2)
            return path;

        return path + "/step" + step.ToString() + ".png";
    }

    public static string GetIconCategoryPath(int id)
    {
        return "http://content.example/draw/categories/" + id.ToString() + ".png";
    }

    public static string getParamsXMLValueProxy(string name)
    {
        return (string)xmlParams.Root.Element(name);
    }

    public static void ADS_RequestBanner()
    {
        Ads.AdNetwork.RequestBanner();
    }

    public static void RateApp()
    {
        Application.OpenURL(getParamsXMLValueProxy("rateurl"));
    }
}
