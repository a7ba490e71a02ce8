/*
 * Animation event handler that destroys the star's parent object.
 */
using UnityEngine;

public class StarEffect : MonoBehaviour {
    public void OnAnimationEnd() {
        GameObject.Destroy(transform.parent.gameObject);
    }
}
