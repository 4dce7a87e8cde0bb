/// <summary>
/// Holds a featured id with its custom background and a start and end time, all set through the
/// constructor.
/// </summary>
public class FeaturedItem {
    public FeaturedItem(string i, string c, uint s, uint e) {
        featuredId = i;
        custBackground = c;
        startTime = s;
        endTime = e;
    }

    public string featuredId = string.Empty;
    public string custBackground = string.Empty;
    public uint startTime;
    public uint endTime;
}
