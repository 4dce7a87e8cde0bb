using System.Collections.Generic;
using UnityEngine;

namespace pellaNo.Objects
{
	/// <summary>
	/// Base of every game component that gtGameManager creates from its component prefabs, keeps in
	/// its component list and drives: Awake runs OnAwake, every frame Update runs OnUpdate, the
	/// manager calls OnPostLoadInit once the save is loaded and fans out the scene-change and fade
	/// hooks. On restart the manager calls DestroyComponent. Leaving raises
	/// ObjectEventType.Destroyed (once) so the manager drops the component from its lists.
	/// </summary>
	public class gtComponent : MonoBehaviour, IGtComponent
	{
		#region Fields

		/// <summary>Components that have woken and are not yet destroyed, in wake order.</summary>
		static readonly List<gtComponent> activeComponents = new List<gtComponent>();

		gtEventHandler eventHandler;
		bool destroyedRaised;

		#endregion

		#region Properties

		public gtEventHandler EventHandler
		{
			get
			{
				if (eventHandler == null)
				{
					eventHandler = new gtEventHandler();
				}

				return eventHandler;
			}
		}

		/// <summary>
		/// True once OnPostLoadInit has run (the save is loaded and every component exists).
		/// </summary>
		public bool postLoadInitDone { get; private set; }

		#endregion

		#region Unity messages

		public virtual void Awake()
		{
			if (!activeComponents.Contains(this))
			{
				activeComponents.Add(this);
			}

			OnAwake();
		}

		public void Update()
		{
			OnUpdate();
		}

		protected virtual void OnDestroy()
		{
			activeComponents.Remove(this);
			RaiseDestroyed();
		}

		#endregion

		#region Component hooks

		protected virtual void OnAwake() { }

		protected virtual void OnUpdate() { }

		public virtual void OnPostLoadInit()
		{
			postLoadInitDone = true;
		}

		public virtual void OnPreSceneChange(gtLocationData sceneData) { }

		public virtual void OnPostSceneChange(gtLocationData sceneData) { }

		public virtual void OnPreFadeIn(gtLocationData sceneData) { }

		public virtual void OnPostFadeIn(gtLocationData sceneData) { }

		/// <summary>
		/// Tells the listeners (the game manager) at once that the component is gone, then destroys
		/// its GameObject (which Unity does at the end of the frame).
		/// </summary>
		public virtual void DestroyComponent()
		{
			activeComponents.Remove(this);
			RaiseDestroyed();
			Destroy(gameObject);
		}

		#endregion

		#region Helpers

		/// <summary>
		/// The first live component that is a T, for lookups by a type the component is not
		/// registered under (gtStaticComponent&lt;T&gt;.Instance).
		/// </summary>
		internal static T FindActive<T>() where T : class
		{
			for (int i = 0; i < activeComponents.Count; ++i)
			{
				gtComponent component = activeComponents[i];
				if (component != null && component is T)
				{
					return component as T;
				}
			}

			return null;
		}

		void RaiseDestroyed()
		{
			if (destroyedRaised)
			{
				return;
			}

			destroyedRaised = true;
			if (eventHandler != null)
			{
				eventHandler.Raise(new gtEvent(ObjectEventType.Destroyed, this));
			}
		}

		#endregion
	}
}
