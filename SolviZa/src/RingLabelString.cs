/*
 * A world-space text label for a range ring. Its text is the ring radius in metres times a unit
 * factor, formatted with a .NET numeric format string. Its anchor alignment can be chosen
 * automatically from where the label sits around the ring centre. generateLabelText does both
 * steps and relies on Position being set first, as RingGroup.placeLabels does. The copy
 * constructor copies font, size, colour, alignments, visibility and the three label settings.
 */
using System;

namespace SolviZa
{
    public class RingLabelString : WorldString
    {
        public enum LabelAlignment
        {
          NoAutomaticAlignment,
          AutoAlignmentOutside,
          AutoAlignmentInside
        };
        protected string formatString;
        protected double unitType;
        protected LabelAlignment labelAlignment;

        public RingLabelString(RingLabelString rhs)
        {
          formatString = "0.00 M";
          unitType = 1.0;
          FontStyle? tempFont = rhs.Font;
            // Font and colour fall back to a Courier BasicFont and white when the source has none.
            if (tempFont != null)
              Font= tempFont;
            else
            {
              BasicFont defaultFont = new BasicFont("Courier");
              Font = defaultFont;
            }
            FontSize = rhs.FontSize;
            Color? tempColor = rhs.PrimitiveColor;
            if(tempColor!= null)
              PrimitiveColor = tempColor;
            else
            {
              PrimitiveColor = new Color(255,255,255);
            }
            HAlignment = rhs.HAlignment;
            VAlignment = rhs.VAlignment;
            Visibility = rhs.Visibility;
            // Do the class attributes
            formatString = rhs.formatString;
            unitType = rhs.unitType;
            labelAlignment = rhs.labelAlignment;
        }
      
        public RingLabelString()
        {
            // Defaults print the radius in metres with two decimals, such as 1234.5 becoming
            // "1234.50 M", with no automatic alignment.
            formatString = "0.00 M";
            unitType = 1.0;
            labelAlignment = LabelAlignment.NoAutomaticAlignment;
        }

        public virtual void generateLabelText(WorldDistance radius)
        {
            // An empty format string clears the text, but alignment is still worked out below.
            if( formatString.Length > 0 )
            {
              // The radius in metres is multiplied by unitType. With factor 1.0 and format "0.00
              // M", 1500 m gives "1500.00 M". With factor 0.001 and format "0.0 km", 1500 m gives
              // "1.5 km".
              double metersPerUnit = radius.MeterValue * unitType;
              string ringLabel = metersPerUnit.ToString(formatString);
              Text = ringLabel;
            }
            else
            {
              Text = "";
            }
            
            if( labelAlignment != LabelAlignment.NoAutomaticAlignment )
            {
              /* Perform my Auto Alignment */
              int theta = ((int) (((Math.PI/2)- Math.Atan2(Position.Y.MeterValue, Position.X.MeterValue))*180/Math.PI))%360;
              // theta is the label's angle from +Y toward +X in whole degrees, truncated toward
              // zero and taken mod 360, with negatives wrapped. A label at (-1, 0) gives 90 − 180
              // = -90, which becomes 270. A label at (1, 0) gives 90.
              if( theta < 0) theta = theta+360;
              switch(labelAlignment)
              {
                  case LabelAlignment.AutoAlignmentOutside:
                    {
                      // Outside alignment picks anchors by quadrant, with each boundary angle in
                      // the lower band: 45° gets left/bottom, exactly 90° also gets left/bottom,
                      // and 225° gets right/top.
                      if ( theta <= 90 )
                      {
                          HAlignment = WorldString.HorizontalAlignment.eHorizontalAlignmentLeft;
                          VAlignment = WorldString.VerticalAlignment.eVerticalAlignmentBottom;
                      }
                      else if ( theta <= 180 )
                      {
                          HAlignment = WorldString.HorizontalAlignment.eHorizontalAlignmentLeft;
                          VAlignment = WorldString.VerticalAlignment.eVerticalAlignmentTop;
                      }
                      else if ( theta <= 270 )
                      {
                          HAlignment = WorldString.HorizontalAlignment.eHorizontalAlignmentRight;
                          VAlignment = WorldString.VerticalAlignment.eVerticalAlignmentTop;
                      }
                      else
                      {
                          HAlignment = WorldString.HorizontalAlignment.eHorizontalAlignmentRight;
                          VAlignment = WorldString.VerticalAlignment.eVerticalAlignmentBottom;
                      }
                      break;
                    }
                  case LabelAlignment.AutoAlignmentInside:
                    {
                      // Inside alignment mirrors outside: each quadrant gets the opposite
                      // horizontal and vertical anchors.
                      if ( theta <= 90 )
                      {
                          HAlignment = WorldString.HorizontalAlignment.eHorizontalAlignmentRight;
                          VAlignment = WorldString.VerticalAlignment.eVerticalAlignmentTop;
                      }
                      else if ( theta <= 180 )
                      {
                          HAlignment = WorldString.HorizontalAlignment.eHorizontalAlignmentRight;
                          VAlignment = WorldString.VerticalAlignment.eVerticalAlignmentBottom;
                      }
                      else if ( theta <= 270 )
                      {
                          HAlignment = WorldString.HorizontalAlignment.eHorizontalAlignmentLeft;
                          VAlignment = WorldString.VerticalAlignment.eVerticalAlignmentBottom;
                      }
                      else
                      {
                          HAlignment = WorldString.HorizontalAlignment.eHorizontalAlignmentLeft;
                          VAlignment = WorldString.VerticalAlignment.eVerticalAlignmentTop;
                      }
                      break;
                    }
               }
             // Labels on an axis override one anchor with centre: at 0° or 180° horizontally, at
             // 90° or 270° vertically. Because theta is truncated, a label at 0.9° still counts as
             // 0.
             switch(theta)
             {
                 case 0:
                 case 180:
                   {
                     HAlignment = WorldString.HorizontalAlignment.eHorizontalAlignmentCenter;
                     break;
                   }
                 case 90:
                 case 270:
                   {
                     VAlignment = WorldString.VerticalAlignment.eVerticalAlignmentCenter;
                     break;
                   }
             }
          }
        }

        public string LabelFormatString
        {
          get 
          { 
            return formatString; 
          }
          set 
          { 
            formatString = value; 
          }
        }

        public double LabelUnitFactor
        {
          get 
          { 
            return unitType; 
          }
          set
          {
            unitType = value;
          }
        }
        public LabelAlignment AutoAlignment
        {
          get 
          { 
            return labelAlignment; 
          }
          set 
          { 
            labelAlignment = value; 
          }
        }

        public new virtual RingLabelString clone()
        {
            // Returns a copy made by the copy constructor; RingGroup clones its labels through
            // this method.
            return new RingLabelString(this);
        }


    }
}
