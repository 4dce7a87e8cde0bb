/*
 * Edits the group name in an input field. OnEditTitle unlocks and focuses the field, and
 * OnTitleSubmitted asks GroupTab to confirm a changed name. The popup's answer then calls
 * CommitGroupTitle or RevertGroupTitle to keep or restore the stored title.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class GroupTitleUI : MonoBehaviour
{
    [SerializeField]
    InputField titleInputField;

    GroupTab groupTab;
    string groupTitle;

    public void Init(GroupTab groupTab, string text)
    {
        this.groupTab = groupTab;
        groupTitle = text;
        titleInputField.text = text;
    }

    public void CommitGroupTitle()
    {
        groupTitle = titleInputField.text;
    }

    public void RevertGroupTitle()
    {
        titleInputField.text = groupTitle;
    }

    public void OnTitleSubmitted(string text)
    {
        if (text != groupTitle)
        {
            groupTab.RenameGroup(text, this);            
        }
        // The field is locked again after any submit, whether the name changed or not.
        titleInputField.interactable = false;
    }

    public void OnEditTitle()
    {
        titleInputField.interactable = true;
        EventSystem.current.SetSelectedGameObject(titleInputField.gameObject);
        titleInputField.OnPointerClick(new PointerEventData(EventSystem.current));
    }

}
