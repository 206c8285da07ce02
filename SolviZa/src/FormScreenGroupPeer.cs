/*
 * A container peer that FormScreenGroup uses for its shell, for each line and for each field. It
 * stores a preset width and height and four margins. When it has children, getWidth and getHeight
 * return the larger of the preset value and the size measured from the children's extent.
 * FormScreenGroup.updateLayout reads the left margin as a field's leading space.
 */
using System;
using SolviZa;

class FormScreenGroupPeer : ScreenGroup
{
    #region Attributes

    /// <summary>
    /// Preset minimums, returned unchanged while the peer has no children.
    /// </summary>
    protected ScreenDistance width;
    protected ScreenDistance height;

    /// <summary>
    /// Stored only; of the four margins, only the left one is read by the form layout.
    /// </summary>
    protected ScreenDistance left;
    protected ScreenDistance right;
    protected ScreenDistance top;
    protected ScreenDistance bottom;

    #endregion

    #region CTOR

    public FormScreenGroupPeer()
    {
        try
        {
            width = new ScreenDistance();
            height = new ScreenDistance();
            left = new ScreenDistance();
            right = new ScreenDistance();
            top = new ScreenDistance();
            bottom = new ScreenDistance();

        }
        catch(Exception)
        {
            this.Dispose();
            throw;
        }
    }

    #endregion CTOR

    #region Accessors/Mutators

    public void setWidth(ScreenDistance widthValue)
    {
        width = widthValue;
    }

    public void setHeight(ScreenDistance heightValue)
    {
        height = heightValue;
    }

    /// <summary>
    /// Measured width is |first X| + |second X| of the extent; corners at X −10 and 30 give 40,
    /// which is returned only if it exceeds the preset width.
    /// </summary>
    public ScreenDistance getWidth()
    {
        if(base.getNumberOfObjects() > 0)
        {
            ScreenDistance innerWidth;
            ScreenExtent Extents = getExtent();
            int width1 = Extents.FirstCorner.X.PixelValue;

            innerWidth = new ScreenDistance(Math.Abs(Extents.SecondCorner.X.PixelValue) + Math.Abs(width1));
            GC.KeepAlive(this);

            if (innerWidth.PixelValue > width.PixelValue)
            {
                return innerWidth;
            }
            else
            {
                return width;
            }
        }
        return width;
    }

    /// <summary>
    /// Same rule for height, using |first Y| + |second Y| of the extent and comparing it with the
    /// preset height.
    /// </summary>
    public ScreenDistance getHeight()
    {
        if(base.getNumberOfObjects() > 0)
        {
            ScreenDistance innerHeight;
            ScreenExtent Extents = getExtent();
            int height1 = Extents.SecondCorner.Y.PixelValue;
            innerHeight = new ScreenDistance(Math.Abs(Extents.FirstCorner.Y.PixelValue) + Math.Abs(height1));
            GC.KeepAlive(this);
            if (innerHeight.PixelValue > height.PixelValue)
            {
                return innerHeight;

            }
            else
            {
                return height;
            }
        }
        return height;
    }
         
    /// <summary>
    /// An empty peer gets a default extent, so GetExtents is called only when there are children.
    /// </summary>
    public ScreenExtent getExtent()
    {
        if (base.getNumberOfObjects() > 0)
        {
            return Module1.GetExtents(this);
        }
        else
        {
            return new ScreenExtent();
        }
    }
   
    #endregion

    #region Methods

    /// <summary>
    /// Replaces all four margins at once; the single-margin setters below change one each.
    /// </summary>
    public void setMargins(ScreenDistance leftMargin, ScreenDistance rightMargin,
                           ScreenDistance topMargin, ScreenDistance bottomMargin)
    {
        left = leftMargin; right = rightMargin; top = topMargin; bottom = bottomMargin;
    }

    public void setLeftMargin(ScreenDistance margin) { left = margin; }

    public void setRightMargin(ScreenDistance margin) { right = margin; }

    public void setTopMargin(ScreenDistance margin) { top = margin; }

    public void setBottomMargin(ScreenDistance margin) { bottom = margin; }

    public ScreenDistance getLeftMargin() { return left; }

    public ScreenDistance getRightMargin() { return right; }

    public ScreenDistance getTopMargin() { return top; }

    public ScreenDistance getBottomMargin() { return bottom; }

    #endregion
}
