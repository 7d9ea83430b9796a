namespace DevComponents.WPF.Controls
{
    using System.Windows;
    using System.Windows.Controls.Primitives;
    using System.ComponentModel;
    using System.Windows.Media;

    /// <summary>
    /// Provides an area where the items of the ToolBar are arranged. Adapted to enable sideways toolbars.
    /// </summary>
    [DesignTimeVisible(false)]
    public class AdvToolBarPanel : ToolBarPanel
    {
        /// <summary>
        /// This holds the extra length per child, indexed like InternalChildren. It is null when no
        /// child stretches.
        /// </summary>
        private double[] _StretchingElementMap;

        /// <summary>
        /// Determines the desired size of the System.Windows.Controls.Primitives.ToolBarPanel.
        /// </summary>
        /// <param name="constraint">The System.Windows.Size that represents the upper limits for the desired size of the
        /// System.Windows.Controls.Primitives.ToolBarPanel.</param>
        /// <returns>A System.Windows.Size that represents the desired size of the System.Windows.Controls.Primitives.ToolBarPanel
        /// .</returns>
        protected override Size MeasureOverride(Size constraint)
        {

            // The excess is measured along the panel's orientation.
            Size res = base.MeasureOverride(constraint);
            bool horizontal = this.Orientation == System.Windows.Controls.Orientation.Horizontal;
            //size of ToolBar must be not less, than size of the items
            double excess = horizontal ? constraint.Width - res.Width : constraint.Height - res.Height; //if size of ToolBar is less, than a their size
            // Cleared on every pass too, so one with an unbounded constraint keeps no stretching
            // from an earlier pass.
            this._StretchingElementMap = null;
            // Under an infinite constraint (unbounded) nothing stretches. An excess below 1 pixel
            // is ignored.
            if (!double.IsInfinity(excess) && excess >= 1)
            {
                double resStretch = this.PrepareStretchingElementMap(excess);
                if (resStretch > 0)
                {
                    //fix overlapping of items with limited sisze
                    for (int i = 0; i < this._StretchingElementMap.Length; i++)
                    {
                        double stretch = this._StretchingElementMap[i];
                        if (stretch > 0)
                        {
                            FrameworkElement element = (this.InternalChildren[i] as FrameworkElement);
                            // Each child's growth is capped at its MaxWidth (MaxHeight when vertical),
                            // so the desired size only counts space that is really usable.
                            double length = horizontal ? element.DesiredSize.Width : element.DesiredSize.Height;
                            double maxLength = horizontal ? element.MaxWidth : element.MaxHeight;
                            if (length + stretch > maxLength)
                            {
                                resStretch -= length + stretch - maxLength;
                            }
                        }
                    }
                    // In vertical orientation the excess is added to the height.
                    if (this.Orientation == System.Windows.Controls.Orientation.Horizontal)
                        res.Width += resStretch;
                    else
                        res.Height += resStretch;
                }
            }
            return res;
        }
        /// <summary>
        /// Arranges the content of a System.Windows.Controls.Primitives.ToolBarPanel.
        /// </summary>
        /// <param name="arrangeSize">The System.Windows.Size that this System.Windows.Controls.Primitives.ToolBarPanel element
        /// should use to arrange its child elements.</param>
        /// <returns>A System.Windows.Size that represents the arranged size of the System.Windows.Controls.Primitives
        /// .ToolBarPanel.</returns>
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            double offset = 0;

            Rect rect = new Rect(arrangeSize);
            int count = this.InternalChildren.Count;
            for (int i = 0; i < count; i++)
            {
                UIElement child = this.InternalChildren[i];
                if (Orientation == System.Windows.Controls.Orientation.Horizontal)
                {
                    // The position moves by the previous child's arranged length, so children are
                    // placed end to end.
                    rect.X += offset;
                    offset = child.DesiredSize.Width;
                    if (this._StretchingElementMap != null)
                    {
                        offset += this._StretchingElementMap[i];
                        FrameworkElement e = child as FrameworkElement;
                        // The arranged length is clamped to the child's maximum, matching the
                        // reduction in MeasureOverride.
                        if ((e != null) && (offset > e.MaxWidth))
                        {
                            offset = e.MaxWidth;
                        }
                    }
                    rect.Width = offset;
                    // The cross axis takes the larger of the panel size and the child's desired
                    // size, so a child is never cut short on that axis.
                    rect.Height = System.Math.Max(arrangeSize.Height, child.DesiredSize.Height);
                }
                else
                {
                    rect.Y += offset;
                    offset = child.DesiredSize.Height;
                    if (this._StretchingElementMap != null)
                    {
                        offset += this._StretchingElementMap[i];
                        FrameworkElement e = child as FrameworkElement;
                        if ((e != null) && (offset > e.MaxHeight))
                        {
                            offset = e.MaxHeight;
                        }
                    }
                    rect.Height = offset;
                    rect.Width = System.Math.Max(arrangeSize.Width, child.DesiredSize.Width);
                }
                child.Arrange(rect);
            }
            return arrangeSize;
        }

        /// <summary>
        /// Initializes internal data and counts elements which can be spread.
        /// </summary>
        /// <param name="excess">Excess size.</param>
        /// <returns></returns>
        private double PrepareStretchingElementMap(double excess)
        {
            // The map is reset on each call, so a measure pass with no excess clears the
            // stretching from an earlier pass.
            this._StretchingElementMap = null;
            if (excess <= 1)
            {
                return 0;
            }
            int stretchingCount = 0;
            int count = this.InternalChildren.Count;
            for (int i = 0; i < count; i++)
            {
                FrameworkElement element = this.InternalChildren[i] as FrameworkElement;
                if (element != null)
                {
                    bool isStretching = false;
                    if (base.Orientation == System.Windows.Controls.Orientation.Horizontal)
                    {
                        // Only children aligned to Stretch along the panel direction share the
                        // excess.
                        if (element.HorizontalAlignment == System.Windows.HorizontalAlignment.Stretch)
                        {
                            isStretching = true;
                        }
                    }
                    else if (element.VerticalAlignment == System.Windows.VerticalAlignment.Stretch)
                    {
                        isStretching = true;
                    }
                    if (isStretching)
                    {
                        stretchingCount++;
                        if (this._StretchingElementMap == null)
                        {
                            this._StretchingElementMap = new double[count];
                        }
                        this._StretchingElementMap[i] = 1;
                    }
                }
            }
            if (stretchingCount > 0)
            {
                for (int i = 0; i < count; i++)
                {
                    // The excess is split evenly across stretching children. For example, 30
                    // pixels over 3 children gives 10 each.
                    this._StretchingElementMap[i] = (this._StretchingElementMap[i] * excess) / stretchingCount;
                }
                return excess;
            }
            return 0;
        }
    }
}
