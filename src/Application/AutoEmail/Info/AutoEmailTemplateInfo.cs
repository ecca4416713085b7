using System.Data;
using Csla;
using FASTER.Application.Common;

namespace FASTER.Application.AutoEmail.Info
{
    /// <summary>
    /// The auto email template created for a standard template
    /// </summary>
    public class STLAutoEmailTemplateInfo
    {
        public int AutoEmailTemplateID { get; private set; }

        private STLAutoEmailTemplateInfo()
        { }

        /// <summary>
        /// Gets the template of a standard template (AutoEmailTemplate); none fails with
        /// ExceptionResources.STLAutoEmailTemplateInfoGet
        /// </summary>
        public static STLAutoEmailTemplateInfo GetInfo(int stlAutoEmailTemplateID)
        {
            return DataPortal.Fetch<STLAutoEmailTemplateInfo>(stlAutoEmailTemplateID);
        }

        private void DataPortal_Fetch(object stlAutoEmailTemplateID)
        {
            Database.Single("select auto_email_template_id from auto_email_template where stl_auto_email_template_id = @p0",
                ExceptionResources.STLAutoEmailTemplateInfoGet, Read, stlAutoEmailTemplateID);
        }

        private STLAutoEmailTemplateInfo Read(IDataRecord record)
        {
            AutoEmailTemplateID = (int)record["auto_email_template_id"];
            return this;
        }
    }

    /// <summary>
    /// The sender of an auto email template
    /// </summary>
    public class AutoEmailTemplateBodyInfo
    {
        public int AutoEmailTemplateID { get; private set; }
        public string EmailFrom { get; private set; }

        private AutoEmailTemplateBodyInfo()
        { }

        /// <summary>
        /// Gets the body of a template; none fails with ExceptionResources.AutoEmailTemplateBodyInfoGet
        /// </summary>
        public static AutoEmailTemplateBodyInfo GetInfoOfExistTemplate(int autoEmailTemplateID)
        {
            return DataPortal.Fetch<AutoEmailTemplateBodyInfo>(autoEmailTemplateID);
        }

        private void DataPortal_Fetch(object autoEmailTemplateID)
        {
            Database.Single("select auto_email_template_id, email_from from auto_email_template_body where auto_email_template_id = @p0",
                ExceptionResources.AutoEmailTemplateBodyInfoGet, Read, autoEmailTemplateID);
        }

        private AutoEmailTemplateBodyInfo Read(IDataRecord record)
        {
            AutoEmailTemplateID = (int)record["auto_email_template_id"];
            EmailFrom = (string)record["email_from"];
            return this;
        }
    }
}
