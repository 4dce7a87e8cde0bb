using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class GachaDataTests
	{
		const string Giftboxes =
			"#tag,id,icon,open_cost,is_event,rev1,rev2,rev3,start,end,daily_hours,colour\n" +
			"add_giftbox_item,orphan,orphan,,4,1,0,0,10,1,1,1,,,,\n" +
			"add_giftbox,box_basic,giftbox_pink,10,,1,2,3,,,24,FF66CC\n" +
			"add_giftbox_item,sticker_heart,sticker_heart,,4,1,0,0,10,1,1,1,,,,\n" +
			"add_giftbox_item,top_tee,top_tee_pink,,0,2,1,5,5,1,1,2,girl,,,\n" +
			"add_giftbox_item,top_tee,top_tee_blue,,0,2,1,5,7,1,0,2,boy,tee_alt,1,3\n" +
			"note,ends the item rows\n" +
			"add_giftbox_item,stray,stray,,4,1,0,0,10,1,1,1,,,,\n" +
			"add_giftbox,box_event,giftbox_gold,25,1,3,3,3,1000,2000,0,FFD700\n" +
			"add_giftbox_item,gems_pack,gems,,3,x,,,4,50,1,y,Boy,,,\n" +
			"add_giftbox_item,coins,coins,,abc,1,0,0,5,100,1,1,,,,\n";

		const string Outfits =
			"#giftbox,girl,boy\n" +
			"box_basic,top_a;skirt_a,top_b;jeans_b\n" +
			",top_x,top_y\n" +
			"box_event,dress_c,\n";

		static GachaDataManager Load()
		{
			GachaDataManager data = new GachaDataManager();
			data.LoadData(new TextAsset(Giftboxes, "giftboxes"), new TextAsset(Outfits, "avatar_outfits"));
			return data;
		}

		/// <summary>
		/// Item rows belong to the add_giftbox row above them until another kind of row; item rows
		/// with no box above are dropped; a repeated item id keeps the last row.
		/// </summary>
		[Fact]
		public void ItemRowsGroupUnderTheirBox()
		{
			GachaDataManager data = Load();

			Assert.Equal(new[] { "box_basic", "box_event" }, new List<string>(data.Giftboxes.Keys));

			GachaDataManager.Giftbox basic = data.Giftboxes["box_basic"];
			Assert.Equal(new[] { "sticker_heart", "top_tee" }, new List<string>(basic.GiftboxItems.Keys));
			Assert.Equal(10, basic.OpenCost);
			Assert.Equal("giftbox_pink", basic.GiftboxIcon);
			Assert.False(basic.IsEventBox);
			Assert.Equal(new[] { 1, 2, 3 }, basic.RevealCategories);
			Assert.Equal(0u, basic.StartTime);
			Assert.Equal(0u, basic.EndTime);
			Assert.Equal(24, basic.DailyTimerLength);
			Assert.Equal("FF66CC", basic.BackingColor);

			GachaDataManager.GiftboxItem sticker = basic.GiftboxItems["sticker_heart"];
			Assert.Equal("box_basic", sticker.GiftboxId);
			Assert.Equal(GachaDataManager.ItemType.Sticker, sticker.ItemType);
			Assert.True(sticker.IsReusable);

			GachaDataManager.GiftboxItem tee = basic.GiftboxItems["top_tee"];
			Assert.Equal("top_tee_blue", tee.ItemIcon);
			Assert.Equal(GachaDataManager.ItemType.Clothing, tee.ItemType);
			Assert.Equal(7, tee.Weight);
			Assert.False(tee.IsReusable);
			Assert.Equal(Player.SexType.boy, tee.Sex);
			Assert.Equal("tee_alt", tee.Replacement);
			Assert.Equal(1, tee.ReplacementMin);
			Assert.Equal(3, tee.ReplacementMax);

			GachaDataManager.Giftbox eventBox = data.Giftboxes["box_event"];
			Assert.True(eventBox.IsEventBox);
			Assert.Equal(1000u, eventBox.StartTime);
			Assert.Equal(2000u, eventBox.EndTime);
			Assert.Equal(new[] { "gems_pack", "coins" }, new List<string>(eventBox.GiftboxItems.Keys));
		}

		/// <summary>
		/// Cells that do not read: the type falls back to Cash, reveal category and fanfare to 0,
		/// any sex but "boy" to girl, blank numbers to 0.
		/// </summary>
		[Fact]
		public void UnreadableItemCellsFallBack()
		{
			Dictionary<string, GachaDataManager.GiftboxItem> items = Load().Giftboxes["box_event"].GiftboxItems;

			GachaDataManager.GiftboxItem gems = items["gems_pack"];
			Assert.Equal(GachaDataManager.ItemType.Gems, gems.ItemType);
			Assert.Equal(0, gems.RevealCategory);
			Assert.Equal(0, gems.RewardPriority);
			Assert.Equal(0, gems.Threshold);
			Assert.Equal(50, gems.Quantity);
			Assert.Equal(0, gems.Fanfare);
			Assert.Equal(Player.SexType.girl, gems.Sex);

			Assert.Equal(GachaDataManager.ItemType.Cash, items["coins"].ItemType);
		}

		/// <summary>
		/// Each outfit row: box id, then girl and boy item ids split on ';'; a row with no box id is
		/// skipped and a blank list stays empty.
		/// </summary>
		[Fact]
		public void OutfitsSplitIntoGirlAndBoyItems()
		{
			GachaDataManager data = Load();

			Assert.Equal(new[] { "box_basic", "box_event" }, new List<string>(data.AvatarOutfits.Keys));
			Assert.Equal(new[] { "top_a", "skirt_a" }, data.AvatarOutfits["box_basic"].ItemsGirl);
			Assert.Equal(new[] { "top_b", "jeans_b" }, data.AvatarOutfits["box_basic"].ItemsBoy);
			Assert.Equal(new[] { "dress_c" }, data.AvatarOutfits["box_event"].ItemsGirl);
			Assert.Empty(data.AvatarOutfits["box_event"].ItemsBoy);
		}
	}
}
