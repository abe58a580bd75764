/// <summary>
/// Field holder for one lesson; frmMain.AddLesson copies it into li_h_props.
/// </summary>
public class H2DLesson
{
    public int ID;
    public string Name;
    public int OrderID;
    public int Lock;
    public int AppID;
    public int CategotyID;
    public int Price;
    public int Flags;
    public string IconPath;
}
