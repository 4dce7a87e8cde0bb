/// <summary>
/// Tells listeners the outcome of a purchase receipt check (gtIAP.OnReceiptVerified).
/// </summary>
public delegate void ReceiptVerifyDelegate<T>(bool isValid, pellaNo.IAP.Status status, T relatedProduct);
