/// <summary>
/// Plain field holder for one category, with no behaviour of its own.
/// </summary>
public class H2DCategory
{
    public int ID;
    public string Name;
    public int OrderID;
    public string IconPath;
    public int NewCount;
}
