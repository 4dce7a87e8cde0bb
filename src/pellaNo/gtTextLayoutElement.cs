/*
 * Sets the sibling LayoutElement's min width to the text's preferred width plus padding, corrected
 * for the object's scale and the screen scale. It runs once at Start, in edit mode as well as
 * play.
 */
using UnityEngine;
using UnityEngine.UI;

namespace pellaNo
{
	namespace UI
	{
		[ExecuteInEditMode]
		[RequireComponent(typeof(gtUIText))]
		[RequireComponent(typeof(LayoutElement))]
		public class gtTextLayoutElement : MonoBehaviour {
			private gtUIText text;
			private LayoutElement layoutElement;

			[SerializeField]
			private float padding;

			// Use this for initialization
			private void Start () {
				SetWidth();
			}

			private void SetWidth()
			{
				if(text == null)
				{
					text = GetComponent<gtUIText>();
				}

				if(layoutElement == null)
				{
					layoutElement = GetComponent<LayoutElement>();
				}

				if(text != null && layoutElement != null)
				{
					TextGenerationSettings settings = text.GetGenerationSettings(new Vector2(0,text.GetComponent<RectTransform>().sizeDelta.y));

					float width = text.cachedTextGenerator.GetPreferredWidth(text.text, settings);

					// A measured width of 120 with padding 10 and x scale 0.5 gives 65.
					width = (width + padding) * transform.localScale.x;

					// Off the 1x screen scale, world-space canvases divide the x scale out again
					// (65 back to 130), and other canvases divide by the canvas scale factor.
					if(text.canvas && gtScreen.GetScreenScale() != gtScreen.ScreenScales.OneX)	
					{
						if(text.canvas.renderMode == RenderMode.WorldSpace)
						{
							width = width / transform.localScale.x;
							layoutElement.minHeight = layoutElement.preferredHeight / transform.localScale.x;
						}
						else
						{
							width = width / text.canvas.scaleFactor;
						}
					}
					
					layoutElement.minWidth = width;
				}
			}
		}
	}
}
