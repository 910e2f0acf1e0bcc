using UnityEngine;

namespace RentaRa.UI
{
    public class UIRotateConstant : MonoBehaviour
    {
        [SerializeField] private RectTransform rectTransform;
        [SerializeField] private float speed = 10;

        private void Update()
        {
            rectTransform.rotation *= Quaternion.Euler(0, 0, speed * Time.deltaTime);

        }
    }
}
