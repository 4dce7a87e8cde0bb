using System.Collections.Generic;

/// <summary>
/// Definition of one hunt-and-peck (a row of the hunt definitions): the scene it is in, the name
/// of its target (the task whose option starts it), the items hidden in the scene that the player
/// taps to find, the reward for finding them all, and the seconds before it can be played again.
/// </summary>
public class gtHuntPeckDef
{
    public string SceneId { get; set; }

    public string TargetName { get; set; }

    public List<string> Items { get; set; }

    public string RewardName { get; set; }

    public int RewardAmount { get; set; }

    public int Cooldown { get; set; }
}
