/*
 * Moves the target back and forth between two marker points while the object is active, taking
 * movingTime seconds per leg and starting again from pointA each time the object is enabled.
 */
using System.Collections;
using UnityEngine;

namespace RentaRa.Tutorial
{
    public class MovingHandAnimation : MonoBehaviour
    {
        [SerializeField] private RectTransform pointA;
        [SerializeField] private RectTransform pointB;

        [SerializeField] private RectTransform target;

        [SerializeField] private float movingTime = 0.35f;


        private void OnEnable()
        {
            StartCoroutine(MoveBetweenPoints());
        }

        private IEnumerator MoveBetweenPoints()
        {
            Vector3 startPosition = pointA.position;
            Vector3 endPosition = pointB.position;

            float elapsedTime = 0f;
            bool reversePoint = false;
            while (gameObject.activeSelf)
            {
                // Progress runs from 0 to just under 1, so a leg can end slightly short of its end
                // point. Example: movingTime 0.35 with 0.1 s frames sets t to 0, 0.29, 0.57 and
                // 0.86, then the leg flips.
                while (elapsedTime < movingTime)
                {
                    target.position = Vector3.Lerp(startPosition, endPosition, elapsedTime / movingTime);
                    elapsedTime += Time.deltaTime;
                    yield return null;
                }

                elapsedTime = 0f;
                reversePoint = !reversePoint;
                startPosition = reversePoint ? pointB.position : pointA.position;
                endPosition = reversePoint ? pointA.position : pointB.position;
            }
        }
    }
}
