using pellaNo.Objects;

/// <summary>
/// A game component held and driven by gtGameManager: it is created from the manager's component
/// prefabs, told when loading has finished and about every scene change and fade, and destroyed on
/// restart. Its event handler raises ObjectEventType.Destroyed so the manager can drop it from its
/// lists.
/// </summary>
public interface IGtComponent : IGtEventHandler
{
	void OnPostLoadInit();

	void OnPreSceneChange(gtLocationData sceneData);

	void OnPostSceneChange(gtLocationData sceneData);

	void OnPreFadeIn(gtLocationData sceneData);

	void OnPostFadeIn(gtLocationData sceneData);

	void DestroyComponent();
}
