/*
 * Caches a UI object's RectTransform and exposes its size as Dimensions. Awake fills the cache
 * through Init and can keep the object alive across scene loads.
 */
using UnityEngine;

using pellaNo.Objects;

namespace pellaNo.UI
{
	public class gtUIObject : gtBehaviour
	{
		protected RectTransform unityRectTransform;

        public RectTransform rectTransform
        {
            get { return unityRectTransform; }
            set { unityRectTransform = value; }
        }

		public override Vector2 Dimensions
		{
			get
            {
                // Before a RectTransform is cached, Dimensions reads as zero, while the setter
                // needs one.
                if (unityRectTransform)
                    return unityRectTransform.sizeDelta;
                else
                    return Vector2.zero;
            }

			set { unityRectTransform.sizeDelta = value; }
		}

		[HideInInspector]
		public bool keepOnSceneChange;		

		protected virtual void Awake ()
		{
			// A RectTransform set earlier through the property skips the lookup.
			if (!unityRectTransform)
				Init ();

			if (keepOnSceneChange)
				DontDestroyOnLoad(gameObject);
		}

		public static void AttachToHierarchy (Transform transform, bool ignoreHierarchy) {}
		public void AttachToHierarchy (bool ignoreHierarchy) {}

        protected virtual void Init()
		{
			unityRectTransform = GetComponent <RectTransform> ();
		}
    }
}
