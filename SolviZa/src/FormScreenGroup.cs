/*
 * Lays out a form as a grid of lines and fields using nested FormScreenGroupPeer containers. The
 * form holds a single shell peer, the shell holds one peer per line, and each line holds one peer
 * per field, which wraps the caller's primitive or group together with a minimum width and a
 * leading space. LineCount creates or trims line peers, and addField, removeField and
 * clearLineContent edit the fields of a line chosen by index. updateLayout must be called after
 * these edits, because it is what places fields and lines and recomputes the form size and the
 * corners that Extent reports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace SolviZa
{
    /// <summary>
    /// Every line index taken by a public method is checked against the shell's current child
    /// count; an index that is out of range makes the method return false and change nothing.
    /// </summary>
    public class FormScreenGroup : ScreenGroup
    {
        #region Attributes

        /// <summary>
        /// Form size, recomputed from scratch on each updateLayout; the height includes the
        /// LineSpacing after the last line.
        /// </summary>
        protected ScreenDistance _width;
        protected ScreenDistance _height;
        /// <summary>
        /// Corners of the form, derived from the front line's position by updateLayout and combined
        /// into Extent.
        /// </summary>
        protected ScreenPoint _upperLeft;
        protected ScreenPoint _lowerRight;

        /// <summary>
        /// Layout parameters read by updateLayout: LineHeight is the minimum height of each line,
        /// FieldWidth the minimum horizontal step per field, FieldSpacing the minimum gap between
        /// fields, and LineSpacing the gap added after each line.
        /// </summary>
        protected ScreenDistance _lineHeight;
        protected ScreenDistance _lineSpacing;
        protected ScreenDistance _fieldWidth;
        protected ScreenDistance _fieldSpacing;

        //Peer
        protected ScreenGroup _shell;

        #endregion

        #region CTOR


        /// <summary>
        /// Starts with zero lines; the shell peer is created here and stays this group's child for
        /// its whole life.
        /// </summary>
        public FormScreenGroup()
        {
            try
            {
                _width = new ScreenDistance();
                _height = new ScreenDistance();
                _upperLeft = new ScreenPoint();
                _lowerRight = new ScreenPoint();

                _lineHeight = new ScreenDistance();
                _lineSpacing = new ScreenDistance();
                _fieldWidth = new ScreenDistance();
                _fieldSpacing = new ScreenDistance();

               //Create Peer
                FormScreenGroupPeer peer = new FormScreenGroupPeer();
                // _shell keeps a typed reference, so the line methods can reach the line peers
                // without searching this group's children.
                _shell = (ScreenGroup)peer;
                this.add((ScreenGroup)peer);
            }
            catch (Exception)
            {
                // Releases anything already built before the exception propagates, so a half-made
                // form is not left behind.
                this.Dispose();
                throw;
            }
        }

        #endregion

        #region Accessors/Mutators

        /// <summary>
        /// Setting the count appends empty lines or drops lines from the end; the getter reads the
        /// shell's child count, so it always matches the actual lines.
        /// </summary>
        public UInt32 LineCount
        {
            set
            {
                UInt32 shellCount = (UInt32)_shell.getNumberOfObjects();
                FormScreenGroupPeer fsgPeer;
                if (value == shellCount)
                {
                    // GC.KeepAlive keeps this object reachable until this point, so it cannot be
                    // finalized while its shell is still being used.
                    GC.KeepAlive(this);
                    return; //Operation not needed
                }
                else if (value > shellCount)
                {
                    // Going from 2 lines to 5, for example, adds three new empty line peers.
                    UInt32 newNum = value - shellCount;
                    while (newNum > 0) //Add additional Lines to shell
                    {
                        //Create Line with specified Width 
                        FormScreenGroupPeer peer = new FormScreenGroupPeer();
                        _shell.add((ScreenGroup)peer);
                        // Each new line is sent to the back of the shell's display order as soon
                        // as it is added.
                        _shell.sendToBack((DisplayObject)peer);
                        --newNum;
                    }
                }
                else
                {
                    // Index value is read on every pass, so when removal shifts later lines down,
                    // each pass takes the next line past the new count: from 5 lines to 2, indices
                    // 2, 3 and 4 go.
                    UInt32 lessNum = shellCount - value;
                    //Remove objects from shell
                    while (lessNum > 0)
                    {
                        //get line to remove
                        fsgPeer = ((FormScreenGroupPeer)Module1.GetElementAt(_shell, value));
                        //Remove Fields from line
                        if (fsgPeer.getNumberOfObjects() > 0)
                        {
                            // Takes every field peer out of the line before the line itself leaves
                            // the shell.
                            while (fsgPeer.getNumberOfObjects() > 0)
                            {
                                fsgPeer.remove(fsgPeer.getFront());
                            }
                        }

                        //Remove line from shell
                        _shell.remove(fsgPeer);
                        --lessNum;
                    }
                }

                GC.KeepAlive(this);

            }
            get
            {
                int shellCount = _shell.getNumberOfObjects();
                GC.KeepAlive(this);
                return (UInt32)shellCount;
            }
        }

        public ScreenDistance LineSpacing { get { return _lineSpacing; } set { _lineSpacing = value; } }

        public ScreenDistance FieldSpacing { get { return _fieldSpacing; } set { _fieldSpacing = value; } }

        public ScreenDistance LineHeight { get { return _lineHeight; } set { _lineHeight = value; } }

        public ScreenDistance FieldWidth { get { return _fieldWidth; } set { _fieldWidth = value; } }

        #endregion Accessors/Mutators

        #region Methods

        /// <summary>
        /// Booleans are marshalled as one byte for interop callers; a line index that is out of
        /// range returns false and changes nothing.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean setLineVisibility([MarshalAs(UnmanagedType.U1)] Boolean visible, UInt32 line)
        {
            UInt32 shellCount = (UInt32)_shell.getNumberOfObjects();
            if (line < shellCount)
            {
                ((FormScreenGroupPeer)Module1.GetElementAt(_shell, line)).Visibility = visible;
                GC.KeepAlive(this);
                return true;
            }

            GC.KeepAlive(this);
            return false;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean getLineVisibility(UInt32 line)
        {
            // Also returns false for an index that is out of range, so callers cannot tell that
            // case apart from a hidden line.
            Boolean returnVal;
            UInt32 shellCount = (UInt32)_shell.getNumberOfObjects();
            if (line < shellCount)
            {
                returnVal =((FormScreenGroupPeer)Module1.GetElementAt(_shell, line)).Visibility;
                GC.KeepAlive(this);
                return returnVal;
            }

            GC.KeepAlive(this);
            return false;
        }

        #region Add Fields

        //Primitive
        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean addField(ScreenPrimitive primitive, UInt32 line, ScreenDistance leadingSpace, ScreenDistance minimumWidth)
        {
            // Wraps the primitive in a new field peer, so that the field's own width and margin
            // settings stay separate from the primitive.
            UInt32 shellCount = (UInt32)_shell.getNumberOfObjects();
            if (line < shellCount)
            {
                FormScreenGroupPeer peer = new FormScreenGroupPeer();
                // The minimum width and the leading space are stored on the peer, where
                // updateLayout reads them back through getWidth and getLeftMargin.
                peer.setWidth(minimumWidth);
                peer.setLeftMargin(leadingSpace);

                //add primitive to new peer
                peer.add(primitive);

                //add new peer into shell's list
                FormScreenGroupPeer fsgPeer =((FormScreenGroupPeer)Module1.GetElementAt(_shell, line));
                fsgPeer.add(peer);
                // New fields are sent to the back of the line's display order after being added.
                fsgPeer.sendToBack(peer);
                GC.KeepAlive(this);
                return true;
            }
            GC.KeepAlive(this);
            return false;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean addField(ScreenPrimitive primitive, UInt32 line)
        {
            // Zero-valued distances make the field's width come from its content alone, and its
            // gap from FieldSpacing, except for the first field on a line, which then gets no gap.
            return addField(primitive, line, new ScreenDistance(), new ScreenDistance());
        }

        //Group
        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean addField(ScreenGroup container, UInt32 line, ScreenDistance leadingSpace, ScreenDistance minimumWidth)
        {
            UInt32 shellCount = (UInt32)_shell.getNumberOfObjects();
            if (line < shellCount)
            {
                //Create Peer
                FormScreenGroupPeer peer = new FormScreenGroupPeer();
                peer.setWidth(minimumWidth);
                peer.setLeftMargin(leadingSpace);

                //add container to new peer
                peer.add(container);

                //add new peer into shell's list
                FormScreenGroupPeer fsgPeer =((FormScreenGroupPeer)Module1.GetElementAt(_shell, line));
                fsgPeer.add(peer);
                fsgPeer.sendToBack(peer);
                GC.KeepAlive(this);
                return true;
            }
            GC.KeepAlive(this);
            return false;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean addField(ScreenGroup container, UInt32 line)
        {
            return addField(container, line, new ScreenDistance(), new ScreenDistance());
        }
        #endregion Add Fields
        #region Remove Fields
        //Primitives
        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean removeField(ScreenPrimitive primitive, UInt32 line)
        {
            // Looks at the first child of each field peer on the line and removes the first field
            // peer whose primitive compares equal with ==, which also takes its wrapped primitive
            // off the line.
            UInt32 shellCount = (UInt32)_shell.getNumberOfObjects();
            if (line < shellCount)
            {
                //Get Peer from shell
                FormScreenGroupPeer parent = ((FormScreenGroupPeer)Module1.GetElementAt(_shell, line));
                //Iterate through parent to find peer & remove
                IEnumerator<DisplayObject> iteratorpeer = parent.enumerator();

                while (iteratorpeer.MoveNext())
                {
                    FormScreenGroupPeer currentChild = (FormScreenGroupPeer)iteratorpeer.Current;
                    DisplayObject currentPrimitive = currentChild.getFront();
                    // The isPrimitive check keeps a group field from being cast to
                    // ScreenPrimitive.
                    if ((currentPrimitive.isPrimitive()) &&
                        (((ScreenPrimitive)currentPrimitive) == primitive))
                    {
                        //Primitive Found
                        //remove currentPrimitive and Peer
                        parent.remove(currentChild);
                        GC.KeepAlive(this);
                        return true;
                    }
                }
                // Reached when the line exists but no field matched, so a true result does not
                // mean that something was removed.
                return true;
            }

            GC.KeepAlive(this);
            return false;
        }

        //Groups
        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean removeField(ScreenGroup container, UInt32 line)
        {
            UInt32 shellCount = (UInt32)_shell.getNumberOfObjects();
            if (line < shellCount)
            {
                //Get Peer from shell
                FormScreenGroupPeer parent = ((FormScreenGroupPeer)Module1.GetElementAt(_shell, line));
                //Iterate through parent to find peer & remove
                IEnumerator<DisplayObject> iteratorpeer = parent.enumerator();

                while (iteratorpeer.MoveNext())
                {
                    FormScreenGroupPeer currentChild = (FormScreenGroupPeer)iteratorpeer.Current;
                    DisplayObject currentPrimitive = currentChild.getFront();
                    // Mirror of the primitive version: only non-primitive front children are
                    // compared with the container.
                    if ((!currentPrimitive.isPrimitive()) &&
                        (((ScreenGroup)currentPrimitive) == container))
                    {
                        //Container Found
                        //remove container and Peer
                        parent.remove(currentChild);
                        GC.KeepAlive(this);
                        return true;
                    }
                }
                return true;
            }
            GC.KeepAlive(this);
            return false;
        }
        #endregion Remove Fields

        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean clearLineContent(UInt32 line)
        {
            // Removes the field peers one at a time from the front until the line is empty; this
            // returns true for any valid line, including one that was already empty.
            UInt32 shellCount = (UInt32)_shell.getNumberOfObjects();
            if (line < shellCount)
            {
                FormScreenGroupPeer peer = ((FormScreenGroupPeer)Module1.GetElementAt(_shell, line));
                if (peer.getNumberOfObjects() != 0)
                {
                    while (peer.getNumberOfObjects() != 0)
                    {
                        FormScreenGroupPeer currentChild = (FormScreenGroupPeer)peer.getFront();
                        peer.remove(currentChild);
                    }
                }
                GC.KeepAlive(this);
                return true;

            }
            GC.KeepAlive(this);
            return false;
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Positions every line and field, then recomputes _width, _height and the corner points;
        /// call it after any change to lines, fields or the spacing properties.
        /// </summary>
        public void updateLayout()
        {
            //Reset form height & width
            _width = new ScreenDistance();
            _height = new ScreenDistance();

            ScreenPoint newPos = new ScreenPoint();

            //Iterate through lines
            IEnumerator<DisplayObject> iteratorLine = _shell.enumerator();
            if (iteratorLine.MoveNext())
            {
                FormScreenGroupPeer currentLine;
                do
                {                   
                    currentLine = (FormScreenGroupPeer)iteratorLine.Current;

                    //Logic to resize line based on characteristics
                    currentLine.setHeight(_lineHeight);

                    // Field peers with no content are collected here while the fields are walked,
                    // instead of being given a position.
                    List<FormScreenGroupPeer> removeQueue = new List<FormScreenGroupPeer>();
                    ScreenDistance lineWidth = new ScreenDistance();
                    ScreenDistance lineHeight = new ScreenDistance();

                    //Iterate through Fields
                    IEnumerator<DisplayObject> iteratorField = currentLine.enumerator();
                    if (iteratorField.MoveNext())
                    {
                        FormScreenGroupPeer currentField;
                        do
                        {                            
                            currentField = (FormScreenGroupPeer)iteratorField.Current;

                            //Logic to set X and width of field
                            if (currentField.getNumberOfObjects() > 0)
                            {
                                //updates position based on invisible fields (empty peers)
                                if (FieldSpacing.PixelValue > currentField.getLeftMargin().PixelValue)
                                {
                                    // On the first field of a line the leading space is its own
                                    // left margin, even when that margin is smaller than
                                    // FieldSpacing.
                                    if (lineWidth.PixelValue == 0)
                                    {
                                        lineWidth.PixelValue = currentField.getLeftMargin().PixelValue + lineWidth.PixelValue;
                                    }
                                    else
                                    {                                        
                                        lineWidth.PixelValue = FieldSpacing.PixelValue + lineWidth.PixelValue;
                                    }
                                    
                                }
                                else
                                {
                                    // Between fields the gap works out to max(FieldSpacing, left
                                    // margin); when the left margin is the larger, it is used even
                                    // for the first field.
                                    lineWidth.PixelValue = currentField.getLeftMargin().PixelValue + lineWidth.PixelValue;
                                }

                                //move to new position
                                if ((lineWidth.PixelValue) != currentField.Position.X.PixelValue)
                                {
                                    // Example with FieldSpacing 10 and FieldWidth 50: field A
                                    // (margin 0, width 30) is placed at x 0; field B (margin 4,
                                    // width 80) is placed at x 50+10=60.
                                    currentField.Position = new ScreenPoint((lineWidth.PixelValue), 0);
                                }

                                //update line width
                                if (FieldWidth.PixelValue > currentField.getWidth().PixelValue)
                                {
                                    // Continuing that example, A advances the line by
                                    // max(50,30)=50 and B by max(50,80)=80, giving a line width of
                                    // 140.
                                    lineWidth.PixelValue = FieldWidth.PixelValue + lineWidth.PixelValue;
                                }
                                else
                                {                                    
                                    lineWidth.PixelValue = currentField.getWidth().PixelValue + lineWidth.PixelValue;                                    
                                }
                                // Tracks the tallest field with content, which is later compared
                                // with the line's own height.
                                if (currentField.getHeight().PixelValue > lineHeight.PixelValue)
                                {
                                    lineHeight = currentField.getHeight();
                                }
                                
                            }
                            else
                            {
                                // An empty field adds no width and no spacing, so the next field
                                // closes up over it.
                                removeQueue.Add((FormScreenGroupPeer)iteratorField.Current);
                            }

                        } while (iteratorField.MoveNext());
                    }

                    //Cleanup List
                    if(removeQueue.Count > 0)
                    {
                        // Empties the local queue before the next line.
                        while(removeQueue.Count > 0)
                        {
                            removeQueue.Remove(removeQueue[0]);                                    
                        }
                    }

                    //Update Fields width
                    if (lineWidth.PixelValue > _width.PixelValue)
                    {
                        // The form width is the widest line, measured from x 0 to the end of its
                        // last field.
                        _width = lineWidth;
                    }                   

                    //Update Line position and height
                    if (currentLine.getHeight().PixelValue > lineHeight.PixelValue)
                    {
                        // A line is as tall as the larger of LineHeight (set on it above) and its
                        // tallest field.
                        lineHeight = currentLine.getHeight();
                    }
                    _height.PixelValue = _height.PixelValue + lineHeight.PixelValue;

                    // The line's Y is the running height including its own height; with LineHeight
                    // 20 and LineSpacing 5, the lines get Y 20, 45, 70.
                    newPos.Y = _height; //set new position for next line (will set form height as well)
                    if (newPos.Y != currentLine.Position.Y)
                    {                        
                        currentLine.Position = newPos; //move to new position
                    }
                    // The spacing is added after every line, the last one included, so the three
                    // lines in that example make a form height of 3×25=75.
                    _height.PixelValue = LineSpacing.PixelValue + _height.PixelValue;

                } while (iteratorLine.MoveNext());
            }

            //Update Extents
            if (_shell.getNumberOfObjects() > 0)
            {
                // The corners come from the shell's front line: its Y minus its height gives the
                // top edge, and the form width and height are measured from that point.
                FormScreenGroupPeer frontLine = (FormScreenGroupPeer)_shell.getFront();
                _upperLeft.X = frontLine.Position.X;
                _upperLeft.Y = new ScreenDistance(frontLine.Position.Y.PixelValue - frontLine.getHeight().PixelValue);
                _lowerRight.X = new ScreenDistance(frontLine.Position.X.PixelValue + _width.PixelValue);
                _lowerRight.Y = new ScreenDistance(_upperLeft.Y.PixelValue + _height.PixelValue);
            }
            else
            {
                // With no lines both corners go back to default points.
                _upperLeft = new ScreenPoint();
                _lowerRight = new ScreenPoint();
            }
        }

        /// <summary>
        /// Built from the corners set by the last updateLayout call, so it is out of date until
        /// layout is run again.
        /// </summary>
        public ScreenExtent Extent
        {
            get
            {
                return new ScreenExtent(_upperLeft, _lowerRight);
            }
        }

        /// <summary>
        /// These also reflect only the last updateLayout call.
        /// </summary>
        public ScreenDistance FormWidth { get { return _width; } }
        public ScreenDistance FormHeight { get { return _height; } }

        #endregion Internal Methods

        #region Overrides

        /// <summary>
        /// Transparent means the shell, and with it every line and field, is hidden; the form
        /// group's own visibility is left as it is.
        /// </summary>
        public void setTransparency([MarshalAs(UnmanagedType.U1)] Boolean transparent)
        {
            byte visibleStatus;
            if (transparent)
            {
                visibleStatus = 0;
            }
            else
            {
                visibleStatus = 1;
            }
            _shell.Visibility = (visibleStatus != 0);
            GC.KeepAlive(this);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean isTransparent()
        {
            // Reports the inverse of the shell's visibility, the same state that setTransparency
            // writes.
            Boolean temp = !(_shell.Visibility);
            GC.KeepAlive(this);
            return ((temp) ? 1 : 0) != 0;
        }

        /// <summary>
        /// Hides the inherited remove and forwards straight to it; it does not reach into the
        /// shell, so lines and fields are not removed through this method.
        /// </summary>
        new public void remove(DisplayObject displayObject)
        {
            base.remove(displayObject);
        }

        #endregion Overrides
    }
}
