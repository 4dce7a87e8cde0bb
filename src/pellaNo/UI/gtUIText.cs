/*
 * UI Text component that adds several features: properties wrapping colour and RectTransform
 * values for tweening, a lazily created event handler for destroy notifications, marker-driven
 * colour, alpha and scale applied every frame, and font-size scaling for 2x and sub-1x screens.
 * Font texture refreshes are deferred. Awake, and OnLevelWasLoaded for objects kept across scenes,
 * wait ten end-of-frame yields; OnEnable waits one. ResetText then re-requests glyphs and signals
 * a rebuild. Start applies the screen scaling once in play mode.
 */
using System;
using System.Collections;
using pellaNo.Objects;
using UnityEngine;
using UnityEngine.UI;

namespace pellaNo.UI
{
    [AddComponentMenu("UI/Text", 11)]
    public class gtUIText : Text, IGtTweenable
    {
        #region Properties

        public override string text
        {
            get { return m_Text; }
            set
            {
                // Any exception in the setter is passed to gtCrittercism's LogHandledException and
                // does not propagate to the caller.
                try
                {
                    if (String.IsNullOrEmpty(value))
                    {
                        // Null and empty are treated alike; text that is already empty dirties
                        // nothing.
                        if (String.IsNullOrEmpty(m_Text))
                            return;

                        m_Text = String.Empty;
                        SetVerticesDirty();
                    }
                    else if (m_Text != value)
                    {
                        // Literal backslash-n pairs become line breaks, so "Line1\\nLine2" shows
                        // as two lines. Only this non-empty branch also dirties layout.
                        m_Text = value.Replace("\\n", "\n");
                        SetVerticesDirty();
                        SetLayoutDirty();
                    }
                }
                catch (Exception e)
                {
                    GameManager.Instance.GetGtComponent<gtCrittercism>().LogHandledException(e);
                }
            }
        }
        public virtual float Alpha
        {
            get { return base.color.a; }
            set
            {
                // Color is a struct, so the colour is copied, changed and assigned back.
                Color color = base.color;
                color.a = value;
                base.color = color;
            }
        }
        public virtual Color Colour
        {
            get { return base.color; }
            set { base.color = value; }
        }
        /// <summary>
        /// Dimensions and SizeDelta both read and write the same sizeDelta.
        /// </summary>
        public virtual Vector2 Dimensions
        {
            get { return base.rectTransform.sizeDelta; }
            set { base.rectTransform.sizeDelta = value; }
        }
        public virtual Vector3 LocalScale
        {
            get { return base.rectTransform.localScale; }
            set { base.rectTransform.localScale = value; }
        }
        public virtual Vector3 LocalPosition
        {
            get { return base.rectTransform.localPosition; }
            set { base.rectTransform.localPosition = value; }
        }
        public virtual Vector3 Position
        {
            get { return base.rectTransform.position; }
            set { base.rectTransform.position = value; }
        }
        public virtual Vector2 AnchoredPosition
        {
            get { return base.rectTransform.anchoredPosition; }
            set { base.rectTransform.anchoredPosition = value; }
        }
        public virtual Vector2 SizeDelta
        {
            get { return base.rectTransform.sizeDelta; }
            set { base.rectTransform.sizeDelta = value; }
        }
        GameObject IGtTweenable.gameObject
        {
            get { return this.gameObject; }
        }
        public gtEventHandler EventHandler
        {
            get
            {
                // Created on first access, so AddDestroyListener and OnDestroy work without any
                // setup.
                if (eventHandler == null)
                {
                    eventHandler = new gtEventHandler();
                }
                return eventHandler;
            }
            protected set { eventHandler = value; }
        }

        #endregion

        private gtEventHandler eventHandler;

        [HideInInspector]
        public gtMarker marker;

        /// <summary>
        /// Together with the parent gtCanvas flag, decides whether OnLevelWasLoaded refreshes the
        /// text.
        /// </summary>
        [HideInInspector]
        public bool keepOnSceneChange;

        /// <summary>
        /// markerColour, markerAlpha and markerScale independently switch which marker values
        /// Update copies.
        /// </summary>
        [HideInInspector]
        public bool markerColour = true;

        [HideInInspector]
        public bool markerAlpha = true;

        [HideInInspector]
        public bool markerScale = true;

        public static gtUIText CreateUIText(string name = "Text", bool ignoreHierarchy = true)
		{
			// The three component types are added when the object is created, so the gtUIText is
			// available immediately.
			var newUIText = new GameObject(name, new System.Type[] { typeof(RectTransform), typeof(CanvasRenderer), typeof(gtUIText) });
			var gtNewUIText = newUIText.GetComponent<gtUIText>();
			gtNewUIText.SetText("New Text");
			gtNewUIText.Colour = Color.black;
			// ignoreHierarchy is forwarded; the editor creator passes false.
			gtUIObject.AttachToHierarchy(gtNewUIText.transform, ignoreHierarchy);

			return gtNewUIText;
		}

		public void SetText(string str)
		{
			this.text = str;
		}
		
		public void ResetText(bool deleteFontCharacterInfo = false)
        {
            // Unity's bool conversion also treats a destroyed font as absent.
            if (!font)
                return;

            // Optionally clears the font's cached character info before glyphs for the current
            // text, size and style are requested; FontTextureChanged then makes Text rebuild.
            if(deleteFontCharacterInfo)
                this.font.characterInfo = null;

			this.font.RequestCharactersInTexture(this.text, this.fontSize, this.fontStyle);

			FontTextureChanged();
        }

        public virtual void OnFadeTween(float fadeAmount) { }

        public virtual void OnChildAlphaTween(float alpha, float progress) { }

        public virtual void RemoveDestroyListener(object listener, gtEventHandler.CallbackFunction callback)
        {
            this.EventHandler.RemoveCallbacks(ObjectEventType.Destroyed, callback);
        }

        public virtual void AddDestroyListener(object listener, gtEventHandler.CallbackFunction callback)
        {
            this.EventHandler.AddCallback(ObjectEventType.Destroyed,  callback, listener);
        }

        protected override void Awake()
		{
			base.Awake();

			// Coroutines cannot start on an inactive object; OnEnable covers later activation.
			if (gameObject.activeInHierarchy)
			{
				StartCoroutine(ResetTextWithDelay(10));
			}
		}

        protected override void Start()
        {
            base.Start();

            // Runs only in play mode. The 2x scaling runs before the sub-1x scaling, and both
            // multiply fontSize.
            if (Application.isPlaying)
            {
                SetScale2x();
                SetScaleBelow1x();
            }
        }

        protected override void OnDestroy()
        {
            // Raised before base.OnDestroy, so listeners run while the component is still intact.
            this.EventHandler.Raise(new gtEvent(ObjectEventType.Destroyed, gameObject));

            base.OnDestroy();
        }

        protected override void OnEnable()
        {
            StartCoroutine(ResetTextWithDelay(1));

            base.OnEnable();
        }

        private void Update()
		{
			// Requires a marker, its parent scene, and that scene's sprites to be loaded; until
			// then the text keeps its own values.
			if (marker != null && marker.GetParentFlashScene() != null && marker.GetParentFlashScene().doneLoadingSprites)
			{
				if (markerColour)
				{
					// Copies the marker's RGB but keeps the current alpha, so colour and alpha can
					// be toggled separately.
					Color tempColour = new Color(marker.markerColour.r, marker.markerColour.g, marker.markerColour.b, this.color.a);

					this.color = tempColour;
				}

				if (markerAlpha)
				{
					this.Alpha = marker.markerColour.a;
				}

				if (markerScale)
				{
					// Overwrites local scale every frame, replacing any scale SetScale2x set. The
					// marker scale is doubled when 2x assets are in use.
					this.transform.localScale = gtScreen.Use2xAssets() ? marker.MarkerScale * 2.0f : marker.MarkerScale;
				}
			}
		}

		static gtUIText CreateUIText_Editor()
		{
			return CreateUIText("Text", false);
		}

		IEnumerator ResetTextWithDelay(int waitForFrames)
		{
			// Yields once per end of frame, so 10 means ten frames pass before ResetText.
			while (waitForFrames > 0)
			{
				yield return new WaitForEndOfFrame();
				waitForFrames--;
			}

			ResetText();
		}

        public void SetScale2x()
        {
            // Applies only to world-space canvases with 2x assets. Inside this branch the
            // ScreenScaleFactor argument is therefore always false.
            if (gtScreen.Use2xAssets() && canvas && canvas.renderMode == RenderMode.WorldSpace)
            {
                var scale2x = gtScreen.ScreenScaleFactor(!(canvas.renderMode == RenderMode.WorldSpace));

                var assetRect = rectTransform.rect;

                // Example: with scale2x = 2 and fontSize 14, fontSize becomes 28 and scale is
                // halved. A width of 100 gains 50 on each side to reach 200, which the halved
                // scale shows at 100 again.
                fontSize = Mathf.RoundToInt(scale2x * fontSize);
                LocalScale /= scale2x;

                // A zero-width rect keeps its offsets.
                if (assetRect.width != 0)
                {
                    rectTransform.offsetMax += new Vector2(assetRect.width / 2 * (scale2x - 1), 0f);
                    rectTransform.offsetMin -= new Vector2(assetRect.width / 2 * (scale2x - 1), 0f);
                }
            }
        }

        public void SetScaleBelow1x()
        {
            // Runs only when the screen scale converts to integer 0. The product is truncated, so
            // a factor of 0.5 turns 29 into 14.
            if ((int)gtScreen.GetScreenScale() == 0)
            {
                fontSize = (int)(gtScreen.GetVirtualScreenScaleFactor(true, true) * fontSize);
            }
        }

        private void OnLevelWasLoaded(int level)
        {
            // canvas is dereferenced directly; the gtCanvas component may be absent, and then only
            // this text's own flag counts.
            var parentGtCanvas = canvas.GetComponent<gtCanvas>();

            if (keepOnSceneChange || (parentGtCanvas && parentGtCanvas.keepOnSceneChange))
            {
                // Only active objects start the refresh, since coroutines need an active
                // GameObject.
                if (this.gameObject.activeInHierarchy)
                {
                    StartCoroutine(ResetTextWithDelay(10));
                }
            }
        }
    }

}
