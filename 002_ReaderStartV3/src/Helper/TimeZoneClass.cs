namespace Helper
{
    public class TimeZoneClass
    {
    }
}
