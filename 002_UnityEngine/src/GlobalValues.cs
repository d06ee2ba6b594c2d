/// <summary>
/// Static map and POI IDs that MainController overwrites before loading scenes.
/// </summary>
public class GlobalValues
{
    public static  int MapID = 163;
    public static int PoiID = 109;
}
