/*
 * Stores email templates and template types in one JSON file beside the application, rereading the
 * whole file on every call and rewriting it whole after each create, update or delete. Query
 * methods take optional criteria, where null means no filter, and can strip bulky fields from the
 * results. Previewing replaces each token of the template's type with that token's sample value.
 * Sending mails the prepared template through the SMTP server named in the static Configuration.
 * Missing records are raised as HandlerException with 404.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Text.Json;
using Microsoft.Extensions.Configuration;

namespace GALLANIX.WebServer.Handlers
{
    public class HandlerException : Exception
    {
        public HandlerException(HttpStatusCode statusCode, string message)
            : base(message)
        {
            StatusCode = statusCode;
        }

        public HttpStatusCode StatusCode { get; }
    }

    public class ParameterException : HandlerException
    {
        public ParameterException(string message, string methodName)
            : base(HttpStatusCode.BadRequest, methodName + ": " + message) { }
    }

    public class CVWebHandlerEmailTemplates
    {
        private static readonly string dataPath = AppContext.BaseDirectory + "EmailTemplates.json";

        public static IConfiguration Configuration { get; set; }

        private class EmailTemplateData
        {
            public List<ApiMsg.EmailTemplateType> emailTemplateTypes { get; set; }
            public List<ApiMsg.EmailTemplateInfo> emailTemplates { get; set; }
        }

        /// <summary>
        /// Returns fresh objects on every call, so callers can change results without touching the
        /// file until they write it back.
        /// </summary>
        private static EmailTemplateData Load()
        {
            return JsonSerializer.Deserialize<EmailTemplateData>(File.ReadAllText(dataPath));
        }

        /// <summary>
        /// Removes every template with the id, and finding none is a 404 rather than a silent
        /// no-op.
        /// </summary>
        private static void Remove(EmailTemplateData data, int templateId)
        {
            if (data.emailTemplates.RemoveAll(t => t.emailTemplateId == templateId) == 0)
                throw new HandlerException(HttpStatusCode.NotFound, "Email template not found.");
        }

        /// <summary>
        /// A null or empty list matches everything; otherwise ids are compared as exact strings, so
        /// "0,5" matches 5 but "0, 5" does not.
        /// </summary>
        private static bool Matches(string idList, int id)
        {
            return string.IsNullOrEmpty(idList) || idList.Split(',').Contains(id.ToString());
        }

        public List<ApiMsg.EmailTemplateInfo> GetEmailTemplates(string templateId, int? templateTypeId, int? ownerCompanyId,
            AppMsg.ListPropertyLevels propertyLevel, int? localeId)
        {
            // Each nullable filter falls back to the record's own value, which makes the
            // comparison true when that filter is null.
            List<ApiMsg.EmailTemplateInfo> templates = Load().emailTemplates.FindAll(t => Matches(templateId, t.emailTemplateId)
                && (templateTypeId ?? t.emailTemplateTypeId) == t.emailTemplateTypeId && (ownerCompanyId ?? t.ownerCompanyId) == t.ownerCompanyId && (localeId ?? t.localeId) == t.localeId);

            // Any level below DisplayAllProperties drops the body from the results.
            if (propertyLevel < AppMsg.ListPropertyLevels.DisplayAllProperties)
                templates.ForEach(t => t.body = null);

            return templates;
        }

        public IEnumerable<ApiMsg.EmailTemplateToken> GetEmailTemplateTokens(int? templateTypeId)
        {
            // Tokens of all matching types are concatenated, and a null id returns the tokens of
            // every type.
            return Load().emailTemplateTypes.FindAll(t => (templateTypeId ?? t.emailTemplateTypeId) == t.emailTemplateTypeId).SelectMany(t => t.tokens);
        }

        public List<ApiMsg.EmailTemplateType> GetEmailTemplateTypes(string templateTypeId, AppMsg.ListPropertyLevels propertyLevel, int? localeId)
        {
            List<ApiMsg.EmailTemplateType> types = Load().emailTemplateTypes.FindAll(t => Matches(templateTypeId, t.emailTemplateTypeId) && (localeId ?? t.localeId) == t.localeId);

            if (propertyLevel < AppMsg.ListPropertyLevels.DisplayAllProperties)
                types.ForEach(t => t.tokens = null);

            return types;
        }

        public ApiMsg.EmailTemplateInfo CreateUpdateEmailTemplate(ApiMsg.EmailTemplateInfo emailTemplateInfo)
        {
            EmailTemplateData data = Load();

            if (emailTemplateInfo.emailTemplateId == 0)
                emailTemplateInfo.emailTemplateId = data.emailTemplates.Select(t => t.emailTemplateId).DefaultIfEmpty().Max() + 1;
            else
                Remove(data, emailTemplateInfo.emailTemplateId);

            data.emailTemplates.Add(emailTemplateInfo);
            File.WriteAllText(dataPath, JsonSerializer.Serialize(data));
            return emailTemplateInfo;
        }

        public ApiMsg.GenericResp DeleteEmailTemplate(int templateId)
        {
            EmailTemplateData data = Load();
            Remove(data, templateId);
            File.WriteAllText(dataPath, JsonSerializer.Serialize(data));
            return new ApiMsg.GenericResp();
        }

        public ApiMsg.GenericResp GetPreparedEmailTemplate(ApiMsg.GenerateEmailTemplatePreviewRequest request,
            out ApiMsg.EmailTemplateInfo preparedEmailTemplate)
        {
            // The output is the same object as the request's template, edited in place.
            preparedEmailTemplate = request.template;
            ApiMsg.EmailTemplateType type = Load().emailTemplateTypes.Find(t => t.emailTemplateTypeId == request.template.emailTemplateTypeId);

            if (type == null)
                return new ApiMsg.GenericResp { errorCode = (int)HttpStatusCode.NotFound, errorMessage = "Email template type not found." };

            foreach (ApiMsg.EmailTemplateToken token in type.tokens)
            {
                // Each token name is replaced everywhere, one token after another: "Hi
                // <USER_NAME>" becomes "Hi John Smith" when that token's sample is "John Smith". A
                // null subject or body stays null.
                request.template.subject = request.template.subject?.Replace(token.name, token.sampleValue);
                request.template.body = request.template.body?.Replace(token.name, token.sampleValue);
            }

            return null;
        }

        public ApiMsg.GenericResp SendEmailTemplateMail(ApiMsg.SendEmailTemplateMailRequest request)
        {
            ApiMsg.GenericResp error = GetPreparedEmailTemplate(request, out ApiMsg.EmailTemplateInfo template);

            if (error != null)
                return error;

            try
            {
                using SmtpClient client = new SmtpClient(Configuration["Smtp:Host"], int.Parse(Configuration["Smtp:Port"]));
                // The sender address comes from Smtp:From, and the host and port from Smtp:Host
                // and Smtp:Port.
                client.Send(Configuration["Smtp:From"], request.to, template.subject, template.body);
                return new ApiMsg.GenericResp();
            }
            catch (SmtpException e)
            {
                // SMTP failures are reported as 503 in the body instead of propagating.
                return new ApiMsg.GenericResp { errorCode = (int)HttpStatusCode.ServiceUnavailable, errorMessage = e.Message };
            }
        }
    }
}
