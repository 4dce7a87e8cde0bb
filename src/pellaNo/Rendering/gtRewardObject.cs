using UnityEngine;
using UnityEngine.EventSystems;
using pellaNo.UI;

namespace pellaNo.Rendering
{
	/// <summary>
	/// A reward pickup shown in the scene (cash, gems, energy, a giftbox...): what it gives, how
	/// much, and the icon showing it. Triggering it (the player collects it, or the reward manager
	/// collects the oldest when too many are on screen) runs OnTriggered, tells the reward manager
	/// through the callback given to Initialize, and removes the pickup. The player collects it by
	/// tapping it.
	/// </summary>
	public class gtRewardObject : MonoBehaviour, IPointerClickHandler
	{
		/// <summary>The image showing the reward.</summary>
		public gtImage iconImage;

		RewardTriggered triggerCallback;
		bool triggered;

		/// <summary>Reward type id ("cash", "gems", "energy", "giftbox", "promoEvent"...).</summary>
		public string RewardType { get; private set; }

		/// <summary>Amount given.</summary>
		public int Value { get; private set; }

		/// <summary>Extra data of the reward (the giftbox id for a giftbox).</summary>
		public string ExtraData { get; private set; }

		public virtual void Awake()
		{
			if (iconImage == null)
			{
				iconImage = GetComponentInChildren<gtImage>();
			}
		}

		public virtual void Initialize(int amount, string rewardType, RewardTriggered triggerCallback, string extraData)
		{
			Value = amount;
			RewardType = rewardType;
			ExtraData = extraData;
			this.triggerCallback = triggerCallback;
			triggered = false;
		}

		/// <summary>
		/// Collects the reward, once: OnTriggered, then the reward manager's callback, then the
		/// pickup is destroyed.
		/// </summary>
		public void Trigger()
		{
			if (triggered)
			{
				return;
			}

			triggered = true;
			OnTriggered();

			if (triggerCallback != null)
			{
				triggerCallback(this);
			}

			Destroy(gameObject);
		}

		protected virtual void OnTriggered() { }

		public void OnPointerClick(PointerEventData eventData)
		{
			Trigger();
		}
	}
}
