using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The tutorial hint that shows which way to swipe the scene; created through the UI manager as a
/// UI prefab. It plays its swipe animation toward its direction until the player touches it,
/// which ends the hint (the quest manager then forgets it).
/// </summary>
public class SwipeGuide : MonoBehaviour, IPointerClickHandler
{
    /// <summary>
    /// The way to swipe. The value is saved as an int; None (0) means no hint is pending.
    /// </summary>
    public enum Direction
    {
        None,
        Left,
        Right
    }

    [SerializeField] private Animator animator = null;

    /// <summary>
    /// Starts the hint toward the given direction (the animator's "SwipeLeft" or "SwipeRight").
    /// </summary>
    public void Init(Direction start)
    {
        if (animator != null)
        {
            animator.SetTrigger(start == Direction.Left ? "SwipeLeft" : "SwipeRight");
        }
    }

    /// <summary>
    /// The player touched the hint: it is done.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        QuestManager.Instance.SwipeGuideFinished();
        Destroy(gameObject);
    }
}
