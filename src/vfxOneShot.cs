/*
 * Counts the time since Init, which also restarts its Animator at time zero, and passes its game
 * object to fxMgr.Despawn after duration seconds; Init must run first.
 */
using UnityEngine;

public class vfxOneShot : MonoBehaviour
{
    float life = 0;
    public float duration = 2.0f;
    FxManager fxMgr;

    public void Init(FxManager fxm)
    {
        fxMgr = fxm;
        life = 0;
        Animator animator = gameObject.GetComponent<Animator>();
        if(animator != null)
        {
            animator.Play(0, -1, 0);
        }
    }
    
	// Update is called once per frame
	void Update () 
	{
        life += Time.deltaTime;
        if(life > duration)
        {
            fxMgr.Despawn(gameObject);
        }
	}
}
