/*
 * Places a label at an offset from its client, the origin (0,0) of the group's coordinates, and
 * can draw a leader line from the client to the label. The offset is stored in polar form, as a
 * rounded pixel distance and an azimuth, and XOffset, YOffset and LabelBlockPosition convert to
 * and from that form. Most setters end in updateLayout, which pushes the offset into an inner
 * auto-positioned group, reads the position back and rebuilds the two-point leader line. The inner
 * group's class, declared at the end, passes each position it is notified of back through
 * LabelBlockPosition.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace SolviZa
{
    public class LabelBlock : ScreenGroup
    {
        /// <summary>
        /// Moves the inner group to the current offset, then works from the position the group
        /// reports back rather than from the offset just computed. The leader line geometry below
        /// is measured relative to the client at (0,0).
        /// </summary>
        private void updateLayout()
        {
            //
            // Label Setup
            //

            // update offset parameters
            ScreenDistance deltaX = this.XOffset;
            ScreenDistance deltaY = this.YOffset;
            ScreenPoint offset = new ScreenPoint(deltaX, deltaY);

            autoPositionedGroup.Position = offset;

            // retrieve updated parameters
            ScreenPoint labelOffset = autoPositionedGroup.Position;

            //
            // Leader Line Setup
            //
            if (this._isLeaderLineVisible)
            {
                //offset variables from the CLI:
                ScreenPoint lblOffset = new ScreenPoint(this._labelOffset, this._labelOffset);
                // The block corners are widened on every side by both _labelOffset and
                // _clientOffset. When the client falls inside that padded area the line is hidden
                // instead of drawn.
                ScreenPoint clntOffset = new ScreenPoint(this._clientOffset, this._clientOffset);

                // note ScreenExtent class has check extent function
                ScreenExtent anchorExtent = new ScreenExtent((this._upperLeft + labelOffset - lblOffset - clntOffset), (this._lowerRight + labelOffset + lblOffset + clntOffset));

                // check if the client is within the anchoring area extent
                if (anchorExtent.isPointContained(new ScreenPoint(0, 0)))
                {
                    // the client is within the hitbox, no leader line needed
                    leaderLine.Visibility = false;
                }
                else
                {
                    // Otherwise the line runs from the client towards the block centre, and slope
                    // is centreY / centreX. A zero component is replaced by 0.001, so the division
                    // cannot be by zero and the sign tests below treat it as positive.
                    double slopeDenominator, slopeNumerator, slope;

                    // size of the anchoring block
                    int blockWidth = this._lowerRight.X.PixelValue - this._upperLeft.X.PixelValue;
                    int blockHeight = this._lowerRight.Y.PixelValue - this._upperLeft.Y.PixelValue;

                    // centre of the anchoring block relative to the client
                    double centerX = this._upperLeft.X.PixelValue + labelOffset.X.PixelValue + blockWidth / 2;
                    // Half sizes use integer division. For example, upper left (60,40), lower
                    // right (140,60) and labelOffset (0,0) give a centre of (100,50) and a slope
                    // of 0.5.
                    double centerY = this._upperLeft.Y.PixelValue + labelOffset.Y.PixelValue + blockHeight / 2;

                    if (centerX == 0)
                    {
                        slopeDenominator = 0.001;
                    }
                    else
                    {
                        slopeDenominator = centerX;
                    }

                    if (centerY == 0)
                    {
                        slopeNumerator = 0.001;
                    }
                    else
                    {
                        slopeNumerator = centerY;
                    }

                    // edges of the anchoring block, extended by the offset from the block
                    int blockLeft = labelOffset.X.PixelValue + (this._upperLeft.X.PixelValue - this._labelOffset);
                    // Like blockLeft, each edge is pushed outward by _labelOffset, so the line
                    // ends that far short of the block itself.
                    int blockRight = this._labelOffset + (this._lowerRight.X.PixelValue + labelOffset.X.PixelValue);
                    int blockTop = labelOffset.Y.PixelValue + (this._upperLeft.Y.PixelValue - this._labelOffset);
                    int blockBottom = this._labelOffset + (this._lowerRight.Y.PixelValue + labelOffset.Y.PixelValue);

                    slope = slopeNumerator / slopeDenominator;

                    // end points of the leader line: near the client and on the anchoring block
                    int clientX = 0, clientY = 0, blockX = 0, blockY = 0;

                    // Each quadrant branch puts the client end on the square of half-size
                    // _clientOffset. It starts on the horizontal side (y = ±_clientOffset, x = y /
                    // slope) and moves to the vertical side (x = ±_clientOffset, y = x · slope)
                    // when x overshoots. The block end is found the same way on the facing
                    // horizontal edge, falling back to the facing vertical edge. Every cast
                    // truncates toward zero.
                    if (slopeDenominator >= 0)
                    {
                        if (slopeNumerator < 0)
                        {
                            // block lies above on the right: line ends on the bottom or left edge
                            clientY = -this._clientOffset;
                            clientX = (int)(clientY / slope);
                            if (clientX > this._clientOffset)
                            {
                                clientX = this._clientOffset;
                                clientY = (int)(clientX * slope);
                            }

                            blockY = blockBottom;
                            blockX = (int)(blockBottom / slope);
                            if (blockX <= blockLeft)
                            {
                                blockX = blockLeft;
                                blockY = (int)(blockLeft * slope);
                            }
                        }

                        if (slopeNumerator >= 0)
                        {
                            // block lies below on the right: line ends on the top or left edge
                            clientY = this._clientOffset;
                            // Example with slope 0.5 and _clientOffset 10: y = 10 gives x = 20,
                            // which overshoots, so the client end becomes (10, 5).
                            clientX = (int)(clientY / slope);
                            if (clientX > this._clientOffset)
                            {
                                clientX = this._clientOffset;
                                clientY = (int)(clientX * slope);
                            }

                            blockY = blockTop;
                            // Continuing the example, blockTop 40 gives x = 80, which lies right
                            // of blockLeft 60, so the block end stays on the top edge at (80, 40).
                            blockX = (int)(blockTop / slope);
                            if (blockX <= blockLeft)
                            {
                                blockX = blockLeft;
                                blockY = (int)(blockLeft * slope);
                            }
                        }
                    }

                    if (slopeDenominator < 0)
                    {
                        if (slopeNumerator >= 0)
                        {
                            // block lies below on the left: line ends on the top or right edge
                            clientY = this._clientOffset;
                            clientX = (int)(clientY / slope);
                            if (clientX < -this._clientOffset)
                            {
                                clientX = -this._clientOffset;
                                clientY = (int)(clientX * slope);
                            }

                            blockY = blockTop;
                            blockX = (int)(blockTop / slope);
                            if (blockX >= blockRight)
                            {
                                blockX = blockRight;
                                blockY = (int)(blockRight * slope);
                            }
                        }

                        if (slopeNumerator < 0)
                        {
                            // block lies above on the left: line ends on the bottom or right edge
                            clientY = -this._clientOffset;
                            clientX = (int)(clientY / slope);
                            if (clientX < -this._clientOffset)
                            {
                                clientX = -this._clientOffset;
                                clientY = (int)(clientX * slope);
                            }

                            blockY = blockBottom;
                            blockX = (int)(blockBottom / slope);
                            if (blockX >= blockRight)
                            {
                                blockX = blockRight;
                                blockY = (int)(blockRight * slope);
                            }
                        }
                    }

                    // Fixed mode snaps the block end to one of several evenly spaced anchors along
                    // the edge it landed on, while Continuous leaves it where the line meets the
                    // edge. A y equal to neither top nor bottom means the end was moved onto a
                    // vertical edge.
                    if (this._mode == LabelBlock.LeaderLineMode.Fixed)
                    {
                        if (blockY != blockTop && blockY != blockBottom)
                        {
                            // end point is on a vertical edge: snap to the nearest anchor along the height
                            uint anchorCount = this._anchorsAlongHeight;
                            // Anchor counts are at least 2, from the constructor and both setters,
                            // so count - 1 is never zero. Integer spacing can stop short of the
                            // far edge: top 40, bottom 101 and 3 anchors give a spacing of 30 and
                            // anchors at 40, 70 and 100.
                            int anchorPointsSpacing = (int)((uint)(blockBottom - blockTop) / (anchorCount - 1));

                            int nearest = blockTop;
                            int candidate = blockTop + anchorPointsSpacing;
                            // Walks the anchors in order and keeps the closest one; on a tie the
                            // earlier anchor stays. With anchors 40, 70 and 100 and blockY 60, the
                            // result is 70.
                            for (uint i = 1; i < anchorCount; i++)
                            {
                                if (Math.Abs(nearest - blockY) > Math.Abs(candidate - blockY))
                                {
                                    nearest = candidate;
                                }
                                candidate += anchorPointsSpacing;
                            }
                            blockY = nearest;
                        }
                        else
                        {
                            // end point is on a horizontal edge: snap to the nearest anchor along the width
                            uint anchorCount = this._anchorsAlongWidth;
                            // Same snapping along the width, using _anchorsAlongWidth and blockX.
                            int anchorPointsSpacing = (int)((uint)(blockRight - blockLeft) / (anchorCount - 1));

                            int nearest = blockLeft;
                            int candidate = blockLeft + anchorPointsSpacing;
                            for (uint i = 1; i < anchorCount; i++)
                            {
                                if (Math.Abs(nearest - blockX) > Math.Abs(candidate - blockX))
                                {
                                    nearest = candidate;
                                }
                                candidate += anchorPointsSpacing;
                            }
                            blockX = nearest;
                        }
                    }

                    // The line is replaced by a fresh two-point list, with the client end first.
                    List<ScreenPoint> tuple = new List<ScreenPoint>();
                    tuple.Add(new ScreenPoint(clientX, clientY));
                    tuple.Add(new ScreenPoint(blockX, blockY));

                    this.leaderLine.setPoints(tuple);
                    leaderLine.Visibility = true;
                }
            }
        }

        /// <summary>
        /// Converts a Cartesian offset into the stored polar form. The distance is rounded by
        /// adding 0.5 before the truncating cast: (3,4) gives 5, and (1,1) gives 1.414 + 0.5, which
        /// truncates to 1.
        /// </summary>
        private void setPolarCoordinates(ScreenDistance offsetX, ScreenDistance offsetY)
        {
            double msina = (double)offsetX.PixelValue * (double)offsetX.PixelValue + (double)offsetY.PixelValue * (double)offsetY.PixelValue;
            double sr = System.Math.Sqrt(msina);
            double dr;
            if (sr < 0)
                dr = sr - 0.5;
            else
                dr = sr + 0.5;

            _offsetDistance = new ScreenDistance((Int32)dr);

            // For a zero distance the azimuth keeps its previous value, and both offsets then read
            // back as 0 whatever the angle.
            if (_offsetDistance.PixelValue != 0)
            {
                var temp = System.Math.Atan2((double)offsetY.PixelValue, (double)offsetX.PixelValue);

                // The atan2 result is shifted by Module1.HalfPi. The XOffset and YOffset getters
                // read the stored angle back through sin and negated cos.
                var correctionFactor = Module1.HalfPi;

                var azimuthRadians = temp + correctionFactor;

                // if value is negative, add 2pi until the value is positive:
                if (azimuthRadians < 0)
                {
                    // These loops wrap the angle by whole turns into [0, 2π), so only angles in
                    // that range are stored.
                    do
                    {
                        azimuthRadians = azimuthRadians + (System.Math.PI * 2);
                    }
                    while (azimuthRadians < 0);
                }

                if (azimuthRadians >= System.Math.PI * 2)
                {
                    do
                    {
                        azimuthRadians = azimuthRadians - (System.Math.PI * 2);
                    }
                    while (azimuthRadians >= System.Math.PI * 2);
                }
                _offsetAzimuth.AngleValue = new Angle(azimuthRadians);
            }
        }

        /// <summary>
        /// Child group created in the constructor that holds the label content. Its position, read
        /// back in updateLayout, is what the leader line is drawn to.
        /// </summary>
        private AutoPositionedScreenGroup autoPositionedGroup;
        /// <summary>
        /// Null until the leader line is first enabled. Once created, it stays in the group and is
        /// only hidden afterwards.
        /// </summary>
        private ScreenPolyline leaderLine;

        public enum LeaderLineMode
        {
            Continuous = 0,
            Fixed = 1
        }

        /// <summary>
        /// Cached so that a line created later by LeaderLineVisibility picks up this colour. The
        /// setter also applies it to a line that already exists.
        /// </summary>
        private Color _leaderLineColor;
        public Color LeaderLineColor
        {
            set
            {
                this._leaderLineColor = value;

                if (this.leaderLine != null) // set only if it exists
                {
                    this.leaderLine.PrimitiveColor = value;
                }
            }
            get
            {
                return this._leaderLineColor;
            }
        }

        private BasicLine _leaderLineStyle;
        public BasicLine LeaderLineStyle
        {
            get
            {
                return this._leaderLineStyle;
            }

            set
            {
                this._leaderLineStyle = value;

                if (this.leaderLine != null) // set only if it exists
                {
                    this.leaderLine.Style = value;
                }
            }
        }

        /// <summary>
        /// Only LeaderLineVisibility sets this to true, and it creates leaderLine before calling
        /// updateLayout. So updateLayout can use the line whenever the flag is set.
        /// </summary>
        private bool _isLeaderLineVisible;

        public bool LeaderLineVisibility
        {
            // MarshalAs(I1) marshals the bool as a single byte when the property is used across
            // interop.
            [param: MarshalAs(UnmanagedType.I1)]
            set
            {
                this._isLeaderLineVisible = value;

                if (value)
                {
                    if (this.leaderLine == null)
                    {
                        // create new polyline
                        var newLine = new ScreenPolyline();

                        // apply style and color
                        newLine.Style = this._leaderLineStyle;
                        newLine.PrimitiveColor = this._leaderLineColor;

                        // add to the original group
                        this.add(newLine);

                        // set leaderLine to the new line
                        this.leaderLine = newLine;
                    }

                    // Enabling marks the line visible and then lays out again. updateLayout may
                    // hide it again if the client falls inside the padded block.
                    ScreenPolyline st = leaderLine;
                    if (st != null)
                    {
                        st.Visibility = this._isLeaderLineVisible;
                    }
                    this.updateLayout();
                }
                else
                {
                    if(this.leaderLine != null)
                    {
                        // The polyline stays in the group but is hidden; a later enable shows
                        // it again.
                        leaderLine.Visibility = false;
                    }
                }
            }
            [return: MarshalAs(UnmanagedType.I1)]
            get
            {
                return this._isLeaderLineVisible;
            }
        }

        /// <summary>
        /// Half-size of the square around the client on which the leader line starts. It also pads
        /// the no-line area in updateLayout.
        /// </summary>
        private int _clientOffset;

        // appended on top of labelOffset between anchor box and client
        public ScreenDistance LeaderLineOffsetFromClient
        {

            set
            {
                var temp = value.PixelValue;
                this._clientOffset = temp;
                this.updateLayout();
            }
            get
            {
                var temp = new ScreenDistance(this._clientOffset);
                return temp;
            }

        }

        /// <summary>
        /// Gap kept between the block edges and the block end of the leader line.
        /// </summary>
        private int _labelOffset;

        // distance between anchor box and client
        public ScreenDistance LeaderLineOffsetFromBlock
        {
            set
            {
                var temp = value.PixelValue;
                this._labelOffset = temp;
                this.updateLayout();
            }
            get
            {
                var temp = new ScreenDistance(this._labelOffset);
                return temp;
            }
        }

        private LabelBlock.LeaderLineMode _mode;
        public LabelBlock.LeaderLineMode LineMode
        {
            set
            {
                this._mode = value; // setting leader line
                this.updateLayout();
            }
            get
            {
                return this._mode;
            }
        }

        private uint _anchorsAlongWidth;
        public uint AnchorPointsAlongWidth
        {
            set
            {
                // Values under 2 become 2, because Fixed mode divides the edge length by count - 1
                // to space the anchors.
                if (value >= 2)
                {

                    this._anchorsAlongWidth = value;
                }
                else
                {
                    // check range
                    this._anchorsAlongWidth = 2;
                }

                //fix the position of your leader line to one that has this many spots along the width
                this.updateLayout();
            }
            get
            {
                return this._anchorsAlongWidth;
            }
        }


        private uint _anchorsAlongHeight;
        public uint AnchorPointsAlongHeight
        {
            set
            {
                if (value >= 2)
                {

                    this._anchorsAlongHeight = value;
                }
                else
                {
                    // check range
                    this._anchorsAlongHeight = 2;
                }
                this.updateLayout();
            }
            get
            {
                return this._anchorsAlongHeight;
            }
        }


        public override ScreenPoint Position
        {
            // Assignments to Position are discarded. The label moves only through the offset
            // properties, which reposition the inner group instead.
            set {  }
        }

        // offset of labelblock
        public ScreenPoint LabelBlockPosition // also returns offset
        {
            // Stores the point as a polar distance and azimuth, so reading it back gives the
            // rounded polar form. Setting (1,1), for example, stores a distance of 1, not about
            // 1.414.
            set
            {
                setPolarCoordinates(value.X, value.Y); // Pass in the x and y components of your Screen Position
                this.updateLayout();
            }
            get // doesnt actually get the position because we dont have a position
            {
                return new ScreenPoint(this.XOffset, this.YOffset);
            }


        }

        public ScreenDistance XOffset
        {
            set
            {
                // Rebuilds the whole point from the new x and the current y, which is read back
                // from polar form and so passes through the same rounding.
                this.LabelBlockPosition = new ScreenPoint(value, this.YOffset);
                this.updateLayout();
            }
            get
            {
                // Recomputed from polar form on every read, using sin for x and negated cos for y.
                // Adding ±0.5 before the truncating cast rounds halves away from zero, so 2.5
                // becomes 3 and -2.5 becomes -3.
                var unroundedX = Math.Sin(this._offsetAzimuth.AngleValue.Radians) * ((double)this._offsetDistance.PixelValue);

                double dr;
                if (unroundedX < 0)
                    dr = unroundedX - 0.5;
                else
                    dr = unroundedX + 0.5;

                return new ScreenDistance((Int32)dr);
            }
        }

        public ScreenDistance YOffset
        {
            set
            {
                this.LabelBlockPosition = new ScreenPoint(this.XOffset, value);
                this.updateLayout();
            }
            get
            {

                double tempo = Math.Cos(this._offsetAzimuth.AngleValue.Radians) * ((double)-this._offsetDistance.PixelValue);

                double dr;
                if (tempo < 0)
                    dr = tempo - 0.5;
                else
                    dr = tempo + 0.5;

                return new ScreenDistance((Int32)dr);
            }
        }

        // Method Alternative.
        public void setPolarOffset(Azimuth azimuth, ScreenDistance distance)
        {
            // Each of these setters already lays out again on its own; the final call lays out
            // with both values applied.
            this.AzimuthOffset = azimuth;
            this.DistanceOffset = distance;
            this.updateLayout();
        }

        private Azimuth _offsetAzimuth;
        public Azimuth AzimuthOffset
        {
            get
            {
                return this._offsetAzimuth;
            }

            set
            {
                this._offsetAzimuth = value;
                this.updateLayout();
            }
        }

        private ScreenDistance _offsetDistance;
        public ScreenDistance DistanceOffset
        {
            set
            {
                int tempVar;
                // Negative distances are clamped to 0, so the stored distance is never negative
                // and the offset always points along the azimuth.
                if (value.PixelValue < 0)
                {
                    tempVar = 0; // set 0
                }
                else
                {
                    tempVar = value.PixelValue;
                }
                this._offsetDistance = new ScreenDistance(tempVar);

                this.updateLayout();
            }

            get
            {
                return this._offsetDistance;
            }
        }

        public ScreenGroup LabelContent
        {
            set
            {
                // Clears the inner group first, so only the most recently assigned content is
                // shown.
                autoPositionedGroup.clear();

                autoPositionedGroup.add(value);
            }
            get
            {
                // This is an explicit cast, so a front element that is not a ScreenGroup throws
                // InvalidCastException.
                var temp = (ScreenGroup)autoPositionedGroup.getFront();

                return temp;
            }
        }

        private ScreenPoint _upperLeft;
        private ScreenPoint _lowerRight;

        public ScreenExtent LabelExtent
        {
            set
            {
                // The corners may arrive in any order and are sorted per axis, so _upperLeft holds
                // the smaller x and y. For example, (50,10) and (20,30) become (20,10) and
                // (50,30). The edge and centre calculations in updateLayout depend on this
                // ordering.
                var firstCorner = value.FirstCorner;
                var secondCorner = value.SecondCorner;

                // sorting values of x and y:
                if (firstCorner.X > secondCorner.X) // if firstCorner.X > secondCorner.X , switch
                {
                    _upperLeft.X = secondCorner.X;
                    _lowerRight.X = firstCorner.X;
                }
                else
                {
                    _upperLeft.X = firstCorner.X;
                    _lowerRight.X = secondCorner.X;
                }
                if (firstCorner.Y > secondCorner.Y) // if firstCorner.Y > secondCorner.Y , switch
                {
                    _upperLeft.Y = secondCorner.Y;
                    _lowerRight.Y = firstCorner.Y;
                }
                else
                {
                    _upperLeft.Y = firstCorner.Y;
                    _lowerRight.Y = secondCorner.Y;
                }

                this.updateLayout();
            }

            get
            {
                return new ScreenExtent(this._upperLeft, this._lowerRight);
            }
        }

        public ScreenExtent AutoPositionExtent
        {
            set
            {
                // Forwarded to the inner group only; unlike LabelConstraint, no layout follows.
                this.autoPositionedGroup.Extent = value;
            }
            get
            {
                var temp = this.autoPositionedGroup.Extent;

                return temp;
            }
        }

        public PositionConstraint LabelConstraint
        {
            set
            {
                this.autoPositionedGroup.GroupConstraint = value;
                this.updateLayout();
            }

            get
            {
                var temp = this.autoPositionedGroup.GroupConstraint;

                return temp;
            }
        }

        public bool AutoPositioningEnabled
        {
            [param: MarshalAs(UnmanagedType.I1)]
            set
            {
                this.autoPositionedGroup.AutoPositioningEnabled = value;
                this.updateLayout();
            }

            [return: MarshalAs(UnmanagedType.I1)]
            get
            {
                var temp = this.autoPositionedGroup.AutoPositioningEnabled;

                return temp;
            }

        }

        public LabelBlock()
        {
            _isLeaderLineVisible = false;
            _mode = LeaderLineMode.Continuous;
            // Anchor counts start at 2, the minimum that the setters enforce.
            _anchorsAlongWidth = 2;// minimum value per side
            _anchorsAlongHeight = 2;
            _clientOffset = 0;
            _labelOffset = 0;
            // default value set to 0 for now

            _offsetDistance = new ScreenDistance();
            leaderLine = null; //initializing to nothing

            bool error = false;
            // error becomes true only after every step in the try block has run. If a step throws,
            // finally disposes the partly built group and the exception continues.
            try
            {
                _offsetAzimuth = new Azimuth(new Angle()); // initializing to nothing

                MyAutoPositionedGroup myG = new MyAutoPositionedGroup();
                this.add(myG);
                // The inner group is added as a child before it is stored; its notifications cast
                // Parent back to LabelBlock.
                this.autoPositionedGroup = myG;

                this._upperLeft = new ScreenPoint();
                this._lowerRight = new ScreenPoint();

                this._leaderLineColor = new Color();


                this._leaderLineStyle = new BasicLine();

                error = true;
            }
            finally
            {
                if (!error)
                {
                    this.Dispose(true);
                }
            }
        }
    }

}

/// <summary>
/// Inner group used by LabelBlock. Each position the auto positioner reports is written back as the
/// label offset, which converts it to polar form and lays out again.
/// </summary>
class MyAutoPositionedGroup : SolviZa.AutoPositionedScreenGroup
{
    public override void onAutoPositionNotify(SolviZa.ScreenPoint position)
    {
        // The cast requires the parent to be a LabelBlock, as the LabelBlock constructor arranges;
        // any other parent throws InvalidCastException.
        var thing = (SolviZa.LabelBlock)(this.Parent);

        thing.LabelBlockPosition=new SolviZa.ScreenPoint(position.X, position.Y);

        // Keeps this group reachable until this point in the call.
        GC.KeepAlive(this);
    }

}
