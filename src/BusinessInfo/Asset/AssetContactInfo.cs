/*
 * Looks up the organization of an asset and lists the asset's active contacts. The organization is
 * the kind of value NotificationCriteria.ReferenceID holds, and the contacts carry the email and
 * PM permission needed to pick recipients.
 */
using System.Collections.Generic;
using FASTER.Application.Common;

namespace FASTER.BusinessInfo.Asset
{
    /// <summary>
    /// Asset lookups
    /// </summary>
    public static class AssetInfo
    {
        /// <summary>
        /// The organization the asset is assigned to
        /// </summary>
        public static string GetAssetOrganization(int assetID)
        {
            // An unknown asset id throws InvalidOperationException from Database.Single, with the
            // id in its message.
            return Database.Single("select organization from asset where asset_id = @p0", "Asset not found. AssetID: " + assetID,
                record => (string)record["organization"], assetID);
        }
    }

    /// <summary>
    /// A contact of an asset
    /// </summary>
    public class AssetContactInfo
    {
        public int ContactID { get; internal set; }
        public int PersonID { get; internal set; }
        public string Email { get; internal set; }
        public bool CanEmailPM { get; internal set; }
    }

    /// <summary>
    /// The active contacts of an asset
    /// </summary>
    public class AssetContactInfoList : List<AssetContactInfo>
    {
        public static AssetContactInfoList GetActiveContactInfoList(int assetID)
        {
            AssetContactInfoList list = new AssetContactInfoList();
            // Inactive contacts are filtered out here. A NULL email becomes null through the as
            // cast, and CanEmailPM is returned as stored, so both remain for the caller to check.
            list.AddRange(Database.Query("select contact_id, person_id, email, can_email_pm from asset_contact where asset_id = @p0 and is_active order by contact_id",
                record => new AssetContactInfo
                {
                    ContactID = (int)record["contact_id"],
                    PersonID = (int)record["person_id"],
                    Email = record["email"] as string,
                    CanEmailPM = (bool)record["can_email_pm"]
                }, assetID));
            return list;
        }
    }
}
