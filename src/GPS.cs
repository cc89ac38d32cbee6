/// <summary>
/// Device position sent in the header of every table action. There is no location device here,
/// so the position is 0,0 unless set.
/// </summary>
public class GPS
{
    static readonly GPS _instance = new GPS();

    public static GPS Instance { get { return _instance; } }

    public float Latitude { get; set; }
    public float Longitude { get; set; }
}
