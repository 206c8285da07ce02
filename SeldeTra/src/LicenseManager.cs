/*
 * Reads and caches HASP license state for one product and vendor code, and wraps the HASP calls
 * that install, transfer or request licenses. Every public query first calls Initialize, which
 * runs only while _isInitialized is false: it logs into the HASP runtime, asks for feature
 * information as XML text, parses it line by line into availability flags, per-feature
 * descriptions and the list of key ids, then sets the flag. Setup, ReInitialize and a successful
 * install or transfer clear the flag so the next query rebuilds the cache. All state is static, so
 * every caller shares one product and vendor selection.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Aladdin.HASP;

namespace SeldeTra;

public static class LicenseManager
{
    public static string DEMOMA = "<demo-vendor-code>";

    /// <summary>
    /// Values are HASP feature ids; Initialize walks every member, so adding a member adds a
    /// feature that gets checked and cached.
    /// </summary>
    public enum Feature
    {
        CameraControl = 100,
        FlightManagement = 110,
        Review = 200,
        Process = 210
    }

    /// <summary>
    /// Values are HASP product ids, written into the product element of the scope XML.
    /// </summary>
    public enum ProductId
    {
        iXFlightPro = 21,
        iXProcess = 22
    }

    public static string DTACW = "<vendor-code>";

    /// <summary>
    /// Used by every lookup until Setup replaces them; the defaults select iXFlightPro with DTACW.
    /// </summary>
    private static string DefaultVendorCode = DTACW;
    private static int DefaultProductId = (int)ProductId.iXFlightPro;

    /// <summary>
    /// Initialize seeds one entry per Feature member, so IsFeatureAvailable's indexer finds every
    /// declared feature even when the HASP login fails.
    /// </summary>
    private static Dictionary<Feature, bool> _featureList = new Dictionary<Feature, bool>();
    /// <summary>
    /// Null until the first Initialize assigns it, which is why the getters read it with the
    /// null-conditional operator.
    /// </summary>
    private static Dictionary<int, FeatureDescription> _featuresDescriptions;
    /// <summary>
    /// Key ids taken from the hasp elements of the feature info; TransferLicense tries each of them
    /// in turn.
    /// </summary>
    private static List<string> _haspIdList = new List<string>();

    /// <summary>
    /// Gates the lazy rebuild in Initialize.
    /// </summary>
    private static bool _isInitialized = false;
    private static bool _hasLegacyLicense = false;
    private static bool _hasLegacyRieglLicense = false;

    /// <summary>
    /// Only marks the cache stale; the next query rebuilds it. For example,
    /// Setup(ProductId.iXProcess, true) sets the product id to 22 and the vendor code to DEMOMA.
    /// </summary>
    public static void Setup(ProductId productId, bool useDemoVendor = false)
    {
        DefaultProductId = (int)productId;
        if (useDemoVendor)
            DefaultVendorCode = DEMOMA;
        else
            DefaultVendorCode = DTACW;

        _isInitialized = false;
    }

    /// <summary>
    /// The default branch is reached only when DefaultProductId holds an int that matches no
    /// ProductId member; it logs a warning and returns the generic name.
    /// </summary>
    public static string GetProductName()
    {
        switch (DefaultProductId)
        {
            case (int)ProductId.iXFlightPro:
                return "iX Flight Pro";
            case (int)ProductId.iXProcess:
                return "iX Process";
            default:
                Logger.LogWarning("Unknown productID");
                return "application";
        }
    }

    public static bool IsDemoVendor()
    {
        return DefaultVendorCode == DEMOMA;
    }

    /// <summary>
    /// With forceReread the method logs in again for this one feature and overwrites only its
    /// _featureList entry; the matching description keeps its older values.
    /// </summary>
    public static bool IsFeatureAvailable(Feature featureId, bool forceReread = false)
    {
        Initialize();

        if (forceReread)
            _featureList[featureId] = CheckForFeatureLicense(DefaultProductId, DefaultVendorCode, (int)featureId);

        return _featureList[featureId];
    }

    public static bool IsLegacyLicenseAvailable()
    {
        Initialize();

        return _hasLegacyLicense;
    }

    public static bool IsLegacyLicenseWithRieglAvailable()
    {
        Initialize();

        return _hasLegacyRieglLicense;
    }

    /// <summary>
    /// Every Feature member is a key after Initialize, so the lookup succeeds; the result is null
    /// when the license XML had no license_type element that matched the pattern.
    /// </summary>
    public static string? GetFeatureType(Feature featureId)
    {
        Initialize();

        return _featuresDescriptions?[(int)featureId].type;
    }

    /// <summary>
    /// Null when neither exp_date nor time_start followed by total_time appeared for the feature.
    /// </summary>
    public static DateTime? GetFeatureExpirationDate(Feature featureId)
    {
        Initialize();

        return _featuresDescriptions?[(int)featureId].expirationDate;
    }

    /// <summary>
    /// A missing description counts as expired. The flag comes only from the expired attribute in
    /// the HASP XML and is not compared with expirationDate.
    /// </summary>
    public static bool IsFeatureExpired(Feature featureId)
    {
        Initialize();

        var featureDescription = _featuresDescriptions?[(int)featureId];
        return featureDescription == null || featureDescription.expired;
    }

    /// <summary>
    /// Builds both caches in three passes: it seeds every feature as unavailable, fills
    /// descriptions and key ids from GetFeatureList for the current product, and then refreshes
    /// each description's isAvailable with a separate login check.
    /// </summary>
    private static void Initialize()
    {
        if (_isInitialized) return;

        // Seeding every feature with false guarantees that every key exists even if GetFeatureList
        // stops early.
        _featureList.Clear();
        var tmpFeatureList = new Dictionary<int, FeatureDescription>();
        foreach (Feature featureId in Enum.GetValues(typeof(Feature)))
        {
            _featureList.Add(featureId, false);
            tmpFeatureList.Add((int)featureId,
                new FeatureDescription() { id = (int)featureId, isAvailable = false });
        }

        _haspIdList.Clear();
        // The boolean result is ignored; on failure the seeded false values remain and the key id
        // list may stay empty.
        GetFeatureList(DefaultProductId, DefaultVendorCode, ref tmpFeatureList, ref _haspIdList);
        // Copies the availability computed for DefaultProductId into the cache that
        // IsFeatureAvailable reads.
        foreach (Feature featureId in Enum.GetValues(typeof(Feature)))
        {
            _featureList[featureId] = tmpFeatureList[(int)featureId].isAvailable;
        }

        // This check is always scoped to the iXProcess product whatever DefaultProductId is, and
        // writes only the descriptions' isAvailable, so it can differ from _featureList.
        foreach (Feature featureId in Enum.GetValues(typeof(Feature)))
        {
            bool available = CheckForFeatureLicense((int)ProductId.iXProcess, DefaultVendorCode, (int)featureId);
            tmpFeatureList[(int)featureId].isAvailable = available;
        }

        // Assigned only after the dictionary is fully built, so readers never see a half-filled
        // set of descriptions.
        _featuresDescriptions = tmpFeatureList;

        // Set last, so the flag turns true only after every step above has run.
        _isInitialized = true;
    }

    public static void ReInitialize()
    {
        _isInitialized = false;
        Initialize();
    }

    /// <summary>
    /// Tries the product update info (c2v) first and falls back to the host fingerprint when that
    /// is null or empty. Returns null, after logging an error, only when both lookups give null.
    /// </summary>
    public static string GetLicenseRequest()
    {
        Initialize();

        string? result = null;
        result = GetLicenseRequestInfo(DefaultProductId, DefaultVendorCode);
        if (string.IsNullOrEmpty(result))
            result = GetFingerPrint(DefaultVendorCode);

        if (result == null)
        {
            Logger.LogError("Unable to retrieve fingerprint data");
        }

        return result;
    }

    /// <summary>
    /// Hasp.Update receives the license text and fills result through ref; on a non-OK status
    /// result is replaced by the status name. A successful install rebuilds the cache so new
    /// features become visible right away.
    /// </summary>
    public static bool InstallLicense(string license, ref string result)
    {
        try
        {
            Logger.LogInformation("InstallLicense (v2c file)");
            var status = Hasp.Update(license, ref result);

            if (status != HaspStatus.StatusOk)
            {
                Logger.LogError("Error installing license");
                result = status.ToString();
                return false;
            }

            ReInitialize();
            return true;
        }
        catch (Exception e)
        {
            Logger.LogError(e, "Error installing license");
            return false;
        }
    }

    /// <summary>
    /// Reads the cached _haspIdList without calling Initialize, so it returns false with result
    /// unchanged unless an earlier query has filled the list. For each key it builds a rehost
    /// source scope and a target scope for the current product, and the first OK status wins.
    /// </summary>
    public static bool TransferLicense(string requestInfo, ref string result)
    {
        try
        {
            Logger.LogInformation("TransferLicense (h2h file)");

            // assume there might be multiple haspIDs in the array and get all of them
            var candidates = _haspIdList;
            if (candidates.Count == 0)
                return false;

            // ReInitialize clears and refills the same list that candidates refers to; the
            // immediate return after it means the loop never enumerates the changed list.
            foreach (var haspKeyId in candidates)
            {
                var fromInfo = $"<rehost>   <hasp id=\"{haspKeyId}\"/></rehost>";
                var toInfo = $"<haspscope>   <product id=\"{DefaultProductId}\"/></haspscope>";
                
                var status = Hasp.Transfer(fromInfo, toInfo, DefaultVendorCode, requestInfo, ref result);

                // A key without rehost rights is not final: the loop moves on to the next key. For
                // example, with ids 123 and 456, a not-allowed status on 123 followed by OK on 456
                // returns true.
                if (HaspStatus.LMT_CMD_NOT_ALLOWED == status)
                {
                    Logger.LogError("Error transferring license - not rehostable");
                    result = "License does not have rehost enabled";
                }
                else if (status != HaspStatus.StatusOk)
                {
                    Logger.LogError("Error transferring license");
                    result = status.ToString();
                }
                else
                {
                    ReInitialize();
                    return true;
                }
            }

            Logger.LogError("Error transferring license");
            // Wraps the message left by the last key tried.
            result = $"Error transferring license ({result})";
            return false;
        }
        catch (Exception e)
        {
            Logger.LogError(e, "Error transferring license");
            return false;
        }
    }

    /// <summary>
    /// A feature counts as licensed when a login scoped to the product succeeds and the logout that
    /// follows also returns OK. A failed logout or any exception makes the result false.
    /// </summary>
    private static bool CheckForFeatureLicense(int productId, string vendorCode, int featureId)
    {
        try
        {
            string scope = "<haspscope>   <product id=\"" + productId + "\"/></haspscope>";
            Hasp hasp = new Hasp(new HaspFeature(featureId));
            var status = hasp.Login(vendorCode, scope);
            if (status != HaspStatus.StatusOk)
            {
                Logger.LogInformation("Failed to login into the feature {0}", featureId);
                return false;
            }

            status = hasp.Logout();
            if (status != HaspStatus.StatusOk)
            {
                Logger.LogError("Logout failed with error status : {0}", status);
                return false;
            }
            return true;
        }
        catch (Exception e)
        {
            Logger.LogError(e, "Error during check for license for feature {0}", featureId);
            return false;
        }
    }

    /// <summary>
    /// Asks the local license manager for the id and name of every product, then searches the raw
    /// text for the exact id element; for product 21 it looks for "&lt;id&gt;21&lt;/id&gt;".
    /// </summary>
    private static bool CheckProduct(int productId, string vendorCode)
    {
        string scope = "<haspscope>" +
                       "    <license_manager hostname=\"localhost\" /></haspscope>";
        string format = "<haspformat>" +
                        "<product>" +
                        "    <element name=\"id\"/>" +
                        "    <element name=\"name\"/></product></haspformat>";
        try
        {
            HaspStatus hs;
            string info = null;

            hs = Hasp.GetInfo(scope, format, vendorCode, ref info);

            if (hs != HaspStatus.StatusOk)
            {
                Logger.LogInformation("Get Product with error status : {0}", hs);
                return false;
            }

            string idStr = string.Format("<id>{0}</id>", productId);
            if (!info.Contains(idStr))
            {
                Logger.LogInformation("Could not find productId: {0}", productId);
                return false;
            }

            Logger.LogInformation("Found productId: {0}", productId);
            return true;
        }
        catch (Exception e)
        {
            Logger.LogError(e, "Error during license check");
            return false;
        }
    }

    /// <summary>
    /// Returns the ids of keys that hold the current product and are not disabled, or an empty list
    /// on any failure. The parse depends on each key's id line coming before its disabled line in
    /// the response.
    /// </summary>
    public static List<string> GetHaspId()
    {
        string scope = "<haspscope>" +
                       "    <license_manager hostname=\"localhost\" />" +
                       "    <product id=\"" + DefaultProductId + "\"/>" +
                       "</haspscope>";
        string format = "<haspformat>" +
                        "<hasp>" +
                        "    <element name=\"id\"/>" +
                        "    <element name=\"type\"/>" +
                        "    <element name=\"disabled\"/></hasp></haspformat>";
        try
        {
            HaspStatus hs;
            string info = null;
            var haspIds = new List<string>();

            hs = Hasp.GetInfo(scope, format, DefaultVendorCode, ref info);

            if (hs != HaspStatus.StatusOk)
            {
                Logger.LogInformation("Get Product with error status : {0}", hs);
                return haspIds;
            }

            string[] featureTags = info.Split("\n");

            string idStr = null;
            foreach (var featureTag in featureTags)
            {
                // The most recent id is remembered until a later line decides it; a disabled value
                // of true matches neither branch, and the next id line overwrites the remembered
                // id.
                if (featureTag.Contains("<id"))
                {
                    Regex regex = new Regex(@"<id>([0-9]+)</id>");
                    var match = regex.Match(featureTag);
                    if (match.Success)
                        idStr = match.Groups[1].Value;
                }
                else if (featureTag.Contains("<disabled>false</disabled>")) // only record the id if it is not disabled
                {
                    if (idStr != null)
                        haspIds.Add(idStr);
                    // Reset after each recorded id, so one id cannot be added twice by a later
                    // disabled line.
                    idStr = null;
                }
            }

            return haspIds;
        }
        catch (Exception e)
        {
            Logger.LogError(e, "Error during check for hasp");
            return new List<string>();
        }
    }

    /// <summary>
    /// Gets the update info for the product (the c2v content) or null on an error status or
    /// exception.
    /// </summary>
    private static string GetLicenseRequestInfo(int productId, string vendorCode)
    {
        try
        {
            Logger.LogInformation("GetLicenseRequestInfo (c2v file)");
            string scope = "<haspscope>   <product id=\"" + productId + "\"/></haspscope>";
            String format = "<haspformat format=\"updateinfo\"/>";
            string info = null;
            var hs = Hasp.GetInfo(scope, format, vendorCode, ref info);

            if (hs != HaspStatus.StatusOk)
            {
                Logger.LogInformation("Failed to get fingerprint info with error status : {0}", hs);
                return null;
            }

            Logger.LogInformation("Successfully retrieved info");
            return info;
        }
        catch (Exception e)
        {
            Logger.LogError(e, "Error getting fingerprint");
            return null;
        }
    }

    /// <summary>
    /// Asks the local license manager for the host fingerprint. On an error status it still returns
    /// whatever GetInfo left in info, and it returns null only when an exception is thrown.
    /// </summary>
    public static string GetFingerPrint(string vendorCode)
    {
        try
        {
            Logger.LogInformation("GetFingerPrint (c2v file)");
            string scope = "<haspscope>" +
                           "    <license_manager hostname=\"localhost\" /></haspscope>";
            String format = "<haspformat format=\"host_fingerprint\"/>";
            string info = null;
            var hs = Hasp.GetInfo(scope, format, vendorCode, ref info);

            if (hs != HaspStatus.StatusOk)
            {
                Logger.LogInformation("Failed to get fingerprint info with error status : {0}", hs);
                return info;
            }

            Logger.LogInformation("Successfully retrieved info");
            return info;
        }
        catch (Exception e)
        {
            Logger.LogError(e, "Error getting fingerprint");
            return null;
        }
    }

    /// <summary>
    /// Same pattern as GetFingerPrint, but the format is the Hasp.Recipient constant and the
    /// current DefaultVendorCode is used.
    /// </summary>
    public static string GetRecipientInfo()
    {
        try
        {
            Logger.LogInformation("GetFingerPrint (c2v file)");
            string scope = "<haspscope>" +
                           "    <license_manager hostname=\"localhost\" /></haspscope>";
            var recipient = Hasp.Recipient;
            string info = null;
            var hs = Hasp.GetInfo(scope, recipient, DefaultVendorCode, ref info);

            if (hs != HaspStatus.StatusOk)
            {
                Logger.LogInformation("Failed to get fingerprint info with error status : {0}", hs);
                return info;
            }

            Logger.LogInformation("Successfully retrieved info");
            return info;
        }
        catch (Exception e)
        {
            Logger.LogError(e, "Error getting fingerprint");
            return null;
        }
    }
    
    /// <summary>
    /// Logs in to feature 0 with the vendor code and no scope, keeps that session open while it
    /// queries and parses, and logs out at the end. A failed login returns false before anything is
    /// filled. When CheckProduct does not find the product, parsing is skipped, but logout still
    /// runs and true is returned.
    /// </summary>
    private static bool GetFeatureList(int productId, string vendorCode, ref Dictionary<int, FeatureDescription> featureList, ref List<string> haspIdList)
    {
        try
        {
            HaspStatus hs;
            int featureId = 0;
            Hasp hasp = new Hasp(new HaspFeature(featureId));
            hs = hasp.Login(vendorCode);
            if (hs != HaspStatus.StatusOk)
            {
                Logger.LogInformation("Login failed with error status : {0}", hs);
                return false;
            }

            if (CheckProduct(productId, vendorCode))
            {
                string scope = "<haspscope>" +
                               "   <product id=\"" + productId + "\"/></haspscope>";
                string format = "<haspformat root=\"hasp_info\">" +
                                "    <feature>" +
                                "       <attribute name=\"id\" />" +
                                "       <attribute name=\"locked\" />" +
                                "       <attribute name=\"expired\" />" +
                                "       <attribute name=\"disabled\" />" +
                                "       <attribute name=\"usable\" />" +
                                $"       <element name=\"license\">" +
                                $"       </element>" +
                                "    </feature>" +
                                "    <hasp>" +
                                "       <attribute name=\"id\" />" +
                                "    </hasp>" +
                                "</haspformat>";
                string info = null;

                hs = Hasp.GetInfo(scope, format, vendorCode, ref info);

                if (hs != HaspStatus.StatusOk)
                {
                    Logger.LogInformation("Get Product with error status : {0}", hs);
                    return false;
                }

                // Parsing is line based: each feature start tag, with all its attributes, must be
                // on one line, and its child elements must follow on later lines until its closing
                // tag.
                var lines = info.Split("\n");
                var featureDescriptions = new List<FeatureDescription>();

                FeatureDescription currFeatureDescription = null;
                foreach (var line in lines)
                {
                    if (line.Contains("<feature"))
                    {
                        Regex regex = new Regex("id[ ]*=[ ]*\"([0-9]+)\"");
                        var match = regex.Match(line);

                        if (match.Success)
                        {
                            int id = 0;
                            if (Int32.TryParse(match.Groups[1].Value, out id))
                            {
                                currFeatureDescription = new FeatureDescription();
                                currFeatureDescription.id = id;
                                regex = new Regex("disabled[ ]*=[ ]*\"(true)\"");
                                // Each flag is true only when the attribute literally equals
                                // "true"; a missing attribute leaves it false.
                                currFeatureDescription.disabled = regex.Match(line).Success;

                                regex = new Regex("locked[ ]*=[ ]*\"(true)\"");
                                currFeatureDescription.locked = regex.Match(line).Success;

                                regex = new Regex("usable[ ]*=[ ]*\"(true)\"");
                                currFeatureDescription.usable = regex.Match(line).Success;

                                regex = new Regex("expired[ ]*=[ ]*\"(true)\"");
                                currFeatureDescription.expired = regex.Match(line).Success;

                                featureDescriptions.Add(currFeatureDescription);
                            }
                        }
                    }
                    else if (line.Contains("</feature"))
                    {
                        // Clearing the current entry stops child-element lines after the closing
                        // tag from being applied to it.
                        currFeatureDescription = null;
                    }
                    else if (line.Contains("<hasp id"))
                    {
                        Regex regex = new Regex("hasp id[ ]*=[ ]*\"([0-9]+)\"");
                        var match = regex.Match(line);

                        if (match.Success)
                        {
                            var haspId = match.Groups[1].Value;
                            // Appends to the caller's list, which Initialize clears before the
                            // call.
                            haspIdList.Add(haspId);
                        }
                    }
                    else if (currFeatureDescription != null)
                    {
                        {
                            Regex regex = new Regex("<exp_date>([0-9]*)</exp_date>");
                            var match = regex.Match(line);

                            if (match.Success)
                            {
                                double numSec;
                                if (double.TryParse(match.Groups[1].Value, out numSec))
                                {
                                    // The number is seconds since the epoch; for example, 3600
                                    // gives one hour after midnight of the origin day. The
                                    // resulting DateTime has Unspecified kind.
                                    var origin = new DateTime(1970, 1, 1, 0, 0, 0);
                                    var expireDate = origin.AddSeconds(numSec);   
                                    currFeatureDescription.expirationDate = expireDate;
                                }
                            }
                        }

                        {
                            // The character class excludes digits and spaces, so a type containing
                            // them does not match and type stays null.
                            Regex regex = new Regex("<license_type>([A-z\\)]*)</license_type>");
                            var match = regex.Match(line);

                            if (match.Success)
                            {
                                currFeatureDescription.type = match.Groups[1].Value;
                            }
                        }
                        
                        {
                            Regex regex = new Regex("<time_start>([0-9]*)</time_start>");
                            var match = regex.Match(line);

                            if (match.Success)
                            {
                                double numSec;
                                if (double.TryParse(match.Groups[1].Value, out numSec))
                                {
                                    var origin = new DateTime(1970, 1, 1, 0, 0, 0);
                                    var expireDate = origin.AddSeconds(numSec);   
                                    currFeatureDescription.startDate = expireDate;
                                }
                            }
                        }
                        
                        {
                            // Expiration becomes start plus total_time. For example, a start S and
                            // a total of 3600 give S plus one hour, which overrides an exp_date
                            // that was read earlier.
                            Regex regex = new Regex("<total_time>([0-9]*)</total_time>");
                            var match = regex.Match(line);

                            if (match.Success)
                            {
                                double numSec;
                                if (double.TryParse(match.Groups[1].Value, out numSec))
                                {
                                    // A total_time line that comes before time_start within the
                                    // same feature is ignored.
                                    if (currFeatureDescription.startDate != null) // ensure you have read the starting time first
                                    {
                                        var expireDate = currFeatureDescription.startDate.Value.AddSeconds(numSec);   
                                        currFeatureDescription.expirationDate = expireDate;
                                    }
                                }
                            }
                        }
                        
                    }
                }

                var keyList = new List<int>(featureList.Keys);
                // For each requested id this walks every parsed entry with that id and copies its
                // fields. The first entry that is usable, not disabled and not expired marks the
                // feature available and stops the walk; otherwise the last match's fields remain
                // and isAvailable stays false. For example, for two entries with id 100, the first
                // expired and the second usable, the second's fields are kept and the result is
                // true.
                foreach (var key in keyList)
                {
                    bool found = false;
                    foreach (var fDescription in featureDescriptions)
                    {
                        if (fDescription.id != key)
                            continue;

                        featureList[key].isAvailable = false;
                        featureList[key].expirationDate = fDescription.expirationDate;
                        featureList[key].type = fDescription.type;
                        featureList[key].disabled = fDescription.disabled;
                        featureList[key].expired = fDescription.expired;
                        featureList[key].locked = fDescription.locked;
                        
                        if (fDescription.id == key && !fDescription.disabled && !fDescription.expired && fDescription.usable)
                        {
                            Logger.LogInformation("Found feature: {0}", key);
                            featureList[key].isAvailable = true;
                            found = true;
                            break;
                        }
                    }

                    if (!found)
                    {
                        Logger.LogInformation("Could not find feature: {0}", key);
                    }
                }
            }

            // Closes the feature 0 session opened above; a failed logout returns false even though
            // featureList has already been filled.
            hs = hasp.Logout();
            if (hs != HaspStatus.StatusOk)
            {
                Logger.LogInformation("Logout failed with error status : {0}", hs);
                return false;
            }

            return true;
        }
        catch (Exception e)
        {
            Logger.LogError(e, "Error during license check");
            return false;
        }
    }
    /// <summary>
    /// Parsed license state of one feature. GetFeatureList fills isAvailable, which Initialize then
    /// overwrites; startDate is only used to compute expirationDate and is never copied into
    /// featureList.
    /// </summary>
    class FeatureDescription
    {
        public int id;

        public bool isAvailable;
        public bool locked;
        public bool usable;
        public bool expired;
        public bool disabled;
        public String type;
        public DateTime? expirationDate;
        public DateTime? startDate;
    }
}
