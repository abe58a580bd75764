/// <summary>
/// Application-wide state shared by the forms.
/// </summary>
public static class Globals
{
    public const string LI_CAT_OBJECT_NAME = "li_cat";

    public static int CurrentStage; // 0 - categories, 1 - lessons list, 2 - lesson
    public static bool IsAppRated; // the rate box has been offered in this session
    public static bool IsAppBlackMode;
}
