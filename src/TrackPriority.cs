/// <summary>
/// The priority an audio track plays with (pellaNo.Manager.AudioTrack.Priority).
/// </summary>
public enum TrackPriority
{
}
