// Stand-in for the SponsorPay (Fyber) offer-wall SDK: only the plugin types the game holds on to.
namespace SponsorPay
{
	public class SponsorPayPlugin
	{
	}
}

public class SponsorPayPluginMonoBehaviour
{
	public static SponsorPay.SponsorPayPlugin PluginInstance;
}
