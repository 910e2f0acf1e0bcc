/*
 * A modal with a text input and a loading button; every change to the input is replaced by its
 * filtered form, and each time the modal is shown the loading button is set back through
 * SetLoading(false, true).
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RentaRa.UI.Montage
{
    public class ExportDPModal : ModalBase
    {
        [Space]
        [SerializeField] private TMP_InputField inputField;

        [SerializeField] private LoadingButton loadingButton;

        protected override void Start()
        {
            base.Start();
            // The listener writes the filtered value straight back into the field, so no
            // unfiltered characters stay in it after a change.
            inputField.onValueChanged.AddListener(value =>
            {
                inputField.text = value.FilterSpecialCharacters();
            });
        }

        public override void Show()
        {
            base.Show();
            loadingButton.SetLoading(false,true);
        }
    }
}
