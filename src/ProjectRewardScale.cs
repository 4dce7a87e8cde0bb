/// <summary>
/// A project prefix's multiplier for the reward of the same name.
/// </summary>
public class ProjectRewardScale
{
	public string Name { get; set; }
	public double Scale { get; set; }
}
