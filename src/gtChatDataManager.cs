using System;
using System.Collections.Generic;
using pellaNo.Manager;
using pellaNo.Objects;

/// <summary>
/// The chat engine: the chat trees (nodes of text with options leading to further nodes), which
/// chat an entity (an NPC in a scene, a caller) has to offer now, and what choosing an option
/// does: its costs are checked and spent, its outcome rewards and events handed out, through the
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
        gtLogger.Log("chat", "Chat data ready: {0} chat trees.", chatTrees.Count);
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
            if (string.IsNullOrEmpty(start.locationName) && RequirementsMet(start))
            {
                return start;
            }
        }

        return null;
    }

    /// <summary>
    /// True when every requirement's variable is within its range: at least ranges[0], and at
    /// most ranges[1] when the range has an upper end.
    /// </summary>
    static bool RequirementsMet(ChatNodeData node)
    {
        gtVariableTable variables = gtGameManager.Instance.GetGtComponent<gtVariableTable>();
        for (int i = 0; i < node.requirements.Count; ++i)
        {
            ChatRequirementItem requirement = node.requirements[i];
            if (requirement.ranges.Count == 0)
            {
                continue;
            }

            int value = variables != null ? variables.GetValue(requirement.requirementName) : 0;
            if (value < requirement.ranges[0] || (requirement.ranges.Count > 1 && value > requirement.ranges[1]))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// The chat the entity (by id, or by the marker it stands on in the scene) has to offer now;
    /// null when none.
    /// </summary>
    public ChatNodeData GetChatNodeForEntity(string sceneId, string entityId, string markerName, int entitySlot)
    {
        throw new NotImplementedException();
    }

    /// <summary>
    /// The player chose an option: when every cost can be paid, the costs are spent, the
    /// outcome's rewards and events handed out and newNode is the node the option leads to (null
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
