/// <summary>
/// A piece of home furniture (or a pet, whose id is also a pet id) that can be bought and placed:
/// its id, display name and cash / K-Gems price.
/// </summary>
public class FurnitureDef
{
	public string Id = string.Empty;
	public string Name = string.Empty;
	public int SoftCost;
	public int HardCost;
}
