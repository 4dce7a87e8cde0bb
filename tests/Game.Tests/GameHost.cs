using System;
using System.IO;
using UnityEngine;
using Xunit;
using pellaNo.Manager;
using pellaNo.Objects;

// The game keeps its state in statics (the engine stand-in, the manager singleton, the console's
// command table, the time offset), so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
	/// <summary>
	/// A GameManager on a fresh engine, holding only the components a test names, kept the way
	/// gtGameManager keeps the components it creates (GetGtComponent finds them).
	/// </summary>
	internal static class GameHost
	{
		public static GameManager Start(params Type[] components)
		{
			FrameDriver.Reset();
			// PlayerPrefs and saves of earlier runs stay out of the test.
			Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
			GameManager manager = new GameObject("GameManager").AddComponent<GameManager>();

			foreach (Type type in components)
			{
				GameObject holder = new GameObject(type.Name);
				holder.transform.SetParent(manager.transform);
				manager.AddUpdatableGtComponent((IGtComponent)holder.AddComponent(type));
			}

			return manager;
		}
	}
}
