using pellaNo.Rendering;

/// <summary>
/// A flash scene placed in a location. Outside play mode (the editor) it is updated by hand: when
/// its meshes are flagged for rebuilding (after a language change), Update builds it again from
/// its data.
/// </summary>
public class gtSceneObject : gtFlashScene
{
    public void Update()
    {
        if (!generateMeshesFlag)
        {
            return;
        }

        generateMeshesFlag = false;
        InitFlashScene(null);
    }
}
