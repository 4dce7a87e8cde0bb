/*
 * Holds a named set of music tracks plus one ambient track, and cycles through the music tracks in
 * a loop as Use is called.
 */
namespace pellaNo.Manager
{
  public class BackgroundAudioTrack
  {
    
    private AudioTrack[] musicTracks;
    private int currentMusicIndex;

    public BackgroundAudioTrack(string name, AudioTrack[] musicTracks, AudioTrack ambientTrack)
    {
      Name = name;
      this.musicTracks = musicTracks;
      AmbientTrack = ambientTrack;
    }
    
    public string Name { get; private set; }
    
    public AudioTrack CurrentMusicTrack
    {
      get { return musicTracks[currentMusicIndex]; }
    }
    
    public AudioTrack AmbientTrack { get; private set; }
    
    public void Use()
    {
      // Steps the index and wraps after the last track, so three tracks go 0, 1, 2, 0.
      currentMusicIndex = (currentMusicIndex + 1) % musicTracks.Length;
    }
  }
}
