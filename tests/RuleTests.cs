// The rules the jobs rest on: the storage's merge, update and queries, the lesson zip, the updater's
// version check, a failed download, and a row with no lessons.
using System.IO;
using System.Linq;
using System.Xml.Linq;
using StbImageSharp;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Each test seeds storage.xml through Storage and App, or uses World's served catalogue, then
/// checks gStorage results or the saved file.
/// </summary>
public class RuleTests
{
    static string Storage(string apps, int version = 1)
    {
        return "<apps><version>" + version + "</version>" + apps + "</apps>";
    }

    /// <summary>
    /// Writes the storage format, with orderid and categoryid tags, unlike World.App, which writes
    /// the server's order and category; the name is App plus the id, and orderid equals the id.
    /// </summary>
    static string App(int id, int category, int black, int version, string lessons = "")
    {
        return string.Format("<app id='{0}'><name>App{0}</name><lessons>2</lessons><orderid>{0}</orderid><categoryid>{1}</categoryid><black>{2}</black><version>{3}</version>{4}</app>", id, category, black, version, lessons);
    }

    /// <summary>
    /// Reads an app back from storage.xml on disk, so checks see what was saved.
    /// </summary>
    static XElement Saved(int appid)
    {
        return XDocument.Load(World.Cache + "/storage.xml").Descendants("app").Single(a => (int)a.Attribute("id") == appid);
    }

    [Fact]
    public void NewerCatalogueMarksNewAppsClearsNewLessonsAndResetsChangedApps()
    {
        // Cache version 1 meets server version 2: lesson 11 goes from flags 10 to 2, app 1 (1
        // here, 2 on the server) is saved as version 0, app 2 (1 on both) keeps 1 with no isNew,
        // and app 3, absent here, gets isNew 1.
        World.Start(storage: Storage(App(1, 1, 0, 1, World.Lesson(11, "a", 1, 0, "10")) + App(2, 1, 0, 1)));
        Assert.Equal(2, gStorage.GetLessonFlags(1, 11));
        Assert.Equal("0", Saved(1).Element("version").Value);
        Assert.Equal("1", Saved(2).Element("version").Value);
        Assert.Null(Saved(2).Element("isNew"));
        Assert.Equal("1", Saved(3).Element("isNew").Value);
    }

    [Fact]
    public void CatalogueNotNewerLeavesTheStorage()
    {
        // Cache version 2 equals the server's, so categorylist.xml is never written and category 2
        // gets no apps.
        World.Start(storage: Storage(App(1, 1, 0, 1), 2));
        Assert.False(File.Exists(World.Cache + "/categorylist.xml"));
        Assert.Null(gStorage.GetAppsByCategory(2));
    }

    [Fact]
    public void UpdateStorageCarriesFlagsMarksUnknownLessonsNewAndDropsBlackOnes()
    {
        // App 2 starts at version 0 with lessons 21 (flags 6) and 24 (flags 2); listdata.xml then
        // gives version 3 and lessons 21, 22 (black) and 23.
        World.Start(run: false, storage: Storage(App(2, 1, 0, 0, World.Lesson(21, "a", 1, 0, "6") + World.Lesson(24, "b", 4, 0, "2"))));
        Directory.CreateDirectory(World.Cache + "/apps/2");
        File.WriteAllText(World.Cache + "/apps/2/listdata.xml", "<app><version>3</version>" + World.Lesson(21, "a", 1, 0) + World.Lesson(22, "b", 2, 1) + World.Lesson(23, "c", 3, 0) + "</app>");
        Assert.True(gStorage.UpdateStorage(2));
        // Lesson 21 keeps its 6, the unknown 23 gets 8, the black 22 and the missing 24 drop out,
        // and the app is saved as version 3.
        Assert.Equal(6, gStorage.GetLessonFlags(2, 21));
        Assert.Equal(8, gStorage.GetLessonFlags(2, 23));
        Assert.Equal(new[] { 21, 23 }, gStorage.GetLessonsByAppId(2).Select(l => l.ID));
        Assert.Equal("3", Saved(2).Element("version").Value);
    }

    [Fact]
    public void BlackAppsShowOnlyInBlackMode()
    {
        World.Start(storage: Storage(App(1, 1, 0, 1) + App(3, 2, 1, 1)));
        Assert.Single(gStorage.GetCategories());
        Assert.Null(gStorage.GetAppsByCategory(2));
        // Start resets black mode, so setting it here reaches only this test; with it on, category
        // 2 and its app 3 appear.
        Globals.IsAppBlackMode = true;
        Assert.Equal(2, gStorage.GetCategories().Length);
        Assert.Equal(3, gStorage.GetAppsByCategory(2)[0].ID);
    }

    [Fact]
    public void CategoryNewCountFallsBackToNewAppsUntilTheirLessonsAreFetched()
    {
        World.Start();
        // The new count is 4 before the Animals row is opened and 3 once its lessons are fetched.
        Assert.Equal(4, gStorage.GetCategoryFlagCount(1, li_h_props.FLAG_NEW));
        World.Do("tap frmCategory/Container/li_cat");
        World.Until(() => World.Items().Count == 5);
        Assert.Equal(3, gStorage.GetCategoryFlagCount(1, li_h_props.FLAG_NEW));
    }

    [Fact]
    public void LessonsByFlagGroupsLessonsUnderTheirApps()
    {
        // Storage lists app 2 before app 1, yet the result comes back 1, 2; lessons with flags 2
        // and 3 match FLAG_FAVORITE, and the one with flags 0 does not.
        World.Start(run: false, storage: Storage(App(2, 1, 0, 1, World.Lesson(21, "a", 1, 0, "2")) + App(1, 1, 0, 1, World.Lesson(11, "b", 1, 0, "2") + World.Lesson(12, "c", 2, 0, "0") + World.Lesson(13, "d", 3, 0, "3"))));
        H2DApp[] apps = gStorage.GetLessonsByFlag(li_h_props.FLAG_FAVORITE);
        Assert.Equal(new[] { 1, 2 }, apps.Select(a => a.ID));
        Assert.Equal(new[] { 11, 13 }, apps[0].LessonsList.Select(l => l.ID));
        Assert.Single(apps[1].LessonsList);
    }

    [Fact]
    public void SetAppFlagsSetsTheBitOnFalseAndClearsItOnTrue()
    {
        World.Start(run: false, storage: Storage(App(1, 1, 0, 1, World.Lesson(11, "a", 1, 0, "8") + World.Lesson(12, "b", 2, 0))));
        // false sets the bit, turning 8 into 10 and a lesson without flags into 2; true clears it
        // back to 8 and 0.
        gStorage.SetAppFlags(1, 2, false);
        Assert.Equal(10, gStorage.GetLessonFlags(1, 11));
        Assert.Equal(2, gStorage.GetLessonFlags(1, 12));
        gStorage.SetAppFlags(1, 2, true);
        Assert.Equal(8, gStorage.GetLessonFlags(1, 11));
        Assert.Equal(0, gStorage.GetLessonFlags(1, 12));
    }

    [Fact]
    public void LessonZipSkipsEntriesLeavingTheFolderAndKeepsExistingFiles()
    {
        World.Start();
        // A 40-pixel step5.png goes in place before opening; the zip's step5 is 6 pixels wide, so
        // a width of 40 afterwards shows the existing file was kept.
        Directory.CreateDirectory(World.Cache + "/apps/2/21");
        File.WriteAllBytes(World.Cache + "/apps/2/21/step5.png", World.Png(40));
        World.OpenPuppy();
        // The ../evil.png entry must land nowhere under the cache, and the zip must be gone after
        // extraction.
        Assert.Empty(Directory.GetFiles(World.Cache, "evil.png", SearchOption.AllDirectories));
        Assert.False(File.Exists(World.Cache + "/apps/2/21.zip"));
        Assert.Equal(40, ImageResult.FromMemory(File.ReadAllBytes(World.Cache + "/apps/2/21/step5.png")).Width);
    }

    [Fact]
    public void FailedLessonDownloadLeavesTheStepsHidden()
    {
        World.Start();
        World.Do("tap frmCategory/Container/li_cat");
        World.Until(() => World.Items().Count == 5);
        // Item 0 is Sitting cat of app 1, and the server has no zip for app 1's lessons, so this
        // download fails.
        World.Items()[0].GetComponent<Button>().onClick.Invoke();
        World.Until(() => World.Find("progress").GetComponent<ProgressBar.ProgressRadialBehaviour>().Value == 100);
        World.Frames(2);
        Assert.Null(World.Find("pnlBottom/tl_next"));
        Assert.Equal(0, gStorage.GetLessonFlags(1, 11) & li_h_props.FLAG_DOWNLOADED);
    }

    [Fact]
    public void ArrowOnARowWithoutLessonsKeepsThePosition()
    {
        World.Start(run: false);
        // A bare li_v prefab has no items under its strip.
        GameObject row = (GameObject)Object.Instantiate(Resources.Load("Prefabs/li_v"));
        row.transform.Find("arrR").GetComponent<Button>().onClick.Invoke();
        Assert.Equal(0f, row.GetComponentInChildren<ScrollRectEx>().horizontalNormalizedPosition);
    }
}
