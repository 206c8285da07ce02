using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace iXFlight.Utils
{
    /// <summary>
    /// Folder access checks.
    /// </summary>
    public static class FolderPermissions
    {
        /// <summary>
        /// Check if the path is writable.
        /// </summary>
        /// <param name="path">The path to a folder.</param>
        /// <returns>True if access is permitted, false otherwise.</returns>
        public static bool IsDirectoryWritable(string path)
        {
            var modify = FileSystemRights.Modify;
            var accessAllowed = false;

            try
            {
                var dInfo = new DirectoryInfo(path);
                var acl = dInfo.GetAccessControl();
                // Explicit and inherited rules are both read, with identities resolved to
                // NTAccount names.
                var accessRules = acl.GetAccessRules(true, true, typeof(NTAccount));

                var windowsPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());

                foreach (AuthorizationRule authorizationRule in accessRules)
                {
                    if (!(authorizationRule is FileSystemAccessRule rule)) continue;

                    // A rule counts if it grants any write bit of Modify and names an account or group
                    // the current user belongs to.
                    if ((rule.FileSystemRights & modify & FileSystemRights.Write) > 0 &&
                        rule.IdentityReference is NTAccount identityReferenceNTAccount &&
                        windowsPrincipal.IsInRole(identityReferenceNTAccount.Value))
                    {
                        // One matching Deny wins regardless of rule order. With no matching Allow,
                        // the result stays false.
                        if (rule.AccessControlType == AccessControlType.Deny)
                        {
                            return false;
                        }

                        accessAllowed = true;
                    }
                }

                return accessAllowed;
            }
            catch (UnauthorizedAccessException)
            {
                // Only UnauthorizedAccessException becomes false. Any other exception propagates
                // to the caller.
                return false;
            }
        }
    }
}
