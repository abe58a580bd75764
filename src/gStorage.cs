/*
 * Keeps a local XML store of apps and their lessons, saved as storage.xml under Unity's temporary
 * cache path, and merges it with catalogue XML fetched through mTools.GetXML (main app list,
 * category list and per-app lesson lists). CreateStorage loads or seeds the store;
 * InvalidateStorage brings in a newer main list; CheckStorage then calls UpdateStorage for every
 * app whose stored version differs, replacing its lessons while carrying their flags over. Query
 * methods turn the XML into H2DCategory, H2DApp and H2DLesson arrays and hide black-marked entries
 * unless Globals.IsAppBlackMode is on. Flag setters change lesson bit flags and raise
 * IsStorageChanged, which SaveStorage reads. Awake must run first to set db_name, and gXMLData
 * must be loaded before any member that reads it.
 */
using System;
using UnityEngine;
using System.Xml.Linq;
using System.Linq;

public class gStorage : MonoBehaviour
{
    public delegate void gStorageEvent();
    /// <summary>
    /// Raised at the end of InvalidateStorage, after the merged store has been saved, and only when
    /// a newer main list was merged.
    /// </summary>
    public static event gStorageEvent OnInvalidate;

    #region Variables

    /// <summary>
    /// Assigned in Awake, so it refers to the most recently awakened component.
    /// </summary>
    public static gStorage instance;


    /// <summary>
    /// Full path of the saved store, built by Init during Awake.
    /// </summary>
    private static string db_name;

    /// <summary>
    /// Category catalogue; GetCategories and GetCategoryById read categories from it by id.
    /// </summary>
    private static XDocument gXMLCats = null;
    /// <summary>
    /// The local store and the only document written to disk; every query and flag setter reads or
    /// edits it.
    /// </summary>
    private static XDocument gXMLData = null;
    /// <summary>
    /// Latest main app list. CreateStorage clears it so that CheckStorage re-reads it from mTools.
    /// </summary>
    private static XDocument gXMLMain = null;

    /// <summary>
    /// Set by the flag setters and cleared by every SaveStorage call, forced or not.
    /// </summary>
    public static bool IsStorageChanged = false;

    public static int Version
    {
        get
        {
            return (int)gXMLData.Element("apps").Element("version");
        }
    }

    public static int VersionCategories
    {
        get
        {
            return (int)gXMLCats.Element("apps").Element("version");
        }
    }
    #endregion

    /// <summary>
    /// mTools is initialised before the storage path is built and before any method here calls
    /// mTools.GetXML.
    /// </summary>
    void Awake()
    {
        instance = this;
        mTools.Init();
        Init();
    }


    void Init()
    {
        db_name = Application.temporaryCachePath + "/storage.xml";
    }

    /// <summary>
    /// Writes gXMLData only when a flag setter reported a change or bForce is true; the changed
    /// flag is reset either way.
    /// </summary>
    public static void SaveStorage(bool bForce = false)
    {
        if (IsStorageChanged || bForce)
            gXMLData.Save(db_name);
        IsStorageChanged = false;
    }

    /// <summary>
    /// Both catalogues are replaced before the version test. If the stored version is already equal
    /// or newer, the method returns early: nothing is merged, nothing is saved and OnInvalidate is
    /// not raised.
    /// </summary>
    public static void InvalidateStorage()
    {
        gXMLMain = XDocument.Parse(mTools.GetXML("maindatalist"));

        gXMLCats = XDocument.Parse(mTools.GetXML("categorylist"));

        if ( Version >= (int)gXMLMain.Element("apps").Element("version") )
            return;

        // Обновим версию для тех групп, что были обновлены
        gXMLData.Element("apps").Element("version").Value = gXMLMain.Element("apps").Element("version").Value;
        
        // The "new" markers only last for one catalogue version. Every app's isNew element is
        // removed here, and FLAG_NEW is cleared from every lesson below; for example, flags of
        // FLAG_NEW | 1 become 1.
        foreach ( var app in gXMLData.Descendants("app") )
        {
            if (app.Element("isNew") != null)
                app.Element("isNew").Remove();
        }
        
        var newLessons = from el in gXMLData.Descendants("lesson") where el.Element("flags") != null && ( (int)el.Element("flags") & li_h_props.FLAG_NEW) == li_h_props.FLAG_NEW select el;
        
        foreach ( var item in newLessons )
        {
            int flag = (int)item.Element("flags");
            flag &= ~li_h_props.FLAG_NEW;
            
            item.Element("flags").Value = flag.ToString();
        }
        
        // Добавим новые приложения, если таковые появились.
        foreach ( XElement node in gXMLMain.Descendants("app") )
        {

            // Apps are matched by their integer id. An app missing from the store is copied in
            // with isNew = 1 and version 0, so CheckStorage sees a version mismatch and downloads
            // its lessons. An existing app gets its metadata overwritten instead.
            if ( (from x in gXMLData.Descendants("app") where (int)x.Attribute("id") == (int)node.Attribute("id") select x).Any() == false )
            {
                XElement el = new XElement("app",
                           new XAttribute("id", Convert.ToInt32(node.Attribute("id").Value)),
                           new XElement("name", node.Element("name").Value),
                           new XElement("lessons", Convert.ToInt32(node.Element("lessons").Value)),
                           new XElement("orderid", Convert.ToInt32(node.Element("order").Value)),
                           new XElement("categoryid", Convert.ToInt32(node.Element("category").Value)),
                           new XElement("black", Convert.ToInt32(node.Element("black").Value)),
                           new XElement("isNew", 1),    // Означает, что приложение недавнее, данный признак сбросится после просмотра
                           new XElement("version", 0)   // Помечаем, что приложение не обновленно
                           );
                   
                gXMLData.Element("apps").Add ( el );
            }
            else
            {
                XElement el = gXMLData.Descendants("app").Where( x => (int)x.Attribute("id") == (int)node.Attribute("id") ).First();
                el.Element("name").Value = node.Element("name").Value;
                el.Element("lessons").Value = node.Element("lessons").Value;
                el.Element("orderid").Value = node.Element("order").Value;
                el.Element("categoryid").Value = node.Element("category").Value;
                el.Element("black").Value = node.Element("black").Value;
                                
                // A stored app older than the catalogue has its version reset to 0, which keeps it
                // unequal to the catalogue version so that CheckStorage reloads it.
                if ( Convert.ToInt32 ( el.Element("version").Value ) < Convert.ToInt32( node.Element("version").Value ) )
                {
                    // Обнуляем, так как признак обновления этой группы прошла
                    el.Element("version").Value = "0";
                }
            }
        }

        // The metadata edits above do not set IsStorageChanged, so a forced save is needed to
        // persist them.
        CheckStorage();

        SaveStorage(true);

        if ( OnInvalidate != null )
            OnInvalidate();
    }

    public static void CheckStorage()
    {
        // gXMLMain is loaded lazily; an empty string from mTools leaves it null and the check is
        // skipped.
        if (gXMLMain == null)
        {
            string local_xml = mTools.GetXML("maindatalist");
            if (local_xml.Length > 0)
                gXMLMain = XDocument.Parse(local_xml);
        }
        
        if (gXMLMain == null )
            return;

        // The join pairs apps by id, so apps present in only one document are ignored. Any version
        // difference, older or newer, triggers a reload, and UpdateStorage's result is not
        // checked.
        var changedApps = 
            from p in gXMLMain.Descendants("app")
            join c in gXMLData.Descendants("app")
            on (int)p.Attribute("id") equals (int)c.Attribute("id")
            where ((int)p.Element("version") != (int)c.Element("version"))
            select new { appid =(int)p.Attribute("id") };

        foreach ( var item in changedApps )
            UpdateStorage( item.appid );
    }

    /// <summary>
    /// Seeds the store from the bundled "storage" XML when no file exists. The lessons of the app
    /// named by the "appid" parameter get FLAG_FAVORITE set. The unforced save only writes if
    /// SetAppFlags visited at least one lesson; otherwise the seed stays in memory only and the
    /// file check below still fails.
    /// </summary>
    public void CreateStorage(bool bUpdate = false)
    {
        //Прочитаем 
        gXMLCats = XDocument.Parse(mTools.GetXML("categorylist"));
        
        gXMLMain = null;
        
        if (!System.IO.File.Exists(db_name))
        {
            gXMLData = XDocument.Parse(mTools.GetXML("storage"));
            int appid = Convert.ToInt32(mTools.getParamsXMLValueProxy("appid"));
            if ( appid > 0)
                SetAppFlags(appid, li_h_props.FLAG_FAVORITE, false);
            SaveStorage(false);
        }
        
        // The file is read only when nothing is in memory, so repeated calls keep the current
        // document. Clearing gXMLMain above makes CheckStorage fetch a fresh main list.
        if (System.IO.File.Exists(db_name) && gXMLData == null)
            gXMLData = XDocument.Load(db_name);
        
        CheckStorage();
    }

    /// <summary>
    /// Returns false when mTools gives no lesson list for the app. The app must already exist in
    /// gXMLData, because First() throws when there is no match.
    /// </summary>
    public static bool UpdateStorage(int appid)
    {
        string local_xml = mTools.GetXML("listdata", appid);

        XDocument gXML = null;
        if (local_xml.Length > 0)
            gXML = XDocument.Parse(local_xml);

        if (gXML == null)
            return false;
        
        var appnode = gXMLData.Descendants("app").Where(el => (int)el.Attribute("id") == appid).First();
        
        // Outside black mode, incoming lessons with black = 1 are dropped before the merge. The
        // removal only runs when at least one lesson carries a black element.
        if (!Globals.IsAppBlackMode)
        {
            var hasBlack = gXML.Descendants("lesson").Where(x => x.Elements("black").Any()).Any();
            if (hasBlack)
                gXML.Descendants("lesson").Where(x => (int)x.Element("black") == 1).Remove();
        }

        // The app takes the version of the downloaded list, so the next CheckStorage sees no
        // difference for it.
        if (appnode.Element("version") == null)
            appnode.Add(new XElement("version", gXML.Element("app").Element("version").Value));
        else
            appnode.Element("version").Value = gXML.Element("app").Element("version").Value;

        if (appnode.Element("isNew") != null)
            appnode.Element("isNew").Remove();

        // Incoming lessons whose id is not yet stored under this app are marked FLAG_NEW.
        foreach (var l in gXML.Descendants("lesson"))
        {
            if ((from x in appnode.Descendants("lesson") where (int)x.Attribute("id") == (int)l.Attribute("id") select x).Any() == false )
                l.Add(new XElement("flags", li_h_props.FLAG_NEW));
        }

        // Flags of stored lessons are copied onto the incoming lessons with the same id. Stored
        // lessons without flags are skipped, and flags of lessons no longer in the list are lost.
        // All stored lessons are then removed and replaced by the incoming set.
        if (appnode.Descendants("lesson") != null)
        {
            var lnodes = appnode.Descendants("lesson");

            foreach (var l in lnodes)
            {
                if (l.Element("flags") == null)                    
                    continue;

                XElement el =  gXML.Descendants("lesson") .Where(x => (int)x.Attribute("id") == (int)l.Attribute("id")).FirstOrDefault();
                if ( el != null )
                    el.Add ( new XElement("flags", l.Element("flags").Value) );                        
            }
            
            appnode.Descendants("lesson").Remove();
        }
        
        appnode.Add(gXML.Descendants("lesson"));
        SaveStorage(true);
        return true;
    }

    /// <summary>
    /// Joins visible apps to their catalogue categories and keeps categories whose order is 0 or
    /// more, sorted by that order. Distinct drops repeats of the same category node that several
    /// apps produce.
    /// </summary>
    public static H2DCategory[] GetCategories()
    {        
        var shownCategories = (from el in gXMLData.Descendants("app")
            join c in gXMLCats.Descendants("app")
            on (int)el.Element("categoryid") equals (int)c.Attribute("id")
            where ((int)el.Element("black")==0 || (int)el.Element("black") == Convert.ToInt32(Globals.IsAppBlackMode)) && (int)c.Element("order") >= 0
            orderby (int)c.Element("order")
            select c).ToList().Distinct();

        

        int categories_count = 0;
        H2DCategory[] categories = new H2DCategory[shownCategories.Count()];

        foreach (var item in shownCategories)
        {
            H2DCategory cat = new H2DCategory();

            // The short name is used when present, otherwise the full name.
            cat.Name = ((string)item.Element("shortname") != null ? item.Element("shortname").Value : item.Element("name").Value);
            cat.ID = (int)item.Attribute("id");
            cat.OrderID = (int)item.Element("order");
            cat.IconPath = string.Empty;
            cat.NewCount = GetCategoryFlagCount(cat.ID, li_h_props.FLAG_NEW);

            categories[categories_count] = cat;
            categories_count++;
        }

        // An empty result gives null rather than an empty array; the other array getters do the
        // same.
        if (categories_count > 0)
            return categories;
        else
            return null;
    }

    /// <summary>
    /// Looks only at the catalogue, so a category is found even if no stored app uses it. Name
    /// always comes from "name", never "shortname".
    /// </summary>
    public static H2DCategory GetCategoryById(int id)
    {
        var matches = from c in gXMLCats.Descendants("app") where (int)c.Attribute("id")== id select c;
        matches = matches.Distinct().ToList();
        if ( matches.Count() == 0)
            return null;
        else
            return new H2DCategory { Name = (string)matches.ElementAt(0).Element("name"), ID = (int)matches.ElementAt(0).Attribute("id"), OrderID = (int)matches.ElementAt(0).Element("order"), IconPath = string.Empty };
    }

    /// <summary>
    /// Counts visible lessons in the category whose flags contain every bit of flag. Lessons are
    /// tied to a category through their parent app's categoryid.
    /// </summary>
    public static int GetCategoryFlagCount(int categoryid, int flag)
    {
        int total_count = 0;
        
        var flaggedLessons = from el in gXMLData.Descendants("lesson") where ((int)el.Element("black") == 0 || (int)el.Element("black") == Convert.ToInt32(Globals.IsAppBlackMode)) && (int)el.Parent.Element("categoryid") == categoryid && el.Element("flags") != null && ((int)el.Element("flags") & flag) == flag select new { id = (int)el.Attribute("id") };

        total_count = flaggedLessons.Count();
        // With no flagged lessons, it counts the declared lesson totals of new apps instead, whose
        // lessons are not downloaded yet. For example, two new apps with lessons 5 and 3 give 8.
        if ( total_count == 0)
        {
            var newApps = from el in gXMLData.Descendants("app") where ((int)el.Element("black") == 0 || (int)el.Element("black") == Convert.ToInt32(Globals.IsAppBlackMode)) && (int)el.Element("categoryid") == categoryid && el.Element("isNew") != null && (int)el.Element("isNew") == 1 select new { count = (int)el.Element("lessons") };
            foreach (var el in newApps)
                total_count += el.count;
        }
        
        return total_count;
    }

    /// <summary>
    /// Visible apps in the category, sorted by orderid. Lessons is left at 0, and Version comes
    /// from the stored app.
    /// </summary>
    public static H2DApp[] GetAppsByCategory(int CategoryID)
    {
        var appNodes = from app in gXMLData.Descendants("app") where ((int)app.Element("black") == 0 || (int)app.Element("black") == Convert.ToInt32(Globals.IsAppBlackMode)) && (int)app.Element("categoryid") == CategoryID orderby (int)app.Element("orderid") select app;

        int apps_count = 0;
        H2DApp[] result = new H2DApp[appNodes.Count()];
        foreach (var item in appNodes)
        {
            H2DApp app = new H2DApp();

            app.Name = (string)item.Element("name");
            app.ID = (int)item.Attribute("id");
            app.OrderID = (int)item.Element("orderid");
            app.Lessons = 0;
            app.CategoryID = CategoryID;
            app.IconPath = string.Empty;
            app.Version = (int)item.Element("version");
            result[apps_count] = app;
            apps_count++;
        }

        if (apps_count > 0)
            return result;
        else
            return null;
    }

    /// <summary>
    /// No black filter and no Version here. Callers take element [0], so the id must exist.
    /// </summary>
    public static H2DApp[] GetAppsById(int appid)
    {
        var appNodes = from app in gXMLData.Descendants("app") where (int)app.Attribute("id") == appid select app;

        int apps_count = 0;
        H2DApp[] result = new H2DApp[appNodes.Count()];
        foreach (var item in appNodes)
        {
            H2DApp app = new H2DApp();

            app.Name = (string)item.Element("name");
            app.ID = (int)item.Attribute("id");
            app.OrderID = (int)item.Element("orderid");
            app.CategoryID = (int)item.Element("categoryid");
            app.Lessons = 0;
            app.IconPath = string.Empty;
            result[apps_count] = app;
            apps_count++;
        }

        if (apps_count > 0)
            return result;
        else
            return null;
    }

    public static H2DApp[] GetAppsByname()
    {
        return null;
    }

    public static H2DLesson[] GetLessonsByCategory(int CategoryID)
    {
        // Lessons are read as direct children of an app through Parent. A missing diamond or flags
        // element gives 0, and results are sorted by lesson order.
        var lessonRows = from el in gXMLData.Descendants("lesson") where ((int)el.Element("black") == 0 || (int)el.Element("black") == Convert.ToInt32(Globals.IsAppBlackMode)) && (int)el.Parent.Element("categoryid") == CategoryID orderby (int)el.Element("order") select new { id = (int)el.Attribute("id"), name = (string)el.Element("name"), appid = (int)el.Parent.Attribute("id"), categoryid = (int)el.Parent.Element("categoryid"), order = (int)el.Element("order"), rate = (int)el.Element("rate"), locked = (int)el.Element("lock"), price = Convert.ToInt32(el.Element("diamond") != null ? el.Element("diamond").Value : "0"), flags = Convert.ToInt32(el.Element("flags") != null ? el.Element("flags").Value : "0") };

        int lessons_count = 0;
        H2DLesson[] lessons = new H2DLesson[lessonRows.Count()];

        foreach (var item in lessonRows)
        {
            H2DLesson lesson = new H2DLesson();
            
            lesson.ID = item.id;
            lesson.Name = item.name;
            lesson.OrderID = item.order;
            lesson.Lock = item.locked;

            lesson.AppID = item.appid;
            lesson.CategotyID = item.categoryid;
            lesson.Price = item.price;
            lesson.Flags = item.flags;

            // The icon path is built from app id and lesson id through mTools.GetContentPath.
            lesson.IconPath = mTools.GetContentPath(lesson.AppID, lesson.ID, -2) + "/icon.png";

            lessons[lessons_count] = lesson;
            lessons_count++;
        }

        if (lessons_count > 0)
            return lessons;
        else
            return null;
    }

    public static H2DLesson[] GetLessonsByAppId(int appid)
    {
        // Same projection as GetLessonsByCategory, restricted to one app's lessons.
        var lessonRows = from el in gXMLData.Descendants("lesson") where ((int)el.Element("black") == 0 || (int)el.Element("black") == Convert.ToInt32(Globals.IsAppBlackMode)) && (int)el.Parent.Attribute("id") == appid orderby (int)el.Element("order") select new { id = (int)el.Attribute("id"), name = (string)el.Element("name"), appid = (int)el.Parent.Attribute("id"), categoryid = (int)el.Parent.Element("categoryid"), order = (int)el.Element("order"), rate = (int)el.Element("rate"), locked = (int)el.Element("lock"), price = Convert.ToInt32(el.Element("diamond") != null ? el.Element("diamond").Value : "0"), flags = Convert.ToInt32(el.Element("flags") != null ? el.Element("flags").Value : "0") };

        int lessons_count = 0;
        H2DLesson[] lessons = new H2DLesson[lessonRows.Count()];

        foreach (var item in lessonRows)
        {
            H2DLesson lesson = new H2DLesson();
            
            lesson.ID = item.id;
            lesson.Name = item.name;
            lesson.OrderID = item.order;
            lesson.Lock = item.locked;

            lesson.AppID = item.appid;
            lesson.CategotyID = item.categoryid;
            lesson.Price = item.price;
            lesson.Flags = item.flags;

            lesson.IconPath = mTools.GetContentPath(lesson.AppID, lesson.ID, -2) + "/icon.png";
            
            lessons[lessons_count] = lesson;
            lessons_count++;
        }

        if (lessons_count > 0)
            return lessons;
        else
            return null;
    }
    

    // Возвращает список приложений, которые содержат уроки с необходимым флагом, если флаг это 8, то возвращает и приложения (их как бы много)
    public static H2DApp[] GetLessonsByFlag(int flag)
    {
        // For FLAG_NEW, new apps are listed first and have no LessonsList. Lessons carrying the
        // flag are then sorted by parent orderid and app id, so each app's lessons form one run in
        // document order. Each run appends a fresh H2DApp whose LessonsList grows one lesson at a
        // time. No black filter is applied to these lessons.
        H2DApp app = null;
        H2DApp[] thisapps = new H2DApp[0];

        int apps_count = 0;
        if (flag == li_h_props.FLAG_NEW)
        {
            var newApps = from el in gXMLData.Descendants("app") where ((int)el.Element("black") == 0 || (int)el.Element("black") == Convert.ToInt32(Globals.IsAppBlackMode)) && (el.Element("isNew") != null && (int)el.Element("isNew") == 1) orderby (int)el.Element("orderid") select new { appid = (int)el.Attribute("id") };

            thisapps = new H2DApp[newApps.Count()];
            foreach (var el in newApps)
            {
                app = gStorage.GetAppsById(el.appid)[0];
                thisapps[apps_count] = app;
                apps_count++;
            }
        }

        int lessons_count = 0;

        var lessonRows = from el in gXMLData.Descendants("lesson") where el.Element("flags") != null && ((int)el.Element("flags") & flag) == flag orderby (int)el.Parent.Element("orderid"), (int)el.Parent.Attribute("id") select new { id = (int)el.Attribute("id"), name = (string)el.Element("name"), appid = (int)el.Parent.Attribute("id"), categoryid = (int)el.Parent.Element("categoryid"), order = (int)el.Element("order"), rate = (int)el.Element("rate"), locked = (int)el.Element("lock"), price = Convert.ToInt32(el.Element("diamond") != null ? el.Element("diamond").Value : "0"), flags = Convert.ToInt32(el.Element("flags") != null ? el.Element("flags").Value : "0") };

        if (lessonRows == null)
            return null;

        lessons_count = 0;
        int last_appid = 0;

        foreach (var item in lessonRows)
        {
            // A new group starts whenever the app id changes from the previous lesson; last_appid
            // starts at 0.
            if (last_appid != item.appid)
            {
                app = gStorage.GetAppsById(item.appid)[0];

                Array.Resize(ref thisapps, thisapps.Length + 1);
                thisapps[thisapps.Length - 1] = app;

                app.LessonsList = new H2DLesson[0];
                last_appid = item.appid;
            }

            H2DLesson lesson = new H2DLesson();
            
            lesson.ID = item.id;
            lesson.Name = item.name;
            lesson.OrderID = item.order;
            lesson.Lock = item.locked;

            lesson.AppID = item.appid;
            lesson.CategotyID = item.categoryid;
            lesson.Price = item.price;
            lesson.Flags = item.flags;

            lesson.IconPath = mTools.GetContentPath(lesson.AppID, lesson.ID, -2) + "/icon.png";

            Array.Resize(ref app.LessonsList, app.LessonsList.Length + 1);
            app.LessonsList[app.LessonsList.Length - 1] = lesson;
            lessons_count++;
        }

        return thisapps;
    }

    public static int GetLessonFlags(int appid, int lessonid)
    {
        // The lesson is found by app id and lesson id, and First() throws if there is none. A
        // lesson with no flags element reports 0.
        XElement lesson = gXMLData.Descendants("lesson").Where(el => (int)el.Parent.Attribute("id") == appid && (int)el.Attribute("id") == lessonid).First();
        if (lesson.Element("flags") != null)
            return Convert.ToInt32(lesson.Element("flags").Value);
        else
            return 0;
    }
    /// <summary>
    /// Replaces the whole flag value. A change is recorded only when the value actually differs or
    /// the element is created, so an unforced SaveStorage skips no-op writes.
    /// </summary>
    public static void SetLessonFlags(int appid, int lessonid, int value)
    {
        XElement lesson = gXMLData.Descendants("lesson").Where(el => (int)el.Parent.Attribute("id") == appid).Where(el => (int)el.Attribute("id") == lessonid).First();

        if (lesson.Element("flags") != null)
        {
            if (Convert.ToInt32(lesson.Element("flags").Value) != value)
            {
                lesson.Element("flags").SetValue(value);
                IsStorageChanged = true;
            }
        }
        else
        {
            lesson.Add(new XElement("flags", value));
            IsStorageChanged = true;
        }
    }
    /// <summary>
    /// bResetFlag == true clears the bit and false sets it. A lesson with no "flags" element gets
    /// the bare flag value when the bit is set, and gets nothing when it is cleared.
    /// </summary>
    public static void SetAppFlags(int appid, int flag, bool bResetFlag = false)
    {
        // Every lesson of the app is visited; the ordering does not change the outcome.
        var appLessons = from el in gXMLData.Descendants("lesson") where (int)el.Parent.Attribute("id") == appid orderby (int)el.Element("order") select el;

        foreach (XElement lesson in appLessons)
        {
            if (lesson.Element("flags") != null)
            {
                int t = Convert.ToInt32(lesson.Element("flags").Value);

                if (bResetFlag)
                    t &= ~flag;
                else
                    t |= flag;

                lesson.Element("flags").SetValue(t);
            }
            else if (!bResetFlag)
                lesson.Add(new XElement("flags", flag));
            

            // Set for every lesson visited, even when its value did not change; an app with no
            // lessons leaves it untouched.
            IsStorageChanged = true;
        }
    }
}
