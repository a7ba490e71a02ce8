/*
 * Delays a level-up element: Enable shows it at zero scale and starts InvokeAnimation, which waits
 * the given number of seconds before enabling its Animator.
 */
#region

using System.Collections;
using UnityEngine;

#endregion

namespace PelnoLor.UI
{
    public class LevelUpItem : MonoBehaviour
    {
        private int index;


        public void Setup(int id)
        {
            index = id;
        }


        public void Enable(float time)
        {
            gameObject.SetActive(true);
            // Starts at zero scale so that nothing is visible before the delay ends.
            transform.localScale = Vector3.zero;

            StartCoroutine(InvokeAnimation(time));
        }


        private IEnumerator InvokeAnimation(float time)
        {
            yield return new WaitForSeconds(time);

            GetComponent<Animator>().enabled = true;

            string snd = "Star" + (index + 1);

            StopAllCoroutines();
        }


        public void GenerateStar()
        {

        }
    }
}
