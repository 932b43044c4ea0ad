using UnityEngine;

/// <summary>
/// Holds its Animator still at a chosen point of one state's timeline.
/// </summary>
public class AnimatorAccessor : MonoBehaviour {
    public string stateName = "Grow";

    public void SetProgress(float t) {
        Animator animator = GetComponent<Animator>();
        animator.speed = 0f;
        animator.Play(Animator.StringToHash(stateName), 0, t);
    }
}
