/*
 * Lets the player pick a character body by creating both a girl and a boy body and showing only
 * the chosen one. Start loads both prefabs and instantiates them. SetupHandlers then gives each
 * body its own customization handler and attaches each body to this object's marker once its
 * sprites are loaded. SetSex shows one body and switches the player's handler to match it.
 */
using UnityEngine;
using pellaNo.Rendering;

public class AvatarSelecter : AvatarController
{
    private Player player;

    private GameObject girlPrefab;
    private GameObject boyPrefab;
    private GameObject girlSceneObject;
    private GameObject boySceneObject;
    private CustomizationHandler girlHandler;
    private CustomizationHandler boyHandler;

    public override void Awake()
    {
        //Override with nothing to inherited method; we want to do our setup in Start
    }

    /// <summary>
    /// This does not call base.Start, so the inherited display-prefab loading and SetAvatar steps
    /// never run here; this class builds both bodies itself, and only in play mode.
    /// </summary>
    public override void Start()
    {
        if (Application.isPlaying)
        {
            player = GameManager.Instance.GetGtComponent<Player>();
            var girl = pellaNo.Manager.gtAssetBundleManager.LoadFile<GameObject>("girl.prefab");
            var boy = pellaNo.Manager.gtAssetBundleManager.LoadFile<GameObject>("boy.prefab");
            // The asset bundle copy is used when it loads; otherwise the prefab comes from the
            // Resources path.
            girlPrefab = girl != null ? girl : Resources.Load<GameObject>("Characters/girl") as GameObject;
            boyPrefab = boy != null ? boy : Resources.Load<GameObject>("Characters/boy") as GameObject;
            // Both bodies exist from the start, so SetSex only has to toggle which one is active.
            girlSceneObject = Instantiate<GameObject>(girlPrefab);
            boySceneObject = Instantiate<GameObject>(boyPrefab);


            // SetupHandlers must run before SetSex, because SetSex assigns girlHandler or
            // boyHandler to the player, and both are null until SetupHandlers fills them.
            SetupHandlers();
            SetSex(player.Sex);
        }
    }

    /// <summary>
    /// For example, girl activates only the girl object and sets the player's handler to
    /// girlHandler. A value that is neither girl nor boy hides both objects and still assigns
    /// boyHandler.
    /// </summary>
    public void SetSex(Player.SexType sex)
    {
        player.Sex = sex;

        girlSceneObject.SetActive(player.Sex == Player.SexType.girl);
        boySceneObject.SetActive(player.Sex == Player.SexType.boy);

        player.CustomizationHandler = player.Sex == Player.SexType.girl ? girlHandler : boyHandler;
    }

    /// <summary>
    /// Parents the girl body to this object's gtMarker at its "_placement_marker", then resets
    /// local position and scale so it sits at the marker origin at unit size.
    /// </summary>
    private void SetGirlAttach(bool asyncLoad)
    {
        gtFlashScene girlFlashScene = girlSceneObject.GetComponent<gtFlashScene>();

        if (girlFlashScene)
        {
            girlFlashScene.AttachToMarker(gameObject.GetComponent<pellaNo.Objects.gtMarker>(), girlFlashScene.FindMarkerByName("_placement_marker"));
        }

        girlSceneObject.transform.localPosition = Vector3.zero;
        girlSceneObject.transform.localScale = Vector3.one;

        // Unsubscribing makes the deferred attach run once; removing a handler that was never
        // added does nothing in C#.
        girlFlashScene.OnSpritesFinishedLoading -= SetGirlAttach;
    }

    /// <summary>
    /// Does the same as SetGirlAttach, for the boy body.
    /// </summary>
    private void SetBoyAttach(bool asyncLoad)
    {
        gtFlashScene boyFlashScene = boySceneObject.GetComponent<gtFlashScene>();

        if (boyFlashScene)
        {
            boyFlashScene.AttachToMarker(gameObject.GetComponent<pellaNo.Objects.gtMarker>(), boyFlashScene.FindMarkerByName("_placement_marker"));
        }

        boySceneObject.transform.localPosition = Vector3.zero;
        boySceneObject.transform.localScale = Vector3.one;

        boyFlashScene.OnSpritesFinishedLoading -= SetBoyAttach;
    }

    /// <summary>
    /// Reuses the temporary handlers the player already holds for each sex and creates new ones
    /// only when none exist.
    /// </summary>
    private void SetupHandlers()
    {
        girlHandler = player.GetTempSexHandler(Player.SexType.girl);
        boyHandler = player.GetTempSexHandler(Player.SexType.boy);

        gtFlashScene girlFlashScene = girlSceneObject.GetComponent<gtFlashScene>();
        gtFlashScene boyFlashScene = boySceneObject.GetComponent<gtFlashScene>();
        if (girlHandler == null)
            girlHandler = player.CreateTempSexHandler(girlFlashScene, Player.SexType.girl);
        if (boyHandler == null)
            boyHandler = player.CreateTempSexHandler(boyFlashScene, Player.SexType.boy);
        
        //reset the flash scene in case we exited / changed scenes between calls to main menu
        girlHandler.FlashScene = girlFlashScene;
        boyHandler.FlashScene = boyFlashScene;
        

        girlHandler.SetCustomizationsForInit();
        boyHandler.SetCustomizationsForInit();

        // Attaches at once if the sprites are loaded; otherwise waits for
        // OnSpritesFinishedLoading, and the callback then removes itself.
        if (girlFlashScene)
        {
            if (girlFlashScene.doneLoadingSprites)
                SetGirlAttach(false);
            else
                girlFlashScene.OnSpritesFinishedLoading += SetGirlAttach;
        }

        if (boyFlashScene)
        {
            if (boyFlashScene.doneLoadingSprites)
                SetBoyAttach(false);
            else
                boyFlashScene.OnSpritesFinishedLoading += SetBoyAttach;
        }
    }
}
