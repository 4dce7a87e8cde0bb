// Stand-in for what the editor saved in the Selfie scene beside its SelfieCustScreen: the category tabs (a
// toggle per CustType, in the enum's order, wired to the screen and carrying its category cell), the preview
// (a RawImage with the EventTrigger its taps and drags come through), the caption field (hidden until the
// text stage), the three option lists (options, Krew VIPs, a VIP's emotions: each a creator with its scroll
// rect and cell prefab; the first two inside a panel the screen shows one at a time), and the lists'
// animator with the events its slide clips send when they end. The screen's canvas opens when the scene
// starts. Everything else the screen refers to is blank, as SceneObjects fills it.
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using pellaNo.UI;

namespace UnityPlayer
{
	internal static class SelfieScene
	{
		const float CellHeight = 100f;
		const float ListHeight = 1000f;
		const float PreviewSize = 640f;

		/// <summary>The lists: the screen's creator field, its cells' parent field (none: no panel), the cell class.</summary>
		static readonly (string Creator, string CellsParent, Type Cell)[] Lists =
		{
			("optionsItemCreator", "optionCellsParent", typeof(SelfieCustOptionCell)),
			("krewVipItemCreator", "krewVipCellsParent", typeof(KrewVipOptionCell)),
			("npcEmotionsItemCreator", null, typeof(SelfieCustOptionCell)),
		};

		/// <summary>Fills the screen's scene references; the caller then fills the rest blank.</summary>
		public static void Build(SelfieCustScreen screen, gtCanvas canvas)
		{
			canvas.openOnStart = true;
			GameObject root = screen.gameObject;

			Array types = Enum.GetValues(typeof(SelfieCustDataSource.CustType));
			gtToggle[] tabs = new gtToggle[types.Length];
			foreach (SelfieCustDataSource.CustType type in types)
			{
				GameObject tab = Child(root, SelfieCustDataSource.CategoryString + type);
				gtToggle toggle = tab.AddComponent<gtToggle>();
				SelfieCustCategoryCell cell = tab.AddComponent<SelfieCustCategoryCell>();
				SceneObjects.FillUIFields(cell);
				toggle.onValueChanged.AddListener(on => { screen.ToggleCategory(toggle); cell.HandleOnToggle(toggle); });
				tabs[(int)type] = toggle;
			}
			SceneObjects.SetField(screen, "categoryButtons", tabs);

			GameObject preview = Child(root, "selfiePreview");
			((RectTransform)preview.transform).sizeDelta = new Vector2(PreviewSize, PreviewSize);
			SceneObjects.SetField(screen, "selfiePreview", preview.AddComponent<RawImage>());
			preview.AddComponent<EventTrigger>();

			GameObject text = Child(root, "textField");
			SceneObjects.SetField(screen, "textField", text.AddComponent<InputField>());
			text.SetActive(false);

			foreach (var list in Lists)
			{
				GameObject panel = list.CellsParent != null ? Child(root, list.Creator + "Panel") : root;
				GameObject creatorObject = Child(panel, list.Creator);
				SelfieCustListItemCreator creator = creatorObject.AddComponent<SelfieCustListItemCreator>();
				GameObject scroll = Child(creatorObject, "scrollRect");
				((RectTransform)scroll.transform).sizeDelta = new Vector2(0f, ListHeight);
				SceneObjects.SetField(creator, "scrollRect", scroll.AddComponent<gtScrollRect>());
				SceneObjects.SetField(creator, "cellPrefab", CellPrefab(list.Creator + "_cell", list.Cell));
				if (list.CellsParent != null)
				{
					SceneObjects.SetField(screen, list.CellsParent, (RectTransform)Child(panel, list.CellsParent).transform);
				}
				SceneObjects.SetField(screen, list.Creator, creator);
			}

			GameObject lists = Child(root, "contentListAnimator");
			lists.AddComponent<Animator>();
			SceneObjects.SetField(screen, "contentListAnimator", lists.AddComponent<MecanimController>());
			lists.AddComponent<SlideClipEvents>();
		}

		static GameObject CellPrefab(string name, Type cellClass)
		{
			GameObject cell = new GameObject(name, typeof(RectTransform));
			cell.SetActive(false);
			((RectTransform)cell.transform).sizeDelta = new Vector2(CellHeight, CellHeight);
			MonoBehaviour script = (MonoBehaviour)cell.AddComponent(cellClass);
			SceneObjects.FillUIFields(script);
			// The price or level text sits on its badge, shown while the option is locked.
			((Component)SceneObjects.GetField(script, "unlockReqText")).transform.SetParent(((Component)SceneObjects.GetField(script, "unlockReqContainer")).transform, false);
			Resources.Register("Prefabs/UI/" + name, cell);
			return cell;
		}

		static GameObject Child(GameObject parent, string name)
		{
			GameObject child = new GameObject(name, typeof(RectTransform));
			child.transform.SetParent(parent.transform, false);
			return child;
		}
	}

	/// <summary>
	/// The events the list animator's slide clips send at their end (the animation controller's data):
	/// once a slide state has played, its event goes to the MecanimController beside the Animator.
	/// </summary>
	internal class SlideClipEvents : MonoBehaviour
	{
		static readonly (string State, string Event)[] Clips =
		{
			("slide_up", "Opened"), ("slide_up_krew", "Opened"), ("slide_down", "Closed"), ("slide_left", "LeftShown"), ("slide_right", "RightShown"),
		};

		string playing;

		void Update()
		{
			AnimatorStateInfo state = GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);
			foreach (var clip in Clips)
			{
				if (state.IsName(clip.State))
				{
					playing = clip.State;
				}
				else if (playing == clip.State && state.IsName(clip.State + "_idle"))
				{
					playing = null;
					typeof(MecanimController).GetMethod("OnMecanimEvent", BindingFlags.Instance | BindingFlags.NonPublic)
						.Invoke(GetComponent<MecanimController>(), new object[] { clip.Event });
				}
			}
		}
	}
}
