using UnityEngine;

namespace pellaNo.Objects
{
	/// <summary>
	/// A game component reachable from anywhere as gtStaticComponent&lt;T&gt;.Instance. The newest
	/// woken component registers itself (a restart wakes the new components while the old ones are
	/// still being destroyed); when the registered one is destroyed the slot empties. T may also be a
	/// type that the live component derives from (gtStaticComponent&lt;gtSceneManager&gt; gives the
	/// SceneManager), or another gtComponent type, which is then looked up among the live components.
	/// </summary>
	public class gtStaticComponent<T> : gtComponent where T : class
	{
		static T instance;

		public static T Instance
		{
			get
			{
				if (!IsAlive(instance))
				{
					instance = FindActive<T>();
				}

				return instance;
			}
		}

		public override void Awake()
		{
			T self = this as T;
			if (self != null)
			{
				instance = self;
			}

			base.Awake();
		}

		protected override void OnDestroy()
		{
			if (ReferenceEquals(instance, this))
			{
				instance = null;
			}

			base.OnDestroy();
		}

		static bool IsAlive(T candidate)
		{
			Object unityObject = candidate as Object;
			if (!ReferenceEquals(unityObject, null))
			{
				return unityObject;
			}

			return candidate != null;
		}
	}
}
