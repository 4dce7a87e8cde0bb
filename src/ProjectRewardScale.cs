/// <summary>
/// A project prefix's multiplier for the reward of the same name.
/// </summary>
[System.Serializable]
public class ProjectRewardScale
{
	public string Name;
	public double Scale;
}
