public class H2DApp
{
    public int ID;
    public string Name;
    public int OrderID;
    public int Lessons;
    public int CategoryID;
    public string IconPath;
    public H2DLesson[] LessonsList; // filled only by gStorage.GetLessonsByFlag
}
