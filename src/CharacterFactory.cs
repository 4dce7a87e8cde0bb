/*
 * Places an NPC character on a scene marker and attaches a chat bubble to it. InitializeFactory
 * drives the setup: on social locations a marker whose name contains "npc" draws a random free
 * NPC, CheckForProject may swap in a project, co-star, audition or date NPC, and CreateChatNode
 * picks the chat. The character is then shown only when a chat is active or it is forced visible.
 * SetNPC and FactoryCleanup keep each NPC's IsInAScene flag in step with the factory that holds
 * it, which is what stops random draws from reusing a placed NPC. SafeRestartFactory and
 * RefreshSpeaker tear down the bubble and rerun the whole setup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using pellaNo;
using pellaNo.GameSystems;
using pellaNo.Manager;
using pellaNo.Objects;
using pellaNo.Quest;
using pellaNo.UI;
using UnityEngine;

public class CharacterFactory : gtCharacterFactory {
    /// <summary>
    /// The chat bubble currently parented under this factory. InstantiateChatNode assigns it, and
    /// while it is non-null InitializeFactory and the project paths do not build another.
    /// </summary>
    protected ChatWindow chatNodeObj;
    protected int previousIdleNumber;
    protected bool changedNpcChat;
    private ChatWindow ChatNodePrefab;
    private ChatWindow FlippedChatNodePrefab;
    private gtCharacterAnimator characterAnimator;
    /// <summary>
    /// Makes InitializeFactory place the character even when no chat is active; ShowNPC sets it.
    /// </summary>
    public bool AlwaysVisible;
    /// <summary>
    /// Set by InitializeFactory for social-location markers whose name contains "npc". Such
    /// factories take their chat type from the NPC's relationship instead of from location chat
    /// data.
    /// </summary>
    public bool isRandomContact;
    /// <summary>
    /// True while the current location has a project NPC map. CheckForProject recomputes it and
    /// FactoryCleanup clears it.
    /// </summary>
    public bool isProject;
    /// <summary>
    /// Set when CheckForProject puts the project's co-star on this marker, which also makes the
    /// character visible without an active chat.
    /// </summary>
    public bool isCostar;
    /// <summary>
    /// InstantiateChatNode removes existing child canvases tagged FactoryChat only when their name
    /// equals this value.
    /// </summary>
    public string ChatId = "chat_window";

    public CharacterFactory() {
    }

    public override void Awake() {
        base.Awake();
        loggingTag = "CharacterFactory";
        // Both bubble prefabs are loaded once here. Without the normal one InstantiateChatNode
        // logs an error and builds nothing; without the flipped one it never flips.
        ChatNodePrefab = gtFileManager.LoadResource<ChatWindow>(new AssetPath("Prefabs/UI/", "chat_bubble_canvas-dev"));
        FlippedChatNodePrefab = gtFileManager.LoadResource<ChatWindow>(new AssetPath("Prefabs/UI/", "chat_bubble_canvas_flipped-dev"));
    }

    /// <summary>
    /// Empty and with no base call, so the base class's per-frame work does not run for this
    /// factory.
    /// </summary>
    public override void Update() {
    }

    public override void OnDestroy() {
        base.OnDestroy();
        // Releases this factory's claim on its NPC so later random draws can pick it again.
        FactoryCleanup();
    }

    public override void PlaceCharacter(bool destroyExisting = false) {
        base.PlaceCharacter(destroyExisting);
        if (GetDisplayObjectInstance() != null) {
            // Runs after the base placement. The "player" check ignores case, so "Player" is not
            // registered with an NPC either.
            if (NPCUniqueId.ToLower() != "player") {
                NPC placedNpc = GameManager.Instance.GetGtComponent<NPCManager>().GetNPCByUniqueId(NPCUniqueId);
                if (placedNpc != null) {
                    placedNpc.RegisterFactory(this);
                } else {
                    gtLogger.LogError(loggingTag, "Failed to load NPC {0}, is it missing from the NPC csv?", new object[]{NPCUniqueId});
                }
            }
            // Cached for PlayCharacterAnimation. On the failure branch below, the earlier animator
            // reference is kept.
            characterAnimator = GetDisplayObjectInstance().GetComponent<gtCharacterAnimator>();
        } else {
            gtLogger.LogWarning(loggingTag, "A Character Factory Failed to place an NPC");
            return;
        }
    }

    public void UpdateFactoryWithNPC(NPC npc) {
        // With a null npc SetNPC only logs, so the character is placed again with the previous id.
        SetNPC(npc);
        PlaceCharacter(false);
    }

    public virtual void PlayCharacterAnimation(string animName) {
        // Nothing plays until PlaceCharacter has found an animator on the placed object.
        if (characterAnimator != null) {
            characterAnimator.PlayAnimation(animName);
        }
    }

    public override void SafeRestartFactory() {
        if (chatNodeObj != null) {
            UnityEngine.Object.Destroy(chatNodeObj.gameObject);
        }
        // Clearing the reference lets InitializeFactory's chatNodeObj == null check build a fresh
        // bubble.
        chatNodeObj = null;
        // FactoryCleanup frees the NPC and resets isProject and isCostar but keeps NPCUniqueId.
        // InitializeFactory therefore starts from the same NPC unless a random draw or a project
        // rule replaces it.
        FactoryCleanup();
        InitializeFactory();
    }

    public void ShowNPC() {
        GetDisplayObjectInstance().SetActive(true);
        AlwaysVisible = true;
    }

    /// <summary>
    /// A marker that had no chat when the scene loaded, so no one stands there, is set up again
    /// once one is on offer (the chats refresh: a quest collected).
    /// </summary>
    public void RefreshSpeaker() {
        // Restarts only a non-random marker that has no bubble yet, and only once the chat data
        // holds a node for this location and marker.
        if (chatNodeObj == null && !isRandomContact && gtLocation.CurrentLocation != null
            && gtSingleton<gtChatDataManager>.Instance.GetChatNodeForEntity(gtLocation.CurrentLocation.Data.UniqueId, string.Empty, MarkerName, 0) != null) {
            SafeRestartFactory();
        }
    }

    protected override void InitializeFactory() {
        // The marker name must contain "npc" and the location must be flagged social; the draw is
        // capped by the location's maxFame.
        if(MarkerName.Contains("npc") && gtLocation.CurrentLocation.Data.isSocial) {
            if (Application.isPlaying)
            {
                NPC tempNPC = null;
                NPCManager mgr = GameManager.Instance.GetGtComponent<NPCManager>();
                // Redraws until it gets an NPC not already placed elsewhere. The rules return null
                // when no candidate is free, which ends the draws at the error branch below.
                while(tempNPC == null) {
                    tempNPC = mgr.GetRandomNPCUsingRules(MarkerName,gtLocation.CurrentLocation.Data.maxFame);
                    if(tempNPC == null) {
                        break;
                    }
                    if(tempNPC != null && tempNPC.IsInAScene) {
                        tempNPC = null;
                    }
                }
                if(tempNPC != null) {
                    SetNPC(tempNPC);
                } else {
                    gtLogger.LogError(loggingTag, "Failed to place a Random NPC on {0}!", new object[] { MarkerName });
                }
            }
            // Set even when not playing or when the draw failed, which sends CreateChatNode to its
            // random-contact branch.
            isRandomContact = true;
        }
        if (UnityEngine.Application.isPlaying) {
            // Project rules run before the chat is created, so a project, co-star or date NPC is
            // already in place when CreateChatNode reads isProject and NPCUniqueId.
            CheckForProject();

            if (chatNodeObj == null) {
                CreateChatNode();
            }

            bool hasDisplayPrefab = DisplayPrefab != null;
            // InstantiateChatNode runs synchronously up to its first yield, so chatNodeObj is
            // already set here if the prefab loaded. This check asks whether that window reports
            // an active node.
            bool noActiveChatNode = !(chatNodeObj != null && chatNodeObj.GetActiveChatNode() != null);
            if (!String.IsNullOrEmpty(NPCUniqueId) && hasDisplayPrefab) {
                // The character is shown when a chat is active, or when AlwaysVisible or isCostar
                // forces it. Otherwise the bubble is destroyed and any placed character is hidden.
                // Example: a quest marker whose window has no active node and no flags ends up
                // hidden.
                if (!noActiveChatNode || AlwaysVisible || isCostar) {
                    PlaceCharacter(false);
                }
                else {
                    if(chatNodeObj != null) {
                        UnityEngine.Object.Destroy(chatNodeObj.gameObject);
                    }
                    if (GetDisplayObjectInstance() != null) {
                        GetDisplayObjectInstance().SetActive(false);
                    }
                }
            }
            else {
                // With no NPC id or no display prefab nothing can be shown, so the bubble is
                // removed and any earlier display object is hidden.
                if (chatNodeObj != null) {
                    UnityEngine.Object.Destroy(chatNodeObj.gameObject);
                }
                if (GetDisplayObjectInstance() != null) {
                    GetDisplayObjectInstance().SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Moves the IsInAScene claim from the previous NPC to the new one and loads the new NPC's
    /// display prefab from Characters/ by prefab name. It does not place the character;
    /// PlaceCharacter or InitializeFactory does that.
    /// </summary>
    protected virtual void SetNPC(NPC npc) {
        if (npc != null) {
            if (!String.IsNullOrEmpty(NPCUniqueId)) {
                NPC npcById = GameManager.Instance.GetGtComponent<NPCManager>().GetNPCByUniqueId(NPCUniqueId);
                if (npcById != null) {
                    npcById.IsInAScene = false;
                }
            }
            NPCUniqueId = npc.UniqueId;
            DisplayPrefab = gtFileManager.LoadResource<GameObject>(new AssetPath("Characters/", npc.PrefabName));
            npc.IsInAScene = true;
        }
        else {
            gtLogger.LogError(loggingTag, "Tried to set the NPC on a factory using a null NPC!");
        }
    }

    protected void FactoryCleanup() {
        // The guards against a missing GameManager or NPCManager let the project flags below still
        // be reset when those are gone.
        if (GameManager.Instance != null && !String.IsNullOrEmpty(NPCUniqueId)) {
            NPCManager npcManager = GameManager.Instance.GetGtComponent<NPCManager>();
            if (npcManager != null) {
                NPC npcById = npcManager.GetNPCByUniqueId(NPCUniqueId);
                if (npcById != null) {
                    npcById.IsInAScene = false;
                }
            }
        }
        isProject = false;
        isCostar = false;
    }

    protected override void OnNPCInfoDebug(bool visible) {
        base.OnNPCInfoDebug(visible);
        // Shows the NPC's formatted details, or the raw id when the id no longer resolves to an
        // NPC.
        if (npcDebugDisplay != null && !String.IsNullOrEmpty(NPCUniqueId)) {
            NPC npcById = GameManager.Instance.GetGtComponent<NPCManager>().GetNPCByUniqueId(NPCUniqueId);
            if (npcById != null) {
                npcDebugDisplay.Text = npcById.NPCToStringFormat();
            }
            else {
                npcDebugDisplay.Text = "Invalid NPC id! \n" + NPCUniqueId;
            }
        }
    }

    /// <summary>
    /// Applies the current location's project to this marker. npcsForScene maps marker names to NPC
    /// ids or to "date", and a null map means no project. In order it tries the co-star, then a
    /// marker reassignment with an optional audition chat, then a date, then hiding a marker not
    /// meant for the current NPC, and finally retyping or creating the audition chat for a marker
    /// that already holds its NPC.
    /// </summary>
    private void CheckForProject() {
        ProjectManager projectManager = GameManager.Instance.GetGtComponent<ProjectManager>();
        // If either manager is missing, isProject is left false and nothing else changes.
        if (!(projectManager != null)) {
            gtLogger.LogError("CharacterFactory", "CharacterFactory.CheckForProject projectManager is null for some reason.");
            isProject = false;
        }
        else {
            NPCManager npcManager = GameManager.Instance.GetGtComponent<NPCManager>();
            if (!(npcManager != null)) {
                gtLogger.LogError("CharacterFactory", "CharacterFactory.CheckForProject npcManager is null for some reason.");
                isProject = false;
            }
            else {
                Dictionary<string, string> npcsForScene = projectManager.GetNpcsForScene(gtLocation.CurrentLocation.Data.UniqueId);
                if (npcsForScene != null) {
                    isProject = true;
                    ProjectManager.ProjectDefinition projectDefinition = null;
                    pellaNo.Manager.gtProjectManager.ProjectInstance projectInstance = null;
                    if(gtLocation.CurrentLocation != null) {
                        gtLocationData data = gtLocation.CurrentLocation.Data;
                        if(data != null) {
                            projectDefinition = projectManager.GetAuditionProjectForScene(data.UniqueId);
                            projectInstance = projectManager.GetProjectInstanceForScene(data.UniqueId);
                        }
                    }
                    else {
                        gtLogger.LogError("CharacterFactory", "CharacterFactory.CheckForProject Location.CurrentLocation is null for some reason.");
                    }
                    
                    NPC costarNpc = null;

                    if (projectInstance != null && !String.IsNullOrEmpty(projectInstance.CostarNpcId)) {
                        // The co-star belongs on this marker when any project scene's working
                        // helper names this game object as its anchor node. The loop keeps
                        // scanning after a match but always resolves the same id.
                        for (int i = 0; i < projectInstance.ProjectDefinition.ProjectScenes.Count; i++) {
                            if (projectInstance.ProjectDefinition.ProjectScenes[i].WorkingHelper != null && projectInstance.ProjectDefinition.ProjectScenes[i].WorkingHelper.NpcAnchorNode == this.gameObject.name) {
                                costarNpc = npcManager.GetNPCByUniqueId(projectInstance.CostarNpcId);
                            }
                        }
                    }
                    
                    bool canReplaceNpc = false;
                    // Replacement is allowed when there is no running instance, or when the
                    // instance is not a date and this marker does not already hold its co-star.
                    // Example: with CostarNpcId "x" and NPCUniqueId "x" the result is false, so
                    // the co-star and marker swaps are skipped.
                    if(projectInstance == null || (projectInstance != null && (String.IsNullOrEmpty(projectInstance.CostarNpcId) || projectInstance.CostarNpcId != NPCUniqueId) && !projectInstance.IsDate)) {
                        canReplaceNpc = true;
                    }

                    if(costarNpc != null&& canReplaceNpc) { // the co-star is on this marker
                        SetNPC(costarNpc);
                        isCostar = true;
                    }
                    else {
                        if(projectDefinition != null || projectInstance != null) {
                            // When the marker maps to another real NPC, that NPC is swapped in. If
                            // the definition names an audition chat and no bubble exists yet, an
                            // audition bubble starts, or a fan meet-and-greet bubble for randomly
                            // assigned projects.
                            if(npcsForScene.ContainsKey(MarkerName) && NPCUniqueId != npcsForScene[MarkerName] && npcsForScene[MarkerName] != "date" && canReplaceNpc) {
                                NPC markerNpc = npcManager.GetNPCByUniqueId(npcsForScene[MarkerName]);
                                if (markerNpc != null) {
                                    SetNPC(markerNpc);
                                }

                                if (projectDefinition != null && projectDefinition.AuditionScene != null && !string.IsNullOrEmpty(projectDefinition.AuditionScene.AuditionChatName) && chatNodeObj == null && markerNpc != null) { // there is audition chat need to do this right now
                                    StartCoroutine(InstantiateChatNode(markerNpc.UniqueId, projectDefinition.IsRandomlyAssigned ? ChatWindow.ChatType.FanMeetAndGreet : ChatWindow.ChatType.ProjectAudition, projectDefinition));
                                }
                            }
                            else if (projectDefinition != null || projectInstance != null) {
                                // On a date marker, the definition's DateNpc wins over the
                                // instance's DateNpcId. The bubble is then created or retyped:
                                // ProjectDate when there is a definition, ProjectDateActive when
                                // there is not.
                                if (npcsForScene.ContainsKey(MarkerName) && npcsForScene[MarkerName] == "date" && NPCUniqueId != npcsForScene[MarkerName]) {
                                    string dateNpcId = String.Empty;
                                    if(projectDefinition != null) {
                                        dateNpcId = projectDefinition.DateNpc;
                                    }
                                    else if (projectInstance != null) {
                                        dateNpcId = projectInstance.DateNpcId;
                                    }
                                    if (!String.IsNullOrEmpty(dateNpcId) && dateNpcId != NPCUniqueId) {
                                        NPC dateNpc = npcManager.GetNPCByUniqueId(dateNpcId);
                                        if (dateNpc != null) {
                                            SetNPC(dateNpc);
                                        }
                                        else {
                                            gtLogger.LogError(loggingTag, "Tried to go on a date with a non-existant person! ({0}) This is bad", new object[] { dateNpcId });
                                        }
                                    }
                                    else if (String.IsNullOrEmpty(dateNpcId)) {
                                        gtLogger.LogError(loggingTag, "You tried to go on a date with no one! How did that happen?");
                                    }

                                    if (chatNodeObj == null) {
                                        if(projectDefinition != null) {
                                            StartCoroutine(InstantiateChatNode(NPCUniqueId, ChatWindow.ChatType.ProjectDate, projectDefinition));
                                        }
                                        else {
                                            StartCoroutine(InstantiateChatNode(NPCUniqueId, ChatWindow.ChatType.ProjectDateActive));
                                        }
                                    }
                                    else {
                                        if(projectDefinition != null) {
                                            chatNodeObj.AuditionProjDef = projectDefinition;
                                            chatNodeObj.ChatWindowType = ChatWindow.ChatType.ProjectDate;
                                        }
                                        else {
                                            chatNodeObj.ChatWindowType = ChatWindow.ChatType.ProjectDateActive;
                                        }
                                    }
                                }
                                else if (projectDefinition != null || projectInstance != null) {
                                    // Reached when the marker is unmapped or mapped to someone
                                    // other than the current NPC, including a swap that
                                    // canReplaceNpc blocked. Both the character and the bubble are
                                    // hidden.
                                    if (!npcsForScene.ContainsKey(MarkerName) || !(NPCUniqueId == npcsForScene[MarkerName])) {
                                        if (GetDisplayObjectInstance() != null) {
                                            GetDisplayObjectInstance().gameObject.SetActive(false);
                                        }
                                        if (chatNodeObj != null) {
                                            chatNodeObj.gameObject.SetActive(false);
                                        }
                                    }
                                    else if (projectDefinition != null || projectInstance != null) {
                                        // When the marker already holds its mapped NPC and the
                                        // definition names an audition chat, the bubble is built,
                                        // or an existing one is retyped to match the definition.
                                        if (npcsForScene.ContainsKey(MarkerName) && NPCUniqueId == npcsForScene[MarkerName] && ((projectDefinition != null && projectDefinition.AuditionScene != null && !String.IsNullOrEmpty(projectDefinition.AuditionScene.AuditionChatName)))) {
                                            if (chatNodeObj == null) {
                                                NPC auditionNpc = npcManager.GetNPCByUniqueId(npcsForScene[MarkerName]);
                                                if (auditionNpc != null) {
                                                    SetNPC(auditionNpc);
                                                }
                                                StartCoroutine(InstantiateChatNode(auditionNpc.UniqueId, projectDefinition.IsRandomlyAssigned ? ChatWindow.ChatType.FanMeetAndGreet : ChatWindow.ChatType.ProjectAudition, projectDefinition));
                                            }
                                            else if (projectDefinition != null) {
                                                chatNodeObj.ChatWindowType = (projectDefinition.IsRandomlyAssigned ? ChatWindow.ChatType.FanMeetAndGreet : ChatWindow.ChatType.ProjectAudition);
                                                chatNodeObj.AuditionProjDef = projectDefinition;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else {
                    // A location without an NPC map is not a project scene.
                    isProject = false;
                }
            }
        }
    }

    /// <summary>
    /// Returns false when no chat or NPC could be matched. The bubble coroutine may already have
    /// started by then, so a false result does not remove the bubble.
    /// </summary>
    private bool CreateChatNode() {
        if (!isRandomContact) {
            VariableTable variableTable = GameManager.Instance.GetGtComponent<VariableTable>();
            string homeNpcId = variableTable.GetString("npc_home");
            string chatEntityId = String.Empty;
            // The home NPC variable applies only to the marker named "_chat0_marker", which gets a
            // RandomNpcChat bubble of type dating_encounter.
            if (!String.IsNullOrEmpty(homeNpcId) && this.MarkerName == "_chat0_marker") {
                chatEntityId = homeNpcId;
                StartCoroutine(InstantiateChatNode(homeNpcId, ChatWindow.ChatType.RandomNpcChat, null, "dating_encounter"));
            }
            else {
                gtLocationData data = gtLocation.CurrentLocation.Data;
                if (data == null) {
                    return false;
                }
                // Every other non-random marker takes its speaker and a Quest bubble from the
                // location's chat data, looked up by this game object's name.
                ChatNodeData chatNodeForEntity = gtSingleton<gtChatDataManager>.Instance.GetChatNodeForEntity(data.UniqueId, string.Empty, gameObject.name, 0);
                if (chatNodeForEntity == null) {
                    return false;
                }
                chatEntityId = chatNodeForEntity.entityName;
                StartCoroutine(InstantiateChatNode(chatEntityId, ChatWindow.ChatType.Quest));
            }
            if(String.IsNullOrEmpty(chatEntityId)) {
                return false;
            }
            // In a project scene, the chat's entity becomes this marker's NPC only when it is a
            // key of the scene map.
            if (this.isProject) {
                Dictionary<string, string> npcsForScene = GameManager.Instance.GetGtComponent<ProjectManager>().GetNpcsForScene(gtLocation.CurrentLocation.Data.UniqueId);
                if (npcsForScene.ContainsKey(chatEntityId)) {
                    NPC npcByUniqueId = GameManager.Instance.GetGtComponent<NPCManager>().GetNPCByUniqueId(chatEntityId);
                    SetNPC(npcByUniqueId);
                }
                else {
                    return false;
                }
            }
            else {
                NPC npcByUniqueId = GameManager.Instance.GetGtComponent<NPCManager>().GetNPCByUniqueId(chatEntityId);
                SetNPC(npcByUniqueId);
            }
        }
        else if (this.isRandomContact && !this.isProject) {
            NPC npcByUniqueId = GameManager.Instance.GetGtComponent<NPCManager>().GetNPCByUniqueId(NPCUniqueId);
            if (npcByUniqueId == null || !npcByUniqueId.isKnowable) {
                return false;
            }
            StartCoroutine(InstantiateChatNode(npcByUniqueId.UniqueId, ChatWindow.ChatType.RandomNpcChat, null, GetChatDataBasedOnNpc(npcByUniqueId)));
        }
        return true;
    }

    /// <summary>
    /// Builds the bubble in two stages. The normal prefab is configured and parented straight away;
    /// after the flash scenes finish loading, it may be swapped for a flipped copy. type is stored
    /// on the window and stays empty for quest and project chats.
    /// </summary>
    private IEnumerator InstantiateChatNode(string idToUse, ChatWindow.ChatType windowType = default(ChatWindow.ChatType), ProjectManager.ProjectDefinition projectDef = null, string type = "") {
        if (ChatNodePrefab != null) {
            for (int i = 0; i < base.transform.childCount; i++) {
                GameObject compareObj = base.transform.GetChild(i).gameObject;
                if (compareObj.GetComponent<gtCanvas>() != null && compareObj.tag == "FactoryChat" && compareObj.name == ChatId) {
                    // DestroyImmediate is used outside play mode, where Destroy cannot be used.
                    if (!UnityEngine.Application.isPlaying) {
                        UnityEngine.Object.DestroyImmediate(compareObj);
                    }
                    else {
                        UnityEngine.Object.Destroy(compareObj);
                    }
                }
            }
            chatNodeObj = UnityEngine.Object.Instantiate<ChatWindow>(ChatNodePrefab);
            chatNodeObj.ChatLocation = gtLocation.CurrentLocation.Data.UniqueId;
            chatNodeObj.ChatAnchor = gameObject.name;
            chatNodeObj.ChatEntity = idToUse;
            chatNodeObj.gameObject.name = idToUse + "_chat";
            chatNodeObj.gameObject.tag = "FactoryChat";
            chatNodeObj.SpeakerFactory = this;
            chatNodeObj.gameObject.transform.SetParent(base.gameObject.transform);
            chatNodeObj.ChatWindowType = windowType;
            chatNodeObj.AuditionProjDef = projectDef;
            chatNodeObj.Type = type;
        }
        else {
            gtLogger.LogError("gamne", "Error! You failed to load the ChatNodePrefab");
        }

        SceneManager sceneManager = GameManager.Instance.GetGtComponent<SceneManager>();
        if(sceneManager != null) {
            // Polls at each frame end until the scene manager reports that the flash scenes have
            // loaded. With no scene manager, the coroutine finishes within the StartCoroutine
            // call.
            while(!sceneManager.IsFlashScenesFinishedLoading)
            yield return new WaitForEndOfFrame();
        }

        // A flipped bubble is needed when exactly one of FlipInX and the marker's FlipX is set.
        // Example: FlipInX true with FlipX false flips, while both true does not. This object must
        // carry a gtMarker.
        if ((bool)FlippedChatNodePrefab
            && (bool)chatNodeObj
            && ((FlipInX && !gameObject.GetComponent<gtMarker>().FlipX)
            || (!FlipInX && gameObject.GetComponent<gtMarker>().FlipX))) {
            ChatWindow chatWindown = UnityEngine.Object.Instantiate(FlippedChatNodePrefab);
            // Every setting is copied so the flipped window behaves like the one it replaces.
            chatWindown.ChatLocation = chatNodeObj.ChatLocation;
            chatWindown.ChatAnchor = chatNodeObj.ChatAnchor;
            chatWindown.ChatEntity = chatNodeObj.ChatEntity;
            chatWindown.gameObject.name = chatNodeObj.gameObject.name;
            chatWindown.gameObject.tag = chatNodeObj.gameObject.tag;
            chatWindown.SpeakerFactory = chatNodeObj.SpeakerFactory;
            chatWindown.gameObject.transform.SetParent(base.gameObject.transform);
            chatWindown.ChatWindowType = chatNodeObj.ChatWindowType;
            chatWindown.AuditionProjDef = chatNodeObj.AuditionProjDef;
            chatWindown.Type = chatNodeObj.Type;

            UnityEngine.Object.Destroy(chatNodeObj.gameObject);

            // The field is pointed at the flipped window so later retyping and teardown act on it.
            chatNodeObj = chatWindown;
        }
    }

    private string GetChatDataBasedOnNpc(NPC npc) {
        if (npc != null) {
            string chatDataId = null;
            // Order settles overlapping roles: professional first, then romantic with
            // RelationshipStatus 1, then friend, then group, else intro. Example: an NPC that is
            // both professional and friend gets professional_encounter. Any non-null NPC gets a
            // non-empty id; null comes back only for a null NPC.
            if (npc.isProfessionalContact()) {
                chatDataId = "professional_encounter";
            }
            else if (npc.isRomanticContact() && (npc.RelationshipStatus == 1)) {
                chatDataId = "dating_encounter";
            }
            else if (npc.isFriendContact()) {
                chatDataId = "friend_encounter";
            }
            else if (npc.IsInNpcGroup) {
                chatDataId = "groups";
            }
            else {
                chatDataId = "intro";
            }

            if (!String.IsNullOrEmpty(chatDataId)) {
                return chatDataId;
            }

            return null;
        }
        return null;
    }
}
