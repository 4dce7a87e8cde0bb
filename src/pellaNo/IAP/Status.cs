namespace pellaNo.IAP
{
	/// <summary>
	/// Outcome of a store request: a purchase went through or failed, a restore gave back an owned
	/// product (Restored, once per product) or finished (RestoreSuccess).
	/// </summary>
	public enum Status
	{
		Failed,
		Purchased,
		Restored,
		RestoreSuccess
	}
}
