using System;
using System.Collections.Generic;
using UnityEngine;
using pellaNo.Objects;

namespace pellaNo
{
	/// <summary>
	/// Animates UI values over time: alpha, y position, anchored y and size. AddTween starts a tween
	/// on a target (a gtImage, gtUIText, gtToggle, or a gtBehaviour such as a transition overlay)
	/// that lasts the given milliseconds; the Tween* calls pick what it animates (several may be
	/// chained on one tween) and WithCallback what runs when it ends. The game manager calls
	/// Update every frame.
	/// </summary>
	public class gtTweener
	{
		#region Types

		/// <summary>How progress runs from 0 to 1 over the tween's time.</summary>
		public enum ProgressStyle
		{
			Linear,
			EaseInOut
		}

		/// <summary>The event type a finished tween hands to its callback.</summary>
		public enum TweenEventType
		{
			Finished
		}

		/// <summary>
		/// One running tween: a target, a duration and the values it moves.
		/// </summary>
		public class Tween : gtTweenObject
		{
			class Channel
			{
				public float from;
				public float to;
				public Action<float> set;
			}

			readonly List<Channel> channels = new List<Channel>();
			readonly object target;
			readonly IGtTweenable tweenable;
			readonly gtBehaviour behaviour;
			readonly double durationMs;
			readonly ProgressStyle style;
			readonly bool realTime;
			readonly float startTime;
			TweenCallbackFunction callback;
			object callbackData;

			internal Tween(object target, double durationMs, ProgressStyle style, bool realTime)
			{
				this.target = target;
				tweenable = target as IGtTweenable;
				behaviour = target as gtBehaviour;
				this.durationMs = durationMs;
				this.style = style;
				this.realTime = realTime;
				startTime = Now(realTime);
			}

			internal object Target { get { return target; } }

			/// <summary>Fades to the given alpha from the current one.</summary>
			public Tween TweenAlpha(float to)
			{
				return TweenAlpha(to, GetAlpha());
			}

			/// <summary>Fades from one alpha to another (note the order: to, then from).</summary>
			public Tween TweenAlpha(float to, float from)
			{
				SetAlpha(from);
				return AddChannel(from, to, SetAlpha);
			}

			/// <summary>Moves the target's world y position.</summary>
			public Tween TweenY(float to)
			{
				return AddChannel(GetPosition().y, to, y =>
				{
					Vector3 position = GetPosition();
					position.y = y;
					SetPosition(position);
				});
			}

			/// <summary>Moves the target's anchored y position.</summary>
			public Tween TweenAnchoredY(float to)
			{
				return AddChannel(GetAnchored().y, to, y =>
				{
					Vector2 anchored = GetAnchored();
					anchored.y = y;
					SetAnchored(anchored);
				});
			}

			/// <summary>Changes the target's width.</summary>
			public Tween TweenSizeDeltaX(float to)
			{
				return AddChannel(GetSize().x, to, x =>
				{
					Vector2 size = GetSize();
					size.x = x;
					SetSize(size);
				});
			}

			/// <summary>Changes the target's height.</summary>
			public Tween TweenSizeDeltaY(float to)
			{
				return AddChannel(GetSize().y, to, y =>
				{
					Vector2 size = GetSize();
					size.y = y;
					SetSize(size);
				});
			}

			/// <summary>
			/// Runs the callback when the tween ends, with an event whose UserData is the given data
			/// and whose Target is the tweened GameObject.
			/// </summary>
			public Tween WithCallback(TweenCallbackFunction callback, object userData = null)
			{
				this.callback = callback;
				callbackData = userData;
				return this;
			}

			/// <summary>
			/// Applies the values for the current time; true once the tween has ended (its callback
			/// has then run). A tween whose target was destroyed ends without its callback.
			/// </summary>
			internal bool Step()
			{
				if (!IsTargetAlive())
				{
					return true;
				}

				float progress = 1f;
				if (durationMs > 0)
				{
					progress = Mathf.Clamp01((float)((Now(realTime) - startTime) * 1000.0 / durationMs));
				}

				float eased = style == ProgressStyle.EaseInOut ? progress * progress * (3f - 2f * progress) : progress;
				for (int i = 0; i < channels.Count; ++i)
				{
					Channel channel = channels[i];
					channel.set(channel.from + (channel.to - channel.from) * eased);
				}

				if (progress < 1f)
				{
					return false;
				}

				if (callback != null)
				{
					gtTweenEvent finished = new gtTweenEvent(TweenEventType.Finished, callbackData);
					finished.Target = TargetObject();
					callback(finished);
				}

				return true;
			}

			Tween AddChannel(float from, float to, Action<float> set)
			{
				channels.Add(new Channel { from = from, to = to, set = set });
				return this;
			}

			bool IsTargetAlive()
			{
				UnityEngine.Object unityObject = target as UnityEngine.Object;
				if (!ReferenceEquals(unityObject, null))
				{
					return unityObject;
				}

				return target != null;
			}

			UnityEngine.Object TargetObject()
			{
				if (tweenable != null)
				{
					return tweenable.gameObject;
				}

				if (behaviour != null)
				{
					return behaviour.gameObject;
				}

				return target as UnityEngine.Object;
			}

			float GetAlpha()
			{
				if (tweenable != null)
				{
					return tweenable.Alpha;
				}

				return behaviour != null ? behaviour.Alpha : 1f;
			}

			void SetAlpha(float alpha)
			{
				if (tweenable != null)
				{
					tweenable.Alpha = alpha;
					tweenable.OnFadeTween(alpha);
				}
				else if (behaviour != null)
				{
					behaviour.Alpha = alpha;
				}
			}

			Vector3 GetPosition()
			{
				if (tweenable != null)
				{
					return tweenable.Position;
				}

				return behaviour != null ? behaviour.transform.position : Vector3.zero;
			}

			void SetPosition(Vector3 position)
			{
				if (tweenable != null)
				{
					tweenable.Position = position;
				}
				else if (behaviour != null)
				{
					behaviour.transform.position = position;
				}
			}

			Vector2 GetAnchored()
			{
				if (tweenable != null)
				{
					return tweenable.AnchoredPosition;
				}

				RectTransform rect = behaviour != null ? behaviour.GetComponent<RectTransform>() : null;
				return rect != null ? rect.anchoredPosition : Vector2.zero;
			}

			void SetAnchored(Vector2 anchored)
			{
				if (tweenable != null)
				{
					tweenable.AnchoredPosition = anchored;
					return;
				}

				RectTransform rect = behaviour != null ? behaviour.GetComponent<RectTransform>() : null;
				if (rect != null)
				{
					rect.anchoredPosition = anchored;
				}
			}

			Vector2 GetSize()
			{
				if (tweenable != null)
				{
					return tweenable.SizeDelta;
				}

				return behaviour != null ? behaviour.Dimensions : Vector2.zero;
			}

			void SetSize(Vector2 size)
			{
				if (tweenable != null)
				{
					tweenable.SizeDelta = size;
				}
				else if (behaviour != null)
				{
					behaviour.Dimensions = size;
				}
			}
		}

		#endregion

		#region Fields

		static List<Tween> tweens = new List<Tween>();

		#endregion

		#region Tweener

		/// <summary>
		/// Starts the tweener afresh (the game manager calls it on every start), dropping any tween
		/// left running.
		/// </summary>
		public static void Create()
		{
			tweens = new List<Tween>();
		}

		/// <summary>
		/// Advances every tween; finished ones run their callbacks and are removed.
		/// </summary>
		public static void Update()
		{
			Tween[] running = tweens.ToArray();
			for (int i = 0; i < running.Length; ++i)
			{
				if (!tweens.Contains(running[i]))
				{
					continue;
				}

				if (running[i].Step())
				{
					tweens.Remove(running[i]);
				}
			}
		}

		/// <summary>
		/// Starts a tween of a gtImage, gtUIText or gtToggle lasting durationMs milliseconds. With
		/// realTime it runs on the real clock rather than game time.
		/// </summary>
		public static Tween AddTween(IGtTweenable target, double durationMs, ProgressStyle style = ProgressStyle.Linear, bool realTime = false)
		{
			return Add(new Tween(target, durationMs, style, realTime));
		}

		/// <summary>
		/// Starts a tween of a gtBehaviour (its Alpha, position and Dimensions).
		/// </summary>
		public static Tween AddTween(gtBehaviour target, double durationMs, ProgressStyle style = ProgressStyle.Linear, bool realTime = false)
		{
			return Add(new Tween(target, durationMs, style, realTime));
		}

		public static bool HasTween(object target)
		{
			for (int i = 0; i < tweens.Count; ++i)
			{
				if (ReferenceEquals(tweens[i].Target, target))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Stops every tween of the target where it stands, without running callbacks.
		/// </summary>
		public static void RemoveTween(object target)
		{
			tweens.RemoveAll(tween => ReferenceEquals(tween.Target, target));
		}

		static Tween Add(Tween tween)
		{
			tweens.Add(tween);
			return tween;
		}

		static float Now(bool realTime)
		{
			return realTime ? Time.realtimeSinceStartup : Time.time;
		}

		#endregion
	}
}
