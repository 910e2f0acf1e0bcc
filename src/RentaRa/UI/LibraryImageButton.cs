/*
 * Shows a texture on a button and passes the button's index to a callback when it is clicked.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace RentaRa.UI
{
    public class LibraryImageButton : MonoBehaviour
    {
        [SerializeField] private RawImage image;

        private int _index = -1;
        private Action<int> _onPressedAction;

        private void Start()
        {
            // The listener reads the index and callback at click time, so SetUp can run before or
            // after Start. Before SetUp, a click invokes nothing.
            GetComponent<Button>().onClick.AddListener(() =>
            {
                _onPressedAction?.Invoke(_index);
            });
        }

        public void SetUp(Texture texture, int index, Action<int> onPressedAction)
        {
            image.texture = texture;
            _index = index;
            _onPressedAction = onPressedAction;
        }
    }
}
