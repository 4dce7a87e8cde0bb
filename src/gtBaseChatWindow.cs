using System.Collections.Generic;
using UnityEngine;
using pellaNo;
using pellaNo.Manager;
using pellaNo.UI;

/// <summary>
/// Base of the chat windows (the phone call chat): shows one chat node at a time, its texts as
/// pages and, on the last page, its options. Choosing an option goes through the chat engine
/// (gtChatDataManager): the window then shows the node the option leads to, or ends the chat
/// (LastChatOptionSelected), or, when the player cannot pay, CannotAffordOption.
/// </summary>
public class gtBaseChatWindow : MonoBehaviour
{
    /// <summary>
    /// One option as the window shows it: its text, its emotion sticker, the option data and the
    /// function to call when it is chosen.
    /// </summary>
    public class Option
    {
        public Option(string text, string emotion, object callbackData, gtEventHandler.CallbackFunction callback)
        {
            Text = text;
            this.emotion = emotion;
            CallbackData = callbackData;
            Callback = callback;
        }

        public string Text { get; private set; }

        public string emotion { get; private set; }

        /// <summary>The option's ChatOptionData.</summary>
        public object CallbackData { get; private set; }

        public gtEventHandler.CallbackFunction Callback { get; private set; }
    }

    /// <summary>
    /// The pages of the node shown and its options, with the page being read.
    /// </summary>
    public class ChatPages
    {
        readonly List<string> pages = new List<string>();
        readonly List<Option> options = new List<Option>();
        int pageIndex;

        public ChatPages(IEnumerable<string> pageTexts, IEnumerable<Option> nodeOptions)
        {
            if (pageTexts != null)
            {
                pages.AddRange(pageTexts);
            }

            if (nodeOptions != null)
            {
                options.AddRange(nodeOptions);
            }
        }

        /// <summary>The options, shown on the last page.</summary>
        public List<Option> Options
        {
            get { return options; }
        }

        /// <summary>The text of the page being read (empty when the node has none).</summary>
        public string GetCurrentPage()
        {
            return pageIndex < pages.Count ? pages[pageIndex] : string.Empty;
        }

        /// <summary>Turns to the next page (staying on the last) and answers its text.</summary>
        public string NextPage()
        {
            if (pageIndex < pages.Count - 1)
            {
                ++pageIndex;
            }

            return GetCurrentPage();
        }

        public bool OnLastPage()
        {
            return pageIndex >= pages.Count - 1;
        }
    }

    #region Fields

    /// <summary>The window's canvas (set by the window when it wakes).</summary>
    protected gtCanvas canvas;

    ChatPages currentWindow = new ChatPages(null, null);

    #endregion

    #region Properties

    /// <summary>The chat node shown.</summary>
    public ChatNodeData ActiveChatNode { get; set; }

    public gtCanvas ChatWindowCanvas
    {
        get { return canvas; }
    }

    /// <summary>The pages and options of the node shown.</summary>
    protected ChatPages CurrentWindow
    {
        get { return currentWindow; }
    }

    #endregion

    #region Chat

    /// <summary>
    /// Shows the chat node: its texts, variables filled in, become the pages (from the first) and
    /// its options the options.
    /// </summary>
    public virtual void RefreshUI(ChatNodeData chatNode)
    {
        ActiveChatNode = chatNode;
        if (chatNode == null)
        {
            currentWindow = new ChatPages(null, null);
            return;
        }

        VariableTable variables = GameManager.Instance.GetGtComponent<VariableTable>();
        List<Option> options = new List<Option>();
        for (int i = 0; i < chatNode.options.Count; ++i)
        {
            ChatOptionData optionData = chatNode.options[i];
            options.Add(new Option(variables.FillInString(optionData.text), optionData.style, optionData, GetOptionCallBack(chatNode, i)));
        }

        currentWindow = new ChatPages(chatNode.text.ConvertAll(variables.FillInString), options);
    }

    /// <summary>
    /// The function called when option optionIndex of the node is chosen; ChatOptionSelected
    /// unless a window routes some options elsewhere.
    /// </summary>
    protected virtual gtEventHandler.CallbackFunction GetOptionCallBack(ChatNodeData workingNode, int optionIndex)
    {
        return ChatOptionSelected;
    }

    /// <summary>
    /// An option was chosen (UserData is its ChatOptionData).
    /// </summary>
    public virtual void ChatOptionSelected(gtEvent e)
    {
        ChatOptionData optionData = e != null ? e.UserData as ChatOptionData : null;
        if (optionData == null)
        {
            gtLogger.LogError("chat", gtErrorCode.BadData, "A chat option was chosen without its option data.");
            return;
        }

        ChatNodeData nextNode;
        if (!gtChatDataManager.Instance.ChatOptionSelected(optionData, out nextNode))
        {
            CannotAffordOption(optionData);
            return;
        }

        if (nextNode != null)
        {
            RefreshUI(nextNode);
        }
        else
        {
            LastChatOptionSelected();
        }
    }

    /// <summary>
    /// The chat has ended: the last option led nowhere.
    /// </summary>
    public virtual void LastChatOptionSelected()
    {
        ActiveChatNode = null;
    }

    /// <summary>
    /// The player chose an option whose costs they cannot pay; the window stays as it is.
    /// </summary>
    public virtual void CannotAffordOption(ChatOptionData optionData)
    {
        gtLogger.Log("chat", "Cannot afford chat option \"{0}\".", optionData != null ? optionData.text : string.Empty);
    }

    protected void OnDestroy()
    {
        ActiveChatNode = null;
    }

    #endregion
}
