/*
 * Plain data shapes exchanged with the email template API: stored templates, template types with
 * their replaceable tokens, preview and send requests, and a status pair used to report errors.
 */
namespace ApiMsg
{
    /// <summary>
    /// An errorCode of 0, as in a freshly constructed instance, is what the handlers return for
    /// success; otherwise it holds an HTTP status number.
    /// </summary>
    public class GenericResp
    {
        public int errorCode { get; set; }
        public string errorMessage { get; set; }
    }

    public class EmailTemplateInfo
    {
        public int emailTemplateId { get; set; }
        public int emailTemplateTypeId { get; set; }
        public string name { get; set; }
        public int localeId { get; set; }
        public int ownerCompanyId { get; set; }
        public string subject { get; set; }
        public string body { get; set; }
    }

    public class EmailTemplateToken
    {
        public string name { get; set; }
        public string sampleValue { get; set; }
    }

    public class EmailTemplateType
    {
        public int emailTemplateTypeId { get; set; }
        public string name { get; set; }
        public int localeId { get; set; }
        public EmailTemplateToken[] tokens { get; set; }
    }

    public class GenerateEmailTemplatePreviewRequest
    {
        public EmailTemplateInfo template { get; set; }
    }

    public class GenerateEmailTemplatePreviewResponse
    {
        public GenericResp error { get; set; }
        public EmailTemplateInfo template { get; set; }
    }

    /// <summary>
    /// Adds a recipient to the preview request, so a send request can be passed straight to the
    /// preview preparation step.
    /// </summary>
    public class SendEmailTemplateMailRequest : GenerateEmailTemplatePreviewRequest
    {
        public string to { get; set; }
    }
}
