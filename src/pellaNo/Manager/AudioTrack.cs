/*
 * Read-only record of a track's name, priority and interrupting flag, all set only by the
 * constructor.
 */
namespace pellaNo.Manager
{
    public class AudioTrack
    {
        public AudioTrack(string name, TrackPriority priority, bool isInterrupting)
        {
            Name = name;
            Priority = priority;
            IsInterrupting = isInterrupting;
        }

        public string Name { get; private set; }

        public TrackPriority Priority { get; private set; }

        public bool IsInterrupting { get; private set; }
    }
}
