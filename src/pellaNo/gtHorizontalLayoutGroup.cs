/*
 * Horizontal form of the scale-aware layout group. Each layout callback runs the scaled method
 * when useScaleCalculation is set and the stock base method otherwise. It always passes isVertical
 * false, so axis 0 is the stacking axis and axis 1 is the cross axis.
 */
using UnityEngine;

namespace pellaNo
{
    namespace UI
    {
        [AddComponentMenu("Layout/Horizontal Layout Group", 150)]
        public class gtHorizontalLayoutGroup : gtHoVLayoutGroup
        {
            public override void CalculateLayoutInputHorizontal()
            {
                // The base call gathers rectChildren, which this pass and the later vertical and
                // set passes read.
                base.CalculateLayoutInputHorizontal();
                if(useScaleCalculation)
                {
                    CalcAlongAxisScaled(0, false);
                }
                else
                {
                    CalcAlongAxis(0, false);
                }
            }

            public override void CalculateLayoutInputVertical()
            {
                if(useScaleCalculation)
                {
                    CalcAlongAxisScaled(1, false);
                }
                else
                {
                    CalcAlongAxis(1, false);
                }
            }

            public override void SetLayoutHorizontal()
            {
                if(useScaleCalculation)
                {
                    // Relies on the horizontal totals stored by the earlier calculate pass.
                    SetChildrenAlongAxisScaled(0, false);
                }
                else
                {
                    SetChildrenAlongAxis(0, false);
                }
            }

            public override void SetLayoutVertical()
            {
                if(useScaleCalculation)
                {
                    SetChildrenAlongAxisScaled(1, false);
                }
                else
                {
                    SetChildrenAlongAxis(1, false);
                }
            }
        }
    }
}
