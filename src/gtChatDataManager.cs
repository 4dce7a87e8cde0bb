using System;
using System.Collections.Generic;
using System.Globalization;
using pellaNo.Manager;
using pellaNo.Objects;

/// <summary>
/// The chat engine: the chat trees (nodes of text with options leading to further nodes), which
/// chat an entity (an NPC in a scene, a caller) has to offer now, and what choosing an option
/// does: its costs are checked and spent, its outcome variable changes, rewards and events handed out, through the
/// events the quest manager answers.
/// </summary>
public class gtChatDataManager : gtSingleton<gtChatDataManager>
{
    #region Fields

    /// <summary>The chat trees by file name.</summary>
    readonly Dictionary<string, ChatTreeData> chatTrees = new Dictionary<string, ChatTreeData>();

    /// <summary>The chat each entity has started and not finished, by entity id.</summary>
    readonly Dictionary<string, ChatNodeData> activeChats = new Dictionary<string, ChatNodeData>();

    #endregion

    #region Events

    /// <summary>Asked for each cost of an option: can the player pay it?</summary>
    public event Func<ChatCostItem, bool> OnCanSpend;

    /// <summary>Pays a cost of a chosen option; false when it could not be paid.</summary>
    public event Func<ChatCostItem, bool> OnSpend;

    public event Action<QuestVarChangeData> OnVariableAdjust;
    public event Action<QuestRewardData> OnReward;
    public event gtQuestDataManager.QuestEventCallback OnEvent;

    /// <summary>Asks for a save after a chat changed something.</summary>
    public event Action OnSave;

    #endregion

    #region Setup

    /// <summary>
    /// Readies the chat engine when loading completes (again after a restart): no chat has been
    /// started. The chat trees are the ones in chatTrees.
    /// </summary>
    public void Init()
    {
        activeChats.Clear();
        LoadChatTrees();
        gtLogger.Log("chat", "Chat data ready: {0} chat trees.", chatTrees.Count);
    }

    /// <summary>
    /// Reads the chat tree of every quest file: its "chats", a list of nodes, each
    /// { "entity", "location", "marker", "sound", "requirements", "text": [...], "options": [
    /// { "text", "target" (index of the node it leads to; none ends the chat), "costs": [ { "name",
    /// "amount" } ], "style", "time", "outcome" } ] }.
    /// </summary>
    void LoadChatTrees()
    {
        chatTrees.Clear();
        foreach (KeyValuePair<string, Dictionary<string, object>> file in gtQuestDataManager.ReadQuestFiles())
        {
            List<object> chats = file.Value.ContainsKey("chats") ? file.Value["chats"] as List<object> : null;
            if (chats == null || chats.Count == 0)
            {
                continue;
            }

            ChatTreeData tree = new ChatTreeData();
            List<Dictionary<string, object>> entries = new List<Dictionary<string, object>>();
            for (int i = 0; i < chats.Count; ++i)
            {
                Dictionary<string, object> entry = chats[i] as Dictionary<string, object> ?? new Dictionary<string, object>();
                ChatNodeData node = new ChatNodeData();
                node.chatTreeName = file.Key;
                node.entityName = gtQuestDataManager.ReadString(entry, "entity");
                node.locationName = gtQuestDataManager.ReadString(entry, "location");
                node.markerName = gtQuestDataManager.ReadString(entry, "marker");
                node.startSoundId = gtQuestDataManager.ReadString(entry, "sound");
                node.requirements = gtQuestDataManager.ParseRequirements(entry.ContainsKey("requirements") ? entry["requirements"] : null);
                List<object> text = entry.ContainsKey("text") ? entry["text"] as List<object> : null;
                for (int j = 0; text != null && j < text.Count; ++j)
                {
                    node.text.Add(Convert.ToString(text[j], CultureInfo.InvariantCulture));
                }

                tree.nodes.Add(node);
                entries.Add(entry);
            }

            // Options are read once every node exists, so an option can lead to any node.
            for (int i = 0; i < entries.Count; ++i)
            {
                List<object> options = entries[i].ContainsKey("options") ? entries[i]["options"] as List<object> : null;
                for (int j = 0; options != null && j < options.Count; ++j)
                {
                    Dictionary<string, object> optionEntry = options[j] as Dictionary<string, object>;
                    if (optionEntry != null)
                    {
                        tree.nodes[i].options.Add(ParseOption(optionEntry, tree, file.Key));
                    }
                }
            }

            chatTrees[file.Key] = tree;
        }
    }

    static ChatOptionData ParseOption(Dictionary<string, object> entry, ChatTreeData tree, string fileName)
    {
        ChatOptionData option = new ChatOptionData();
        option.text = gtQuestDataManager.ReadString(entry, "text");
        option.style = gtQuestDataManager.ReadString(entry, "style");
        option.time = (uint)gtQuestDataManager.ReadInt(entry, "time", 0);
        option.onSelectOutcome = gtQuestDataManager.ParseOutcome(entry.ContainsKey("outcome") ? entry["outcome"] : null);
        List<object> costs = entry.ContainsKey("costs") ? entry["costs"] as List<object> : null;
        for (int i = 0; costs != null && i < costs.Count; ++i)
        {
            Dictionary<string, object> costEntry = costs[i] as Dictionary<string, object>;
            if (costEntry != null)
            {
                ChatCostItem cost = new ChatCostItem();
                cost.costName = gtQuestDataManager.ReadString(costEntry, "name");
                cost.costValue = gtQuestDataManager.ReadInt(costEntry, "amount", 0);
                option.costs.Add(cost);
            }
        }

        option.targetNodeIndex = gtQuestDataManager.ReadInt(entry, "target", -1);
        if (option.targetNodeIndex >= tree.nodes.Count)
        {
            gtLogger.LogWarning("chat", "A chat option of {0} leads to node {1}, which does not exist; it ends the chat.", fileName, option.targetNodeIndex);
            option.targetNodeIndex = -1;
        }
        if (option.targetNodeIndex >= 0)
        {
            option.targetNode = tree.nodes[option.targetNodeIndex];
        }

        return option;
    }

    /// <summary>
    /// A copy of the chat that starts at start (every node it can reach), which the caller may
    /// change (fill in its texts) without changing the chat data.
    /// </summary>
    static ChatNodeData CopyChat(ChatNodeData start, Dictionary<ChatNodeData, ChatNodeData> copies)
    {
        ChatNodeData copy;
        if (copies.TryGetValue(start, out copy))
        {
            return copy;
        }

        copy = new ChatNodeData();
        copies[start] = copy;
        copy.chatTreeName = start.chatTreeName;
        copy.entityName = start.entityName;
        copy.startSoundId = start.startSoundId;
        copy.locationName = start.locationName;
        copy.markerName = start.markerName;
        copy.text = new List<string>(start.text);
        copy.requirements = start.requirements;
        for (int i = 0; i < start.options.Count; ++i)
        {
            ChatOptionData option = start.options[i];
            ChatOptionData optionCopy = new ChatOptionData();
            optionCopy.text = option.text;
            optionCopy.UserData = option.UserData;
            optionCopy.style = option.style;
            optionCopy.time = option.time;
            optionCopy.costs = new List<ChatCostItem>(option.costs);
            optionCopy.targetNodeIndex = option.targetNodeIndex;
            optionCopy.onSelectOutcome = new QuestOutcomeData();
            optionCopy.onSelectOutcome.outcomeRewards = option.onSelectOutcome.outcomeRewards;
            optionCopy.onSelectOutcome.outcomeVarChanges = option.onSelectOutcome.outcomeVarChanges;
            for (int j = 0; j < option.onSelectOutcome.outcomeEvents.Count; ++j)
            {
                QuestEventData eventCopy = new QuestEventData();
                eventCopy.eventType = option.onSelectOutcome.outcomeEvents[j].eventType;
                eventCopy.eventParams = new List<string>(option.onSelectOutcome.outcomeEvents[j].eventParams);
                optionCopy.onSelectOutcome.outcomeEvents.Add(eventCopy);
            }
            if (option.targetNode != null)
            {
                optionCopy.targetNode = CopyChat(option.targetNode, copies);
            }
            copy.options.Add(optionCopy);
        }

        return copy;
    }

    /// <summary>
    /// Forgets the chats that were started (on a scene change).
    /// </summary>
    public void ClearActiveChats()
    {
        activeChats.Clear();
    }

    #endregion

    #region Chats

    /// <summary>
    /// The chat tree read from the file called name; null when there is none.
    /// </summary>
    public ChatTreeData GetChatTree(string name)
    {
        ChatTreeData tree;
        if (name != null && chatTrees.TryGetValue(name, out tree))
        {
            return tree;
        }

        return null;
    }

    /// <summary>
    /// The chat the phone caller of the given slot has to offer now; null when none. A call is a
    /// chat tree whose start (its first node) is tied to no location; the first one, in tree
    /// order, whose requirements the variables meet is offered. The game has one caller slot (0).
    /// </summary>
    public ChatNodeData GetChatNodeForEntity(int entitySlot)
    {
        foreach (ChatTreeData tree in chatTrees.Values)
        {
            if (tree.nodes.Count == 0)
            {
                continue;
            }

            ChatNodeData start = tree.nodes[0];
            if (string.IsNullOrEmpty(start.locationName) && gtQuestDataManager.RequirementsMet(start.requirements))
            {
                return CopyChat(start, new Dictionary<ChatNodeData, ChatNodeData>());
            }
        }

        return null;
    }

    /// <summary>
    /// The chat the entity (by id, or by the marker it stands on in the scene) has to offer now in
    /// the scene; null when none. It is the first chat tree, in tree order, whose start is in
    /// this scene, is the entity's (when an id is given) or on this marker (when the start names
    /// one), and whose requirements the variables meet. The entity slot is the caller's (0 for a
    /// scene's entities) and picks nothing here.
    /// </summary>
    public ChatNodeData GetChatNodeForEntity(string sceneId, string entityId, string markerName, int entitySlot)
    {
        foreach (ChatTreeData tree in chatTrees.Values)
        {
            if (tree.nodes.Count == 0)
            {
                continue;
            }

            ChatNodeData start = tree.nodes[0];
            if (string.IsNullOrEmpty(start.locationName) || start.locationName != sceneId)
            {
                continue;
            }

            if (!string.IsNullOrEmpty(entityId) && start.entityName != entityId)
            {
                continue;
            }

            if (!string.IsNullOrEmpty(start.markerName) && start.markerName != markerName)
            {
                continue;
            }

            if (gtQuestDataManager.RequirementsMet(start.requirements))
            {
                return CopyChat(start, new Dictionary<ChatNodeData, ChatNodeData>());
            }
        }

        return null;
    }

    /// <summary>
    /// The player chose an option: when every cost can be paid, the costs are spent, the
    /// outcome's variable changes, rewards and events handed out and newNode is the node the option leads to (null
    /// when the chat ends). False, with nothing done, when a cost cannot be paid.
    /// </summary>
    public bool ChatOptionSelected(ChatOptionData option, out ChatNodeData newNode)
    {
        newNode = null;
        if (option == null)
        {
            return false;
        }

        for (int i = 0; i < option.costs.Count; ++i)
        {
            if (OnCanSpend != null && !OnCanSpend(option.costs[i]))
            {
                return false;
            }
        }

        for (int i = 0; i < option.costs.Count; ++i)
        {
            if (OnSpend != null && !OnSpend(option.costs[i]))
            {
                gtLogger.LogWarning("chat", "Could not spend {0} {1}.", option.costs[i].costValue, option.costs[i].costName);
            }
        }

        if (option.onSelectOutcome != null)
        {
            for (int i = 0; i < option.onSelectOutcome.outcomeVarChanges.Count; ++i)
            {
                if (OnVariableAdjust != null)
                {
                    OnVariableAdjust(option.onSelectOutcome.outcomeVarChanges[i]);
                }
            }

            for (int i = 0; i < option.onSelectOutcome.outcomeRewards.Count; ++i)
            {
                if (OnReward != null)
                {
                    OnReward(option.onSelectOutcome.outcomeRewards[i]);
                }
            }

            for (int i = 0; i < option.onSelectOutcome.outcomeEvents.Count; ++i)
            {
                if (OnEvent != null)
                {
                    OnEvent(option.onSelectOutcome.outcomeEvents[i]);
                }
            }
        }

        newNode = option.targetNode;
        if (OnSave != null)
        {
            OnSave();
        }

        return true;
    }

    #endregion
}
