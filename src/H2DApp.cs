public class H2DApp
{
    public int ID;
    public string Name;
    public int OrderID;
    public int Lessons;
    public int CategoryID;
    public string IconPath;
    public int Version; // the stored version: 0 while the app's lessons list is not loaded (new or changed on the server)
    public H2DLesson[] LessonsList; // filled only by gStorage.GetLessonsByFlag
}
