/*
 * Debug panel that shows a texture atlas's main texture in a RawImage. Awake connects the input
 * field and close button, registers the viewer with torveLioConsole and applies the starting
 * visibility. SetActive switches visibility and can load an atlas looked up by lowercase name;
 * OnSubmit looks up the typed text as given. Both show the texture at native size, scale it by 1.2
 * and recenter it; an unknown name clears the texture.
 */
using UnityEngine;
using pellaNo.Rendering;
using pellaNo.UI;
using pellaNo.Manager;
using UnityEngine.UI;

namespace pellaNo.torveLio
{
    public class gtAtlasViewer : MonoBehaviour
    {
        public RawImage ViewedTexture;

        public InputField InputField;

		public gtButton CloseButton;

        /// <summary>
        /// Starts false, so the SetVisiblity call in Awake hides the panel and its children.
        /// </summary>
        protected bool isActive = false;
		public bool IsActive { get { return isActive; } }

        public virtual void Awake()
        {
            if (InputField != null)
            {
                InputField.onEndEdit.AddListener(OnSubmit);
            }
			if(CloseButton != null)
			{
				CloseButton.OnPress += OnClose;
			}

            torveLioConsole.AttachAtlasViewer(this);
            SetVisiblity();
        }

        /// <summary>
        /// Switches visibility on every call instead of setting it, so two calls in a row with a
        /// name load the atlas on both but leave the panel hidden the second time.
        /// </summary>
        public void SetActive(string atlasName = null)
        {
            isActive = !isActive;
            SetVisiblity();

            if (!string.IsNullOrEmpty(atlasName))
            {
                gtTextureAtlas atlas = gtAtlasManager.GetAtlasByNameLowerCase(atlasName);
				if(atlas == null)
				{
					ViewedTexture.texture = null;
				}
				else
				{
					ViewedTexture.texture = atlas.AtlasMaterial.mainTexture;
					ViewedTexture.SetNativeSize();
					// Scale is set rather than multiplied, so repeated loads keep the same
					// 1.2 size.
					ViewedTexture.transform.localScale = Vector3.one * 1.2f;
				}
                ViewedTexture.rectTransform.localPosition = new Vector3(0f, 0f, 0f);

				if (InputField != null)
				{
					InputField.text = string.Empty;
				}
            }
        }

        protected virtual void SetVisiblity()
        {
            for(int i = 0; i < transform.childCount; ++i)
            {
                transform.GetChild(i).gameObject.SetActive(isActive);
            }

            // Children are set first; with isActive false this also deactivates the object that
            // holds this component.
            gameObject.SetActive(isActive);
        }

        protected virtual void OnSubmit(string inputText)
        {
            gtTextureAtlas atlas = gtAtlasManager.GetAtlasByName(inputText);
			if(atlas == null)
			{
				ViewedTexture.texture = null;
			}
			else
			{
				ViewedTexture.texture = atlas.AtlasMaterial.mainTexture;
				ViewedTexture.SetNativeSize();
				ViewedTexture.transform.localScale = Vector3.one * 1.2f;

			}
            ViewedTexture.rectTransform.localPosition = new Vector3(0f, 0f, 0f);
        }

		/// <summary>
		/// Closing goes through torveLioConsole, passing null in place of an atlas viewer.
		/// </summary>
		protected virtual void OnClose()
		{
			torveLioConsole.DisplayAtlasViewer(null);
		}
    }
}
