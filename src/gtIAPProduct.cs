/// <summary>
/// A product of the in-app store, as the store modules (gtIAPModule) know it: its store id. The
/// game's IAPProduct gives the id and adds what the product gives and costs.
/// </summary>
public interface gtIAPProduct
{
	string ProductId { get; }
}
