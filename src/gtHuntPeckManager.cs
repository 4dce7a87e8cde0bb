using System;
using pellaNo.Objects;

/// <summary>
/// The framework's hunt-and-peck component: sets up the hunts of a scene from their definitions.
/// The game's hunt state is saved in the bucket MetaKey, under HuntJsonKey.
/// </summary>
public class gtHuntPeckManager : gtComponent
{
    /// <summary>Save bucket of the hunts.</summary>
    public string MetaKey
    {
        get { return "HuntPeck"; }
    }

    /// <summary>Key of the hunts in the bucket.</summary>
    public string HuntJsonKey
    {
        get { return "hunts"; }
    }

    /// <summary>
    /// Prepares a hunt found in the scene with its definition.
    /// </summary>
    protected virtual void SetupHuntPeck(gtHuntPeck huntPeck, gtHuntPeckDef def)
    {
        throw new NotImplementedException();
    }
}
