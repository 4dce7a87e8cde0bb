// Stand-in for the Helpshift SDK (in-app support: FAQs, conversations, user metadata): each call
// is written to standard output; nothing is shown and no native callback is sent.
using System.Collections.Generic;

namespace Helpshift
{
	public class HelpshiftSdk
	{
		static HelpshiftSdk instance;

		HelpshiftSdk()
		{
		}

		public static HelpshiftSdk getInstance()
		{
			if (instance == null)
			{
				instance = new HelpshiftSdk();
			}
			return instance;
		}

		public void install()
		{
			Plugins.SdkLog.Call("HelpshiftSdk.install");
		}

		public void getNotificationCount(bool isAsync)
		{
			Plugins.SdkLog.Call("HelpshiftSdk.getNotificationCount", isAsync);
		}

		public void setUserIdentifier(string identifier)
		{
			Plugins.SdkLog.Call("HelpshiftSdk.setUserIdentifier", identifier);
		}

		public void updateMetaData(Dictionary<string, object> metaData)
		{
			Plugins.SdkLog.Call("HelpshiftSdk.updateMetaData", metaData);
		}

		public void showFAQs()
		{
			Plugins.SdkLog.Call("HelpshiftSdk.showFAQs");
		}

		public void showConversation()
		{
			Plugins.SdkLog.Call("HelpshiftSdk.showConversation");
		}
	}
}
