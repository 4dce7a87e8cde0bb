// Stand-in for the gift box prefabs that the editor assigns to the "Gacha" and "GiftSelect" screens: the
// Gacha screen's box row (a UI object with its layout, its buy button and its contents list) and its list's
// size; the GiftSelect screen's closed box (a button carrying GiftItemOpen, whose box animator has a blank
// flash scene) and its opening overlay (a canvas carrying GiftboxOpenUI with its box and its meters). Their
// animator controllers are AnimatorStates: a box's open animation ends in "tier_1_ambient", a meter's intro
// in "ambient".
using System;
using UnityEngine;
using UnityEngine.UI;
using pellaNo.Manager;
using pellaNo.Rendering;
using pellaNo.UI;

namespace UnityPlayer
{
	internal static class GachaPrefabs
	{
		/// <summary>A box's open animations (each tier) and the state they end in.</summary>
		static readonly string[] BoxOpened = { "tier1_open_idle", "tier2_open_idle", "tier3_open_idle" };
		const string BoxAmbient = "tier_1_ambient";

		public static void Assign()
		{
			GachaScreen gacha = ((GameObject)Resources.Load("Prefabs/UI/Gacha")).GetComponent<GachaScreen>();
			GameObject row = new GameObject("GiftboxUI", typeof(RectTransform), typeof(VerticalLayoutGroup));
			row.SetActive(false);
			row.GetComponent<RectTransform>().sizeDelta = new Vector2(600f, 300f);
			SceneObjects.FillUIFields(row.AddComponent<GiftboxUI>());
			((GameObject)SceneObjects.GetField(row.GetComponent<GiftboxUI>(), "buyButton")).GetComponent<RectTransform>().sizeDelta = new Vector2(200f, 60f);
			Resources.Register("Prefabs/UI/GiftboxUI", row);
			SceneObjects.SetField(gacha, "giftboxPrefab", row.GetComponent<GiftboxUI>());
			((gtScrollRect)SceneObjects.GetField(gacha, "scroller")).GetComponent<RectTransform>().sizeDelta = new Vector2(600f, 1000f);

			GiftSelectScreen select = ((GameObject)Resources.Load("Prefabs/UI/GiftSelect")).GetComponent<GiftSelectScreen>();
			GameObject box = new GameObject("GiftItemOpen", typeof(RectTransform), typeof(gtButton));
			box.SetActive(false);
			MakeBox(box.AddComponent<GiftItemOpen>());
			Resources.Register("Prefabs/UI/GiftItemOpen", box);
			SceneObjects.SetField(select, "giftItemPrefab", box.GetComponent<GiftItemOpen>());

			GameObject overlay = new GameObject("GiftboxOpenUI", typeof(RectTransform), typeof(Canvas));
			overlay.SetActive(false);
			gtCanvas canvas = overlay.AddComponent<gtCanvas>();
			canvas.priority = gtUIManager.Priority.Medium;
			GiftboxOpenUI open = overlay.AddComponent<GiftboxOpenUI>();
			SceneObjects.FillUIFields(open);
			SceneObjects.FillSerializedFields(canvas);
			MakeBox((GiftItemOpen)SceneObjects.GetField(open, "giftItem"));
			foreach (string meter in new string[] { "rewardMeterAnim", "textCounterAnim" })
			{
				Animator animator = (Animator)SceneObjects.GetField(open, meter);
				animator.gameObject.AddComponent<AnimatorStates>().Set(new string[] { "intro_idle" }, "ambient");
			}
			Resources.Register("Prefabs/UI/GiftboxOpenUI", overlay);
			SceneObjects.SetField(select, "giftboxOpenPrefab", open);
		}

		/// <summary>A closed box: its parts, and on its animator a blank flash scene and the open animations' end.</summary>
		static void MakeBox(GiftItemOpen item)
		{
			SceneObjects.FillUIFields(item);
			Animator animator = (Animator)SceneObjects.GetField(item, "giftboxAnimator");
			animator.gameObject.AddComponent<gtFlashScene>();
			animator.gameObject.AddComponent<AnimatorStates>().Set(BoxOpened, BoxAmbient);
		}
	}

	/// <summary>
	/// Stand-in for an animator controller's transitions: once the Animator beside it is in one of the
	/// given states, it moves on to the next state.
	/// </summary>
	internal class AnimatorStates : MonoBehaviour
	{
		public string[] from = new string[0];
		public string next = string.Empty;

		public void Set(string[] states, string nextState)
		{
			from = states;
			next = nextState;
		}

		void Update()
		{
			Animator animator = GetComponent<Animator>();
			AnimatorStateInfo state = animator.GetCurrentAnimatorStateInfo(0);
			if (Array.Exists(from, name => state.IsName(name)))
			{
				animator.Play(next);
			}
		}
	}
}
