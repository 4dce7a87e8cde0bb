/*
 * Describes one store product as parsed from the product CSV and grants its contents. Redeem runs
 * when a purchase or restore is reported. Non-consumable packs hand out their reward list once,
 * guarded by a VariableTable entry named after the product id. Consumable packs either add
 * currency, add pending droplets, or spend gems for energy, all by Amount. RedeemOnReceipt runs
 * after a valid receipt and acts only for Droplets products: it flags the purchase and passes the
 * amount to the community event manager.
 */
using UnityEngine;
using System.Collections.Generic;

using pellaNo;
using pellaNo.IAP;
using pellaNo.Manager;

public class IAPProduct : gtIAPProduct
{
	public enum RewardType
	{
		KGems,
		Cash,
		Energy,
		Clothing,
		Droplets
	}

	public enum ProductType
	{
		KGems,
		Cash,
		Energy,
		Special,
		Droplets
	}

	public enum SetUpType
	{
		Iap,
		Energy,
		Free
	}
	/// <summary>
	/// One entry of a non-consumable pack: amount applies to currency and energy, while item and
	/// sexType apply to clothing.
	/// </summary>
	public class Reward
	{
		public RewardType type;
		public int amount;
		public string item;
		public Player.SexType sexType;

		public Reward(RewardType t, int a, string i, Player.SexType s)
		{
			type = t;
			amount = a;
			item = i;
			sexType = s;
		}
	}

	/// <summary>
	/// Null for consumable products, since only non-consumable rows read a reward column.
	/// </summary>
	public List<Reward> RewardList;

	//Product Declarations
	public string ProductId { get; private set; }

	public bool IsConsumable { get; private set; }

	public string IconAnim { get; private set; }

	public SetUpType SetUp { get; private set; }

	public ProductType Product { get; private set; }

	public int Amount { get; private set; }
	
	public double Cost { get; private set; }

	public int MoreValue { get; private set; }

	public string PackName { get; private set; }

	public bool IsHidden { get; private set; }

	public IAPProduct(string productId, bool isConsumable, string iconAnim, SetUpType setUpType, ProductType productType, int amount, double cost, int moreValue, string packName, List<Reward> rewardList, bool isHidden)
	{
		ProductId = productId;
		IsConsumable = isConsumable;
		IconAnim = iconAnim;
		SetUp = setUpType;
		Product = productType;
		Amount = amount;
		Cost = cost;
		MoreValue = moreValue;
		PackName = packName;
		RewardList = rewardList;
		IsHidden = isHidden;
	}

	public void Redeem( Player player )
	{
		VariableTable variableTable = gtManager<GameManager>.Instance.GetGtComponent<VariableTable>();
		if( !IsConsumable )
		{
			// A nonzero value under the product id means the pack was already granted, so it is
			// not granted again.
			if( variableTable.GetValue( ProductId ) != 0 )
			{
				gtLogger.Log( "iap", "Already awarded rewards from nonconsumable pack: {0}", ProductId );
				return;
			}

			if( RewardList != null )
			{
				for( int i = 0; i < RewardList.Count; ++i )
				{
					switch( RewardList[ i ].type )
					{
						case RewardType.KGems:
							player.Data.IncrementValue( "gems", RewardList[ i ].amount );
						break;
						case RewardType.Cash:
							player.Data.IncrementValue( "cash", RewardList[ i ].amount );
						break;
						case RewardType.Energy:
							player.Data.GainEnergy( RewardList[ i ].amount, true );
						break;
						case RewardType.Clothing:
							// Clothing is unlocked only when it matches the player's current sex.
							// A mismatched item is skipped, yet the pack is still marked as
							// awarded below.
							if ( player.Sex == RewardList [i].sexType ){
								player.CustomizationHandler.UnlockItem( RewardList[ i ].item );
								gtManager<GameManager>.Instance.GetGtComponent<UIManager>().ActivateBreadCrumbCallouts( "Customization", RewardList[i].item );
							}
							break;
					}
				}

				// The award flag is set only after the rewards are given, and not at all when the
				// list is null.
				variableTable.SetValue( ProductId, 1 );
			}
			else
			{
				gtLogger.LogError( "iap", "RewardList for {0} is null! Make sure it is set up in the iap_products.csv.", ProductId );
			}
		}
		else
		{
			// An Energy consumable is paid for with gems: Cost, truncated to an int, is taken from
			// gems and Amount energy is added. A Cost of 10 and Amount of 50 takes 10 gems and
			// adds 50 energy.
			if( Product == ProductType.Energy )
			{
				gtManager<GameManager>.Instance.GetGtComponent<AnalyticsManager>().LogCurrencySink((int)Cost,
							   Zenmetor.ZenmetorAnalytic.CurrencySinkType.HC_SINK, ProductId, "Energy",
							   null, null);

				player.Data.DecrementValue( "gems", (int)Cost);
				player.Data.GainEnergy(Amount, true);
			}
			else if (Product == ProductType.Droplets)
			{
				var analyticsManager = gtManager<GameManager>.Instance.GetGtComponent<AnalyticsManager>();
				if (analyticsManager != null)
				{
					analyticsManager.LogCurrencySource(Amount, Zenmetor.ZenmetorAnalytic.CurrencySourceType.DP_SOURCE,
								   ProductId, "IAP",
								   null, null);
				}

				if (variableTable != null)
				{
					// Droplets are added to a pending counter in the VariableTable rather than to
					// the player data.
					variableTable.SetValue("droplets_pending", variableTable.GetValue("droplets_pending") + Amount);
				}
			}
			else
			{
				// Any other type, including Special, pays out as cash unless it is KGems.
				string incCurrency = "cash";

				if( Product == ProductType.KGems )
				{
					incCurrency = "gems";
				}

				if(incCurrency == "gems")
				{
					// The amount is also added to a running restore counter for that currency
					// before the player's balance rises.
					variableTable.SetValue("GemsToRestore", variableTable.GetValue("GemsToRestore") + Amount);
					gtManager<GameManager>.Instance.GetGtComponent<AnalyticsManager>().LogCurrencySource(Amount, Zenmetor.ZenmetorAnalytic.CurrencySourceType.HC_SOURCE,
							   ProductId, "IAP",
							   null, null);
				}
				else if(incCurrency == "cash")
				{
					variableTable.SetValue("CashToRestore", variableTable.GetValue("CashToRestore") + Amount);
					gtManager<GameManager>.Instance.GetGtComponent<AnalyticsManager>().LogCurrencySource(Amount, Zenmetor.ZenmetorAnalytic.CurrencySourceType.SC_SOURCE,
								   ProductId, "IAP",
								   null, null);
				}

				player.Data.IncrementValue( incCurrency, Amount );
			}
		}
	}

	public void RedeemOnReceipt( Player player )
	{
		// Only Droplets products have receipt-time effects.
		if (Product == ProductType.Droplets)
		{
			VariableTable variableTable = gtManager<GameManager>.Instance.GetGtComponent<VariableTable>();
			if (variableTable != null)
			{
				variableTable.SetValue("droplets_iap_purchased", 1);
			}

			CommunityEventManager communityEventManager = gtManager<GameManager>.Instance.GetGtComponent<CommunityEventManager>();
			if (communityEventManager != null)
			{
				// The amount is passed on after the VariableTable flag has been set.
				communityEventManager.RedeemOnReceiptVerified(Amount);
			}
		}
	}
}
