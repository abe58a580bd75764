// One test a job of the program, through the example's scene and the player loop.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Ads;
using StbImageSharp;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Each test rebuilds the program through World.Start, drives it with example commands and frames,
/// then checks scene objects, storage flags, preferences and files; World turns off parallel test
/// runs because all of this is static state.
/// </summary>
public class JobTests
{
    [Fact]
    public void StartCreatesStorageAndFillsCategories()
    {
        // run: false runs only the first frame, so these checks see what startup wrote without
        // waiting for the catalogue update to finish.
        World.Start(run: false);
        Assert.True(File.Exists(World.Cache + "/storage.xml"));
        Assert.Equal(2, gStorage.GetLessonFlags(1, 11)); // the params app's lessons
        Assert.Equal("ANIMALS", World.Text("frmCategory/Container/li_cat/txt"));
        // The category icon is categories/1.png on the loopback server, so frames run until the
        // Image holds a sprite; Until fails the test after 20 seconds.
        World.Until(() => World.Find("li_cat/img").GetComponent<Image>().sprite != null);
    }

    [Fact]
    public void UpdateMergesNewerCatalogueAndRebuildsCategories()
    {
        World.Start(run: false);
        // The progress panel appears while the catalogue update runs and must be gone once
        // updatingFinished is set.
        World.Until(() => World.Find("pnlProgress") != null);
        Assert.Equal("Updating...", World.Text("pnlProgress/txt"));
        World.Until(() => World.Main.updatingFinished);
        Assert.Null(World.Find("pnlProgress"));
        // The server's maindatalist.xml has version 2, so after the merge the storage carries
        // version 2 and the Animals category shows four new.
        Assert.Equal(2, gStorage.Version);
        Assert.Equal("+4", World.Text("frmCategory/Container/li_cat/btnNew/txt"));
    }

    [Fact]
    public void CategoryListsAppsFetchingUncachedLessons()
    {
        World.Start();
        World.Do("tap frmCategory/Container/li_cat");
        // Five items: Cats' lessons 11 to 13 and Dogs' Puppy and Running dog; Hidden has black 1
        // in listdata.xml and is not listed.
        World.Until(() => World.Items().Count == 5);
        // Cats rose to version 2 on the server and gained Kitten; its cached lessons keep their flags.
        Assert.Equal(new[] { "Sitting cat", "Sleeping cat", "Kitten", "Puppy", "Running dog" }, World.Items().Select(i => i.caption));
        // Sitting cat keeps its cached flags 2 and shows the favourite icon but not the new one,
        // while Kitten and Puppy show as new.
        Assert.True(World.Items()[0].iconFav.activeSelf);
        Assert.False(World.Items()[0].iconNew.activeSelf);
        Assert.True(World.Items()[2].iconNew.activeSelf);
        Assert.True(World.Items()[3].iconNew.activeSelf);
        World.Do("tap frmMain/Container/li_v/arrR");
        // One right arrow on the first row, which holds Cats' three items, must leave its strip at
        // 0.5 / 3; RuleTests checks that a row with no items stays at 0.
        Assert.Equal(0.5f / 3, World.Find("frmMain/Container/li_v/strip").GetComponent<ScrollRectEx>().horizontalNormalizedPosition);
    }

    [Fact]
    public void NewLessonsItemListsAppsWithNewLessons()
    {
        World.Start();
        World.Do("tap frmCategory/li_cat_new");
        // The New lessons item lists two items, and the first row's caption is Dogs.
        World.Until(() => World.Items().Count == 2);
        Assert.Equal("Dogs", World.Text("frmMain/Container/li_v/txt"));
    }

    [Fact]
    public void LessonDownloadsAndShowsStepsInOrder()
    {
        World.Start();
        World.OpenPuppy();
        // Before any next tap the caption is empty, and opening has left the lesson's flags at
        // FLAG_DOWNLOADED alone.
        Assert.Equal("", World.Text("pnlCaption/txtSteps"));
        Assert.Equal(li_h_props.FLAG_DOWNLOADED, gStorage.GetLessonFlags(2, 21));
        // Banner requests are counted from here; each of the eleven next taps must add one.
        int ads = AdNetwork.bannerRequests;
        Sprite stepOne = null;
        // The zip holds step0 to step11, step N being N+1 pixels wide, so after tap N the caption
        // reads N / 11 and the shown picture is N+1 wide; tap 3, for example, gives 3 / 11 and
        // width 4.
        for (int step = 1; step <= 11; step++)
        {
            World.Do("tap pnlBottom/tl_next");
            Assert.Equal(step + " / 11", World.Text("pnlCaption/txtSteps"));
            Assert.Equal(step + 1, World.ShownStepWidth());
            // Keeps the sprite imgStep1 held after the first tap, so the loop's end can check what
            // became of it.
            stepOne = stepOne ?? World.Find("imgStep1").GetComponent<Image>().sprite;
        }
        // A step's sprite and texture are freed when its slot takes a later step.
        Assert.True(stepOne == null && stepOne.texture == null);
        // After the last step the next button is gone.
        Assert.Null(World.Find("pnlBottom/tl_next"));
        Assert.Equal(ads + 11, AdNetwork.bannerRequests);
        // Twelve back taps, from step 11 down past step 0, must end at stage 1, the stage one
        // Escape from a lesson reaches in EscapeGoesBackThenAsksToQuit.
        for (int step = 11; step >= 0; step--)
            World.Do("tap pnlBottom/tl_back");
        Assert.Equal(1, Globals.CurrentStage);
    }

    [Fact]
    public void FavouriteToggleSetsFlagAndTheListFollows()
    {
        World.Start();
        World.OpenPuppy();
        // The tap must set FLAG_FAVORITE on lesson 21 of app 2 and show the matching tooltip.
        World.Do("tap pnlBottom/tl_fav");
        Assert.Equal(li_h_props.FLAG_FAVORITE, gStorage.GetLessonFlags(2, 21) & li_h_props.FLAG_FAVORITE);
        Assert.Equal("Added to favorites", World.Tip);
        // The OPENCATEGORIES preference must read 1 at this point.
        Assert.Equal(1, PlayerPrefs.GetInt("OPENCATEGORIES"));
        World.Do("tap ToolBarTop/btnBack");
        // Back on the list, Puppy's item must show the favourite icon.
        Assert.True(World.Items().Single(i => i.lessonid == 21).iconFav.activeSelf);
        // OpenPuppy skips the category tap here because the stage is no longer 0.
        World.OpenPuppy();
        World.Do("tap pnlBottom/tl_fav");
        // A second tap clears the bit again and shows the opposite tooltip.
        Assert.Equal(0, gStorage.GetLessonFlags(2, 21) & li_h_props.FLAG_FAVORITE);
        Assert.Equal("Removed from favorites", World.Tip);
    }

    [Fact]
    public void EscapeGoesBackThenAsksToQuit()
    {
        World.Start();
        // Marking the app rated keeps the rate box of RateBoxShownOnceAfterALesson from opening
        // when the lesson is left.
        PlayerPrefs.SetInt("isAppRated", 1);
        World.OpenPuppy();
        // Escape held for several frames goes back one screen only.
        Input.SetKey(KeyCode.Escape, true);
        World.Frames(3);
        Input.SetKey(KeyCode.Escape, false);
        // The stage is checked only after the release frame: 1, one screen back from the lesson.
        World.Frames(1);
        Assert.Equal(1, Globals.CurrentStage);
        World.Do("key Escape");
        Assert.Equal(0, Globals.CurrentStage);
        // Eleven frames of 0.05 s, 0.55 s in all, pass before the next Escape.
        World.Frames(11);
        World.Do("key Escape");
        Assert.Equal("Do you really want to leave?", World.Text("MsgBox/Message"));
        // NO closes the box with no quit request; a further Escape followed by YES then requests
        // the quit.
        World.Do("tap MsgBox/NO");
        Assert.Null(World.Find("MsgBox"));
        Assert.False(Application.quitRequested);
        World.Do("key Escape");
        World.Do("tap MsgBox/YES");
        Assert.True(Application.quitRequested);
        // After YES, storage.xml on disk must hold lesson 21 with flags FLAG_DOWNLOADED alone,
        // since this test never sets the favourite bit.
        XElement saved = XDocument.Load(World.Cache + "/storage.xml").Descendants("lesson").Single(l => (int)l.Attribute("id") == 21);
        Assert.Equal(li_h_props.FLAG_DOWNLOADED, (int)saved.Element("flags"));
    }

    [Fact]
    public void RateBoxShownOnceAfterALesson()
    {
        World.Start();
        World.OpenPuppy();
        World.Do("tap ToolBarTop/btnBack");
        // With isAppRated unset, leaving a lesson opens the rate box; YES opens the store page and
        // sets the preference to 1.
        Assert.Equal("Rate the app", World.Text("MsgBox/Caption"));
        World.Do("tap MsgBox/YES");
        Assert.Equal("market://details?id=com.example.drawinglessons", Application.openedURL);
        Assert.Equal(1, PlayerPrefs.GetInt("isAppRated"));
        World.OpenPuppy();
        World.Do("tap ToolBarTop/btnBack");
        // With the preference set, leaving a lesson again shows no box.
        Assert.Null(World.Find("MsgBox"));
    }

    [Fact]
    public void DrawMakesLinesInsideTheAreaWithUndoRedoAndClear()
    {
        // Drawing needs no catalogue, so the test doesn't wait for the update.
        World.Start(run: false);
        DrawManager dm = World.Draw;
        // Three points in one press, move, move, release make one line with three positions.
        World.Stroke(100, 300, 150, 350, 200, 400);
        Assert.Single(dm.lines);
        Assert.Equal(3, dm.lines[0].GetComponent<LineRenderer>().positionCount);
        // A stroke starting at (400, 50) lies outside the drawing area and adds no line.
        World.Stroke(400, 50, 420, 60);
        Assert.Single(dm.lines);
        World.Do("tap pnlBottom/Undo");
        Assert.Empty(dm.lines);
        // Undo keeps the line in undoneLines with its object inactive, so Redo can bring it back.
        Assert.False(dm.undoneLines[0].gameObject.activeSelf);
        World.Do("tap pnlBottom/Redo");
        Assert.Single(dm.lines);
        World.Do("tap pnlBottom/Undo");
        // A new stroke after an undo empties undoneLines, so the undone line can no longer be
        // redone.
        World.Stroke(300, 300, 310, 310);
        Assert.Empty(dm.undoneLines);
        World.Do("tap Tools/Clear");
        Assert.Empty(dm.lines);
    }

    [Fact]
    public void ModeButtonSwitchesToPanZoomAndPinchScalesWithinOneToFive()
    {
        World.Start(run: false);
        DrawManager dm = World.Draw;
        World.Stroke(100, 300, 200, 400);
        World.Do("tap Tools/Mode");
        Assert.Equal("Zoom and drag mode", World.Tip);
        // In pan-zoom mode DrawArea can't be found by GameObject.Find, which skips inactive
        // objects.
        Assert.Null(World.Find("DrawArea"));
        // A pinch from 100 to 200 pixels apart gives scale 1.2, and the line's width then reads
        // 0.6.
        World.Do("pinch 100 200");
        Assert.Equal(1.2f, dm.scale, 3);
        Assert.Equal(0.6f, dm.lines[0].GetComponent<LineRenderer>().startWidth, 3);
        // Pinches that keep widening would push the scale far past 5, yet templatesParent stops at
        // 5; the shrinking ones then stop the scale at 1.
        for (int d = 300; d < 6000; d += 200)
            World.Do("pinch " + d + " " + (d + 100));
        Assert.Equal(5f, dm.templatesParent.localScale.x);
        for (int d = 6000; d > 0; d -= 200)
            World.Do("pinch " + d + " " + (d - 100));
        Assert.Equal(1f, dm.scale);
        World.Do("tap Tools/Mode");
        Assert.Equal("You can draw now", World.Tip);
    }

    [Fact]
    public void SlidersShowWithTooltipAndHideOnAPressElsewhere()
    {
        World.Start(run: false);
        World.Do("tap Tools/Width");
        Assert.Equal("Tool width", World.Tip);
        World.Do("slider WidthSlider 1.5");
        // A single point at (400, 60), outside the drawing area, keeps the width slider open; the
        // stroke inside closes it and draws at width 1.5.
        World.Stroke(400, 60);
        Assert.NotNull(World.Find("WidthSlider"));
        World.Stroke(100, 300, 200, 400);
        Assert.Null(World.Find("WidthSlider"));
        Assert.Equal(1.5f, World.Draw.lines.Last().GetComponent<LineRenderer>().startWidth);
        World.Do("tap Tools/Background");
        Assert.Equal("Background transparency", World.Tip);
        // The background slider value becomes backgroundImageCG.alpha as it is.
        World.Do("slider BackgroundSlider 0.3");
        Assert.Equal(0.3f, World.Draw.backgroundImageCG.alpha);
    }

    [Fact]
    public void ColourWindowTakesOpaquePalettePixels()
    {
        World.Start(run: false);
        DrawManager dm = World.Draw;
        World.Stroke(100, 300, 200, 400);
        World.Do("tap Tools/Colour");
        // Opening the colour window hides the drawn lines until OK.
        Assert.False(dm.lines[0].gameObject.activeSelf);
        World.Do("tap ColorWindow/Presets/Preset1");
        World.Do("press 170 520"); // a transparent corner of the palette
        // After the press on a transparent pixel preset 1 reads pure red; dragging onto the white
        // centre picks white, and the slider then sets alpha 0.5.
        Assert.Equal(new Color(1, 0, 0), dm.colorPresets[1].color);
        World.Do("move 400 740"); // its white centre
        World.Do("release");
        World.Do("slider ColorWindow/TransparencySlider 0.5");
        Assert.Equal(new Color(1, 1, 1, 0.5f), dm.colorPresets[1].color);
        World.Do("tap ColorWindow/OK");
        Assert.True(dm.lines[0].gameObject.activeSelf);
    }

    [Fact]
    public void SaveWritesSnapshotInsideDataPath()
    {
        World.Start(run: false);
        World.Do("tap Tools/Share");
        Assert.NotNull(World.Find("ShareButtons/Save"));
        // The share panel offers Save but no Mail button.
        Assert.Null(World.Find("ShareButtons/Mail"));
        World.Do("tap ShareButtons/Save");
        World.Frames(1);
        // The file name joins the day and month unpadded, then 1, under Application.dataPath.
        string file = Path.Combine(Application.dataPath, "Picture" + DateTime.Now.Day + DateTime.Now.Month + "1.jpg");
        ImageResult image = ImageResult.FromMemory(File.ReadAllBytes(file));
        // The snapshot must be 800 by 1280 pixels.
        Assert.Equal(800, image.Width);
        Assert.Equal(1280, image.Height);
        Assert.Equal("Snapshot taken", World.Tip);
    }

    [Fact]
    public void FpsCounterShowsTheFrameRate()
    {
        World.Start(run: false);
        // 600 ms of wall-clock time pass before the frame, and exactly one GUI label must begin
        // with FPS: followed by a digit from 1 to 9.
        Thread.Sleep(600);
        World.Frames(1);
        Assert.Matches(@"^FPS:[1-9]", GUI.labels.Single());
    }

    [Fact]
    public void LocalizedTextShowsTheLanguageString()
    {
        World.Start(run: false);
        // The New lessons item's text must read New lessons right after the first frame.
        Assert.Equal("New lessons", World.Text("li_cat_new/txt"));
    }

    [Fact]
    public void TooltipHidesAfterItsTime()
    {
        World.Start(run: false);
        World.Do("tap Tools/Mode");
        Assert.NotNull(World.Find("tooltip/backgroud"));
        // One frame of 2.1 s must be enough to hide the tooltip the mode tap showed.
        World.Frames(1, 2.1f);
        Assert.False(World.Find("tooltip").GetComponent<gTooltip>().IsVisible);
    }
}
