/*
 * Top-view pool drawing that shows one of two section lines, depending on the selected view.
 */
using UnityEngine;

namespace RentaRa.Mode2d
{
    public class TopPoolImage : PoolImage
    {
        [Space(10)]
        [SerializeField] protected GameObject verticalLine;
        [SerializeField] protected GameObject horizontalLine;

        /// <summary>
        /// The front view shows the horizontal line and the side view shows the vertical one.
        /// </summary>
        public override void SetSide(bool isFrontSide)
        {
            verticalLine.SetActive(!isFrontSide);
            horizontalLine.SetActive(isFrontSide);
        }
    }
}
