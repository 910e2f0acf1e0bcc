/*
 * Builds one menu entry for a saved custom pool file and wires its two buttons. SetUp must run
 * before either button is used, because the click handlers read the model, the index list and the
 * points that SetUp stores. SetUp reads a context data model and an array of points from the file,
 * and these points are handed to the instantiation manager just before each add or swap. The
 * entry's picture is the file's own thumbnail when it is usable, and otherwise the library model's
 * thumbnail.
 */
using RentaRa.Managers;
using RentaRa.Utilities;
using System.IO;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using UnityEngine.Localization.Tables;
using System.Collections.Generic;
using Zalnorel;

namespace RentaRa.UI.Montage
{
    /// <summary>
    /// Class that hold all logique for a OwnPool subaction in menu.
    /// </summary>
    public class CustomPoolObjectHolder : ObjectHolder
    {
        /// <summary>
        /// Opens a confirmation modal, and only its confirm callback asks the menu to delete this
        /// entry.
        /// </summary>
        [SerializeField, Space]
        Button deleteButton;
        /// <summary>
        /// Updated only when the file's own thumbnail is shown, so that the image keeps that
        /// thumbnail's proportions.
        /// </summary>
        [SerializeField]
        AspectRatioFitter aspectRatioFitter;

        /// <summary>
        /// Stays null when the file reader could not be obtained; the check after loading uses that
        /// null to fall back to the library thumbnail.
        /// </summary>
        ContextDataModel cdm;
        /// <summary>
        /// Points of the custom model.
        /// </summary>
        private Point2Data[] _modelPoints;
        private readonly LocalizedStringTable _stringMainMenuTable = new LocalizedStringTable("MainMenu");
        private string _filePath;

        public string FilePath => _filePath;

        /// <summary>
        /// Method to set up Holder with needed info.
        /// </summary>
        /// <param name="oSLibObject">Model contained in holder.</param>
        /// <param name="indexesList">Index of func list states.</param>
        /// <param name="objectsMenuMontage">Reference to menu.</param>
        /// <param name="lang">Lang code (default "en").</param>
        /// <param name="filePath">Path of custom pool (default "").</param>
        public void SetUp(OSLibObject oSLibObject, List<int> indexesList, ObjectsMenuMontage objectsMenuMontage, string lang = "en", string filePath = "")
        {
            SetupList(indexesList);
            _oSLibObject = oSLibObject;
            // Shows the file name without its folder or extension, for example "pools/Kitchen.dat"
            // becomes "Kitchen".
            nameText.text = Path.GetFileNameWithoutExtension(filePath);
            _filePath = filePath;
            // The handler reads _modelPoints when the button is clicked, not when the listener is
            // added, so it sees the points loaded further down in SetUp.
            button.onClick.AddListener(() =>
            {
                if (Global.PC.objObjInteraction.IsSwapping)
                {
                    // The points are set before the swap or add call so that the object spawned by
                    // that call can pick them up; if the file was not read, they are null here.
                    MontageManager.Instance.objInstanciation.SetPointsForCustomPoolWhenSpawned(_modelPoints);
                    // The index list must hold at least four entries, since indexes 0 to 3 are
                    // passed on.
                    StartCoroutine(MontageManager.Instance.objInstanciation.SwapObject(
                        Global.PC.objObjInteraction.ReferenceObjectPos,
                        _oSLibObject,
                        Global.PC.objObjInteraction.SelectedObject,
                        _indexesList[0], _indexesList[1], _indexesList[2], _indexesList[3],
                        false));
                }
                else
                {
                    MontageManager.Instance.objInstanciation.SetPointsForCustomPoolWhenSpawned(_modelPoints);
                    MontageManager.Instance.objInstanciation.AddObject(_oSLibObject, _indexesList[0], _indexesList[1], _indexesList[2], _indexesList[3]);
                }
                MontageManager.Instance.CanvasMontage.HideLeftMenu();
            });
            deleteButton.onClick.AddListener(() =>
            {
                // The warning text ends with the pool's file name in single quotes and a full
                // stop.
                ModalsManager.Instance.ShowConfirmCancelModal(_stringMainMenuTable.TryGetLocalizedValue(StaticStrings.HeaderWarning),
                    _stringMainMenuTable.TryGetLocalizedValue(StaticStrings.MessageDeleteSaveWarning) + " '" + Path.GetFileNameWithoutExtension(_filePath) + "'.",
                    () => {
                        objectsMenuMontage.DeleteCustomPool(this);
                    }, null);
            });

            // The read order must match the file layout: the context data model without its
            // thumbnail, then an Int32 count, then per point two doubles for x and y, an Int32
            // junction type and a double radius. That is 8+8+4+8 = 28 bytes per point, and the
            // doubles are narrowed to float.
            BinaryReader binReader = Utils.PreloadContextData(_filePath);
            if (binReader != null)
            {
                try
                {
                cdm = new ContextDataModel();
                cdm.SetHasVersion(true);
                cdm.LoadContextDataModelWithoutThumb(binReader);
                int v_size = binReader.ReadInt32();
                _modelPoints = new Point2Data[v_size];
                for (int i = 0; i < v_size; i++)
                {
                    Point2Data point = new Point2Data();
                    point.position = new Vector2((float)binReader.ReadDouble(), (float)binReader.ReadDouble());
                    point.junctionType = (JunctionType)binReader.ReadInt32();
                    point.radius = (float)binReader.ReadDouble();
                    _modelPoints[i] = point;
                }
                }
                finally
                {
                    // The reader is closed even when a read throws, but the exception still leaves
                    // SetUp.
                    binReader.Close();
                }
            }
            // Reached with cdm still null only when no reader was returned.
            if (cdm == null)
            {
                Debug.LogError("CDM is null");
                itemImage.texture = _oSLibObject.GetThumbnail().CheckTextureIsNull();
                return;
            }
            cdm.LoadThumbNailFromData();

            // A thumbnail narrower than 10 pixels is treated as unusable; an 8-pixel-wide image,
            // for example, falls back to the library thumbnail.
            if (cdm.m_thumbnail == null || (cdm.m_thumbnail != null && cdm.m_thumbnail.width < 10))
            {
                itemImage.texture = _oSLibObject.GetThumbnail().CheckTextureIsNull();
            }
            else
            {
                itemImage.texture = cdm.m_thumbnail;
                // Both sides are cast to float to avoid integer division: a 100×300 thumbnail
                // gives 0.333 rather than 0, and 256×128 gives 2.
                aspectRatioFitter.aspectRatio = (float)cdm.m_thumbnail.width / (float)cdm.m_thumbnail.height;
            }
        }
    }
}
