/*
 * Supplies two window widgets built on bordered groups: a push button that draws a black cross on
 * its face and shows its pressed state through its border style, and a title bar that holds a
 * caller-supplied content group alongside such a button as a close control. Title creates its
 * Button and sizes it to Module1.ButtonSize square. It then moves the button again whenever the
 * bar is resized. The button shows only when the bar is visible, a stored flag allows it, and the
 * bar is at least the minimum title height in both dimensions.
 */
using System;
using System.Collections.Generic;
using SolviZa;

class Button : BorderedScreenGroup
{
    public Button() : base(BorderedScreenGroup.BorderStyle.Raised)
    {
        line1 = new ScreenPolyline();
        line2 = new ScreenPolyline();
        group = new ScreenGroup();
        setBackgroundColor(new Color(0xd4, 0xd0, 0xc9));
        line1.PrimitiveColor = new Color(0x0, 0x0, 0x0);
        line1.LineWidth = 2;
        group.add(line1);
        line2.PrimitiveColor = new Color(0x0, 0x0, 0x0);
        line2.LineWidth = 2;
        group.add(line2);
        setContent(group);
    }

    /// <summary>
    /// This hides rather than overrides the base method, so the cross is redrawn only when the call
    /// goes through a Button-typed reference, as Title's constructor does. Each stroke runs from a
    /// 3-pixel inset to 5 pixels short of the far edge; for a 16 by 16 button, one goes from (3,3)
    /// to (11,11) and the other from (11,3) to (3,11).
    /// </summary>
    public new void setContentSize(ScreenDistance newWidth, ScreenDistance newHeight)
    {
        base.setContentSize(newWidth, newHeight);
        List<ScreenPoint> points = new List<ScreenPoint>();
        points.Add(new ScreenPoint(3, 3));
        points.Add(new ScreenPoint(newWidth.PixelValue - 5, newHeight.PixelValue - 5));
        line1.setPoints(points);
        points.Clear();
        points.Add(new ScreenPoint(newWidth.PixelValue - 5, 3));
        points.Add(new ScreenPoint(3, newHeight.PixelValue - 5));
        line2.setPoints(points);
    }

    /// <summary>
    /// Pressed state is kept only in the border style: onPressed sinks it, onReleased raises it and
    /// isPressed reads it back, so any other setBorderStyle call also changes what isPressed
    /// reports.
    /// </summary>
    public void onPressed()
    {
        setBorderStyle(BorderedScreenGroup.BorderStyle.Sunken);
    }

    public void onReleased()
    {
        setBorderStyle(BorderedScreenGroup.BorderStyle.Raised);
    }

    public bool isPressed()
    {
        if (getBorderStyle() == BorderedScreenGroup.BorderStyle.Sunken)
            return true;
        return false;
    }

    ScreenPolyline line1;
    ScreenPolyline line2;
    ScreenGroup group;
}

class Title : BorderedScreenGroup
{
    public Title() : base(BorderedScreenGroup.BorderStyle.None)
    {
        // The requested close-button visibility, kept apart from the button's own flag so it can
        // be restored after the bar is hidden or shrunk below the minimum size.
        closeButtonVisibility = true;
        closeButton = new Button();
        group = new ScreenGroup();
        userContent = new ScreenGroup();
        setBackgroundColor(new Color(0x23, 0x3f, 0x80));
        // The base content is this fixed group holding the user slot and the close button; the
        // hiding setContent, getContent and removeContent below act only on the user slot.
        group.add(userContent);
        closeButton.setContentSize(new ScreenDistance(Module1.ButtonSize), new ScreenDistance(Module1.ButtonSize));
        group.add(closeButton);
        base.setContent(group);
    }

    public new void setContent(ScreenGroup gcnewGroup)
    {
        userContent.clear();
        userContent.add(gcnewGroup);
    }

    public new ScreenGroup getContent()
    {
        return (ScreenGroup)userContent.getFront();
    }

    public new void removeContent()
    {
        userContent.clear();
    }

    public new void setContentSize(ScreenDistance newWidth, ScreenDistance newHeight)
    {
        base.setContentSize(newWidth, newHeight);
        // Below the minimum title height in either dimension, the button is hidden without
        // touching the stored flag, so it comes back on the next large enough resize. Otherwise it
        // sits 22 pixels left of the right edge, centred vertically less 2; a height of 24 with a
        // ButtonSize of 16 gives y = (24 - 16) / 2 - 2 = 2.
        if (newWidth.PixelValue >= Module1.MinTitleBarHeight && newHeight.PixelValue >= Module1.MinTitleBarHeight)
        {
            closeButton.Position = new ScreenPoint(newWidth.PixelValue - 22,
                ((newHeight.PixelValue - Module1.ButtonSize) / 2) - 2);
            closeButton.Visibility = closeButtonVisibility;
            // User content is placed from the bar's last pixel row, height minus 1.
            userContent.Position = new ScreenPoint(0, newHeight.PixelValue - 1);
        }
        else
        {
            closeButton.Visibility = false;
        }
    }

    public new void setTransparency(Boolean transparent)
    {
        base.setTransparency(transparent);
        closeButton.setTransparency(transparent);
    }

    public void setVisibility(Boolean visible)
    {
        base.Visibility = visible;
        // The button shows only when both the bar and the stored flag allow it.
        closeButton.Visibility = (visible && closeButtonVisibility);
    }

    public void setCloseButtonVisibility(Boolean visible)
    {
        // This acts only on a change, and the new flag is also used by later resizes and
        // setVisibility calls.
        if (closeButtonVisibility != visible)
        {
            closeButtonVisibility = visible;
            closeButton.Visibility = visible;
        }
    }

    public void setBackGroundColor(Color color)
    {
        setBackgroundColor(color);
    }

    public bool IsUserContentEmpty() { return userContent.isEmpty(); }

    public Button getCloseButton() { return closeButton; }

    Boolean closeButtonVisibility;
    Button closeButton;
    ScreenGroup group;
    ScreenGroup userContent;
}
