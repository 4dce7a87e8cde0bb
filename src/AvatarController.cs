using UnityEngine;
using pellaNo.Inventory;
using System.Collections.Generic;
using pellaNo.Manager;
using pellaNo.GameSystems;
using pellaNo.Rendering;
using System;

using pellaNo.Objects;

/// <summary>
/// Chooses the boy or girl prefab from the player's sex and either registers itself as the player's
/// avatar or just applies the player's customizations.
/// </summary>
public class AvatarController : CharacterFactory
{
    [SerializeField]
    private bool disableSetPlayer;

    public override void Start()
    {
        if (Application.isPlaying)
        {
            //should only be needed in editor
            if (String.IsNullOrEmpty(NPCUniqueId))
                NPCUniqueId = "player";


            Player player = GameManager.Instance.GetGtComponent<Player>();

            //player is either boy or girl
            if (player.Sex == Player.SexType.boy)
                DisplayPrefab = gtFileManager.LoadResource<GameObject>(new AssetPath("Characters/", "boy", string.Empty));
            else
                DisplayPrefab = gtFileManager.LoadResource<GameObject>(new AssetPath("Characters/", "girl", string.Empty));
        }

        //factory loads display prefab before avatar init runs since both are on Awake
        base.Start();

        // Stops here when the base Start produced no instance, so the code below can assume
        // displayPrefabInstance exists.
        if (displayPrefabInstance == null)
            return;

        if (Application.isPlaying)
        {
        // With disableSetPlayer on, the player's avatar reference is left alone and only the look
        // is copied onto this instance.
        if (!disableSetPlayer)
            GameManager.Instance.GetGtComponent<Player>().SetAvatar(this);
        else
        {
            Player player = GameManager.Instance.GetGtComponent<Player>();
                
            //AvaterController also handles setting customizations in AvatarSelecter scenes (toggle on this object)
            displayPrefabInstance.GetComponent<gtFlashScene>().permanentSprites = true; //factory made instances need this true to mask sprites properly
            // Needs permanentSprites set first, otherwise factory made sprites are not masked
            // properly.
            CustomizationHandler.SetCustomizationsForInit(displayPrefabInstance.GetComponent<gtFlashScene>(), player.CustomizationHandler.EquippedCustomizations, player.CustomizationHandler.EquippedColours);

        }
        }
    }

    public void UpdateAvatarCustomizations()
    {
        Player player = GameManager.Instance.GetGtComponent<Player>();

        // Quietly does nothing when either the player or the instance is missing.
        if (player && displayPrefabInstance)
        {
            CustomizationHandler.SetCustomizations(displayPrefabInstance.GetComponent<gtFlashScene>(), player.CustomizationHandler.EquippedCustomizations, player.CustomizationHandler.EquippedColours);
        }
    }

    protected override void InitializeFactory()
    {
        //whether the avatar needs toggling on after Awake
        bool inADateScene = InADateScene();

        //'_character_marker' means avatar should be attached (used at home and dungeon)

        bool toggleAvatar = false;
        // Placement happens in two cases: the character marker outside a date, or any other marker
        // inside a date. A missing NPCUniqueId always means no placement.
        if (!string.IsNullOrEmpty(NPCUniqueId) && MarkerName == "_character_marker" && !inADateScene) //regular home or dungeon scene
            toggleAvatar = true;
        else if (!string.IsNullOrEmpty(NPCUniqueId) && MarkerName != "_character_marker" && inADateScene) //technical 'title' scene
            toggleAvatar = true;

        //in a date, the characters are off before init() runs so the loaded marker contents are wiped and factory can't give a reference to what to attach to. so we're manually turning them on here
        if (toggleAvatar)
        {
            // The placed character is then mirrored horizontally through flipX.
            PlaceCharacter(false);

            if (displayPrefabInstance != null)
                displayPrefabInstance.GetComponent<pellaNo.Rendering.gtFlashScene>().flipX = true;
        }     
    }

    private bool InADateScene()
    {
        ProjectManager projManager = GameManager.Instance.GetGtComponent<ProjectManager>();
        // Logs the problem and treats the scene as not a date, so placement can still go ahead.
        if (projManager == null)
        {
            gtLogger.LogError("CharacterFactory", "AvatarController.InADateScene projectManager is null for some reason.");
            return false;
        }

        Dictionary<string, string> scenes = projManager.GetNpcsForScene(gtLocation.CurrentLocation.Data.UniqueId);
        if(scenes != null)
        {
            // Set whenever the location has an NPC mapping, even when the project turns out not to
            // be a date.
            isProject = true;

            gtProjectManager.ProjectInstance projectInstance = null;

            gtLocationData data = gtLocation.CurrentLocation.Data;
            if (data != null)
            {
                projectInstance = projManager.GetProjectInstanceForScene(data.UniqueId);

                if (projectInstance != null && projectInstance.IsDate)
                    return true;
            }
        }

        return false;
    }
}
