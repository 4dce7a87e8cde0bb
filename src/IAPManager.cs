/*
 * Builds the in-app product catalog from a CSV and reacts to store events for it. ParseProducts
 * sorts each product row into per-type lists plus a list of all products, records special tab rows
 * in a dictionary, and returns the Special and setup_iap products to the base class. When a
 * purchase or restore is reported, the handler sets VariableTable flags, counts the purchase,
 * redeems the product for the cached player and triggers a save. Receipt verification then either
 * flags the player and takes the count back, or logs revenue and analytics and runs the
 * receipt-time redemption. BeginPurchase and EndPurchase block and restore UI touches around a
 * purchase.
 */
using System.Collections.Generic;
using UnityEngine;

using Zenmetor.Lumberyard.Metrics;
using pellaNo.IAP;
using pellaNo.Manager;
using pellaNo.Utilities;
using com.adjust.sdk;

public class IAPManager : gtIAP<IAPProduct>
{
	/// <summary>
	/// Display data for one special store tab, filled from the row that follows a marker row in the
	/// product CSV.
	/// </summary>
	public class SpecialIAPTab
	{
		public string IconImageName
		{
			get;
			private set;
		}

		public string IconText
		{
			get;
			private set;
		}

		public int LevelLock
		{
			get;
			private set;
		}

		public string SpecialIconName
		{
			get;
			private set;
		}

		public SpecialIAPTab( string iconImageName, string iconText, int levelLock, string specialIconName )
		{
			IconImageName = iconImageName;
			IconText = iconText;
			LevelLock = levelLock;
			SpecialIconName = specialIconName;
		}
	}

	/// <summary>
	/// VariableTable key counting purchases. It goes up on each purchased or restored status, and
	/// down once when a purchase's receipt fails verification.
	/// </summary>
	public const string NumIapPurchasedVarKey = "num_iap_purchased";

	private Player player;
	private SaveGameManager saveGameMan;

	// List of all products by type
	private List<IAPProduct> allProducts = new List<IAPProduct>();
	/// <summary>
	/// These lists are filled only by ParseProducts, and allProducts holds every parsed product.
	/// </summary>
	private List<IAPProduct> energyProducts = new List<IAPProduct>();
	private List<IAPProduct> cashProducts = new List<IAPProduct>();
	private List<IAPProduct> gemProducts = new List<IAPProduct>();
	private Dictionary<string, SpecialIAPTab>  specialIAPTabs = new Dictionary<string, SpecialIAPTab>();
	private List<IAPProduct> dropletProducts = new List<IAPProduct>();

	public Dictionary<string, SpecialIAPTab> SpecialIAPTabs
	{
		get
		{
			return specialIAPTabs;
		}
		private set
		{
			specialIAPTabs = value;
		}
	}	

	// Public Functions
	public void EnterIAPPurchaseMode( bool enter )
	{
		// Leaving purchase mode runs the game's soft update check again.
		IsInIAPPurchaseMode = enter;

		if( !enter )
		{
			gtManager<GameManager>.Instance.CheckSoftUpdates();
		}
	}

	/// <summary>
	/// Returns the live list, so a caller that changes it changes the catalog.
	/// </summary>
	public List<IAPProduct> GetIAPProducts()
	{
		return allProducts;
	}

	/// <summary>
	/// Energy, Cash, KGems and Droplets return copies of their prepared lists. Other types, such as
	/// Special, are filtered from allProducts on each call. Either way the caller gets a new list.
	/// </summary>
	public List<IAPProduct> GetIAPProducts( IAPProduct.ProductType productType )
	{
		List<IAPProduct> productList = null;
		if( productType == IAPProduct.ProductType.Energy )
		{
			productList = new List<IAPProduct>( energyProducts );
		}
		else if( productType == IAPProduct.ProductType.Cash )
		{
			productList = new List<IAPProduct>( cashProducts );
		}
		else if( productType == IAPProduct.ProductType.KGems )
		{
			productList = new List<IAPProduct>( gemProducts );
		}
		else if( productType == IAPProduct.ProductType.Droplets )
		{
			productList = new List<IAPProduct>( dropletProducts );
		}
		else
		{
			productList = new List<IAPProduct>( allProducts.FindAll( ( IAPProduct product ) => { return product.Product == productType; } ) );
		}
		return productList;
	}

	/// <summary>
	/// Linear search by store id; returns null when the id is absent.
	/// </summary>
	public IAPProduct GetIAPProduct( string iapId )
	{
		var products = GetIAPProducts();
		for( int i = 0; i < products.Count; ++i )
		{
			if( products[i].ProductId == iapId )
			{
				return products[i];
			}
		}

		return null;
	}

	/// <summary>
	/// Touches are disabled even when no product is given, so every call must be paired with
	/// EndPurchase to re-enable them.
	/// </summary>
	public void BeginPurchase( IAPProduct product = null )
	{
		gtUIManager.AllowTouches = false;
		if( product != null )
		{
			Purchase( product );
		}
	}

	public void EndPurchase()
	{
		gtUIManager.AllowTouches = true;
	}

	public override void OnPostLoadInit()
	{
		// Both fields are assigned before the base call, so they are already set when base
		// initialization runs; the status handlers use them.
		player = GameManager.Instance.GetGtComponent<Player>();
		saveGameMan = GameManager.Instance.GetGtComponent<SaveGameManager>();
		base.OnPostLoadInit();
	}

	// Private Functions
	protected override void HandleIapStatusChanged( pellaNo.IAP.Status status, IAPProduct relatedProduct )
	{
		// Redemption happens here for both purchased and restored status, before receipt
		// verification reports.
		if( status == pellaNo.IAP.Status.Purchased || status == pellaNo.IAP.Status.Restored )
		{
			if( relatedProduct != null )
			{
				VariableTable variableTable = gtManager<GameManager>.Instance.GetGtComponent<VariableTable>();
				variableTable.SetValue( "has_purchased_iap", 1 );
				// Stores a time a fixed number of seconds past now.
				variableTable.SetValue( "next_show_ad_time", (int)pellaNo.gtTime.SecondsSince1970() + 2592000 );
				// Incremented here, and decremented in HandleReceiptVerified if the receipt turns
				// out invalid.
				variableTable.SetValue( NumIapPurchasedVarKey, variableTable.GetValue( NumIapPurchasedVarKey ) + 1 );

				relatedProduct.Redeem( player );
				saveGameMan.TriggerSave();
			}
		}

		if( status == pellaNo.IAP.Status.Failed )
		{
			// Add an IAP failure event to the analytics.
			if( relatedProduct != null )
			{
				AnalyticsManager analytics = GameManager.Instance.GetGtComponent<AnalyticsManager>();
				Dictionary<string, object> arguments = new Dictionary<string, object>();

				// Takes the text after the last dot of the id, so "store.pack.gems_small" gives
				// "gems_small". An id without a dot is used whole, because LastIndexOf returns -1.
				string purchaseOption = relatedProduct.ProductId.Substring( relatedProduct.ProductId.LastIndexOf( "." ) + 1 );

				analytics.AddPlayerData( arguments );
				analytics.AddIAPData( arguments, relatedProduct );

				// The cost is scaled by 100 and truncated to an int, so a cost of 4.99 is sent as
				// about 499, truncated rather than rounded.
				analytics.LogEvent( purchaseOption, "IAP", "IAP_FAIL", null,
					GameManager.Instance.GetGtComponent<Player>().Data.CurrentLevel, (int)( relatedProduct.Cost * 100 ), arguments );
			}
		}

		base.HandleIapStatusChanged ( status, relatedProduct );
	}

	protected override void HandleReceiptVerified ( bool isValid, pellaNo.IAP.Status status, IAPProduct relatedProduct )
	{
		// The base handler runs first, before any flags or rewards here.
		base.HandleReceiptVerified ( isValid, status, relatedProduct );
		{
			VariableTable variableTable = gtManager<GameManager>.Instance.GetGtComponent<VariableTable>();

			// The receipt was invalid, so save the player as a cheater.
			if( !isValid )
			{
				// Any invalid receipt sets this flag, whatever the status.
				variableTable.SetValue( "is_cheater", 1 );

				if( status == pellaNo.IAP.Status.Purchased ){
					int numIAPs = variableTable.GetValue( NumIapPurchasedVarKey );
					// The count is lowered only when it is positive, so this path never takes it
					// below zero.
					if( numIAPs > 0 )
					{
						variableTable.SetValue( NumIapPurchasedVarKey, numIAPs - 1 );
					}
				}
			}

			// The receipt was verified, so begin with the rewards.
			else if( status == pellaNo.IAP.Status.Purchased )
			{
				// Adjust event
				AdjustEvent adjustEvent = new AdjustEvent( "ADJUST_EVENT_TOKEN" );
				// Revenue is reported in USD using the product's cost from the CSV.
				adjustEvent.setRevenue( relatedProduct.Cost, "USD" );
				Adjust.trackEvent( adjustEvent );

				AnalyticsManager analytics = GameManager.Instance.GetGtComponent<AnalyticsManager>();

				analytics.LogIAPEvent( relatedProduct );
				analytics.UpdateMoneySpent ( relatedProduct );

				// Only Droplets products do anything at this stage; all other grants already
				// happened in Redeem on the status change.
				relatedProduct.RedeemOnReceipt( player );
			}
		}
	}

	protected override List<IAPProduct> ParseProducts( TextAsset iapText )
	{
		// Row 0 is treated as a header.
		List<List<string>> iapData = gtCSV.GetCSVDataFromTextAsset( iapText );

		int numProducts = iapData.Count;
		List<IAPProduct> soloProducts = new List<IAPProduct>( numProducts );

		// Capacities are sized to the row count to avoid regrowth while appending.
		allProducts.Capacity = numProducts;
		energyProducts.Capacity = numProducts;
		cashProducts.Capacity = numProducts;
		gemProducts.Capacity = numProducts;

		// The loop variable is also advanced inside the body when a tab row is consumed.
		for( int line = 1; line < numProducts; ++line )
		{
			List<string> parse = iapData[line];
			int cell = 0;

			// A row whose first cell is blank or starts with '#' is not a product; the else branch
			// reads the row after it as a special tab definition.
			if( !string.IsNullOrEmpty( parse[0] ) && parse[0][0] != '#' )
			{
				string type = parse[cell++];

				IAPProduct.SetUpType setUp = IAPProduct.SetUpType.Iap;
				List<IAPProduct> productList = null;

				bool bankOnHead = false;

				// setup_iap keeps the default Iap setup type and also puts the product in the
				// returned list. A row with an unrecognized setup type is skipped.
				if( type == "setup_iap" )
				{
					bankOnHead = true;
				}
				else if( type == "setup_energy" )
				{
					setUp = IAPProduct.SetUpType.Energy;
				}
				else if( type == "setup_free" )
				{
					setUp = IAPProduct.SetUpType.Free;
				}
				else
				{
					gtLogger.LogError( "iap", "Unrecognized Pack Type! row: {0}", line );
					continue;
				}

				string id = parse[cell++];

				string productTypeStr = parse[cell++];
				// Enum.Parse throws on a type name that matches no ProductType member.
				IAPProduct.ProductType productType = (IAPProduct.ProductType)System.Enum.Parse( typeof( IAPProduct.ProductType ), productTypeStr );

				if( productType == IAPProduct.ProductType.Energy )
				{
					productList = energyProducts;
				}
				else if( productType == IAPProduct.ProductType.Cash )
				{
					productList = cashProducts;
				}
				else if( productType == IAPProduct.ProductType.KGems )
				{
					productList = gemProducts;
				}
				else if( productType == IAPProduct.ProductType.Droplets )
				{
					productList = dropletProducts;
				}
				else if( productType == IAPProduct.ProductType.Special )
				{
					// Special products go to the returned list rather than to a per-type list.
					productList = soloProducts;
				}

				int amount = 0;
				// For amount, cost and the more value, a failed parse logs an error and leaves the
				// value at 0, and the row is still kept.
				if( !int.TryParse( parse[cell++], out amount ) )
				{
					gtLogger.LogError( "iap", "Pack Amount cannot be parsed! row: {0}", line );
				}

				string soldAs = parse[cell++];

				double cost = 0;
				if( !double.TryParse( parse[cell++], out cost ) )
				{
					gtLogger.LogError( "iap", "Pack Price cannot be parsed! row: {0}", line );
				}

				int moreValue = 0;
				if( !int.TryParse( parse[cell++], out moreValue ) )
				{
					gtLogger.LogError( "iap", "Get More cannot be parsed! row: {0}", line );
				}

				// Anything other than exactly "consumable" makes the product non-consumable, which
				// means the row must also have a reward column.
				bool isConsumable = parse[cell++] == "consumable";

				string iconAnim = parse[cell++];

				List<IAPProduct.Reward> rewardList = null;
				if( !isConsumable )
				{
					// The reward column is colon-separated key=value pairs. For example,
					// "gems=50:cash=1000:girl=dress_red" gives two currency rewards and one
					// clothing reward for the girl sex type.
					var rewardValues = parse[cell++].Split( new char[] { ':' }, System.StringSplitOptions.RemoveEmptyEntries );
					rewardList = new List<IAPProduct.Reward>();
					for( int rewardIndex = 0; rewardIndex < rewardValues.Length; rewardIndex++ )
					{
						string[] keyValue = rewardValues[rewardIndex].Split( new char[] { '=' }, System.StringSplitOptions.RemoveEmptyEntries );
						if( keyValue != null && keyValue.Length > 0 )
						{
							IAPProduct.RewardType rewardType = IAPProduct.RewardType.Cash;
							int rewardAmount = 0;
							string item = string.Empty;
							Player.SexType sexType = Player.SexType.boy;

							// An unrecognized key falls through with the defaults, adding a Cash
							// reward of 0 with no item.
							switch( keyValue[0] )
							{
							case "gems":
								rewardType = IAPProduct.RewardType.KGems;
								int.TryParse( keyValue[1], out rewardAmount );
								break;
							case "cash":
								rewardType = IAPProduct.RewardType.Cash;
								int.TryParse( keyValue[1], out rewardAmount );
								break;
							case "energy":
								rewardType = IAPProduct.RewardType.Energy;
								int.TryParse( keyValue[1], out rewardAmount );
								break;
							case "boy":
								rewardType = IAPProduct.RewardType.Clothing;
								item = keyValue[1];
								sexType = Player.SexType.boy;
								break;
							case "girl":
								rewardType = IAPProduct.RewardType.Clothing;
								item = keyValue[1];
								sexType = Player.SexType.girl;
								break;
							}

							rewardList.Add( new IAPProduct.Reward( rewardType, rewardAmount, item, sexType ) );
						}
					}
				}

				// Is Hidden flag. iap_products.csv is immutable in release, so use an extra csv column with a default of blank that can set the flag to 1, if it exists.
				bool isHidden = false;
				// The hidden column is optional. Blank or missing means visible and 1 means
				// hidden; other integers mean visible, and non-numbers log an error.
				if( parse.Count > cell )
				{
					int hiddenFlag = 0;
					string hiddenContent = parse[cell++];
					if( !string.IsNullOrEmpty( hiddenContent ) && !int.TryParse( hiddenContent, out hiddenFlag ) )
					{
						gtLogger.LogError( "iap", "Hidden cannot be parsed! It should be 1, 0, or blank. Row: {0}", line );
					}
					else if( !string.IsNullOrEmpty( hiddenContent ) && hiddenFlag == 1 )
					{
						isHidden = true;
					}
				}

				IAPProduct newProduct = new IAPProduct( id, isConsumable, iconAnim, setUp, productType, amount, cost, moreValue, soldAs, rewardList, isHidden );

				if( productList != null )
				{
					productList.Add( newProduct );
				}

				allProducts.Add( newProduct );

				if( bankOnHead )
				{
					soloProducts.Add( newProduct );
				}
			}
			else
			{
				// Advances past the marker row, so the tab row is read now and then skipped by the
				// loop's own increment.
				++line;

				// New Special IAP Data
				if( iapData.Count > line )
				{
					parse = iapData[line];
					// A tab row needs at least a key, an icon and text; shorter rows are ignored.
					if( parse.Count >= 3 )
					{
						string key = parse[ cell ++ ];
						if( !string.IsNullOrEmpty( key ) )
						{
							string icon = parse[ cell ++ ];
							string iconText = parse[ cell ++ ];
							string levelLockStr = "0";
							int levelLock = 0;
							string specialIcon = string.Empty;
							// The level lock and special icon are optional fourth and fifth cells,
							// and an unparsable lock becomes 0.
							if( parse.Count >= 4 )
							{
								levelLockStr = parse[ cell ++ ];
								if( !int.TryParse( levelLockStr, out levelLock ) )
								{
									levelLock = 0;
								}
							}
							if( parse.Count >= 5 )
							{
								specialIcon = parse[ cell ++ ];
							}
							SpecialIAPTab specialTab = new SpecialIAPTab( icon, iconText, levelLock, specialIcon );
							// Dictionary.Add throws if two tab rows share a key.
							SpecialIAPTabs.Add( key, specialTab );
						}
					}
				}	
			}
		}
		// Returned to the base class, holding the Special products and every setup_iap product.
		return soloProducts;
	}
}
