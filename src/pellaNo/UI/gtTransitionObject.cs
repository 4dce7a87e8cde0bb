/*
 * Transition overlay whose alpha drives an image and an optional loading indicator, made from a
 * CanvasGroup prefab and parented under the image.
 */
using UnityEngine;

namespace pellaNo.UI
{
	public class gtTransitionObject : gtUIObject
	{
		private CanvasGroup loadingIndicator;
		
		public gtImage image;
		public gtCanvas canvas;
		public CanvasGroup loadingIndicatorPrefab;
		
		public override float Alpha 
		{ get {
			if(image)
			{
				return image.Alpha;
			}
			if(loadingIndicator)
			{
				return loadingIndicator.alpha;
			}
			return base.Alpha;
			}
			set {
				if(image != null)
				{
					image.Alpha = value;
				}
				if(loadingIndicator != null)
				{
					loadingIndicator.alpha = value;
				}
			}
		}
		
		
		
		// Use this for initialization
		protected override void Awake()
		{
			base.Awake();
			
			// With an image, it starts transparent and inactive. The indicator is created once,
			// then given unit scale and zero local position after parenting.
			if(image)
			{
				image.Alpha = 0;
				gameObject.SetActive(false);
			}
			
			if(loadingIndicator == null && loadingIndicatorPrefab != null)
			{
				loadingIndicator = GameObject.Instantiate(loadingIndicatorPrefab) as CanvasGroup;
				if(image)
				{
					loadingIndicator.transform.SetParent(image.transform);
				}
				loadingIndicator.transform.localScale = Vector3.one;
				loadingIndicator.transform.localPosition = Vector3.zero;
			}
		}
		
	}
}
