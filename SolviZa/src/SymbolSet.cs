/*
 * Managed wrappers over native symbol objects. SymbolSet reports its kind by mapping the native
 * type enum onto its own. GraphicSymbolSet sets the native cache limit and reads both the limit
 * and current cache use. SymbolService registers a symbol set by handing its native pointer to the
 * native service. SymbolSet has only a protected constructor, so instances come from subclasses.
 * Each method makes one native call and then calls GC.KeepAlive on the wrapper.
 */
using System;
using static NorraRia.NativeMethods;
using System.Runtime.InteropServices;

namespace SolviZa
{
    public class SymbolSet : BaseObject
    {

        public enum SymbolSetType {
            Invalid,
            Graphic
        }

        /**
         * This method returns the type of the symbol set.
         */
        public unsafe SymbolSetType getType()
        {   
            // Any native value other than the two mapped ones leaves the result as Invalid.
            SymbolSetType type = SymbolSetType.Invalid;
            unsafe
            {
              NorraRia.SymbolSet.SymbolSetType t = iMPHNET_SymbolSet_getType( getNativeObject( ) );
              switch( t ) 
              {
      
                  case NorraRia.SymbolSet.SymbolSetType.eInvalid:
                      type =  SymbolSetType.Invalid;
                  break;
                  case NorraRia.SymbolSet.SymbolSetType.eGraphicSymbolSet:
                      type =  SymbolSetType.Graphic;
                  break;

              }
            }
            GC.KeepAlive(this);
            return type;
        }
        protected SymbolSet() { }

        #region    ObjectGuts
        internal unsafe NorraRia.SymbolSet* getNativeObject( )
        {
            return (NorraRia.SymbolSet*)base.getNativeObject();
        }
        #endregion // ObjectGuts
    }

    public class GraphicSymbolSet : SymbolSet
    {
        /**
         * Set the amount of memory that the cache can use.  
         * If set to 0, cacheing is turned off.  Dec. 2007
         */
        public unsafe void setCacheSize(uint s)
        {
            unsafe
            {
                // The size is passed to the native setter unchanged, with no range check on the
                // managed side.
                iMPHNET_GraphicSymbolSet_setCacheSize( getNativeObject( ),  s );
            }
            GC.KeepAlive(this);
        }

        /**
         * Get the current maximum amount of memory that the cache can use.  Dec. 2007
         */
        public unsafe uint getCacheSize()
        {
            uint size;
            unsafe
            {
                size = iMPHNET_GraphicSymbolSet_getCacheSize( getNativeObject( ) );
            }
            GC.KeepAlive(this);
            return size;
        }

        /**
         * Get the current amount of memory that the cache is using.  Dec. 2007
         */
        public unsafe uint getUsedCacheSize()
        {
            uint size;
            unsafe
            {
                // Reads current usage, as opposed to the configured limit returned by
                // getCacheSize.
                size = iMPHNET_GraphicSymbolSet_getUsedCacheSize( getNativeObject( ) );
            }
            GC.KeepAlive(this);
            return size;
            
        }
        #region    ObjectGuts
        internal unsafe NorraRia.GraphicSymbolSet* getNativeObject( )
        {
            return (NorraRia.GraphicSymbolSet*)mNativeObject;
        }
        #endregion // ObjectGuts
        


    }
    public class SymbolService : WebService
    {
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool addSymbolSet(SymbolSet set)
        {
            bool was;
            unsafe
            {
                NorraRia.SymbolSet * s = set.getNativeObject( );
                // Returns the native call's result as it is; a false result is not turned into an
                // exception here.
                was = iMPHNET_SymbolService_addSymbolSet(getNativeObject(), s );
                
            }
            GC.KeepAlive(this);
            return was;
        }
        
        #region    ObjectGuts
        internal unsafe NorraRia.SymbolService * getNativeObject( )
        {
            return (NorraRia.SymbolService*)base.getNativeObject();
        }
        #endregion // ObjectGuts

    }

}
