/*
 * Declares the native entry points and small helpers that the managed PROJ wrapper classes use,
 * together with the module's start-up and shutdown bookkeeping. The extern methods expose PROJ,
 * GeographicLib geodesic, C runtime and C++ standard-library routines through pointer-typed
 * signatures. The helpers unwrap native handles, decode UTF-8 text into managed strings, format
 * and parse degree-minute-second text, and keep managed objects behind GCHandles stored in the
 * first 8 bytes of native structures. Static fields with fixed addresses hold initialization
 * progress, a reference-counted lock and the per-domain exit list. InitializeLanguageSupport
 * counts a domain in before the rest of setup, and DomainUnload or Cleanup count it out, running
 * final teardown through bee only when that count reaches zero. The #define makes the Debug.Assert
 * calls in this file compile in, because Debug.Assert is conditional on the DEBUG symbol at the
 * call site.
 */
#define DEBUG

using System;
using System.Runtime.InteropServices;
using System.Threading;

internal unsafe partial class Module1
{
    /// <summary>
    /// Guard for one-time unload work: DomainUnload swaps in 1 with Interlocked.Exchange and
    /// continues only if the old value was 0, so a second unload event does nothing.
    /// ResetModuleUninitialized puts it back to 0. FixedAddressValueType keeps the static at one
    /// address for its whole lifetime, so native code may hold a pointer to it.
    /// </summary>
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static int moduleUninitialized;

    /// <summary>
    /// Progress marker for the vtable step of module setup; ResetVtablesProgress returns it to
    /// NotStarted.
    /// </summary>
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static b.Progress vtablesProgress;

    /// <summary>
    /// Progress marker for the native setup step; ResetNativeProgress returns it to NotStarted.
    /// </summary>
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static b.Progress nativeProgress;

    /// <summary>
    /// Nonzero once the module counts as initialized. DomainUnload checks it first and skips all
    /// teardown while it is 0, so an unload before setup finishes does not decrement the domain
    /// count.
    /// </summary>
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static int moduleInitialized;

    /// <summary>
    /// Flag for the default application domain; ResetIsDefaultDomain clears it to false.
    /// </summary>
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static bool isDefaultDomain;

    /// <summary>
    /// Progress marker for per-process setup; ResetPerProcessProgress returns it to NotStarted.
    /// </summary>
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static b.Progress perProcessProgress;

    /// <summary>
    /// Progress marker for per-domain setup; ResetPerAppDomainProgress returns it to NotStarted.
    /// </summary>
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static b.Progress perAppDomainProgress;

    /// <summary>
    /// End of the filled part of the per-domain exit list. _initatexit_app_domain sets it equal to
    /// the begin pointer, and equal begin and end pointers mean the list holds no entries yet.
    /// </summary>
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static delegate*<void>* __onexitend_app_domain;

    /// <summary>
    /// Raw GCHandle value for the module lock object, or null when none is recorded here.
    /// GetLockHandle turns a non-null value back into a GCHandle; SetLockObject clears it to null
    /// before handing the new object to ben.
    /// </summary>
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static void* lockHandle;

    /// <summary>
    /// Number of AddLockReference calls not yet matched by RemoveLockReference. It is reset to 0
    /// whenever a new lock object is created, and RemoveLockReference calls bep when it falls back
    /// to 0. Plain ++ and -- are used, not Interlocked.
    /// </summary>
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static int lockRefCount;

    /// <summary>
    /// Capacity of the per-domain exit list counted in function-pointer slots: the 256-byte block
    /// divided by 8 bytes per pointer gives 32.
    /// </summary>
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static ulong __exit_list_size_app_domain;

    /// <summary>
    /// Start of the per-domain exit list, stored only as an EncodePointer result; it has to go
    /// through DecodePointer before it can be dereferenced.
    /// </summary>
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static delegate*<void>* __onexitbegin_app_domain;

    /// <summary>
    /// Kernel32 routine that reverses EncodePointer within the same process. The reliability
    /// contract declares that the call cannot corrupt state, so it may be called inside constrained
    /// execution regions such as shutdown code.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("KERNEL32.dll", EntryPoint = "DecodePointer")]
    [System.Security.SecurityCritical]
    [System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public extern static void* DecodePointer(
      void* _Ptr);

    /// <summary>
    /// Kernel32 routine that scrambles a pointer value with a per-process secret; the result is not
    /// a usable address until DecodePointer restores it.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("KERNEL32.dll", EntryPoint = "EncodePointer")]
    [System.Security.SecurityCritical]
    [System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public extern static void* EncodePointer(
      void* _Ptr);

    /// <summary>
    /// C runtime classifier: reads the double at the given address and returns a short class code.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static short _dtest(
      double* p0);

    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static void nativeThrowError(
      sbyte* p0);

    /// <summary>
    /// Declared with MethodImplOptions.Unmanaged and PreserveSig, so the body lives in native code
    /// and the signature is passed through as written, with no HRESULT translation.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static void nativeDeleteSized(
      void* p0,
      ulong p1);

    /// <summary>
    /// C++ runtime helper that releases what __std_exception_copy stored in an exception data
    /// block; call it once per copy.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static void __std_exception_destroy(
      __std_exception_data* p0);

    /// <summary>
    /// Copies exception data from the first block into the second; the second block then owns its
    /// copy and must later be passed to __std_exception_destroy.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static void __std_exception_copy(
      __std_exception_data* p0,
      __std_exception_data* p1);

    /// <summary>
    /// Raises a native C++ exception for the object at p0, described by the throw information at
    /// p1; control does not return normally to the caller.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static void _CxxThrowException(
      void* p0,
      _s__ThrowInfo* p1);

    /// <summary>
    /// Native operator new taking a byte count. Allocate reaches it through AllocateSmall for
    /// requests from 1 to 4095 bytes.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static void* @new(
      ulong p0);

    /// <summary>
    /// C runtime block copy of p2 bytes that returns the destination. The ranges must not overlap;
    /// MoveChars uses memmove for cases that may overlap.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static void* memcpy(
      void* p0,
      void* p1,
      ulong p2);

    /// <summary>
    /// PROJ: returns a new object for the source CRS of a coordinate operation or bound CRS, or
    /// null. The caller owns the result and releases it with proj_destroy.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static PJconsts* proj_get_source_crs(
      pj_ctx* p0,
      PJconsts* p1);

    /// <summary>
    /// PROJ: nonzero when the CRS is a derived CRS, 0 otherwise.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static int proj_crs_is_derived(
      pj_ctx* p0,
      PJconsts* p1);

    /// <summary>
    /// PROJ: nonzero when the object is marked deprecated in the database.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static int proj_is_deprecated(
      PJconsts* p0);

    /// <summary>
    /// PROJ: reads the coordinate epoch stored in a coordinate-metadata object.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static double proj_coordinate_metadata_get_epoch(
      pj_ctx* p0,
      PJconsts* p1);

    /// <summary>
    /// PROJ: compares two objects under the given criterion and returns nonzero when they are
    /// equivalent; errors are reported through the context.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static int proj_is_equivalent_to_with_ctx(
      pj_ctx* p0,
      PJconsts* p1,
      PJconsts* p2,
      PJ_COMPARISON_CRITERION p3);

    /// <summary>
    /// PROJ: exports an object as a PROJ string of the requested flavour. p3 is a null-terminated
    /// option list and may be null. The returned text belongs to the object and stays valid only
    /// while the object lives and until the next export call on it.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static sbyte* proj_as_proj_string(
      pj_ctx* p0,
      PJconsts* p1,
      PJ_PROJ_STRING_TYPE p2,
      sbyte** p3);

    /// <summary>
    /// PROJ: exports as WKT of the given variant, taking the same option-list convention and the
    /// same ownership of the returned text as the PROJ-string export.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static sbyte* proj_as_wkt(
      pj_ctx* p0,
      PJconsts* p1,
      PJ_WKT_TYPE p2,
      sbyte** p3);

    /// <summary>
    /// PROJ: exports as PROJJSON text; the returned string is owned by the object, not by the
    /// caller.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static sbyte* proj_as_projjson(
      pj_ctx* p0,
      PJconsts* p1,
      sbyte** p2);

    /// <summary>
    /// PROJ: writes west, south, east and north bounds in degrees and an area name through the out
    /// pointers, and returns nonzero on success. Any out pointer may be null when that value is not
    /// needed.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static int proj_get_area_of_use(
      pj_ctx* p0,
      PJconsts* p1,
      double* p2,
      double* p3,
      double* p4,
      double* p5,
      sbyte** p6);

    /// <summary>
    /// PROJ: returns the type tag of an object, which is used to decide which managed wrapper to
    /// build.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static PJ_TYPE proj_get_type(
      PJconsts* p0);

    /// <summary>
    /// PROJ: returns the object's name as UTF-8 text owned by the object; Utf8ToString copies it
    /// before the object can be destroyed.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static sbyte* proj_get_name(
      PJconsts* p0);

    /// <summary>
    /// PROJ: returns an independent copy of an object under the given context; the copy needs its
    /// own proj_destroy.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static PJconsts* proj_clone(
      pj_ctx* p0,
      PJconsts* p1);

    /// <summary>
    /// PROJ: sets the context's log level and returns the level that was in force before the call.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static PJ_LOG_LEVEL proj_log_level(
      pj_ctx* p0,
      PJ_LOG_LEVEL p1);

    /// <summary>
    /// PROJ: clears the object's error number and returns the value it held before.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static int proj_errno_reset(
      PJconsts* p0);

    /// <summary>
    /// PROJ: empties the grid chunk cache of the context.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static void proj_grid_cache_clear(
      pj_ctx* p0);

    /// <summary>
    /// PROJ: sets how many seconds cached grid data is trusted before it is checked again.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static void proj_grid_cache_set_ttl(
      pj_ctx* p0,
      int p1);

    /// <summary>
    /// PROJ: sets the cache size limit in megabytes.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static void proj_grid_cache_set_max_size(
      pj_ctx* p0,
      int p1);

    /// <summary>
    /// PROJ: sets the file that backs the grid cache; p1 is UTF-8 text.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static void proj_grid_cache_set_filename(
      pj_ctx* p0,
      sbyte* p1);

    /// <summary>
    /// PROJ: turns the grid cache on when p1 is nonzero and off when it is 0.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static void proj_grid_cache_set_enable(
      pj_ctx* p0,
      int p1);

    /// <summary>
    /// Constructs a std::_Lockit in place at p0 for lock kind p1, which takes the matching runtime
    /// lock. It must be paired with lockitDestruct on the same object to release the lock.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static std._Lockit* lockitConstruct(
      std._Lockit* p0,
      int p1);

    /// <summary>
    /// Destroys a _Lockit built by lockitConstruct, releasing the lock it holds.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static void lockitDestruct(
      std._Lockit* p0);

    /// <summary>
    /// C runtime invalid-parameter report, taking the expression, function and file as wide
    /// strings, the line number and a reserved value.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static void _invalid_parameter(
      char* p0,
      char* p1,
      char* p2,
      uint p3,
      ulong p4);

    /// <summary>
    /// Sized native delete. DestroyNetworkData passes 40 and DestroyPJWrapper 32, the byte sizes of
    /// the objects they free; the size must match the allocation.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static void delete(
      void* p0,
      ulong p1);

    /// <summary>
    /// C runtime count of bytes before the first zero byte. Every Utf8ToString variant uses it to
    /// find the length, so the text must be zero-terminated.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static ulong strlen(
      sbyte* p0);

    /// <summary>
    /// PROJ: sets the base URL used to fetch remote grids; p1 is UTF-8 text.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static void proj_context_set_url_endpoint(
      pj_ctx* p0,
      sbyte* p1);

    /// <summary>
    /// PROJ: returns the current endpoint URL as text owned by the context.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static sbyte* proj_context_get_url_endpoint(
      pj_ctx* p0);

    /// <summary>
    /// PROJ: requests network access on or off and returns nonzero when network access is possible
    /// afterwards.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static int proj_context_set_enable_network(
      pj_ctx* p0,
      int p1);

    /// <summary>
    /// PROJ: nonzero when network access is enabled for the context.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static int proj_context_is_network_enabled(
      pj_ctx* p0);

    /// <summary>
    /// PROJ: frees a unit list returned by proj_get_units_from_database, including its entries.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static void proj_unit_list_destroy(
      PROJ_UNIT_INFO** p0);

    /// <summary>
    /// PROJ: lists units for authority p1 and category p2; p3 nonzero includes deprecated units,
    /// and the count is written to p4. The null-terminated result must go to
    /// proj_unit_list_destroy.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static PROJ_UNIT_INFO** proj_get_units_from_database(
      pj_ctx* p0,
      sbyte* p1,
      sbyte* p2,
      int p3,
      int* p4);

    /// <summary>
    /// PROJ: lists the codes of authority p1 for object type p2, with p3 allowing deprecated
    /// entries; the null-terminated list is freed with proj_string_list_destroy.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static sbyte** proj_get_codes_from_database(
      pj_ctx* p0,
      sbyte* p1,
      PJ_TYPE p2,
      int p3);

    /// <summary>
    /// PROJ: null-terminated list of authority names known to the database, freed with
    /// proj_string_list_destroy.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static sbyte** proj_get_authorities_from_database(
      pj_ctx* p0);

    /// <summary>
    /// PROJ: frees a celestial-body list and its entries.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static void proj_celestial_body_list_destroy(
      PROJ_CELESTIAL_BODY_INFO** p0);

    /// <summary>
    /// PROJ: lists celestial bodies for authority p1, writing the count to p2; free the result with
    /// proj_celestial_body_list_destroy.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static PROJ_CELESTIAL_BODY_INFO** proj_get_celestial_body_list_from_database(
      pj_ctx* p0,
      sbyte* p1,
      int* p2);

    /// <summary>
    /// PROJ: frees a null-terminated string list returned by PROJ, including each string in it.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static void proj_string_list_destroy(
      sbyte** p0);

    /// <summary>
    /// PROJ: lists geoid model names for authority p1 and code p2, with p3 as an option list; free
    /// the result with proj_string_list_destroy.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static sbyte** proj_get_geoid_models_from_database(
      pj_ctx* p0,
      sbyte* p1,
      sbyte* p2,
      sbyte** p3);

    /// <summary>
    /// PROJ: frees a parameter block made by proj_get_crs_list_parameters_create.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static void proj_get_crs_list_parameters_destroy(
      PROJ_CRS_LIST_PARAMETERS* p0);

    /// <summary>
    /// PROJ: frees a CRS information list and its entries.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static void proj_crs_info_list_destroy(
      PROJ_CRS_INFO** p0);

    /// <summary>
    /// PROJ: lists CRS entries for authority p1 filtered by the parameters p2 (may be null),
    /// writing the count to p3; free with proj_crs_info_list_destroy.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static PROJ_CRS_INFO** proj_get_crs_info_list_from_database(
      pj_ctx* p0,
      sbyte* p1,
      PROJ_CRS_LIST_PARAMETERS* p2,
      int* p3);

    /// <summary>
    /// PROJ: allocates a CRS list filter block with default settings; release it with
    /// proj_get_crs_list_parameters_destroy.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static PROJ_CRS_LIST_PARAMETERS* proj_get_crs_list_parameters_create();

    /// <summary>
    /// PROJ: returns step p2 (zero-based) of a concatenated operation as a new object that needs
    /// proj_destroy.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static PJconsts* proj_concatoperation_get_step(
      pj_ctx* p0,
      PJconsts* p1,
      int p2);

    /// <summary>
    /// PROJ: number of steps in a concatenated operation; valid step indexes run from 0 to this
    /// value minus one.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static int proj_concatoperation_get_step_count(
      pj_ctx* p0,
      PJconsts* p1);

    /// <summary>
    /// PROJ: builds the inverse of a coordinate operation as a new object.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static PJconsts* proj_coordoperation_create_inverse(
      pj_ctx* p0,
      PJconsts* p1);

    /// <summary>
    /// PROJ: number of parameters of a coordinate operation, which bounds the index given to
    /// proj_coordoperation_get_param.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static int proj_coordoperation_get_param_count(
      pj_ctx* p0,
      PJconsts* p1);

    /// <summary>
    /// PROJ: writes method name, authority and code through p2 to p4 (each may be null) and returns
    /// nonzero on success; the strings belong to the operation.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static int proj_coordoperation_get_method_info(
      pj_ctx* p0,
      PJconsts* p1,
      sbyte** p2,
      sbyte** p3,
      sbyte** p4);

    /// <summary>
    /// PROJ: nonzero when the operation includes a ballpark transformation, that is one built
    /// without real datum shift data.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static int proj_coordoperation_has_ballpark_transformation(
      pj_ctx* p0,
      PJconsts* p1);

    /// <summary>
    /// PROJ: nonzero when the operation can be run, for example when the grids it needs are
    /// available.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static int proj_coordoperation_is_instantiable(
      pj_ctx* p0,
      PJconsts* p1);

    /// <summary>
    /// PROJ: accuracy of the operation in metres, or a negative value when unknown or on error.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static double proj_coordoperation_get_accuracy(
      pj_ctx* p0,
      PJconsts* p1);

    /// <summary>
    /// PROJ: returns a descriptive information struct by value.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static PJ_PROJ_INFO proj_pj_info(
      PJconsts* p0);

    /// <summary>
    /// PROJ: current error number of the object, 0 when no error is set.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static int proj_errno(
      PJconsts* p0);

    /// <summary>
    /// PROJ: transforms one coordinate by value in direction p1; on failure the returned values are
    /// not usable and the error is read through proj_errno.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static PJ_COORD proj_trans(
      PJconsts* p0,
      PJ_DIRECTION p1,
      PJ_COORD p2);

    /// <summary>
    /// PROJ: picks the operation in list p1 best suited to coordinate p3 and returns its index, or
    /// -1 when none applies.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static int proj_get_suggested_operation(
      pj_ctx* p0,
      PJ_OBJ_LIST* p1,
      PJ_DIRECTION p2,
      PJ_COORD p3);

    /// <summary>
    /// PROJ: frees an object list; objects already taken out with proj_list_get keep their own
    /// lifetime.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static void proj_list_destroy(
      PJ_OBJ_LIST* p0);

    /// <summary>
    /// PROJ: returns entry p2 of the list as a new object that the caller releases with
    /// proj_destroy.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static PJconsts* proj_list_get(
      pj_ctx* p0,
      PJ_OBJ_LIST* p1,
      int p2);

    /// <summary>
    /// PROJ: number of entries in an object list.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static int proj_list_get_count(
      PJ_OBJ_LIST* p0);

    /// <summary>
    /// PROJ: number of axes in a coordinate system, or -1 on error.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static int proj_cs_get_axis_count(
      pj_ctx* p0,
      PJconsts* p1);

    /// <summary>
    /// PROJ: kind of coordinate system, such as Cartesian or ellipsoidal.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static PJ_COORDINATE_SYSTEM_TYPE proj_cs_get_type(
      pj_ctx* p0,
      PJconsts* p1);

    /// <summary>
    /// PROJ: returns sub-CRS p2 of a compound CRS, where 0 is the horizontal part and 1 the
    /// vertical one, or null.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static PJconsts* proj_crs_get_sub_crs(
      pj_ctx* p0,
      PJconsts* p1,
      int p2);

    /// <summary>
    /// PROJ: details of axis p2: name, abbreviation, direction, unit conversion factor, unit name,
    /// unit authority and unit code, each through an out pointer that may be null. Returns nonzero
    /// on success.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static int proj_cs_get_axis_info(
      pj_ctx* p0,
      PJconsts* p1,
      int p2,
      sbyte** p3,
      sbyte** p4,
      sbyte** p5,
      double* p6,
      sbyte** p7,
      sbyte** p8,
      sbyte** p9);

    /// <summary>
    /// PROJ: details of grid p2 used by an operation: short name, full name, package name, URL,
    /// direct-download flag, open-licence flag and availability flag. Returns nonzero on success.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static int proj_coordoperation_get_grid_used(
      pj_ctx* p0,
      PJconsts* p1,
      int p2,
      sbyte** p3,
      sbyte** p4,
      sbyte** p5,
      sbyte** p6,
      int* p7,
      int* p8,
      int* p9);

    /// <summary>
    /// PROJ: member p2 of a datum ensemble as a new object.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static PJconsts* proj_datum_ensemble_get_member(
      pj_ctx* p0,
      PJconsts* p1,
      int p2);

    /// <summary>
    /// PROJ: number of members in a datum ensemble.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static int proj_datum_ensemble_get_member_count(
      pj_ctx* p0,
      PJconsts* p1);

    /// <summary>
    /// PROJ: name of the celestial body of the object, as text owned by the object.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static sbyte* proj_get_celestial_body_name(
      pj_ctx* p0,
      PJconsts* p1);

    /// <summary>
    /// PROJ: creates an object from authority p1 and code p2 in category p3; p4 nonzero allows PROJ
    /// alternative grid names, and p5 is an option list. Returns null when nothing matches.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static PJconsts* proj_create_from_database(
      pj_ctx* p0,
      sbyte* p1,
      sbyte* p2,
      PJ_CATEGORY p3,
      int p4,
      sbyte** p5);

    /// <summary>
    /// PROJ: writes semi-major axis, semi-minor axis, a flag telling whether the semi-minor axis
    /// was computed, and inverse flattening. Returns nonzero on success.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static int proj_ellipsoid_get_parameters(
      pj_ctx* p0,
      PJconsts* p1,
      double* p2,
      double* p3,
      int* p4,
      double* p5);

    /// <summary>
    /// Runtime helper that destroys a std::exception_ptr in place; DestroyExceptionPtr calls it.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static void __ExceptionPtrDestroy(
      void* p0);

    /// <summary>
    /// Runtime helper that copies the exception pointer at p1 into p0.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static void __ExceptionPtrCopy(
      void* p0,
      void* p1);

    /// <summary>
    /// PROJ: prime meridian longitude, its unit conversion factor and unit name, through out
    /// pointers; returns nonzero on success.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static int proj_prime_meridian_get_parameters(
      pj_ctx* p0,
      PJconsts* p1,
      double* p2,
      double* p3,
      sbyte** p4);

    /// <summary>
    /// PROJ: ellipsoid of a CRS or datum as a new object.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static PJconsts* proj_get_ellipsoid(
      pj_ctx* p0,
      PJconsts* p1);

    /// <summary>
    /// PROJ: builds a 3D ellipsoidal coordinate system of type p1 from an angular unit name and
    /// factor and a linear unit name and factor; a null unit name selects the default unit.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static PJconsts* proj_create_ellipsoidal_3D_cs(
      pj_ctx* p0,
      PJ_ELLIPSOIDAL_CS_3D_TYPE p1,
      sbyte* p2,
      double p3,
      sbyte* p4,
      double p5);

    /// <summary>
    /// PROJ: builds a 2D ellipsoidal coordinate system from an angular unit name and conversion
    /// factor.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static PJconsts* proj_create_ellipsoidal_2D_cs(
      pj_ctx* p0,
      PJ_ELLIPSOIDAL_CS_2D_TYPE p1,
      sbyte* p2,
      double p3);

    /// <summary>
    /// PROJ: builds a 2D Cartesian coordinate system from a linear unit name and conversion factor.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static PJconsts* proj_create_cartesian_2D_cs(
      pj_ctx* p0,
      PJ_CARTESIAN_CS_2D_TYPE p1,
      sbyte* p2,
      double p3);

    /// <summary>
    /// PROJ: authority name of identifier p1 of the object, or null when the index is past the last
    /// identifier.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static sbyte* proj_get_id_auth_name(
      PJconsts* p0,
      int p1);

    /// <summary>
    /// PROJ: code of identifier p1, following the same indexing as proj_get_id_auth_name.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static sbyte* proj_get_id_code(
      PJconsts* p0,
      int p1);

    /// <summary>
    /// Bounded C runtime copy: p1 is the destination capacity, p3 the largest number of bytes to
    /// copy. Returns 0 on success and leaves the destination zero-terminated.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static int strncpy_s(
      sbyte* p0,
      ulong p1,
      sbyte* p2,
      ulong p3);

    /// <summary>
    /// PROJ: scope text of the object, or null when it has none.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static sbyte* proj_get_scope(
      PJconsts* p0);

    /// <summary>
    /// PROJ: remarks text of the object, or null when it has none.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static sbyte* proj_get_remarks(
      PJconsts* p0);

    /// <summary>
    /// C runtime byte-wise comparison of two zero-terminated strings; 0 means equal.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static int strcmp(
      sbyte* p0,
      sbyte* p1);

    /// <summary>
    /// PROJ: parses WKT text p1 with option list p2; warnings go to p3 and grammar errors to p4,
    /// each a list to free with proj_string_list_destroy. Returns null on failure.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static PJconsts* proj_create_from_wkt(
      pj_ctx* p0,
      sbyte* p1,
      sbyte** p2,
      sbyte*** p3,
      sbyte*** p4);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static void nativeDelete(
      void* p0);

    /// <summary>
    /// C runtime release for blocks from malloc or _strdup; a null pointer is accepted.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static void free(
      void* p0);

    /// <summary>
    /// PROJ: creates an object from p1 separate PROJ-string tokens held in array p2.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static PJconsts* proj_create_argv(
      pj_ctx* p0,
      int p1,
      sbyte** p2);

    /// <summary>
    /// C runtime copy of a zero-terminated string into malloc memory, which must later be released
    /// with free.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static sbyte* _strdup(
      sbyte* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static void* nativeNewArray(
      ulong p0);

    /// <summary>
    /// PROJ: sets whether +init= definitions follow the old proj4 rules for the context.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static void proj_context_use_proj4_init_rules(
      pj_ctx* p0,
      int p1);

    /// <summary>
    /// PROJ: reads that setting; p1 is the value used when no explicit choice was made.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static int proj_context_get_use_proj4_init_rules(
      pj_ctx* p0,
      int p1);

    /// <summary>
    /// PROJ: creates an object from a PROJ string, WKT, or an authority:code text; returns null on
    /// failure.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static PJconsts* proj_create(
      pj_ctx* p0,
      sbyte* p1);

    /// <summary>
    /// PROJ: frame reference epoch of a dynamic datum.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static double proj_dynamic_datum_get_frame_reference_epoch(
      pj_ctx* p0,
      PJconsts* p1);

    /// <summary>
    /// Fills the conversion data block p1 from locale information p0 and returns it.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static _Cvtvec* locinfoGetCvt(
      std._Locinfo* p0,
      _Cvtvec* p1);

    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static sbyte* locinfoGetDays(
            std._Locinfo* p0);

    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static sbyte* locinfoGetMonths(
      std._Locinfo* p0);

    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static ushort* locinfoGetWideDays(
      std._Locinfo* p0);

    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static ushort* locinfoGetWideMonths(
      std._Locinfo* p0);

    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static void* nativeAllocate(
      ulong p0);

    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static void nativeDeallocate(
      void* p0);

    /// <summary>
    /// Returns the facet index assigned to a locale id object.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static ulong localeIdGet(
      std.locale.id* p0);

    /// <summary>
    /// Installs facet p1 at index p2 of the locale implementation p0.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static void locimpAddFacet(
      std.locale._Locimp* p0,
      std.locale.facet* p1,
      ulong p2);

    /// <summary>
    /// Converts the wide characters in [p2, p3) into bytes in [p5, p6), storing the stop positions
    /// in p4 and p7 and returning the conversion result code; p1 carries the shift state across
    /// calls.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static int codecvtOut(
      std.hq* p0,
      _Mbstatet* p1,
      char* p2,
      char* p3,
      char** p4,
      sbyte* p5,
      sbyte* p6,
      sbyte** p7);

    /// <summary>
    /// Constructs the conversion facet p0 in place, with p1 as its reference-count argument.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static std.hq* codecvtConstruct(
      std.hq* p0,
      ulong p1);

    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static void codecvtDestruct(
      std.hq* p0);

    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static std.jd* errorConstruct(
      std.jd* p0,
      sbyte* p1);

    /// <summary>
    /// C runtime copy that stays correct when source and destination overlap; MoveChars relies on
    /// it.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static void* memmove(
      void* p0,
      void* p1,
      ulong p2);

    /// <summary>
    /// C runtime fill of p2 bytes with the low byte of p1; FillChars passes a sign-extended sbyte
    /// here.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static void* memset(
      void* p0,
      int p1,
      ulong p2);

    /// <summary>
    /// PROJ: directory where the user can write grid and cache files; p1 nonzero creates it if it
    /// does not exist.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static sbyte* proj_context_get_user_writable_directory(
      pj_ctx* p0,
      int p1);

    /// <summary>
    /// PROJ: release and search-path information as a struct returned by value.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static PJ_INFO proj_info();

    /// <summary>
    /// PROJ: text message for error number p1 in the context.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static sbyte* proj_context_errno_string(
      pj_ctx* p0,
      int p1);

    /// <summary>
    /// PROJ: last error number set on the context.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static int proj_context_errno(
      pj_ctx* p0);

    /// <summary>
    /// PROJ: value for metadata key p1 in the context's database, or null when the key is absent.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static sbyte* proj_context_get_database_metadata(
      pj_ctx* p0,
      sbyte* p1);

    /// <summary>
    /// PROJ: new context that copies the settings of p0; it has to be destroyed separately.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static pj_ctx* proj_context_clone(
      pj_ctx* p0);

    /// <summary>
    /// PROJ: new context with default settings.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static pj_ctx* proj_context_create();

    /// <summary>
    /// C runtime allocation of p0 bytes; returns null when the memory cannot be obtained.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static void* malloc(
      ulong p0);

    /// <summary>
    /// C runtime count of 16-bit units before the terminating zero; char here is two bytes wide.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static ulong wcslen(
      char* p0);

    /// <summary>
    /// Debug-heap calloc: count p0 of size p1, block type p2, and the file and line recorded
    /// against the allocation.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static void* _calloc_dbg(
      ulong p0,
      ulong p1,
      int p2,
      sbyte* p3,
      int p4);

    /// <summary>
    /// Converts one multibyte sequence of at most p2 bytes at p1 into the wide character p0, using
    /// shift state p3 and conversion data p4.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static int _Mbrtowc(
      char* p0,
      sbyte* p1,
      ulong p2,
      _Mbstatet* p3,
      _Cvtvec* p4);

    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static std.locale._Locimp* locimpConstruct(
      std.locale._Locimp* p0);
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static std.locale._Locimp* localeInit(
      [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool p0);

    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static void nativeCleanup();

    /// <summary>
    /// PROJ: wraps CRS p1 with coordinate epoch p2 as a coordinate-metadata object.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static PJconsts* proj_coordinate_metadata_create(
      pj_ctx* p0,
      PJconsts* p1,
      double p2);

    /// <summary>
    /// PROJ: nonzero when the CRS has a point-motion operation in the database.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static int proj_crs_has_point_motion_operation(
      pj_ctx* p0,
      PJconsts* p1);

    /// <summary>
    /// PROJ: 2D version of CRS p2, optionally renamed to p1 (null keeps a derived name).
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static PJconsts* proj_crs_demote_to_2D(
      pj_ctx* p0,
      sbyte* p1,
      PJconsts* p2);

    /// <summary>
    /// PROJ: 3D version of CRS p2, optionally renamed to p1.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static PJconsts* proj_crs_promote_to_3D(
      pj_ctx* p0,
      sbyte* p1,
      PJconsts* p2);

    /// <summary>
    /// PROJ: prime meridian of a CRS or datum as a new object.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static PJconsts* proj_get_prime_meridian(
      pj_ctx* p0,
      PJconsts* p1);

    /// <summary>
    /// PROJ: copy of a CRS or operation whose axis order is longitude first and easting first, for
    /// display and GIS use.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static PJconsts* proj_normalize_for_visualization(
      pj_ctx* p0,
      PJconsts* p1);

    /// <summary>
    /// PROJ: coordinate system of a CRS as a new object.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static PJconsts* proj_crs_get_coordinate_system(
      pj_ctx* p0,
      PJconsts* p1);

    /// <summary>
    /// PROJ: datum ensemble of a CRS, or null when the CRS uses a plain datum.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static PJconsts* proj_crs_get_datum_ensemble(
      pj_ctx* p0,
      PJconsts* p1);

    /// <summary>
    /// PROJ: datum of a CRS, or null when the CRS uses a datum ensemble.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static PJconsts* proj_crs_get_datum(
      pj_ctx* p0,
      PJconsts* p1);

    /// <summary>
    /// PROJ: geodetic CRS underlying the given CRS, as a new object.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static PJconsts* proj_crs_get_geodetic_crs(
      pj_ctx* p0,
      PJconsts* p1);

    /// <summary>
    /// PROJ: releases the object and returns null; a null argument is accepted.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static PJconsts* proj_destroy(
      PJconsts* p0);

    /// <summary>
    /// PROJ: nonzero when the object is a CRS of any kind.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static int proj_is_crs(
      PJconsts* p0);

    /// <summary>
    /// PROJ: number of grids an operation uses, the bound for the index passed to
    /// proj_coordoperation_get_grid_used.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static int proj_coordoperation_get_grid_used_count(
      pj_ctx* p0,
      PJconsts* p1);

    /// <summary>
    /// GeographicLib: finishes polygon p1 on ellipsoid p0; p2 nonzero reverses orientation, p3
    /// nonzero keeps the area's sign, and area and perimeter are written to p4 and p5. Returns the
    /// number of points added.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static uint geod_polygon_compute(
      geod_geodesic* p0,
      geod_polygon* p1,
      int p2,
      int p3,
      double* p4,
      double* p5);

    /// <summary>
    /// GeographicLib: adds a vertex at latitude p2 and longitude p3, in degrees, to the polygon.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static void geod_polygon_addpoint(
      geod_geodesic* p0,
      geod_polygon* p1,
      double p2,
      double p3);

    /// <summary>
    /// GeographicLib: resets a polygon accumulator; p1 nonzero treats the shape as a polyline, with
    /// no area computed.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static void geod_polygon_init(
      geod_polygon* p0,
      int p1);

    /// <summary>
    /// PROJ: geodesic between two coordinates on the object's ellipsoid; the result holds distance
    /// and the forward and reverse azimuths.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static PJ_COORD proj_geod(
      PJconsts* p0,
      PJ_COORD p1,
      PJ_COORD p2);

    /// <summary>
    /// C runtime square root of p0² + p1², computed without overflow in the intermediate squares.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static double hypot(
      double p0,
      double p1);

    /// <summary>
    /// GeographicLib inverse problem: from two points (latitude, longitude in degrees) writes
    /// distance in metres and the two azimuths in degrees; out pointers may be null.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static void geod_inverse(
      geod_geodesic* p0,
      double p1,
      double p2,
      double p3,
      double p4,
      double* p5,
      double* p6,
      double* p7);

    /// <summary>
    /// GeographicLib: prepares the ellipsoid from semi-major axis p1 and flattening p2; it must run
    /// before any other geod_ call on that struct.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static void geod_init(
      geod_geodesic* p0,
      double p1,
      double p2);

    /// <summary>
    /// PROJ: nonzero when the operation produces angular output in direction p1.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static int proj_angular_output(
      PJconsts* p0,
      PJ_DIRECTION p1);

    /// <summary>
    /// PROJ: parameter p2 of an operation: name, authority, code, numeric value, value as string,
    /// unit conversion factor, unit name, unit authority, unit code and unit category. Returns
    /// nonzero on success.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static int proj_coordoperation_get_param(
      pj_ctx* p0,
      PJconsts* p1,
      int p2,
      sbyte** p3,
      sbyte** p4,
      sbyte** p5,
      double* p6,
      sbyte** p7,
      double* p8,
      sbyte** p9,
      sbyte** p10,
      sbyte** p11,
      sbyte** p12);

    /// <summary>
    /// PROJ: target CRS of an operation as a new object, or null.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static PJconsts* proj_get_target_crs(
      pj_ctx* p0,
      PJconsts* p1);

    /// <summary>
    /// PROJ: transforms arrays in place. Each of x, y, z and t takes a pointer, a stride in bytes
    /// and a count, and a null pointer skips that axis. Returns the number of coordinates
    /// transformed.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static ulong proj_trans_generic(
      PJconsts* p0,
      PJ_DIRECTION p1,
      double* p2,
      ulong p3,
      ulong p4,
      double* p5,
      ulong p6,
      ulong p7,
      double* p8,
      ulong p9,
      ulong p10,
      double* p11,
      ulong p12,
      ulong p13);

    /// <summary>
    /// PROJ: scale factors and distortion data of a projection at one coordinate.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static P5_FACTORS proj_factors(
      PJconsts* p0,
      PJ_COORD p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static double proj_xyz_dist(
      PJ_COORD p0,
      PJ_COORD p1);

    /// <summary>
    /// PROJ: nonzero when the operation expects degrees as input in direction p1.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static int proj_degree_input(
      PJconsts* p0,
      PJ_DIRECTION p1);

    /// <summary>
    /// PROJ: nonzero when the operation expects angular input in direction p1.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static int proj_angular_input(
      PJconsts* p0,
      PJ_DIRECTION p1);

    /// <summary>
    /// PROJ: frees an area created by proj_area_create.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static void proj_area_destroy(
      PJ_AREA* p0);

    /// <summary>
    /// PROJ: builds an operation between CRS p1 and CRS p2. Area p3 may be null, and p4 is an
    /// option list. The result needs proj_destroy.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static PJconsts* proj_create_crs_to_crs_from_pj(
      pj_ctx* p0,
      PJconsts* p1,
      PJconsts* p2,
      PJ_AREA* p3,
      sbyte** p4);

    /// <summary>
    /// PROJ: sets the area to the west, south, east and north bounds in degrees.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static void proj_area_set_bbox(
      PJ_AREA* p0,
      double p1,
      double p2,
      double p3,
      double p4);

    /// <summary>
    /// PROJ: new area object; free it with proj_area_destroy.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static PJ_AREA* proj_area_create();

    /// <summary>
    /// PROJ: frees an operation factory context.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static void proj_operation_factory_context_destroy(
      PJ_OPERATION_FACTORY_CONTEXT* p0);

    /// <summary>
    /// PROJ: all candidate operations from p1 to p2 under factory settings p3, returned as a list
    /// to free with proj_list_destroy.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static PJ_OBJ_LIST* proj_create_operations(
      pj_ctx* p0,
      PJconsts* p1,
      PJconsts* p2,
      PJ_OPERATION_FACTORY_CONTEXT* p3);

    /// <summary>
    /// PROJ: p2 nonzero drops operations superseded by others.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static void proj_operation_factory_context_set_discard_superseded(
      pj_ctx* p0,
      PJ_OPERATION_FACTORY_CONTEXT* p1,
      int p2);

    /// <summary>
    /// PROJ: controls when intermediate CRSs may be used to find operations.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static void proj_operation_factory_context_set_allow_use_intermediate_crs(
      pj_ctx* p0,
      PJ_OPERATION_FACTORY_CONTEXT* p1,
      PROJ_INTERMEDIATE_CRS_USE p2);

    /// <summary>
    /// PROJ: p2 nonzero lets grid names be replaced by PROJ's alternative names.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static void proj_operation_factory_context_set_use_proj_alternative_grid_names(
      pj_ctx* p0,
      PJ_OPERATION_FACTORY_CONTEXT* p1,
      int p2);

    /// <summary>
    /// PROJ: sets how grid availability affects which operations are returned.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static void proj_operation_factory_context_set_grid_availability_use(
      pj_ctx* p0,
      PJ_OPERATION_FACTORY_CONTEXT* p1,
      PROJ_GRID_AVAILABILITY_USE p2);

    /// <summary>
    /// PROJ: sets whether operations must cover the area of interest fully or only intersect it.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static void proj_operation_factory_context_set_spatial_criterion(
      pj_ctx* p0,
      PJ_OPERATION_FACTORY_CONTEXT* p1,
      PROJ_SPATIAL_CRITERION p2);

    /// <summary>
    /// PROJ: sets the area of interest to west, south, east and north bounds in degrees.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static void proj_operation_factory_context_set_area_of_interest(
      pj_ctx* p0,
      PJ_OPERATION_FACTORY_CONTEXT* p1,
      double p2,
      double p3,
      double p4,
      double p5);

    /// <summary>
    /// PROJ: sets the accuracy in metres that returned operations must reach.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static void proj_operation_factory_context_set_desired_accuracy(
      pj_ctx* p0,
      PJ_OPERATION_FACTORY_CONTEXT* p1,
      double p2);

    /// <summary>
    /// PROJ: p2 nonzero allows ballpark transformations in the results.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static void proj_operation_factory_context_set_allow_ballpark_transformations(
      pj_ctx* p0,
      PJ_OPERATION_FACTORY_CONTEXT* p1,
      int p2);

    /// <summary>
    /// PROJ: new factory context restricted to authority p1 (null for any); free with
    /// proj_operation_factory_context_destroy.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static PJ_OPERATION_FACTORY_CONTEXT* proj_create_operation_factory_context(
      pj_ctx* p0,
      sbyte* p1);

    /// <summary>
    /// C runtime search for the first byte equal to p1; returns null when none is found before the
    /// terminating zero.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static sbyte* strchr(
      sbyte* p0,
      int p1);

    /// <summary>
    /// PROJ: static table of the operation names PROJ knows, ending with a null entry.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static PJ_LIST* proj_list_operations();

    /// <summary>
    /// PROJ: transforms the box (p3, p4) to (p5, p6) into the output bounds p7 to p10, with p11
    /// extra points sampled along each edge so curved edges are covered. Returns nonzero on
    /// success.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static int proj_trans_bounds(
      pj_ctx* p0,
      PJconsts* p1,
      PJ_DIRECTION p2,
      double p3,
      double p4,
      double p5,
      double p6,
      double* p7,
      double* p8,
      double* p9,
      double* p10,
      int p11);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static void* _getFiberPtrId();

    /// <summary>
    /// C runtime termination work, such as exit handlers and static destructors, without ending the
    /// process; UninitializeDefaultDomain calls it.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static void _cexit();

    /// <summary>
    /// Suspends the calling thread for p0 milliseconds.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static void Sleep(
      uint p0);

    /// <summary>
    /// Ends the process at once, without running exit handlers.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static void abort();

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static void __security_init_cookie();

    /// <summary>
    /// Exception filter used while unwinding frames during native exception handling.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static int __FrameUnwindFilter(
      _EXCEPTION_POINTERS* p0);

    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static void** __current_exception_context();

    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static void terminate();

    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal extern static void** __current_exception();

    /// <summary>
    /// Reads the first 8-byte field of the wrapper as the PJ pointer. A null wrapper yields null
    /// instead of a memory fault, so callers can pass the result straight to PROJ calls that accept
    /// null.
    /// </summary>
    internal static PJconsts* ToPJ(
      SharpProj.cf* self)
    {
      PJconsts* result = (PJconsts*)(self != (SharpProj.cf*)null ? *(long*)self : 0L);
      return result;
    }

    /// <summary>
    /// Same unwrapping for the context wrapper: its first 8-byte field is the context pointer, and
    /// a null wrapper gives a null context.
    /// </summary>
    internal static pj_ctx* ToContext(
      SharpProj.ce* self)
    {
      pj_ctx* result = (pj_ctx*)(self != (SharpProj.ce*)null ? *(long*)self : 0L);
      return result;
    }

    /// <summary>
    /// Byte count before the terminator, not a character count; multibyte UTF-8 characters count
    /// once per byte.
    /// </summary>
    internal static ulong StringLength(sbyte* _First)
    {
      ulong result = Module1.strlen(_First);
      return result;
    }

    /// <summary>
    /// True only when fpclassify reports class 2 for the value; every other class gives false.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool IsNan(double _X)
    {
      int classMatches = (Module1.fpclassify(_X) == 2) ? 1 : 0;
      bool result = classMatches != 0;
      return result;
    }

    /// <summary>
    /// Clears the caller's reference before disposing, so the field never points at a disposed
    /// object even if Dispose throws. A field that is already null makes the call a no-op, and the
    /// inner check is always true once the outer one passes.
    /// </summary>
    internal static void DisposeAndClear(ref SharpProj.CoordinateReferenceSystem what)
    {
      if (what != null)
      {
        SharpProj.CoordinateReferenceSystem toDispose = what;
        what = null;
        if (toDispose != null)
        {
          ((System.IDisposable)toDispose).Dispose();
        }
      }
    }

    /// <summary>
    /// Identity on a length, kept so call sites read like their C++ counterparts.
    /// </summary>
    internal static ulong PassLength(ulong _Len)
    {
      ulong result = _Len;
      return result;
    }

    /// <summary>
    /// Zeroes the single pointer field of the proxy holder and returns the same holder.
    /// </summary>
    internal static std._Basic_container_proxy_ptr12* ZeroProxyPtr(
      std._Basic_container_proxy_ptr12* self)
    {
      *((long*)self) = 0L;
      return self;
    }

    internal static std._Container_proxy* IdentityProxy(
      std._Container_proxy* _Ptr)
    {
      std._Container_proxy* result = _Ptr;
      return result;
    }

    /// <summary>
    /// Each proxy takes 16 bytes, so a count above 1152921504606846975 (ulong.MaxValue / 16) calls
    /// atc before the multiplication could wrap. For example, 3 proxies give 48 bytes.
    /// </summary>
    internal static ulong ProxyAllocationSize(ulong _Count)
    {
      if (_Count > 1152921504606846975UL)
      {
        Module1.atc();
      }
      ulong result = _Count * 16UL;
      return result;
    }

    /// <summary>
    /// Byte size comes from ProxyAllocationSize and memory from Allocate; the allocator argument is
    /// not used.
    /// </summary>
    internal static std._Container_proxy* AllocateProxies(
      std.cn* self,
      ulong _Count)
    {
      std._Container_proxy* result = (std._Container_proxy*)Module1.Allocate(Module1.ProxyAllocationSize(_Count));
      return result;
    }

    /// <summary>
    /// Pass-through forwarding helper, as in std::forward.
    /// </summary>
    internal static std._Container_proxy* ForwardProxy(
      std._Container_proxy* _Val)
    {
      std._Container_proxy* result = _Val;
      return result;
    }

    internal static std._Container_base12** ForwardContainerBase(
      std._Container_base12** _Arg)
    {
      std._Container_base12** result = _Arg;
      return result;
    }

    /// <summary>
    /// Uses placement new over the 16 bytes at _Obj and lets ase build the proxy there from the
    /// container base pointer read through _Arg; no new memory is allocated.
    /// </summary>
    internal static void ConstructProxy(
      std._Container_proxy* _Obj,
      std._Container_base12** _Arg)
    {
      Module1.ase((std._Container_proxy*)Module1.@new(16UL, Module1.ForwardProxy(_Obj)), *Module1.ForwardContainerBase(_Arg));
    }

    internal static std._Container_base12* IdentityContainerBase(
      std._Container_base12* _Val)
    {
      std._Container_base12* result = _Val;
      return result;
    }

    /// <summary>
    /// Reports ulong.MaxValue as the largest char count; real limits come from the allocation path.
    /// </summary>
    internal static ulong CharAllocatorMaxSize(std.cq* allocator)
    {
      ulong result = ulong.MaxValue;
      return result;
    }

    /// <summary>
    /// The allocator is stored at offset zero of the pair, so a plain pointer cast finds it.
    /// </summary>
    internal static std.cq* PairAllocator(std.cr* self)
    {
      std.cq* result = (std.cq*)self;
      return result;
    }

    /// <summary>
    /// Allocator of a narrow string, reached by viewing the string as its allocator-and-value pair.
    /// </summary>
    internal static std.cq* StringAllocator(std.cl* self)
    {
      std.cq* result = Module1.PairAllocator((std.cr*)self);
      return result;
    }

    /// <summary>
    /// Returns the pointer to the larger value; on a tie the left pointer wins, so 5 and 5 give
    /// _Left.
    /// </summary>
    internal static ulong* MaxOf(
      ulong* _Left,
      ulong* _Right)
    {
      ulong* result = (*_Left >= *_Right) ? _Left : _Right;
      return result;
    }

    /// <summary>
    /// Returns the pointer to the smaller value; on a tie the left pointer wins, matching std::min.
    /// </summary>
    internal static ulong* MinOf(
      ulong* _Left,
      ulong* _Right)
    {
      ulong* result = (*_Right >= *_Left) ? _Left : _Right;
      return result;
    }

    internal static long LongMaxValue()
    {
      long result = long.MaxValue;
      return result;
    }

    /// <summary>
    /// Destroying this exception walks up its base classes: bad_alloc, then the exception base
    /// through asz.
    /// </summary>
    internal static unsafe void DestroyBadArrayNewLength(
      std.bad_array_new_length* self)
    {
      Module1.DestroyBadAlloc((std.bad_alloc*)self);
    }

    internal static unsafe void DestroyBadAlloc(
      std.bad_alloc* self)
    {
      Module1.asz((std.exception*)self);
    }

    /// <summary>
    /// Small-block path of Allocate, a direct call to native operator new.
    /// </summary>
    internal static void* AllocateSmall(ulong _Bytes)
    {
      void* result = Module1.@new(_Bytes);
      return result;
    }

    internal static void* Allocate(ulong _Bytes)
    {
      void* result = (_Bytes == 0UL) ? ((void*)null) : ((_Bytes >= 4096UL) ? Module1.atd(_Bytes) : Module1.AllocateSmall(_Bytes));
      return result;
    }

    /// <summary>
    /// One byte per narrow char, so the count is the byte size; no overflow check is needed.
    /// </summary>
    internal static ulong CharAllocationSize(ulong _Count)
    {
      ulong result = _Count;
      return result;
    }

    /// <summary>
    /// Allocates _Count bytes for chars; a count of 0 gives null through Allocate.
    /// </summary>
    internal static sbyte* AllocateChars(
      std.cq* self,
      ulong _Count)
    {
      sbyte* result = (sbyte*)Module1.Allocate(Module1.CharAllocationSize(_Count));
      return result;
    }

    internal static sbyte* AllocateCharsAt(
      std.cq* _Al,
      ulong* _Count)
    {
      sbyte* result = Module1.AllocateChars(_Al, *_Count);
      return result;
    }

    /// <summary>
    /// Adds one slot for the terminating zero while allocating, then restores the caller's
    /// capacity. A capacity of 15 allocates 16 bytes and leaves 15 stored, and DeallocateChars adds
    /// the same one back when freeing.
    /// </summary>
    internal static sbyte* AllocateCharsForCapacity(
      std.cq* _Al,
      ulong* _Capacity)
    {
      *(long*)_Capacity = *(long*)_Capacity + 1L;
      sbyte* allocated = Module1.AllocateCharsAt(_Al, _Capacity);
      *(long*)_Capacity = *(long*)_Capacity - 1L;
      sbyte* result = allocated;
      return result;
    }

    /// <summary>
    /// Placement form: it returns _Where and ignores the size, so construction happens in memory
    /// the caller already owns.
    /// </summary>
    internal static void* @new(ulong _Size, void* _Where)
    {
      void* result = _Where;
      return result;
    }

    internal static sbyte** ForwardCharPtrSlot(sbyte** _Val)
    {
      sbyte** result = _Val;
      return result;
    }

    internal static sbyte** ForwardCharPtr(sbyte** _Arg)
    {
      sbyte** result = _Arg;
      return result;
    }

    /// <summary>
    /// Stores the 8-byte pointer value read from _Arg into the slot _Obj.
    /// </summary>
    internal static void ConstructCharPtr(sbyte** _Obj, sbyte** _Arg)
    {
      *(long*)Module1.@new(8UL, Module1.ForwardCharPtrSlot(_Obj)) = *(long*)Module1.ForwardCharPtr(_Arg);
    }

    /// <summary>
    /// Copies _Count bytes with memcpy and returns the destination; the ranges must not overlap.
    /// </summary>
    internal static sbyte* CopyChars(
      sbyte* _First1,
      sbyte* _First2,
      ulong _Count)
    {
      Module1.memcpy(_First1, _First2, _Count);
      sbyte* result = _First1;
      return result;
    }

    /// <summary>
    /// Zeroes the proxy pointer so the holder no longer refers to any proxy.
    /// </summary>
    internal static void ClearProxyPtr(std._Basic_container_proxy_ptr12* self)
    {
      *((long*)self) = 0L;
    }

    /// <summary>
    /// The char allocator holds no data, so constructing it only returns the same address.
    /// </summary>
    internal static std.cq* ConstructCharAllocator(std.cq* self)
    {
      return self;
    }

    /// <summary>
    /// A fresh container base starts with a null proxy pointer.
    /// </summary>
    internal static std._Container_base12* ConstructContainerBase(std._Container_base12* self)
    {
      *((long*)self) = 0L;
      return self;
    }

    /// <summary>
    /// Pair construction: the empty allocator needs nothing, then att initialises the string value
    /// that shares the same address.
    /// </summary>
    internal static std.cr* ConstructCharPair(std.cr* self, std._Zero_then_variadic_args_t tag)
    {
      Module1.ConstructCharAllocator((std.cq*)self);
      Module1.att((std.dd*)self);
      return self;
    }

    /// <summary>
    /// Raw pointers need no unwrapping, so the value comes back unchanged.
    /// </summary>
    internal static sbyte* UnfancyChars(sbyte* _Ptr)
    {
      sbyte* result = _Ptr;
      return result;
    }

    /// <summary>
    /// atw supplies the string's character buffer.
    /// </summary>
    internal static sbyte* StringData(std.cl* self)
    {
      sbyte* result = Module1.atw((std.dd*)self);
      return result;
    }

    /// <summary>
    /// Left empty: the buffer needs no setup until a string value is written into it.
    /// </summary>
    internal static void ConstructStringBuffer(std.dd._Bxty* self)
    {
    }

    /// <summary>
    /// Destroys the pair by having atz tear down its string value; the empty allocator needs
    /// nothing.
    /// </summary>
    internal static void DestroyCharPair(std.cr* self)
    {
      Module1.atz((std.dd*)self);
    }

    /// <summary>
    /// Stores the new value and returns the old one, as std::exchange does.
    /// </summary>
    internal static std._Iterator_base12* ExchangeIterator(
      std._Iterator_base12** _Val,
      void** _New_val)
    {
      std._Iterator_base12* result = *_Val;
      *_Val = (std._Iterator_base12*)*_New_val;
      return result;
    }

    /// <summary>
    /// aud detaches every iterator registered with this container.
    /// </summary>
    internal static void OrphanAllIterators(std._Container_base12* self)
    {
      Module1.aud(self);
    }

    /// <summary>
    /// Frees _Capacity + 1 bytes, the same one-extra count that AllocateCharsForCapacity requested
    /// for the terminator; passing a different capacity would mismatch the allocation.
    /// </summary>
    internal static void DeallocateChars(
      std.cq* _Al,
      sbyte* _Old_ptr,
      ulong _Capacity)
    {
      Module1.aug(_Al, _Old_ptr, _Capacity + 1UL);
    }

    /// <summary>
    /// Raw pointer slots need no destruction.
    /// </summary>
    internal static void DestroyCharPtr(sbyte** _Obj)
    {
    }

    internal static void DestroyStringBuffer(std.dd._Bxty* self)
    {
      Module1.DestroyCharPtr((sbyte**)self);
    }

    /// <summary>
    /// Copies one char.
    /// </summary>
    internal static void AssignChar(sbyte* _Left, sbyte* _Right)
    {
      *_Left = *_Right;
    }

    /// <summary>
    /// Rebinding a stateless allocator to the proxy type only returns the same address.
    /// </summary>
    internal static std.cn* RebindProxyAllocator(std.cn* self, std.cq* allocator)
    {
      return self;
    }

    internal static std.cq* PairAllocatorMutable(std.cr* self)
    {
      std.cq* result = (std.cq*)self;
      return result;
    }

    /// <summary>
    /// Writable view of the string's allocator, by the same offset-zero cast as
    /// PairAllocatorMutable.
    /// </summary>
    internal static std.cq* StringAllocatorMutable(std.cl* self)
    {
      std.cq* result = Module1.PairAllocatorMutable((std.cr*)self);
      return result;
    }

    /// <summary>
    /// Releases _Count proxies of 16 bytes each through auo; the size must match what
    /// ProxyAllocationSize produced at allocation.
    /// </summary>
    internal static void DeallocateProxies(std.cn* _Al, std._Container_proxy* _Ptr, ulong _Count)
    {
      Module1.auo(_Ptr, _Count * 16UL);
    }

    internal static void DeallocateProxy(std.cn* _Al, std._Container_proxy* _Ptr)
    {
      Module1.DeallocateProxies(_Al, _Ptr, 1UL);
    }

    /// <summary>
    /// A proxy holds no state to destroy, so deletion is just deallocation of one proxy.
    /// </summary>
    internal static void DeleteProxy(std.cn* _Al, std._Container_proxy* _Ptr)
    {
      Module1.DeallocateProxy(_Al, _Ptr);
    }

    /// <summary>
    /// Decodes a zero-terminated UTF-8 buffer into a managed string. A null pointer gives null,
    /// which lets callers tell that no text exists apart from empty text.
    /// </summary>
    internal static string Utf8ToString1(sbyte* pTxt)
    {
      string result = (pTxt != null) ? new string(pTxt, 0, (int)Module1.strlen(pTxt), System.Text.Encoding.UTF8) : null;
      return result;
    }

    /// <summary>
    /// A move onto itself is detected first and returns without touching either string. Otherwise
    /// aul runs on self, the allocators are reconciled, and avj moves _Right's contents in, in that
    /// order.
    /// </summary>
    internal static std.cl* MoveAssignString(std.cl* self, std.cl* _Right)
    {
      std.cl* result;
      if (self == Module1.ForwardString(_Right))
      {
        result = self;
      }
      else
      {
        std.cq* leftAllocator = Module1.StringAllocatorMutable(self);
        std.cq* rightAllocator = Module1.StringAllocatorMutable(_Right);
        Module1.aul(self);
        Module1.PropagateAllocatorOnMove(leftAllocator, rightAllocator);
        Module1.avj(self, _Right);
        result = self;
      }
      return result;
    }

    /// <summary>
    /// Pass-through forwarding of a string pointer.
    /// </summary>
    internal static std.cl* ForwardString(std.cl* _Val)
    {
      std.cl* result = _Val;
      return result;
    }

    /// <summary>
    /// Allocators here carry no data (construction and copying only return self), so only the
    /// forward call remains and nothing is assigned.
    /// </summary>
    internal static void PropagateAllocatorOnMove(std.cq* _Left, std.cq* _Right)
    {
      Module1.ForwardCharAllocator(_Right);
    }

    internal static std.cq* ForwardCharAllocator(std.cq* _Arg)
    {
      std.cq* result = _Arg;
      return result;
    }

    internal static std.dd* ForwardStringValue(std.dd* _Val)
    {
      std.dd* result = _Val;
      return result;
    }

    /// <summary>
    /// avd exchanges the proxy links of the two containers, so each keeps tracking its own
    /// iterators after a swap.
    /// </summary>
    internal static void SwapProxies(std._Container_base12* self, std._Container_base12* other)
    {
      Module1.avd(self, other);
    }

    /// <summary>
    /// Narrow strings start with their container base, so a cast passes them to SwapProxies.
    /// </summary>
    internal static void SwapStringProxies(std.cl* self, std.cl* _Right)
    {
      Module1.SwapProxies((std._Container_base12*)self, (std._Container_base12*)_Right);
    }

    internal static sbyte** ForwardCharPtrArg(sbyte** _Arg)
    {
      sbyte** result = _Arg;
      return result;
    }

    /// <summary>
    /// Copies the 8-byte pointer value from _Arg into the slot _Obj.
    /// </summary>
    internal static void ConstructCharPtrFromArg(sbyte** _Obj, sbyte** _Arg)
    {
      *(long*)Module1.@new(8UL, Module1.ForwardCharPtrSlot(_Obj)) = *(long*)Module1.ForwardCharPtrArg(_Arg);
    }

    /// <summary>
    /// The string value needs no teardown of its own here.
    /// </summary>
    internal static void DestroyStringValue(std.dd* self)
    {
    }

    /// <summary>
    /// An empty C string (first byte zero) yields String.Empty, not null; only a null pointer
    /// yields null.
    /// </summary>
    internal static string Utf8ToString2(sbyte* pTxt)
    {
      string result = (pTxt != null) ? new string(pTxt, 0, (int)Module1.strlen(pTxt), System.Text.Encoding.UTF8) : null;
      return result;
    }

    /// <summary>
    /// The length handed to the decoder is the strlen byte count: "é" stored as two bytes gives
    /// length 2 and decodes to a one-character string.
    /// </summary>
    internal static string Utf8ToString3(sbyte* pTxt)
    {
      string result = (pTxt != null) ? new string(pTxt, 0, (int)Module1.strlen(pTxt), System.Text.Encoding.UTF8) : null;
      return result;
    }

    /// <summary>
    /// Only the bytes before the first zero are read, so text containing an embedded zero is cut
    /// short at that point.
    /// </summary>
    internal static string Utf8ToString4(sbyte* pTxt)
    {
      string result = (pTxt != null) ? new string(pTxt, 0, (int)Module1.strlen(pTxt), System.Text.Encoding.UTF8) : null;
      return result;
    }

    /// <summary>
    /// The int cast limits the decoded length to int.MaxValue bytes.
    /// </summary>
    internal static string Utf8ToString5(sbyte* pTxt)
    {
      string result = (pTxt != null) ? new string(pTxt, 0, (int)Module1.strlen(pTxt), System.Text.Encoding.UTF8) : null;
      return result;
    }

    /// <summary>
    /// Invalid UTF-8 sequences are replaced by the encoding's replacement character instead of
    /// raising an exception.
    /// </summary>
    internal static string Utf8ToString6(sbyte* pTxt)
    {
      string result = (pTxt != null) ? new string(pTxt, 0, (int)Module1.strlen(pTxt), System.Text.Encoding.UTF8) : null;
      return result;
    }

    /// <summary>
    /// The returned string is a managed copy, so the native buffer may be freed as soon as this
    /// returns.
    /// </summary>
    internal static string Utf8ToString7(sbyte* pTxt)
    {
      string result = (pTxt != null) ? new string(pTxt, 0, (int)Module1.strlen(pTxt), System.Text.Encoding.UTF8) : null;
      return result;
    }

    /// <summary>
    /// Writes the magnitude only, as degrees°minutes'seconds"; the sign is not written. For
    /// -12.5125: truncate gives -12 and sign -1, so degrees 12; the fraction 0.5125 × 60 = 30.75
    /// gives 30 minutes; 0.75 × 60 = 45 seconds, giving 12°30'45". With addSpaces a space follows
    /// each of the first two marks.
    /// </summary>
    internal static void AppendDms(System.Text.StringBuilder sb, System.IFormatProvider formatProvider, double value, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool addSpaces)
    {
      double truncated = System.Math.Truncate(value);
      int sign = System.Math.Sign(value);
      // Multiplying by the sign turns both the whole and the fractional part positive; for a value
      // of 0 the sign is 0 and every part comes out 0.
      int degrees = (int)truncated * sign;
      double fraction = (value - truncated) * sign;
      fraction *= 60.0;
      int minutes = (int)System.Math.Truncate(fraction);
      fraction -= minutes;
      fraction *= 60.0;
      // Seconds are rounded to 6 decimals, which can yield 60.0 for an input just below a whole
      // minute.
      double seconds = System.Math.Round(fraction, 6);
      // Carries a rounded 60 seconds into minutes and 60 minutes into degrees. For 10.99999999999,
      // seconds round to 60.0 and minutes reach 59 + 1 = 60, so the output becomes 11°0'0".
      if (seconds > 59.999999)
      {
        seconds = 0.0;
        minutes++;
        if (minutes >= 60)
        {
          minutes -= 60;
          degrees++;
        }
      }
      sb.AppendFormat(degrees.ToString(formatProvider), new object[0]);
      sb.Append("°");
      if (addSpaces)
      {
        sb.Append(" ");
      }
      string minutesText = minutes.ToString(formatProvider);
      sb.Append(minutesText);
      sb.Append("'");
      if (addSpaces)
      {
        sb.Append(" ");
      }
      // The format provider decides the decimal separator of the seconds, which TryParseDms
      // accepts back for a CultureInfo provider.
      string secondsText = seconds.ToString(formatProvider);
      sb.Append(secondsText);
      sb.Append("\"");
    }

    /// <summary>
    /// Parses degrees°minutes'seconds" with an optional hemisphere letter after the seconds. For
    /// "12°30'45.5\"N" with N as pos_symbol: 12 + 30/60 + 45.5/3600 = 12.512638… with sign +1. A
    /// trailing S or W, or neg_symbol, makes it negative. Degrees and minutes must be whole digits,
    /// and all three parts are required.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool TryParseDms(string text, System.IFormatProvider formatProvider, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U2)] char pos_symbol, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U2)] char neg_symbol, out double value)
    {
      bool result;
      // Null, empty or all-whitespace text fails at once with value 0.
      if (string.IsNullOrWhiteSpace(text))
      {
        value = 0.0;
        result = false;
      }
      else
      {
        value = 0.0;
        int end = text.Length;
        // end moves left past trailing whitespace, so "…\"N   " is read as "…\"N".
        while (end > 0 && char.IsWhiteSpace(text, end - 1))
        {
          end--;
        }
        int sign = 1;
        if (end > 0)
        {
          // The last character is upper-cased before comparison, so a trailing "s" or "w" also
          // counts as negative.
          char suffix = char.ToUpperInvariant(text[end - 1]);
          if (suffix == neg_symbol)
          {
            sign = -1;
            end--;
          }
          else if (suffix == pos_symbol)
          {
            sign = 1;
            end--;
          }
          else if (suffix == 'S' || suffix == 'W')
          {
            sign = -1;
            end--;
          }
          else
          {
            // No recognised letter: the last character stays part of the text and the sign is
            // positive.
            sign = 1;
          }
        }
        else
        {
          sign = 1;
        }
        // Leading whitespace is skipped; a leading minus sign fails at the degree-mark check
        // because only digits are scanned.
        int start = 0;
        while (start < text.Length && char.IsWhiteSpace(text, start))
        {
          start++;
        }
        int pos = start;
        while (pos < text.Length && char.IsDigit(text, pos))
        {
          pos++;
        }
        // Failing here means nothing follows the degree digits within the trimmed text, so a bare
        // "12" is rejected.
        if (pos >= end)
        {
          result = false;
        }
        else if (text[pos] != '°' && text[pos] != 'd' && text[pos] != 'h')
        {
          result = false;
        }
        else if (!double.TryParse(text.Substring(start, pos - start), System.Globalization.NumberStyles.Any, formatProvider, out value))
        {
          result = false;
        }
        else
        {
          start = pos + 1;
          while (start < text.Length && char.IsWhiteSpace(text, start))
          {
            start++;
          }
          pos = start;
          while (pos < text.Length && char.IsDigit(text, pos))
          {
            pos++;
          }
          double part;
          if (!double.TryParse(text.Substring(start, pos - start), System.Globalization.NumberStyles.Any, formatProvider, out part))
          {
            result = false;
          }
          else
          {
            // Minutes are added as a fraction of a degree: 30 becomes 0.5.
            value += part / 60.0;
            // The minutes must end in ' or m.
            if (pos >= text.Length || (text[pos] != '\'' && text[pos] != 'm'))
            {
              result = false;
            }
            else
            {
              start = pos + 1;
              while (start < text.Length && char.IsWhiteSpace(text, start))
              {
                start++;
              }
              // Seconds may contain '.' or the culture's decimal separator. Only a CultureInfo
              // provider supplies that separator; any other provider leaves '.'.
              char decimalSeparator = '.';
              System.Globalization.CultureInfo culture = formatProvider as System.Globalization.CultureInfo;
              if (culture != null && culture.NumberFormat.NumberDecimalSeparator != null)
              {
                decimalSeparator = culture.NumberFormat.NumberDecimalSeparator[0];
              }
              pos = start;
              while (pos < text.Length && (char.IsDigit(text, pos) || text[pos] == '.' || text[pos] == decimalSeparator))
              {
                pos++;
              }
              // The culture separator is swapped for '.' and the text is parsed with the invariant
              // culture, so "45,5" under a comma culture reads as 45.5.
              if (!double.TryParse(text.Substring(start, pos - start).Replace(decimalSeparator, '.'), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out part))
              {
                result = false;
              }
              else
              {
                // Seconds are added as a fraction of a degree: 45.5 becomes 0.0126388…
                value += part / 3600.0;
                // The seconds must end in " or s.
                if (pos >= text.Length || (text[pos] != '"' && text[pos] != 's'))
                {
                  result = false;
                }
                else
                {
                  pos++;
                  // The character after the seconds mark must sit exactly at end, the trimmed
                  // length minus any hemisphere letter, so any other character between the mark
                  // and that letter makes the parse fail.
                  if (pos != end)
                  {
                    result = false;
                  }
                  else
                  {
                    // The sign is applied only after all three parts parse, and the method returns
                    // true.
                    value *= sign;
                    result = true;
                  }
                }
              }
            }
          }
        }
      }
      return result;
    }

    /// <summary>
    /// A null pointer is checked before strlen, which is never called with null here.
    /// </summary>
    internal static string Utf8ToString8(sbyte* pTxt)
    {
      string result = (pTxt != null) ? new string(pTxt, 0, (int)Module1.strlen(pTxt), System.Text.Encoding.UTF8) : null;
      return result;
    }

    /// <summary>
    /// The decoded string holds UTF-16 chars, so characters outside the basic plane become
    /// surrogate pairs and the string's Length can exceed the count of code points.
    /// </summary>
    internal static string Utf8ToString9(sbyte* pTxt)
    {
      string result = (pTxt != null) ? new string(pTxt, 0, (int)Module1.strlen(pTxt), System.Text.Encoding.UTF8) : null;
      return result;
    }

    /// <summary>
    /// Text ends at the first zero byte; the result does not include the terminator.
    /// </summary>
    internal static string Utf8ToString10(sbyte* pTxt)
    {
      string result = (pTxt != null) ? new string(pTxt, 0, (int)Module1.strlen(pTxt), System.Text.Encoding.UTF8) : null;
      return result;
    }

    /// <summary>
    /// Each call allocates a new managed string, even for equal input.
    /// </summary>
    internal static string Utf8ToString11(sbyte* pTxt)
    {
      string result = (pTxt != null) ? new string(pTxt, 0, (int)Module1.strlen(pTxt), System.Text.Encoding.UTF8) : null;
      return result;
    }

    /// <summary>
    /// Placement form selected by the tag type; it returns _Where unchanged and allocates nothing.
    /// </summary>
    internal static void* @new(ulong size, void* _Where, q.__clr_placement_new_t tag)
    {
      void* result = _Where;
      return result;
    }

    /// <summary>
    /// Hands the exception_ptr storage to the runtime destroy helper.
    /// </summary>
    internal static void DestroyExceptionPtr(std.exception_ptr* self)
    {
      Module1.__ExceptionPtrDestroy(self);
    }

    /// <summary>
    /// This exception type adds no state of its own, so destruction goes straight to the exception
    /// base through asz.
    /// </summary>
    internal static unsafe void DestroyBadVariantAccess(
      std.bad_variant_access* self)
    {
      Module1.asz((std.exception*)self);
    }

    /// <summary>
    /// awf adopts _Right's container registration, and self is returned so assignments can be
    /// chained.
    /// </summary>
    internal static std._Iterator_base12* CopyIterator(std._Iterator_base12* self, std._Iterator_base12* _Right)
    {
      Module1.awf(self, _Right);
      std._Iterator_base12* result = self;
      return result;
    }

    /// <summary>
    /// Copying a stateless wide-char allocator only returns the target address.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal static std.em* ConstructWideAllocator(std.em* self, std.em* other)
    {
      return self;
    }

    /// <summary>
    /// Copying a stateless char allocator only returns the target address.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal static std.cq* ConstructCharAllocator(std.cq* self, std.cq* other)
    {
      return self;
    }

    /// <summary>
    /// Empty input decodes to String.Empty, null input to null.
    /// </summary>
    internal static string Utf8ToString12(sbyte* pTxt)
    {
      string result = (pTxt != null) ? new string(pTxt, 0, (int)Module1.strlen(pTxt), System.Text.Encoding.UTF8) : null;
      return result;
    }

    /// <summary>
    /// Field-clearing dispose for an ellipsoid wrapper; the reference is nulled before Dispose
    /// runs.
    /// </summary>
    internal static void DisposeAndClear(ref SharpProj.Proj.Ellipsoid what)
    {
      if (what != null)
      {
        SharpProj.Proj.Ellipsoid toDispose = what;
        what = null;
        if (toDispose != null)
        {
          ((System.IDisposable)toDispose).Dispose();
        }
      }
    }

    /// <summary>
    /// Length comes from strlen, so the buffer must be zero-terminated.
    /// </summary>
    internal static string Utf8ToString13(sbyte* pTxt)
    {
      string result = (pTxt != null) ? new string(pTxt, 0, (int)Module1.strlen(pTxt), System.Text.Encoding.UTF8) : null;
      return result;
    }

    /// <summary>
    /// Invalid byte sequences become replacement characters rather than an exception.
    /// </summary>
    internal static string Utf8ToString14(sbyte* pTxt)
    {
      string result = (pTxt != null) ? new string(pTxt, 0, (int)Module1.strlen(pTxt), System.Text.Encoding.UTF8) : null;
      return result;
    }

    /// <summary>
    /// The result is a managed copy independent of the native buffer's lifetime.
    /// </summary>
    internal static string Utf8ToString15(sbyte* pTxt)
    {
      string result = (pTxt != null) ? new string(pTxt, 0, (int)Module1.strlen(pTxt), System.Text.Encoding.UTF8) : null;
      return result;
    }

    /// <summary>
    /// Bit 0 of flags decides whether the 40-byte object is also freed after awp tears down its
    /// contents. With flags 1 both happen; with 0 the memory stays with the caller, for example
    /// when it is embedded in another object. The pointer is returned either way.
    /// </summary>
    internal static void* DestroyNetworkData(
      my_network_data* self,
      uint flags)
    {
      Module1.awp(self);
      if ((flags & 1U) != 0U)
      {
        Module1.delete(self, 40UL);
      }
      void* result = self;
      return result;
    }

    /// <summary>
    /// The first 8 bytes of the native struct hold a GCHandle value that keeps the managed header
    /// collection reachable. A null target gives null, and a target of another type makes the cast
    /// throw. After FreeHeadersHandle the field is 0, and GCHandle.FromIntPtr on zero throws
    /// InvalidOperationException.
    /// </summary>
    [System.Security.SecuritySafeCritical]
    internal static unsafe System.Net.WebHeaderCollection GetHeaders(
      fh* self)
    {
      long raw = *((long*)self);
      IntPtr handlePtr = new IntPtr(raw);
      GCHandle handle = GCHandle.FromIntPtr(handlePtr);
      System.Net.WebHeaderCollection headers = (System.Net.WebHeaderCollection)handle.Target;
      return headers;
    }

    /// <summary>
    /// Read-only twin of GetHeaders; it does the same handle lookup.
    /// </summary>
    [System.Security.SecuritySafeCritical]
    internal static unsafe System.Net.WebHeaderCollection GetHeadersConst(
      fh* self)
    {
      long raw = *((long*)self);
      IntPtr handlePtr = new IntPtr(raw);
      GCHandle handle = GCHandle.FromIntPtr(handlePtr);
      System.Net.WebHeaderCollection headers = (System.Net.WebHeaderCollection)handle.Target;
      return headers;
    }

    /// <summary>
    /// Replaces the handle's target in place; the handle value stored in the struct stays the same,
    /// so other copies of it see the new collection.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static unsafe fh* SetHeaders(fh* self, System.Net.WebHeaderCollection headers)
    {
      long raw = *((long*)self);
      IntPtr handlePtr = new IntPtr(raw);
      GCHandle handle = GCHandle.FromIntPtr(handlePtr);
      handle.Target = headers;
      fh* result = self;
      return result;
    }

    /// <summary>
    /// Frees the handle and zeroes the stored value, so a later Get or Set fails in FromIntPtr
    /// instead of using a freed handle. It must run exactly once per AllocateHeadersHandle.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static unsafe void FreeHeadersHandle(fh* self)
    {
      long raw = *((long*)self);
      IntPtr handlePtr = new IntPtr(raw);
      GCHandle handle = GCHandle.FromIntPtr(handlePtr);
      handle.Free();
      *((long*)self) = 0L;
    }

    /// <summary>
    /// Creates a normal handle with a null target and writes it into the struct, overwriting
    /// whatever was there; SetHeaders fills in the target later.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecuritySafeCritical]
    internal static unsafe fh* AllocateHeadersHandle(fh* self)
    {
      GCHandle handle = GCHandle.Alloc(null);
      IntPtr handlePtr = (IntPtr)handle;
      *((void**)self) = handlePtr.ToPointer();
      return self;
    }

    /// <summary>
    /// Returns the string held by the handle in the struct's first 8 bytes.
    /// InitializeLanguageSupport reads it to build the load-failure message.
    /// </summary>
    [System.Security.SecuritySafeCritical]
    internal static unsafe string GetRootString(fi* self)
    {
      long raw = *((long*)self);
      IntPtr handlePtr = new IntPtr(raw);
      GCHandle handle = GCHandle.FromIntPtr(handlePtr);
      string text = (string)handle.Target;
      return text;
    }

    /// <summary>
    /// Points the handle at new text. Each setup step stores its own failure message here before it
    /// runs, so the text always names the last step reached.
    /// </summary>
    [System.Security.SecurityCritical]
    [System.Diagnostics.DebuggerStepThrough]
    internal static unsafe fi* SetRootString(fi* self, string text)
    {
      long raw = *((long*)self);
      IntPtr handlePtr = new IntPtr(raw);
      GCHandle handle = GCHandle.FromIntPtr(handlePtr);
      handle.Target = text;
      fi* result = self;
      return result;
    }

    /// <summary>
    /// Frees the string handle and zeroes the field; DestroyLanguageSupport calls it.
    /// </summary>
    [System.Security.SecurityCritical]
    [System.Diagnostics.DebuggerStepThrough]
    internal static unsafe void FreeRootString(fi* self)
    {
      long raw = *((long*)self);
      IntPtr handlePtr = new IntPtr(raw);
      GCHandle handle = GCHandle.FromIntPtr(handlePtr);
      handle.Free();
      *((long*)self) = 0L;
    }

    /// <summary>
    /// Creates the string handle with a null target. ConstructLanguageSupport calls it, and it has
    /// to run before any SetRootString or GetRootString.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecuritySafeCritical]
    internal static unsafe fi* AllocateRootString(fi* self)
    {
      GCHandle handle = GCHandle.Alloc(null);
      IntPtr handlePtr = (IntPtr)handle;
      *((void**)self) = handlePtr.ToPointer();
      return self;
    }

    /// <summary>
    /// Returns the ProjContext held through the handle, a strong reference that keeps the context
    /// alive while the handle exists.
    /// </summary>
    [System.Security.SecuritySafeCritical]
    internal static unsafe SharpProj.ProjContext GetRootContext(fj* self)
    {
      long raw = *((long*)self);
      IntPtr handlePtr = new IntPtr(raw);
      GCHandle handle = GCHandle.FromIntPtr(handlePtr);
      SharpProj.ProjContext projContext = (SharpProj.ProjContext)handle.Target;
      return projContext;
    }

    /// <summary>
    /// Repoints the strong context handle without changing the stored handle value.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static unsafe fj* SetRootContext(fj* self, SharpProj.ProjContext projContext)
    {
      long raw = *((long*)self);
      IntPtr handlePtr = new IntPtr(raw);
      GCHandle handle = GCHandle.FromIntPtr(handlePtr);
      handle.Target = projContext;
      fj* result = self;
      return result;
    }

    /// <summary>
    /// Frees the context handle, which drops the strong reference, and zeroes the field.
    /// </summary>
    [System.Security.SecurityCritical]
    [System.Diagnostics.DebuggerStepThrough]
    internal static unsafe void FreeRootContext(fj* self)
    {
      long raw = *((long*)self);
      IntPtr handlePtr = new IntPtr(raw);
      GCHandle handle = GCHandle.FromIntPtr(handlePtr);
      handle.Free();
      *((long*)self) = 0L;
    }

    /// <summary>
    /// Allocates an empty strong handle for a context; SetRootContext supplies the target.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecuritySafeCritical]
    internal static unsafe fj* AllocateRootContext(fj* self)
    {
      GCHandle handle = GCHandle.Alloc(null);
      IntPtr handlePtr = (IntPtr)handle;
      *((void**)self) = handlePtr.ToPointer();
      return self;
    }

    /// <summary>
    /// Returns the WeakReference held through the handle. The handle keeps only the WeakReference
    /// object alive, so the context itself can still be collected.
    /// </summary>
    [System.Security.SecuritySafeCritical]
    internal static unsafe WeakReference<SharpProj.ProjContext> GetRootWeakContext(
      fk* self)
    {
      long raw = *((long*)self);
      IntPtr handlePtr = new IntPtr(raw);
      GCHandle handle = GCHandle.FromIntPtr(handlePtr);
      WeakReference<SharpProj.ProjContext> weakReference = (WeakReference<SharpProj.ProjContext>)handle.Target;
      return weakReference;
    }

    /// <summary>
    /// A null pointer gives null; an empty C string gives String.Empty.
    /// </summary>
    internal static string Utf8ToString16(sbyte* pTxt)
    {
      string result = (pTxt != null) ? new string(pTxt, 0, (int)Module1.strlen(pTxt), System.Text.Encoding.UTF8) : null;
      return result;
    }

    /// <summary>
    /// Bit 0 of flags selects freeing of the 32-byte object after axm tears it down; without it
    /// only teardown happens.
    /// </summary>
    internal static void* DestroyPJWrapper(
      SharpProj.cf* self,
      uint flags)
    {
      Module1.axm(self);
      if ((flags & 1U) != 0U)
      {
        Module1.delete(self, 32UL);
      }
      void* result = self;
      return result;
    }

    /// <summary>
    /// Same pattern for the 40-byte context wrapper: axq always runs, and delete runs only when bit
    /// 0 of flags is set.
    /// </summary>
    internal static void* DestroyContextWrapper(
      SharpProj.ce* self,
      uint flags)
    {
      Module1.axq(self);
      if ((flags & 1U) != 0U)
      {
        Module1.delete(self, 40UL);
      }
      void* result = self;
      return result;
    }

    /// <summary>
    /// Frees the weak-context handle and zeroes the field so stale use fails in FromIntPtr.
    /// </summary>
    [System.Security.SecurityCritical]
    [System.Diagnostics.DebuggerStepThrough]
    internal static unsafe void FreeRootWeakContext(fk* self)
    {
      long raw = *((long*)self);
      IntPtr handlePtr = new IntPtr(raw);
      GCHandle handle = GCHandle.FromIntPtr(handlePtr);
      handle.Free();
      *((long*)self) = 0L;
    }

    /// <summary>
    /// Decodes up to the first zero byte as UTF-8.
    /// </summary>
    internal static string Utf8ToString17(sbyte* pTxt)
    {
      string result = (pTxt != null) ? new string(pTxt, 0, (int)Module1.strlen(pTxt), System.Text.Encoding.UTF8) : null;
      return result;
    }

    /// <summary>
    /// runtime_error adds no teardown of its own here; destruction goes straight to the exception
    /// base through asz.
    /// </summary>
    internal static unsafe void DestroyRuntimeError(
      std.runtime_error* self)
    {
      Module1.asz((std.exception*)self);
    }

    /// <summary>
    /// Destroying range_error goes through DestroyRuntimeError.
    /// </summary>
    internal static unsafe void DestroyRangeError(
      std.range_error* self)
    {
      Module1.DestroyRuntimeError((std.runtime_error*)self);
    }

    /// <summary>
    /// Destroying _System_error goes through DestroyRuntimeError.
    /// </summary>
    internal static unsafe void DestroySystemErrorBase(
      std._System_error* self)
    {
      Module1.DestroyRuntimeError((std.runtime_error*)self);
    }

    /// <summary>
    /// The chain for system_error runs _System_error, then runtime_error, then the exception base.
    /// </summary>
    internal static unsafe void DestroySystemError(
      std.system_error* self)
    {
      Module1.DestroySystemErrorBase((std._System_error*)self);
    }

    /// <summary>
    /// Destroying bad_cast goes straight to the exception base through asz.
    /// </summary>
    internal static unsafe void DestroyBadCast(
      std.bad_cast* self)
    {
      Module1.asz((std.exception*)self);
    }

    /// <summary>
    /// Destroying bad_weak_ptr goes straight to the exception base through asz.
    /// </summary>
    internal static unsafe void DestroyBadWeakPtr(
      std.bad_weak_ptr* self)
    {
      Module1.asz((std.exception*)self);
    }

    /// <summary>
    /// Destroying ios_base::failure runs the whole system_error chain.
    /// </summary>
    internal static unsafe void DestroyIosFailure(
      std.ios_base.failure* self)
    {
      Module1.DestroySystemError((std.system_error*)self);
    }

    /// <summary>
    /// Native file-search hook. user_data is the context wrapper, and axg tries to recover the
    /// managed ProjContext from it. Without one, PROJ's own name pointer is returned unchanged.
    /// Otherwise FlushChain runs first, then FindFile may map the name. Only a non-null result that
    /// differs from the request is turned into new UTF-8 text through utf8_string.
    /// </summary>
    internal static sbyte* FindFileCallback(pj_ctx* ctx, sbyte* file, void* user_data)
    {
      sbyte* result;
      SharpProj.ce* wrapper = (SharpProj.ce*)user_data;
      SharpProj.ProjContext projContext = null;
      if (Module1.axg(wrapper, ref projContext))
      {
        projContext.FlushChain();
        string requested = Module1.Utf8ToString(file);
        string found = projContext.FindFile(requested);
        // A null result, or the same text, falls back to the original pointer, so PROJ keeps
        // searching under its own name.
        if (found != null && !requested.Equals(found))
        {
          result = projContext.utf8_string(found);
        }
        else
        {
          result = file;
        }
      }
      else
      {
        result = file;
      }
      return result;
    }

    /// <summary>
    /// Native log hook. Messages with level 1 or lower are always forwarded; higher levels pass
    /// only when they do not exceed the context's LogLevel. With LogLevel 2, a level 3 message is
    /// dropped and a level 1 message is delivered. Nothing is logged when axg finds no managed
    /// context.
    /// </summary>
    internal static void LogCallback(void* user_data, int level, sbyte* message)
    {
      SharpProj.ce* wrapper = (SharpProj.ce*)user_data;
      SharpProj.ProjContext projContext = null;
      if (Module1.axg(wrapper, ref projContext))
      {
        if (level <= 1 || level <= (int)projContext.LogLevel)
        {
          string text = Module1.Utf8ToString(message);
          projContext.OnLogMessage((SharpProj.ProjLogLevel)level, text);
        }
      }
    }

    /// <summary>
    /// Returns 0, the codecvt convention for an encoding whose characters vary in byte length.
    /// </summary>
    internal static unsafe int CodecvtEncoding(
      std.hv* self)
    {
      int result = 0;
      return result;
    }

    /// <summary>
    /// Reports 6 as the largest number of bytes one character may need.
    /// </summary>
    internal static unsafe int CodecvtMaxLength(
      std.hv* self)
    {
      int result = 6;
      return result;
    }

    /// <summary>
    /// Returns false: conversion always takes place, so callers must not skip it.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool CodecvtAlwaysNoconv(
      std.hv* self)
    {
      bool result = false;
      return result;
    }

    /// <summary>
    /// Length counting is left to ban with the same state and range.
    /// </summary>
    internal static unsafe int CodecvtLength(std.hv* self, _Mbstatet* _State, sbyte* _First1, sbyte* _Last1, ulong _Count)
    {
      int result = Module1.ban(self, _State, _First1, _Last1, _Count);
      return result;
    }

    /// <summary>
    /// Sets _Mid2 to _First2, writing no bytes, and returns 3, which is codecvt_base::noconv in the
    /// standard's result enumeration: no shift sequence is needed.
    /// </summary>
    internal static unsafe int CodecvtUnshift(std.hv* self, _Mbstatet* state, sbyte* _First2, sbyte* last2, sbyte** _Mid2)
    {
      *_Mid2 = _First2;
      int result = 3;
      return result;
    }

    /// <summary>
    /// Repoints the weak-context handle at another WeakReference; the stored handle value is
    /// unchanged.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static unsafe fk* SetRootWeakContext(fk* self, WeakReference<SharpProj.ProjContext> weakReference)
    {
      long raw = *((long*)self);
      IntPtr handlePtr = new IntPtr(raw);
      GCHandle handle = GCHandle.FromIntPtr(handlePtr);
      handle.Target = weakReference;
      fk* result = self;
      return result;
    }

    /// <summary>
    /// Allocates an empty handle for a weak context reference; SetRootWeakContext fills in the
    /// target.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecuritySafeCritical]
    internal static unsafe fk* AllocateRootWeakContext(fk* self)
    {
      GCHandle handle = GCHandle.Alloc(null);
      IntPtr handlePtr = (IntPtr)handle;
      *((void**)self) = handlePtr.ToPointer();
      return self;
    }

    /// <summary>
    /// Stateless allocator copy: nothing to copy, so the target address is returned.
    /// </summary>
    internal static unsafe std.cq* CopyCharAllocator(std.cq* self, std.cq* _Al)
    {
      std.cq* result = self;
      return result;
    }

    /// <summary>
    /// Counts 16-bit units, so a surrogate pair counts as 2.
    /// </summary>
    internal static unsafe ulong WideStringLength(char* _First)
    {
      ulong result = Module1.wcslen(_First);
      return result;
    }

    /// <summary>
    /// Narrow-string iterators destroy only their base part, which unregisters them.
    /// </summary>
    internal static void DestroyStringIterator(std.jm* self)
    {
      Module1.DestroyIteratorBase((std._Iterator_base12*)self);
    }

    /// <summary>
    /// Const iterators share the same base teardown.
    /// </summary>
    internal static void DestroyStringConstIterator(std.jo* self)
    {
      Module1.DestroyIteratorBase((std._Iterator_base12*)self);
    }

    /// <summary>
    /// Stateless wide allocator copy: the target address is returned.
    /// </summary>
    internal static std.em* CopyWideAllocator(std.em* self, std.em* _Al)
    {
      std.em* result = self;
      return result;
    }

    /// <summary>
    /// Overlap-tolerant byte move that returns the destination.
    /// </summary>
    internal static sbyte* MoveChars(sbyte* _First1, sbyte* _First2, ulong _Count)
    {
      Module1.memmove(_First1, _First2, _Count);
      sbyte* result = _First1;
      return result;
    }

    /// <summary>
    /// Assignment through bad on the iterator's base view, returning self for chaining.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal static std.jn* AssignStringConstIterator(std.jn* self, std.jn* other)
    {
      Module1.bad((std.jo*)self, (std.jo*)other);
      return self;
    }

    /// <summary>
    /// Assignment through bab, returning self.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal static std.jl* AssignStringIterator(std.jl* self, std.jl* other)
    {
      Module1.bab((std.jm*)self, (std.jm*)other);
      return self;
    }

    /// <summary>
    /// Returns the pointer to the smaller signed value; on a tie the left pointer wins.
    /// </summary>
    internal static long* MinOfLong(
      long* _Left,
      long* _Right)
    {
      long* result = (*_Right >= *_Left) ? _Left : _Right;
      return result;
    }

    /// <summary>
    /// bav unregisters the iterator from its container.
    /// </summary>
    internal static unsafe void DestroyIteratorBase(
      std._Iterator_base12* self)
    {
      Module1.bav(self);
    }

    /// <summary>
    /// memset takes an int but writes only its low byte, so _Ch = -1 fills every byte with 0xFF.
    /// </summary>
    internal static unsafe sbyte* FillChars(sbyte* _First, ulong _Count, sbyte _Ch)
    {
      sbyte* result = (sbyte*)Module1.memset(_First, _Ch, _Count);
      return result;
    }

    /// <summary>
    /// Stateless wide allocator: construction only returns the address.
    /// </summary>
    internal static std.em* ConstructWideAllocator(std.em* self)
    {
      return self;
    }

    /// <summary>
    /// The empty allocator needs no setup; bbo initialises the wide string value at the same
    /// address.
    /// </summary>
    internal static std.eg* ConstructWidePair(std.eg* self, std._Zero_then_variadic_args_t tag)
    {
      Module1.ConstructWideAllocator((std.em*)self);
      Module1.bbo((std.ej*)self);
      return self;
    }

    /// <summary>
    /// Caps the wide-char count at long.MaxValue, half of ulong's range, because each char needs 2
    /// bytes.
    /// </summary>
    internal static ulong WideAllocatorMaxSize(std.em* allocator)
    {
      ulong result = long.MaxValue;
      return result;
    }

    /// <summary>
    /// The wide allocator sits at offset zero of the pair, so a cast reaches it.
    /// </summary>
    internal static std.em* WidePairAllocator(std.eg* self)
    {
      std.em* result = (std.em*)self;
      return result;
    }

    /// <summary>
    /// Allocator of a wide string, reached through its allocator-and-value pair.
    /// </summary>
    internal static std.em* WideStringAllocator(std.eb* self)
    {
      std.em* result = Module1.WidePairAllocator((std.eg*)self);
      return result;
    }

    /// <summary>
    /// Two bytes per char. Counts above 9223372036854775807 call atc before the doubling could
    /// overflow; for example, 10 chars give 20 bytes.
    /// </summary>
    internal static ulong WideAllocationSize(ulong _Count)
    {
      if (_Count > 9223372036854775807UL)
      {
        Module1.atc();
      }
      ulong result = _Count * 2UL;
      return result;
    }

    /// <summary>
    /// Requests the doubled byte size through Allocate, so a count of 0 gives null.
    /// </summary>
    internal static char* AllocateWideChars(std.em* self, ulong _Count)
    {
      char* result = (char*)Module1.Allocate(Module1.WideAllocationSize(_Count));
      return result;
    }

    internal static char* AllocateWideCharsAt(std.em* _Al, ulong* _Count)
    {
      char* result = Module1.AllocateWideChars(_Al, *_Count);
      return result;
    }

    /// <summary>
    /// Adds room for the terminator while allocating, then restores the caller's count: capacity 7
    /// requests 8 chars (16 bytes) and leaves 7 stored. DeallocateWideChars adds the same one back.
    /// </summary>
    internal static char* AllocateWideCharsForCapacity(std.em* _Al, ulong* _Capacity)
    {
      *(long*)_Capacity = *(long*)_Capacity + 1L;
      char* allocated = Module1.AllocateWideCharsAt(_Al, _Capacity);
      *(long*)_Capacity = *(long*)_Capacity - 1L;
      char* result = allocated;
      return result;
    }

    internal static char** ForwardWideCharPtr(char** _Arg)
    {
      char** result = _Arg;
      return result;
    }

    /// <summary>
    /// Copies the 8-byte wide-char pointer from _Arg into the slot _Obj.
    /// </summary>
    internal static void ConstructWideCharPtr(char** _Obj, char** _Arg)
    {
      *(long*)Module1.@new(8UL, Module1.ForwardWideCharPtrSlot(_Obj)) = *(long*)Module1.ForwardWideCharPtr(_Arg);
    }

    internal static std.em* ForwardWideAllocator(std.em* _Arg)
    {
      std.em* result = _Arg;
      return result;
    }

    /// <summary>
    /// The allocator argument only passes through the forward call, since allocators hold no data;
    /// bbo then initialises the string value.
    /// </summary>
    internal static std.eg* ConstructWidePairWithAllocator(
      std.eg* self,
      std._One_then_variadic_args_t tag,
      std.em* _Val1)
    {
      Module1.ForwardWideAllocator(_Val1);
      Module1.bbo((std.ej*)self);
      return self;
    }

    internal static std.em* ForwardWideAllocatorArg(std.em* _Arg)
    {
      std.em* result = _Arg;
      return result;
    }

    internal static std.ej* ForwardWideStringValue(std.ej* _Val)
    {
      std.ej* result = _Val;
      return result;
    }

    /// <summary>
    /// Wide strings start with their container base, so a cast passes them to SwapProxies.
    /// </summary>
    internal static void SwapWideStringProxies(std.eb* self, std.eb* _Right)
    {
      Module1.SwapProxies((std._Container_base12*)self, (std._Container_base12*)_Right);
    }

    internal static char** ForwardWideCharPtrSlot(char** _Val)
    {
      char** result = _Val;
      return result;
    }

    internal static char** ForwardWideCharPtrArg(char** _Arg)
    {
      char** result = _Arg;
      return result;
    }

    /// <summary>
    /// Copies the 8-byte pointer value into the slot through placement new.
    /// </summary>
    internal static void ConstructWideCharPtrFromArg(char** _Obj, char** _Arg)
    {
      *(long*)Module1.@new(8UL, Module1.ForwardWideCharPtrSlot(_Obj)) = *(long*)Module1.ForwardWideCharPtrArg(_Arg);
    }

    /// <summary>
    /// The wide string value needs no teardown of its own here.
    /// </summary>
    internal static void DestroyWideStringValue(std.ej* self)
    {
    }

    /// <summary>
    /// _Count is in chars, so memcpy copies _Count × 2 bytes; the ranges must not overlap.
    /// </summary>
    internal static char* CopyWideChars(
      char* _First1,
      char* _First2,
      ulong _Count)
    {
      Module1.memcpy(_First1, _First2, _Count * 2UL);
      char* result = _First1;
      return result;
    }

    internal static char* UnfancyWideChars(char* _Ptr)
    {
      char* result = _Ptr;
      return result;
    }

    /// <summary>
    /// bca supplies the wide character buffer.
    /// </summary>
    internal static char* WideStringData(std.eb* self)
    {
      char* result = Module1.bca((std.ej*)self);
      return result;
    }

    /// <summary>
    /// Left empty: the buffer needs no setup until a wide string value is written into it.
    /// </summary>
    internal static void ConstructWideStringBuffer(std.ej._Bxty* self)
    {
    }

    /// <summary>
    /// bcd tears down the wide string value; the allocator needs nothing.
    /// </summary>
    internal static void DestroyWidePair(std.eg* self)
    {
      Module1.bcd((std.ej*)self);
    }

    /// <summary>
    /// Frees _Capacity + 1 chars to match the allocation that reserved the terminator.
    /// </summary>
    internal static void DeallocateWideChars(
      std.em* _Al,
      char* _Old_ptr,
      ulong _Capacity)
    {
      Module1.bcg(_Al, _Old_ptr, _Capacity + 1UL);
    }

    internal static void DestroyWideCharPtr(char** _Obj)
    {
    }

    /// <summary>
    /// Raw pointer slots need no destruction.
    /// </summary>
    internal static void DestroyWideStringBuffer(std.ej._Bxty* self)
    {
      Module1.DestroyWideCharPtr((char**)self);
    }

    /// <summary>
    /// Copies one 16-bit char.
    /// </summary>
    internal static void AssignWideChar(char* _Left, char* _Right)
    {
      *_Left = *_Right;
    }

    /// <summary>
    /// Rebinding the wide allocator to the proxy type only returns the same address.
    /// </summary>
    internal static std.cn* RebindProxyAllocatorFromWide(std.cn* self, std.em* allocator)
    {
      return self;
    }

    internal static std.em* WidePairAllocatorMutable(std.eg* self)
    {
      std.em* result = (std.em*)self;
      return result;
    }

    /// <summary>
    /// Writable view of the wide string's allocator, by the same offset-zero cast.
    /// </summary>
    internal static std.em* WideStringAllocatorMutable(std.eb* self)
    {
      std.em* result = Module1.WidePairAllocatorMutable((std.eg*)self);
      return result;
    }

    /// <summary>
    /// Shared decoder used by both native callbacks: null gives null, otherwise the bytes before
    /// the first zero are read as UTF-8.
    /// </summary>
    internal static string Utf8ToString(sbyte* pTxt)
    {
      string result = (pTxt != null) ? new string(pTxt, 0, (int)Module1.strlen(pTxt), System.Text.Encoding.UTF8) : null;
      return result;
    }

    /// <summary>
    /// The count is in 16-bit chars and doubled to bytes, so 5 chars copy 10 bytes; the ranges must
    /// not overlap.
    /// </summary>
    internal static char* wmemcpy(char* _S1, char* _S2, ulong _N)
    {
      char* result = (char*)Module1.memcpy(_S1, _S2, _N * 2UL);
      return result;
    }

    /// <summary>
    /// Placement form for another tag type; it returns _Where and allocates nothing.
    /// </summary>
    internal static void* @new(ulong size, void* _Where, ag.__clr_placement_new_t tag)
    {
      void* result = _Where;
      return result;
    }

    internal static std.cq* ForwardCharAllocatorArg(std.cq* _Arg)
    {
      std.cq* result = _Arg;
      return result;
    }

    /// <summary>
    /// As with the wide version, the allocator argument is forwarded only for form; att then
    /// initialises the string value.
    /// </summary>
    internal static std.cr* ConstructCharPairWithAllocator(std.cr* self, std._One_then_variadic_args_t tag, std.cq* _Val1)
    {
      Module1.ForwardCharAllocatorArg(_Val1);
      Module1.att((std.dd*)self);
      return self;
    }

    /// <summary>
    /// Field-clearing dispose for a coordinate-system wrapper: the field is nulled first, then
    /// Dispose runs.
    /// </summary>
    internal static void DisposeAndClear(ref SharpProj.Proj.CoordinateSystem what)
    {
      if (what != null)
      {
        SharpProj.Proj.CoordinateSystem toDispose = what;
        what = null;
        if (toDispose != null)
        {
          ((System.IDisposable)toDispose).Dispose();
        }
      }
    }

    /// <summary>
    /// Field-clearing dispose for a geodetic CRS wrapper.
    /// </summary>
    internal static void DisposeAndClear(ref SharpProj.Proj.GeodeticCRS what)
    {
      if (what != null)
      {
        SharpProj.Proj.GeodeticCRS toDispose = what;
        what = null;
        if (toDispose != null)
        {
          ((System.IDisposable)toDispose).Dispose();
        }
      }
    }

    /// <summary>
    /// Field-clearing dispose for a datum wrapper.
    /// </summary>
    internal static void DisposeAndClear(ref SharpProj.Proj.Datum what)
    {
      if (what != null)
      {
        SharpProj.Proj.Datum toDispose = what;
        what = null;
        if (toDispose != null)
        {
          ((System.IDisposable)toDispose).Dispose();
        }
      }
    }

    /// <summary>
    /// Field-clearing dispose for a prime-meridian wrapper.
    /// </summary>
    internal static void DisposeAndClear(ref SharpProj.Proj.PrimeMeridian what)
    {
      if (what != null)
      {
        SharpProj.Proj.PrimeMeridian toDispose = what;
        what = null;
        if (toDispose != null)
        {
          ((System.IDisposable)toDispose).Dispose();
        }
      }
    }

    /// <summary>
    /// Field-clearing dispose for a coordinate transform.
    /// </summary>
    internal static void DisposeAndClear(ref SharpProj.CoordinateTransform what)
    {
      if (what != null)
      {
        SharpProj.CoordinateTransform toDispose = what;
        what = null;
        if (toDispose != null)
        {
          ((System.IDisposable)toDispose).Dispose();
        }
      }
    }

    /// <summary>
    /// General IDisposable version: the cast in the typed overloads is not needed here.
    /// </summary>
    internal static void DisposeAndClear(ref System.IDisposable what)
    {
      if (what != null)
      {
        System.IDisposable toDispose = what;
        what = null;
        if (toDispose != null)
        {
          toDispose.Dispose();
        }
      }
    }

    /// <summary>
    /// A null pointer gives null; a zero first byte gives String.Empty.
    /// </summary>
    internal static string Utf8ToString18(sbyte* pTxt)
    {
      string result = (pTxt != null) ? new string(pTxt, 0, (int)Module1.strlen(pTxt), System.Text.Encoding.UTF8) : null;
      return result;
    }

    /// <summary>
    /// Decodes up to the first zero byte as UTF-8 into a new managed string.
    /// </summary>
    internal static string Utf8ToString19(sbyte* pTxt)
    {
      string result = (pTxt != null) ? new string(pTxt, 0, (int)Module1.strlen(pTxt), System.Text.Encoding.UTF8) : null;
      return result;
    }

    /// <summary>
    /// Takes the byte count from the caller instead of strlen, so zero bytes inside the range are
    /// decoded too; a null pointer still gives null. len must not exceed the readable bytes.
    /// </summary>
    internal static string Utf8ToStringWithLength(sbyte* pTxt, int len)
    {
      string result = (pTxt != null) ? new string(pTxt, 0, len, System.Text.Encoding.UTF8) : null;
      return result;
    }

    /// <summary>
    /// Length is found by strlen, so the input must be zero-terminated.
    /// </summary>
    internal static string Utf8ToString20(sbyte* pTxt)
    {
      string result = (pTxt != null) ? new string(pTxt, 0, (int)Module1.strlen(pTxt), System.Text.Encoding.UTF8) : null;
      return result;
    }

    /// <summary>
    /// Invalid sequences come back as replacement characters.
    /// </summary>
    internal static string Utf8ToString21(sbyte* pTxt)
    {
      string result = (pTxt != null) ? new string(pTxt, 0, (int)Module1.strlen(pTxt), System.Text.Encoding.UTF8) : null;
      return result;
    }

    /// <summary>
    /// The result is a copy; the native text may be released afterwards.
    /// </summary>
    internal static string Utf8ToString22(sbyte* pTxt)
    {
      string result = (pTxt != null) ? new string(pTxt, 0, (int)Module1.strlen(pTxt), System.Text.Encoding.UTF8) : null;
      return result;
    }

    /// <summary>
    /// Always throws, keeping both the first failure and the one raised while cleaning up after it.
    /// </summary>
    internal static void ThrowNestedModuleLoadException(System.Exception innerException, System.Exception nestedException)
    {
      throw new b.ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
    }

    /// <summary>
    /// Always throws a load exception carrying only the message.
    /// </summary>
    internal static void ThrowModuleLoadException(string errorMessage)
    {
      throw new b.ModuleLoadException(errorMessage);
    }

    /// <summary>
    /// Always throws, keeping the original failure as the inner exception.
    /// </summary>
    internal static void ThrowModuleLoadException(string errorMessage, System.Exception innerException)
    {
      throw new b.ModuleLoadException(errorMessage, innerException);
    }

    /// <summary>
    /// DomainUnload is registered through this so it runs when the module is uninitialized.
    /// </summary>
    internal static void RegisterUninitializeHandler(System.EventHandler handler)
    {
      b.ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
    }

    /// <summary>
    /// Reports false while the recorded reason is 0 or 1 and true for any other value, so managed
    /// work is avoided during those two phases.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool __scrt_is_safe_for_managed_code()
    {
      bool result;
      uint reason = Module1.__scrt_native_dllmain_reason;
      switch (reason)
      {
        case 0U:
        case 1U:
          result = false;
          return result;
      }
      result = true;
      return result;
    }

    /// <summary>
    /// Always returns 0. The GC.KeepAlive call on a boxed int only keeps the method from being
    /// reduced to an empty body.
    /// </summary>
    [System.Security.SecuritySafeCritical]
    internal static unsafe int KeepAliveCallback(void* cookie)
    {
      int maxValue = int.MaxValue;
      GC.KeepAlive(maxValue);
      int result = 0;
      return result;
    }

    /// <summary>
    /// Returns true when bdj() holds and aof is false, or when bdk() holds, aol is false and the
    /// native startup state is still uninitialized. For example, with bdj() true and aof false the
    /// answer is true no matter what the second condition says.
    /// </summary>
    [System.Security.SecuritySafeCritical]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool ShouldInitialize()
    {
      bool result;
      if ((!Module1.bdj() || Module1.aof)
        && (!Module1.bdk() || Module1.aol || Module1.__scrt_current_native_startup_state != __scrt_native_startup_state.uninitialized))
      {
        result = false;
      }
      else
      {
        result = true;
      }
      return result;
    }

    /// <summary>
    /// Exposes aod as a bool.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool GetDomainFlag()
    {
      bool result = Module1.aod;
      return result;
    }

    /// <summary>
    /// Lets a later initialization pass start over; DomainUnload does nothing while this is 0.
    /// </summary>
    internal static void ResetModuleInitialized()
    {
      Module1.moduleInitialized = 0;
    }

    /// <summary>
    /// Re-arms the one-time unload guard used by DomainUnload.
    /// </summary>
    internal static void ResetModuleUninitialized()
    {
      Module1.moduleUninitialized = 0;
    }

    internal static void ResetIsDefaultDomain()
    {
      Module1.isDefaultDomain = false;
    }

    internal static void ResetPerProcessProgress()
    {
      Module1.perProcessProgress = b.Progress.NotStarted;
    }

    internal static void ResetVtablesProgress()
    {
      Module1.vtablesProgress = b.Progress.NotStarted;
    }

    internal static void ResetPerAppDomainProgress()
    {
      Module1.perAppDomainProgress = b.Progress.NotStarted;
    }

    internal static void ResetNativeProgress()
    {
      Module1.nativeProgress = b.Progress.NotStarted;
    }

    /// <summary>
    /// Records the default-domain failure message before bdn runs, so an exception from bdn is
    /// reported with this text.
    /// </summary>
    [System.Security.SecuritySafeCritical]
    internal static unsafe void InitializeDefaultDomain(b.LanguageSupport* self)
    {
      Module1.SetRootString((fi*)self, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
      Module1.bdn();
    }

    /// <summary>
    /// Records the registration failure message, then registers DomainUnload to run when the module
    /// is unloaded.
    /// </summary>
    [System.Security.SecurityCritical]
    [System.Diagnostics.DebuggerStepThrough]
    internal static unsafe void InitializeUninitializer(b.LanguageSupport* self)
    {
      Module1.SetRootString((fi*)self, "The C++ module failed to load during registration for the unload events.\n");
      System.EventHandler eventHandler = new System.EventHandler(Module1.DomainUnload);
      Module1.RegisterUninitializeHandler(eventHandler);
    }

    /// <summary>
    /// Per-domain teardown through _app_exit_callback; DomainUnload and Cleanup call it after
    /// decrementing the domain count.
    /// </summary>
    [System.Security.SecurityCritical]
    internal static void UninitializeAppDomain()
    {
      Module1._app_exit_callback();
    }

    /// <summary>
    /// Default-domain teardown. In debug builds it asserts that it runs in the default domain. It
    /// runs _exit_callback and clears aof. Only when aoi is set does it also run _cexit, reset the
    /// native startup state to uninitialized and clear aoi. aol is cleared last, and the result is
    /// always 0.
    /// </summary>
    [System.Security.SecurityCritical]
    internal static unsafe int UninitializeDefaultDomain(void* cookie)
    {
      bool isDefault = System.AppDomain.CurrentDomain.IsDefaultAppDomain();
      string message = "This function must be called in the default domain";
      System.Diagnostics.Debug.Assert(isDefault, message);
      Module1._exit_callback();
      Module1.aof = false;
      if (Module1.aoi)
      {
        Module1._cexit();
        Module1.__scrt_current_native_startup_state = __scrt_native_startup_state.uninitialized;
        Module1.aoi = false;
      }
      Module1.aol = false;
      int result = 0;
      return result;
    }

    /// <summary>
    /// Unload handler. It does nothing before initialization. The Interlocked.Exchange makes only
    /// the first call proceed. The domain count aog is decremented before per-domain teardown, and
    /// bee runs only in the call that brings it to zero: with two domains loaded, the first unload
    /// drops aog to 1 and skips bee, the second drops it to 0 and runs it.
    /// </summary>
    [System.Runtime.ConstrainedExecution.PrePrepareMethod]
    [System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
    [System.Security.SecurityCritical]
    internal static void DomainUnload(object sender, System.EventArgs e)
    {
      if (Module1.moduleInitialized != 0)
      {
        if (Interlocked.Exchange(ref Module1.moduleUninitialized, 1) == 0)
        {
          bool lastDomain = Interlocked.Decrement(ref Module1.aog) == 0;
          Module1.UninitializeAppDomain();
          if (lastDomain)
          {
            Module1.bee();
          }
        }
      }
    }

    /// <summary>
    /// Undo path for a failed load after the domain was counted. It decrements aog, tears down the
    /// domain and runs bee when the count reaches zero. Any exception raised here is rethrown as a
    /// nested load exception that keeps innerException. The untyped catch also covers thrown
    /// objects that are not System.Exception.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
    [System.Security.SecurityCritical]
    internal static unsafe void Cleanup(b.LanguageSupport* self, System.Exception innerException)
    {
      try
      {
        bool lastDomain = Interlocked.Decrement(ref Module1.aog) == 0;
        Module1.UninitializeAppDomain();
        if (lastDomain)
        {
          Module1.bee();
        }
      }
      catch (System.Exception nestedException)
      {
        Module1.ThrowNestedModuleLoadException(innerException, nestedException);
      }
      catch
      {
        Module1.ThrowNestedModuleLoadException(innerException, null);
      }
    }

    /// <summary>
    /// Gives the support object its message handle; it must run before InitializeLanguageSupport
    /// uses the root string.
    /// </summary>
    [System.Security.SecurityCritical]
    internal static unsafe b.LanguageSupport* ConstructLanguageSupport(b.LanguageSupport* self)
    {
      Module1.AllocateRootString((fi*)self);
      return self;
    }

    /// <summary>
    /// Frees the message handle created by ConstructLanguageSupport.
    /// </summary>
    [System.Security.SecurityCritical]
    internal static unsafe void DestroyLanguageSupport(b.LanguageSupport* self)
    {
      Module1.FreeRootString((fi*)self);
    }

    /// <summary>
    /// Module load sequence. A generic failure message is stored first. The domain count is
    /// incremented inside a finally of an empty try, in a constrained region, so the increment and
    /// domainCounted = true are not separated by an asynchronous interruption. Then beb does the
    /// remaining setup. On failure, Cleanup runs only if the count was taken, and the last stored
    /// message becomes the ModuleLoadException text.
    /// </summary>
    [System.Security.SecurityCritical]
    [System.Diagnostics.DebuggerStepThrough]
    [System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
    internal static unsafe void InitializeLanguageSupport(b.LanguageSupport* self)
    {
      bool domainCounted = false;
      System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
      try
      {
        Module1.SetRootString((fi*)self, "The C++ module failed to load.\n");
        System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
        }
        finally
        {
          Interlocked.Increment(ref Module1.aog);
          domainCounted = true;
        }
        Module1.beb(self);
      }
      catch (System.Exception ex)
      {
        // Skipping Cleanup when the count was never taken keeps aog from dropping below the number
        // of domains actually counted.
        if (domainCounted)
        {
          Module1.Cleanup(self, ex);
        }
        Module1.ThrowModuleLoadException(Module1.GetRootString((fi*)self), ex);
      }
      catch
      {
        if (domainCounted)
        {
          Module1.Cleanup(self, null);
        }
        Module1.ThrowModuleLoadException(Module1.GetRootString((fi*)self), null);
      }
    }

    /// <summary>
    /// Widens the int count to ulong and forwards to the ulong overload that runs the destructor on
    /// each element.
    /// </summary>
    [System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
    [System.Security.SecurityCritical]
    internal static void __ehvec_dtor(void* ptr, ulong size, int count, delegate*<void*, void> destructor)
    {
      Module1.__ehvec_dtor(ptr, size, (ulong)count, destructor);
    }

    /// <summary>
    /// Returns the lock handle boxed as a GCHandle, or null while none is recorded.
    /// </summary>
    [System.Security.SecurityCritical]
    [System.Diagnostics.DebuggerStepThrough]
    internal static System.ValueType GetLockHandle()
    {
      System.ValueType result;
      if (Module1.lockHandle != null)
      {
        IntPtr handlePtr = new IntPtr(Module1.lockHandle);
        result = (System.ValueType)GCHandle.FromIntPtr(handlePtr);
      }
      else
      {
        result = null;
      }
      return result;
    }

    /// <summary>
    /// Clears the stored handle, then ben records the new lock object.
    /// </summary>
    [System.Security.SecurityCritical]
    [System.Diagnostics.DebuggerStepThrough]
    internal static void SetLockObject(object value)
    {
      Module1.lockHandle = null;
      Module1.ben(value);
    }

    /// <summary>
    /// The lock counts as ready when beo() returns a non-null object.
    /// </summary>
    [System.Security.SecurityCritical]
    [System.Diagnostics.DebuggerStepThrough]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool IsLockInitialized()
    {
      int initialized = (Module1.beo() != null) ? 1 : 0;
      bool result = initialized != 0;
      return result;
    }

    /// <summary>
    /// Creates the lock object on first use and restarts the count from 0 at creation, so the count
    /// covers only the current object. Each call then adds one reference.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static void AddLockReference()
    {
      if (!Module1.IsLockInitialized())
      {
        Module1.SetLockObject(new object());
        Module1.lockRefCount = 0;
      }
      Module1.lockRefCount++;
    }

    /// <summary>
    /// Asserts in debug builds that a reference exists, then releases one. When the count reaches
    /// 0, bep runs. Two AddLockReference calls followed by two removes trigger bep on the second
    /// remove.
    /// </summary>
    [System.Security.SecurityCritical]
    [System.Diagnostics.DebuggerStepThrough]
    internal static void RemoveLockReference()
    {
      string message = "Reference count must be greater than zero";
      System.Diagnostics.Debug.Assert(Module1.lockRefCount > 0, message);
      Module1.lockRefCount--;
      if (Module1.lockRefCount == 0)
      {
        string message2 = "Lock must be initialized";
        System.Diagnostics.Debug.Assert(Module1.IsLockInitialized(), message2);
        Module1.bep();
      }
    }

    /// <summary>
    /// Monitor.Enter on beo(); the lock must already exist, since Monitor.Enter throws on a null
    /// object. TryEnterLock checks this first.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static void EnterLock()
    {
      Monitor.Enter(Module1.beo());
    }

    /// <summary>
    /// Must be called by the thread that entered, with the same object from beo().
    /// </summary>
    [System.Security.SecurityCritical]
    [System.Diagnostics.DebuggerStepThrough]
    internal static void ExitLock()
    {
      Monitor.Exit(Module1.beo());
    }

    /// <summary>
    /// Enters only when the lock exists and reports whether it did, so the caller knows whether
    /// ExitLock is owed.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool TryEnterLock()
    {
      bool result = false;
      if (Module1.IsLockInitialized())
      {
        Module1.EnterLock();
        result = true;
      }
      return result;
    }

    /// <summary>
    /// Exits only when the lock exists and reports whether it did.
    /// </summary>
    [System.Security.SecurityCritical]
    [System.Diagnostics.DebuggerStepThrough]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool TryExitLock()
    {
      bool result = false;
      if (Module1.IsLockInitialized())
      {
        Module1.ExitLock();
        result = true;
      }
      return result;
    }

    /// <summary>
    /// Adds a reference, creating the lock if needed, and confirms the lock object now exists.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool AddLockReferenceAndCheck()
    {
      Module1.AddLockReference();
      bool result = Module1.IsLockInitialized();
      return result;
    }

    [System.Security.SecurityCritical]
    [System.Diagnostics.DebuggerStepThrough]
    internal static void ReleaseLockReference()
    {
      Module1.RemoveLockReference();
    }

    /// <summary>
    /// Sets up the process-level exit list in the default domain. A 256-byte block gives 32 slots
    /// of 8 bytes. The encoded start pointer goes into both aqi and aqm, since equal start and end
    /// mean empty, and 32 into aqj. Returns 1 on success and 0 when no lock is available.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static unsafe int _initatexit_m()
    {
      bool isDefault = System.AppDomain.CurrentDomain.IsDefaultAppDomain();
      string message = "This function must be called in the default domain";
      System.Diagnostics.Debug.Assert(isDefault, message);
      int result = 0;
      if (Module1.AddLockReferenceAndCheck())
      {
        IntPtr block = Marshal.AllocHGlobal(256);
        Module1.aqi = (delegate*<void>*)Module1.EncodePointer(block.ToPointer());
        Module1.aqm = Module1.aqi;
        Module1.aqj = 32UL;
        result = 1;
      }
      return result;
    }

    /// <summary>
    /// Per-domain counterpart of _initatexit_m. It fills the three __…_app_domain fields in the
    /// same way, but returns 1 even when the lock check fails and the list is left unset.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static unsafe int _initatexit_app_domain()
    {
      if (Module1.AddLockReferenceAndCheck())
      {
        IntPtr block = Marshal.AllocHGlobal(256);
        Module1.__onexitbegin_app_domain = (delegate*<void>*)Module1.EncodePointer(block.ToPointer());
        Module1.__onexitend_app_domain = Module1.__onexitbegin_app_domain;
        Module1.__exit_list_size_app_domain = 32UL;
      }
      int result = 1;
      return result;
    }

    /// <summary>
    /// Module handle of the assembly containing ThisModule, used to resolve metadata tokens.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    internal static System.ModuleHandle GetThisModuleHandle()
    {
      System.ModuleHandle moduleHandle = typeof(b.ThisModule).Module.ModuleHandle;
      return moduleHandle;
    }

    /// <summary>
    /// Treats the pointer value as a metadata method token, resolves it in this module and returns
    /// the method's native entry address. The token must belong to this module, or
    /// ResolveMethodHandle throws.
    /// </summary>
    [System.Security.SecurityCritical]
    [System.Diagnostics.DebuggerStepThrough]
    internal static unsafe delegate*<void*> ResolveFunctionPointer(delegate*<void*> methodToken)
    {
      System.ModuleHandle moduleHandle = Module1.GetThisModuleHandle();
      RuntimeMethodHandle methodHandle = moduleHandle.ResolveMethodHandle((int)(nint)methodToken);
      IntPtr functionPointer = methodHandle.GetFunctionPointer();
      delegate*<void*> result = (delegate*<void*>)functionPointer.ToPointer();
      return result;
    }
}
