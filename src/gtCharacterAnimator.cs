using UnityEngine;

/// <summary>
/// Plays a character's named animations (idle, levelup, emotions) on its Animator. A character
/// whose animations are driven by Animator triggers instead (a pet being fed) has it disabled.
/// </summary>
public class gtCharacterAnimator : MonoBehaviour
{
    Animator animator;

    /// <summary>
    /// Plays the animation state called animationName.
    /// </summary>
    public void PlayAnimation(string animationName)
    {
        if (!enabled || string.IsNullOrEmpty(animationName))
        {
            return;
        }

        if (animator == null)
        {
            animator = GetComponentInChildren<Animator>();
        }

        if (animator == null)
        {
            gtLogger.LogWarning("animation", "{0} has no Animator to play {1}.", gameObject.name, animationName);
            return;
        }

        animator.Play(animationName);
    }
}
