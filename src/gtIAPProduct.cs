/// <summary>
/// A product of the in-app store, as the store modules (gtIAPModule) know it: its store id. The
/// game's IAPProduct adds what the product gives and costs.
/// </summary>
public class gtIAPProduct
{
    public string ProductId { get; protected set; }
}
