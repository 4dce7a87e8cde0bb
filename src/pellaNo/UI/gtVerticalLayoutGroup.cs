using UnityEngine;
using UnityEngine.UI;


namespace pellaNo.UI
{
    /// <summary>
    /// Layout class that places elements below each other according to the VerticalLayoutGroup class from UnityEngine.UI
    /// </summary>
    [AddComponentMenu("Layout/Vertical Layout Group", 151)]
    public class gtVerticalLayoutGroup : gtHoVLayoutGroup
    {
        /// <summary>
        /// Called by the layout system. Also see ILayoutElement
        /// </summary>
        public override void CalculateLayoutInputHorizontal()
        {
            // Unity's layout system runs the horizontal input pass before the vertical one, and
            // only this pass calls base. Axis 0 is horizontal, 1 vertical. Every call here passes
            // true for the second argument.
            base.CalculateLayoutInputHorizontal();

            // useScaleCalculation picks the scaled variant in all four passes, so one flag
            // switches the whole layout.
            if (this.useScaleCalculation)
            {
                CalcAlongAxisScaled(0, true);
            }
            else
            {
                CalcAlongAxis(0, true);
            }
        }

        /// <summary>
        /// Called by the layout system. Also see ILayoutElement
        /// </summary>
        public override void CalculateLayoutInputVertical()
        {
            if (this.useScaleCalculation)
            {
                CalcAlongAxisScaled(1, true);
            }
            else
            {
                CalcAlongAxis(1, true);
            }
        }

        /// <summary>
        /// Called by the layout system. Also see ILayoutElement
        /// </summary>
        public override void SetLayoutHorizontal()
        {
            if (this.useScaleCalculation)
            {
                SetChildrenAlongAxisScaled(0, true);
            }
            else
            {
                SetChildrenAlongAxis(0, true);
            }
        }

        /// <summary>
        /// Called by the layout system. Also see ILayoutElement
        /// </summary>
        public override void SetLayoutVertical()
        {
            if (this.useScaleCalculation)
            {
                SetChildrenAlongAxisScaled(1, true);
            }
            else
            {
                SetChildrenAlongAxis(1, true);
            }
        }
    }
}
