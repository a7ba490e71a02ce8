/*
 * Moves a cloud sideways in local space, wrapping it from x 1 back to -1, while bobbing it around
 * its starting height.
 */
using UnityEngine;

namespace PelnoLor.Hospital.Enviroment
{
    public class Cloud : MonoBehaviour
    {
        private float speed;
        private Vector3 startPosition;

        //  Initialization
        
        private void Start()
        {
            startPosition = gameObject.transform.localPosition;
            SetSpeed();
        }

        //  Unity

        private void Update()
        {
            Vector3 position = gameObject.transform.localPosition;

            if ( position.x > 1.0f )
            {
                // Past 1 the cloud restarts at -1 with a new random step, keeping its z.
                position = new Vector3(-1.0f, position.y, position.z);
                SetSpeed();
            }

            // Height is rebuilt from the stored start each frame, so the bob stays within 0.003 of
            // it instead of drifting.
            gameObject.transform.localPosition = new Vector3(position.x + speed, startPosition.y + (Mathf.Sin(Time.time) * 0.003f), position.z);
        }

        private void SetSpeed()
        {
            this.speed = Random.Range(0.0005f, 0.0001f);
        }
    }
}
