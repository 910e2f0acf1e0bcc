/*
 * Test screen that fills a town dropdown from a postal code through AddressLookUp and can request
 * a parcel list for the chosen town. The dropdown options are built in the same order as
 * _addresses, so the selected index maps back to an address.
 */
using System.Collections.Generic;
using NetTopologySuite.Geometries;
using RentaRa.Mode2d.GeoLocation;
using ProjNet.CoordinateSystems;
using ProjNet.CoordinateSystems.Transformations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

namespace RentaRa.Mode2d.GeoLocation
{
	public class GeoLocationTest : MonoBehaviour
	{
		[SerializeField]
		private Button searchButton;
		[Space, SerializeField]
		private TMP_InputField postalCodeInput;
		[SerializeField]
		private TMP_Dropdown townDropDown;
		[SerializeField]
		private TMP_InputField parcelSectionInput;
		[SerializeField]
		private TMP_InputField parcelNumberInput;
		[Space, SerializeField]
		private RawImage resultRawImage;

		private AddressLookUp _addressLookUp = new AddressLookUp();
		private List<AddressModel> _addresses = new List<AddressModel>();

		private void Start()
		{
			searchButton.onClick.AddListener(() =>
			{
				UpdateTownValues();
			});

			postalCodeInput.onValueChanged.AddListener((value) =>
			{
				// Fires whenever the text becomes five characters long, including when it is
				// shortened from six.
				if (value.Length == 5)
				{
					UpdateTownValues();
				}
			});
		}

		private async void UpdateTownValues()
		{
			_addresses = await _addressLookUp.GetTownListFromPostalCodeAsync(postalCodeInput.text);

			Debug.Log($"Towns Count: {_addresses.Count}");
			townDropDown.ClearOptions();
			townDropDown.AddOptions(_addresses.Select(result => result.Address.properties.city).ToList());
		}

		private async void GetGeoPortalParcelListAsync()
		{
			// Needs a town list loaded first, because the dropdown index picks the entry in
			// _addresses.
			var address = _addresses[townDropDown.value];
			await _addressLookUp.GetGeoPortalParcelListAsync(address.Address.properties.MunicipalityCode, address.Address.properties.DepartmentCode, parcelSectionInput.text, parcelNumberInput.text, string.Empty);
		}
	}
}
