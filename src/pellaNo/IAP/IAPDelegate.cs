/// <summary>
/// Tells listeners that a purchase or restore changed status (gtIAP.OnIAPStatusChanged, and the
/// callback each gtIAPModule reports through). The product is default(T) when none applies.
/// </summary>
public delegate void IAPDelegate<T>(pellaNo.IAP.Status status, T relatedProduct);
