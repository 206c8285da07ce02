/*
 * Wraps native NITF objects. NITFSource loads a file through a native call and reports the file's
 * name. NITFBasicPresentation is attached to a source by handing the source's native pointer to a
 * native setter. When the load or the Source setter gets false from its native call, it throws
 * NITFException with the file-open error code. Each native call is followed by GC.KeepAlive on the
 * wrapper, so the wrapper stays reachable until the native call has returned.
 */
using System;
using static NorraRia.NativeMethods;
using System.Runtime.InteropServices;
using System.IO;

namespace SolviZa
{
    public class NITFSource : BaseObject
    {
        public NITFSource()
        {
            createNativeObject();
        }
        public unsafe void load(string fileName)
        {
          unsafe 
          {
            // The name is copied into unmanaged ANSI memory for the native loader. That memory is
            // freed right after the call and before the result is checked, so it is released on
            // both success and failure.
            sbyte* s = (sbyte*)(void*)(Marshal.StringToHGlobalAnsi(fileName));
            bool b = iMPHNET_NITFSource_loadFile(getNativeObject(), s);
            IntPtr ntr = new IntPtr(s);
            Marshal.FreeHGlobal(ntr);
            if (!b)
            {
                NITFException except = new NITFException();
                except.ErrorValue = NITFException.Error.eNITFErrorTypeFileOpen;
                throw except;
            }
          }
          GC.KeepAlive(this);
        }

        public unsafe string FileName
        {
            get
            {
              string nm;
              unsafe
              {
                sbyte* s = iMPHNET_NITFSource_getFileName(getNativeObject());
                // Builds a managed string by copying the native null-terminated character data.
                nm = new string(s);
              }
              GC.KeepAlive(this);
              return nm;
            }
        }
       #region    ObjectGuts
        public unsafe NorraRia.NITFSource * getNativeObject( )
        {
            return (NorraRia.NITFSource*) base.getNativeObject();
        }
        #endregion // ObjectGuts

    }


    /**
     * This basic NITF Presentation class presents the Data within the NITF File
     * Just as simply as it can 
     */
    public class NITFBasicPresentation : BasicPresentation
    {
      private NITFSource _source;

      public NITFBasicPresentation()
      {
        createNativeObject();
      }

      public unsafe NITFSource Source
      {
          set
          {

            unsafe 
            {
                NorraRia.NITFSource* sourceCS = value.getNativeObject();
                // The managed reference is stored before the native call, so Source returns this
                // value even when the native setter fails and the exception is thrown.
                _source = value;
            
                bool b = iMPHNET_NITFBasicPresentation_setSource( getNativeObject( ), sourceCS);
                if(!b)
                {
                    NITFException except = new NITFException();
                    except.ErrorValue = NITFException.Error.eNITFErrorTypeFileOpen;
                    throw except;
                }
             }
             GC.KeepAlive(this);
          }
          get
          {
            return _source;
          }
      }

      #region    ObjectGuts
      protected unsafe NorraRia.NITFBasicPresentation * getNativeObject( )
      {
            return (NorraRia.NITFBasicPresentation*)mNativeObject;
      }
      #endregion // ObjectGuts 
    }

    public class NITFException : Exception
    {
        public enum Error
        {
            eNITFErrorTypeUnk,
		    eNITFErrorTypeFileOpen,
		    eNITFErrorTypeFileRead,
		    eNITFErrorTypeFileFormat,
		    eNITFErrorTypeFileVersion,
		    eNITFErrorTypeFieldValidate,
		    eNITFErrorTypeFieldProcess,
		    eNITFErrorTypeUnkImage
        }
        private Error _errorValue;

        public Error ErrorValue
        {
            get { return _errorValue; }
            set { _errorValue = value; }
        }
    }

}
