using System;
using System.Collections.Generic;
using System.Linq;

using NetCDF = NorraRia.NetCDFMapSource;

namespace SolviZa
{
	/// <summary>
	/// Represents S57 specific file info from S57 file information tags that may or may not be present in a map file.
	/// </summary>
	public partial class S57FileInformation : BaseObject
	{
		/// <summary>
		/// Get's the file name (or the "File" field) of the S57 file tag.
		/// </summary>
		/// <returns>A file name, or null if the S57 metadata record was invalid.</returns>
		public unsafe string getFileName()
		{
			NorraRia.S57FileInformation* metaData_Obj = (NorraRia.S57FileInformation*)getNativeObject();
			// A wrapper with no native record stands for an invalid S57 record; each getter
			// returns its own fallback for this.
			if(null == metaData_Obj)
				return null;

			sbyte* result = NorraRia.NativeMethods.S57FileInformation_getFile(metaData_Obj);
			// The native string is copied at once; KeepAlive then holds the wrapper until the copy
			// is done.
			string retVal = new string(result);
			GC.KeepAlive(this);
			return retVal;
		}

		/// <summary>
		/// Get's the file comment in the S57 file tag.
		/// </summary>
		/// <returns>The file comment, or null if the S57 metadata record was invalid.</returns>
		public unsafe string getComment()
		{
			NorraRia.S57FileInformation* metaData_Obj = (NorraRia.S57FileInformation*)getNativeObject();
			if(null == metaData_Obj)
				return null;

			sbyte* result = NorraRia.NativeMethods.S57FileInformation_getComment(metaData_Obj);
			string retVal = new string(result);
			GC.KeepAlive(this);
			return retVal;
		}

		/// <summary>
		/// Certain file metatags contain file comments, this field can be used to determine if the 
		/// file is using S57 style navigational purpose values and comment, or if the comment is 
		/// free form text.
		/// </summary>
		/// <returns>True if the comment in the S57 file tag is using the format
		/// of S57 Navigational Purpose Value -- S57 Navigational Purpose Comment
		/// , or false if the comment is a free form text string.</returns>
		public unsafe bool usingS57NavigationalPurpose()
		{
			NorraRia.S57FileInformation* metaData_Obj = (NorraRia.S57FileInformation*)getNativeObject();
			if(null == metaData_Obj)
				return true;

			bool retVal = NorraRia.NativeMethods.S57FileInformation_isS57FileCommentFormat(metaData_Obj);
			GC.KeepAlive(this);
			return retVal;
		}

		/// <summary>
		/// Get's the navigational purpose value in the S57 file tag. This is a value only defined for tags that 
		/// use the "S57 Navigational Purpose Value -- S57 Navigational Purpose Comment" format, otherwise
		/// the value will be an empty string.
		/// </summary>
		/// <returns>The navigational purpose category, "Overview", "General", "Coastal", "Approach", "Harbour" or "Berthing",
		/// or null if the S57 metadata record was invalid.</returns>
		public unsafe string getNavigationalPurpose()
		{
			NorraRia.S57FileInformation* metaData_Obj = (NorraRia.S57FileInformation*)getNativeObject();
			if(null == metaData_Obj)
				return null;

			sbyte* result = NorraRia.NativeMethods.S57FileInformation_getS57NavigationalPurposeValue(metaData_Obj);
			string retVal = new string(result);
			GC.KeepAlive(this);
			return retVal;
		}

		/// <summary>
		/// Get's the navigational purpose value for the file, as defined in the S57 standard.  
		/// Possible values include: 2 OVERVIEW, 3 GENERAL, 4 COASTAL, 5 APPROACH, 6 HARBOUR, 
		/// or 7 BERTHING. If the file is not using the S57 format for the file comment, then
		/// the value will be 0.
		/// 
		/// S57 Navigational Purpose Values: OVERVIEW, GENERAL, COASTAL, APPROACH, HARBOUR, or BERTHING.
		/// Note2 that there is no 1 value for an official navigational purpose.
		/// </summary>
		/// <returns>The current navigational purpose of the file, or 0 if S57 metadata record 
		/// was invalid or not using S57 tag comment format.</returns>
		public unsafe uint getNavigationalPurposeID()
		{
			NorraRia.S57FileInformation* metaData_Obj = (NorraRia.S57FileInformation*)getNativeObject();
			if(null == metaData_Obj)
				return 0;

			uint retVal = NorraRia.NativeMethods.S57FileInformation_getS57NavigationalPurposeId(metaData_Obj);
			GC.KeepAlive(this);
			return retVal;
		}

		/// <summary>
		/// Returns the number of meta data records, not including the file, 
		/// the product, or cell permit (distribution) record.
		/// </summary>
		/// <returns>The num of metadata records (non-specific S57 tags).</returns>
		public unsafe int getNumberOfMetaDataRecords()
		{
			NorraRia.S57FileInformation* metaData_Obj = (NorraRia.S57FileInformation*)getNativeObject();
			if(null == metaData_Obj)
				return 0;

			int retVal = NorraRia.NativeMethods.S57FileInformation_getNumberOfMetaDataRecords(metaData_Obj);
			GC.KeepAlive(this);
			return retVal;
		}

		/// <summary>
		/// Returns an S57 specific metadata record (current for the slider value) from the list of metadata 
		/// records. If a particular metadata record is not present, the corresponding
		/// entry in the list will be null.
		/// </summary>
		/// <param name="tagName">The record tag.</param>
		/// <returns>The metadata record, or null if the S57 metadata record was invalid.</returns>
		public S57MetaDataRecord getMetaDataRecord(string tagName)
		{
			// Records load only when the list is empty, so a file with no records is looked up
			// again on every call.
			if(recordList.Count == 0)
				getMetaDataRecords();

			foreach (S57MetaDataRecord record in recordList)
			{
				// Tags are matched exactly and the first match wins; if none match, null is
				// returned.
				if(record.getRecordTag() == tagName)
				{
					GC.KeepAlive(this);
					return record;
				}
			}
			return null;
		}

		internal unsafe S57FileInformation(NorraRia.S57FileInformation* source)
		{
			bool constructed = false; 
			try
			{
				// Adopts the native record as given, without copying; if the list allocation
				// fails, the base is disposed.
				setNativeObject((NorraRia.Object*)source);
				recordList = new List<S57MetaDataRecord>();
				constructed = true;
			}
			finally
			{
				if (!constructed) base.Dispose(true);
			}	
		}

		List<S57MetaDataRecord> recordList;
	}

	/// <summary>
	/// Extends the S57DataSet class with s63 specific info, including read help and certificate
	/// handling methods.
	/// 
	/// Data flow: By default data is read one file at a time, and each file is prerendered into main memory
	/// on first draw, or in the Map Info dialog. Each individual file can override this behavior, if desired,
	/// to handle reading and rendering on the fly (S57_RuntimeRender), or to 
	/// prerender into an auxillary file
	/// to conserve main memory for other usages (S57_AuxFilePrerender), or to disable prerendering entirely
	/// (S57_NoPrerenderMode).
	/// 
	/// Selecting files: By default the S63DataSet will allow 1 file to be active by default for a single draw 
	/// command (though with full res=2, a single S63 ENC file will actually be drawn twice). This behavior can be changed
	/// to allow "if in doubt...draw" multiple files containing data for the current position, up to max res (but no more
	/// than 5), this mode enables data overlap which is turned on by default.  Another file selection mode causes the
	/// S63DataSet class to pick files based on current bounding box.  That mode, now default, can be enhanced via the
	/// setAreaOfInterest feature for individual file selection, combined with slider setting -- which previously was
	/// the sole method of selecting files.
	/// 
	/// There is a new class, S63DataSetStatistics, that provides many of the file statistics that the Aux Stage provides.
	/// The new class, while more expensive to call, exposes/unpacks more of the useful metadata than mainstage IL has.
	/// </summary>
	public partial class S63DataSet : S57DataSet
	{
		/// <summary>
		/// Deprecated.  Please use an alternate version of this method to set the password.
		/// </summary>
		/// <param name="fileName">The path of the file.</param>
		/// <returns>True if the set is successful.</returns>
		public override bool setFileName(string fileName)
		{
			// The 0 means no password or permit is given, as the deprecation note says.
			return setFileName(fileName, 0);
		}

		/// <summary>
		/// Deprecated.  Please use an alternate version of this method to set the password.
		/// </summary>
		/// <param name="strFiles">The list of file paths.</param>
		/// <returns>The list of file paths, retrieved from the backend after the call.</returns>
		public new virtual List<string> setFileList(List<string> strFiles)
		{
			return setFileList(strFiles, 0);
		}

		/// <summary>
		/// Copies the actual filenames and a subset of metaInfo into this S63filemetadata.
		/// </summary>
		/// <param name="s63FileInfoList">List of S63 file info objects.</param>
		/// <param name="areaOfInterest">Area of interest query.</param> 
		/// <param name="navigationalPurposeID">S-57 navigational purpose ID, should be 
		/// uint values of 2 to 7, where OVERVIEW is 2, and BERTHING is 7, or 0
		/// if this filter is not in use.</param>
		/// <returns>The count of S63 file info objects in the s63FileInfoList, or 0 if no data was available.</returns>
		public virtual int getS63FileInformationList(List<S63FileInformation> s63FileInfoList, MapExtent areaOfInterest, int navigationalPurposeID)
		{
			// A null list gives 0 with no native query; a non-null list receives the copied
			// entries.
			if (s63FileInfoList == null) return 0;
			int count = copyS63FileInformationList(s63FileInfoList, areaOfInterest, navigationalPurposeID);

			return count;
		} // getS63FileInformationList

		/// <summary>
		/// Returns a list of the actual filenames and select metaInfo contained in the current map data set.
		/// </summary>
		/// <param name="areaOfInterest">Area of interest query.</param> 
		/// <param name="navigationalPurposeID">Official S-57 navigational purpose ID, should be 
		/// uint values of 2 to 7, where OVERVIEW is 2, and BERTHING is 7, or 0
		/// if this filter is not in use.</param>
		/// <returns>The list of S63 file info objects, or null if no data was available.</returns>
		public virtual List<S63FileInformation> getS63FileInformationList(MapExtent areaOfInterest, int navigationalPurposeID)
		{
			List<S63FileInformation> s63FileInfoList = new List<S63FileInformation>();
			// The count is dropped; an empty list, not null, is returned when nothing matches.
			copyS63FileInformationList(s63FileInfoList, areaOfInterest, navigationalPurposeID);
			return s63FileInfoList;
		} // getS63FileInformationList

		/// <summary>
		/// Returns a list of the actual filenames and a subset of metaInfo contained in the current S63 map data set.
		/// </summary>
		/// <param name="areaOfInterest">Area of interest query.</param>
		/// <returns>The list of S63 file info objects, or null if no data was available.</returns>
		public virtual List<S63FileInformation> getS63FileInformationList(MapExtent areaOfInterest)
		{
			return getS63FileInformationList(areaOfInterest, 0);
		} // getS63FileInformationList

		/// <summary>
		/// Sets the GPS time for the map, in seconds, which is used to determine when to gray out the map.
		/// </summary>
		public unsafe void setGPSTime(DateTime currTime)
		{
			NorraRia.S63DataSet* nativeObj = (NorraRia.S63DataSet*)getNativeObject();
			if (nativeObj != null)
			{
				uint offset;
				// Seconds are counted from 1970-01-01. For example, 2000-01-01 00:00 gives
				// 946684800. Dates before 1970 or past the uint range make Convert.ToUInt32 throw
				// OverflowException.
				DateTime origin = new DateTime(1970, 1, 1);
				TimeSpan diff = currTime - origin;
				offset = Convert.ToUInt32(diff.TotalSeconds);

				NorraRia.NativeMethods.S63DataSet_setGPSTime(nativeObj, offset);
			}
			GC.KeepAlive(this);
		}

		/// <summary>
		/// Attempts to add a cell permit file to help decipher the encrypted data in s-63 files.
		/// 
		/// The IL keeps a list of all certificates.  It will add this permit file to the list of cell permit/user permits
		/// that IL compares against to look for a match. If a match is found, then the IL support methods will decrypt
		/// SA keys and 13833 encrypted data, otherwise they will fail.
		/// 
		/// The file extension must be .s57 or the IL will assume it is a data file.  Note this method does not append the
		/// base cell permit data for this dataset, which is derived from setProductFilePath, so that should be set before
		/// calling this API.
		/// 
		/// Sample usages...
		///	1.	Add this s-57 cell permit file to the list of permits the IL will search for a match when decrypting SA keys. 
		/// var fileErrorList = intmap.addCellPermitFile(@"ABCDTEST_Key-Bag.S-57");
		///	2.	ALternately, you could call setUserPermit, followed by this method after setting the file paths in a nicely
		///		sequenced pattern.
		/// 
		/// </summary>
		/// <param name="filename">The full path to the .s57 cell permit file.</param>
		/// <returns>A list of integral error codes and an explanatory filename.
		/// Key = 0 if successful. Nonzero values indicate inquiry or network access still in progress, or an error
		/// occured.
		/// Value = filename the error applies to.
		/// </returns>
		public List<System.Collections.Generic.KeyValuePair<int, string>> addCellPermitFile(string filename)
		{
			// false takes the overload's default for its second argument.
			return addCellPermitFile(filename, false);
		}

		/// <summary>
		/// Indicate whether the IL should allow multiple SA keys when it encounters them.
		///
		/// If true: IL will ignore extra SA keys, using the first good key it finds.
		/// If false: IL will handle multiple SA keys as an error.
		/// </summary>
		public unsafe void setMultipleSAKeys(bool bAllowMultSAKeys)
		{
			NorraRia.S63DataSet* nativeObj = (NorraRia.S63DataSet*)getNativeObject();
			if (nativeObj != null)
			{
				NorraRia.NativeMethods.S63DataSet_setMultipleSAKeys(nativeObj, bAllowMultSAKeys);
			}
			GC.KeepAlive(this);
		} // setMultipleSAKeys

		/// <summary>
		/// Tells us how the S63 Data Stage is handling SA Keys.
		///
		/// Returns true if the IL will accept multiple SA keys, false if it considers multiple
		/// SA keys an error.
		/// </summary>
		public unsafe bool getMultipleSAKeys()
		{
			NorraRia.S63DataSet* nativeObj;
			// Reports false when there is no native object, the same as "multiple SA keys are an
			// error".
			bool bAllowsMultSAKeys = false;

			nativeObj = (NorraRia.S63DataSet*)getNativeObject();
			if (nativeObj != null)
			{
				bAllowsMultSAKeys = NorraRia.NativeMethods.S63DataSet_getMultipleSAKeys(nativeObj);
			}

			GC.KeepAlive(this);
			return bAllowsMultSAKeys;
		} // getMultipleSAKeys

		/// <summary>
		/// Retrieve the string contained in the Import Only Public Key File.
		/// </summary>
		/// <returns>
		/// The content of the text file or null if the IL does not have the file.
		/// </returns>
		public string getSAPublicKey()
		{
			return getSAPublicKey(null);
		} // getSAPublicKey

		/// <summary>
		/// Retrieve the name of the Import Only Public Key File.
		/// </summary>
		/// <returns>
		/// The name of the text file or null if the name was not set.
		/// </returns>
		public string getSAPublicKeyFile()
		{
			return getSAPublicKeyFile(null);
		} // getSAPublicKeyFile

		/// <summary>
		/// Returns a string containing the an error message based on the error code passed in.
		/// </summary>
		/// <param name="errorCode">Error code to look up.</param>
		/// <returns>String containing a message corresponding to error code, or null if no match is found.</returns>
		public static string getErrorString(int errorCode)
		{
			return getErrorString(errorCode, null);
		} // getErrorString
	}

	/// <summary>
	/// Represents S63 specific file info from S63 file information tags that may or may not be present in a map file.
	/// </summary>
	public class S63FileInformation : S57FileInformation
	{
		/// <summary>
		/// Promote from S57 FileInformation
		/// Performs any consistency checks it can on the S-63 Product Information Meta data record.
		/// </summary>
		/// <returns> 0 if there are no detected errors, or 1 if there are detected errors.</returns>
		public unsafe int validateProductRecord()
		{
			NorraRia.S63FileInformation* metaData_Obj = (NorraRia.S63FileInformation*)getNativeObject();
			// Reports 1, the error value, when there is no native record.
			if (null == metaData_Obj)
				return 1;

			int retVal = NorraRia.NativeMethods.S63FileInformation_validateProductRecord(metaData_Obj);
			GC.KeepAlive(this);
			return retVal;
		}

		/// <summary>
		/// Takes an S57 record pointer so an S57 record can be used as S63; the cast does not check
		/// its type.
		/// </summary>
		internal unsafe S63FileInformation(NorraRia.S57FileInformation* source)
		{
			bool constructed = false;
			try
			{
				setNativeObject((NorraRia.Object*)source);
				constructed = true;
			}
			finally
			{
				if (!constructed) base.Dispose(true);
			}
		}

		internal unsafe S63FileInformation(NorraRia.S63FileInformation* source)
		{
			bool constructed = false;
			try
			{
				setNativeObject((NorraRia.Object*)source);
				constructed = true;
			}
			finally
			{
				if (!constructed) base.Dispose(true);
			}
		}

		List<S57MetaDataRecord> recordList;
	}
}
