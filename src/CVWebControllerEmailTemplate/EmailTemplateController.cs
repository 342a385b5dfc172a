/*
 * Exposes REST endpoints to list, create, update and delete email templates, list template tokens
 * and types, render a preview and send a templated mail. Each action reads query or route values
 * through GetConvertParameter from the base class and turns sentinel defaults into null. It checks
 * any required values, then passes the work to a new CVWebHandlerEmailTemplates instance and wraps
 * the result in a 200 response. Actions that validate input report failure by throwing
 * ParameterException or HandlerException instead of returning an error result. No state is kept
 * between requests, because every action builds its own handler.
 */
using System;
using System.Net;
using System.Web;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.Routing;
using Microsoft.Extensions.Primitives;
using System.Net.Http.Headers;
using GALLANIX.WebServer.Handlers;

namespace GALLANIX.WebServer.Controllers
{
    public class EmailTemplateController : CVControllerBase
    {
        #region /* Email Template */

        /// <summary>
        /// The service provider is only forwarded to CVControllerBase; this controller declares no
        /// fields of its own.
        /// </summary>
        public EmailTemplateController(IServiceProvider provider)
            : base(provider) { }

        /// <summary>
        ///     /EmailTemplates?templateId={templateId}&localeId={localeId}
        ///     &propertyLevel={propertyLevel}
        ///     &templateTypeId={templateTypeId}
        ///     &ownerCompanyId={ownerCompanyId}
        ///     [GET]
        /// </summary>
        /// <returns></returns>
        [HttpGet("EmailTemplates")]
        public IActionResult GetEmailTemplates()
        {
            // An absent templateId arrives as an empty string and is passed to the handler
            // unchanged.
            string templateId    = GetConvertParameter("templateId", string.Empty, "GetEmailTemplates");
            // int.MinValue marks a value the caller did not supply; the checks below turn it into
            // null so the handler sees no filter. For example, a request without ownerCompanyId
            // yields int.MinValue and then null.
            int? templateTypeId  = GetConvertParameter("templateTypeId", int.MinValue, "GetEmailTemplates");
            int? ownerCompanyId  = GetConvertParameter("ownerCompanyId", int.MinValue, "GetEmailTemplates");
            int? localeId        = GetConvertParameter("localeId", int.MinValue, "GetEmailTemplates");
            // When propertyLevel is not supplied, it falls back to DisplayDefaultProperties.
            AppMsg.ListPropertyLevels propertyLevel = GetConvertParameter("propertyLevel", AppMsg.ListPropertyLevels.DisplayDefaultProperties, "GetEmailTemplates");

            // A caller who passes int.MinValue explicitly cannot be told apart from one who
            // omitted the value, and both get no type filter.
            if (templateTypeId == int.MinValue)
                templateTypeId = null;
            
            if (ownerCompanyId == int.MinValue)
                ownerCompanyId = null;
            
            if (localeId == int.MinValue)
                localeId = null;

            return Ok(new CVWebHandlerEmailTemplates()
                                .GetEmailTemplates(
                                    templateId,            // templateId
                                    templateTypeId,        // templateTypeId
                                    ownerCompanyId,        // ownerCompanyId
                                    propertyLevel,         // property level
                                    localeId               // localeId
                                ));
        }

        /// <summary>
        /// /EmailTemplates/tokens?templateTypeId={templateTypeId}
        /// </summary>
        /// <returns></returns>
        [HttpGet("EmailTemplates/Tokens")]
        public IActionResult GetEmailTemplateTokens()
        {
            // The same int.MinValue-to-null step as in GetEmailTemplates, so an omitted
            // templateTypeId reaches the handler as null.
            int? templateTypeId  = GetConvertParameter("templateTypeId", int.MinValue, "GetEmailTemplateTokens");
            
            if (templateTypeId == int.MinValue)
                templateTypeId = null;

            return Ok(new CVWebHandlerEmailTemplates().GetEmailTemplateTokens(templateTypeId));
        }
     
        /// <summary>
        /// /EmailTemplates/types?templateTypeId={templateTypeId}&localeId={localeId}&propertyLevel={propertyLevel}
        /// </summary>
        /// <returns></returns>
        [HttpGet("EmailTemplates/Types")]
        public IActionResult GetEmailTemplateTypes()
        {
            // This endpoint reads templateTypeId as a string with an empty default, unlike the
            // nullable int used for the tokens endpoint.
            string templateTypeId  = GetConvertParameter("templateTypeId", string.Empty, "GetEmailTemplateTypes");
            AppMsg.ListPropertyLevels propertyLevel = GetConvertParameter("propertyLevel", AppMsg.ListPropertyLevels.DisplayDefaultProperties, "GetEmailTemplateTypes");
            int? localeId        = GetConvertParameter("localeId", int.MinValue, "GetEmailTemplateTypes");
            
            if (localeId == int.MinValue)
                localeId = null;
            
            return Ok(new CVWebHandlerEmailTemplates().GetEmailTemplateTypes(templateTypeId, propertyLevel, localeId));
        }

        /// <summary>
        /// /EmailTemplates/{templateId}
        /// </summary>
        /// <returns></returns>
        [HttpDelete("EmailTemplates/{templateId}")]
        public IActionResult DeleteEmailTemplate()
        {
            // templateId is taken from the route segment; a value of 0 is rejected before any
            // handler work is done.
            int templateId  = GetConvertParameter<int>("templateId", "DeleteEmailTemplate");
            
            if (templateId == 0)
                throw new ParameterException("Invalid template id.", "DeleteEmailTemplate");

            return Ok(new CVWebHandlerEmailTemplates().DeleteEmailTemplate(templateId));
        }

        /// <summary>
        /// /EmailTemplates/{templateId}
        /// </summary>
        /// <param name="emailTemplateInfoRequest"></param>
        /// <returns></returns>
        [HttpPut("EmailTemplates/{templateId}")]
        public IActionResult UpdateEmailTemplate([FromBody] ApiMsg.EmailTemplateInfo emailTemplateInfoRequest)
        {
            // The route id is checked first, so a 0 in the URL fails before the body is compared.
            int templateId  = GetConvertParameter<int>("templateId", "UpdateEmailTemplate");
            
            if (templateId == 0)
                throw new ParameterException("Invalid template id.", "UpdateEmailTemplate");
            
            // The body id must equal the route id. For PUT /EmailTemplates/42, a payload
            // emailTemplateId of 0 or 7 is rejected and only 42 proceeds. This match is the only
            // extra rule compared with CreateEmailTemplate, which calls the same handler method.
            if (emailTemplateInfoRequest.emailTemplateId != templateId)
                throw new ParameterException("EmailTemplateId in payload and rest URL are empty or do not match.", "UpdateEmailTemplate");
            
            return Ok(new CVWebHandlerEmailTemplates().CreateUpdateEmailTemplate(emailTemplateInfoRequest));
        }

        /// <summary>
        /// /EmailTemplates
        /// </summary>
        /// <param name="emailTemplateInfoRequest"></param>
        /// <returns></returns>
        [HttpPost("EmailTemplates")]
        public IActionResult CreateEmailTemplate([FromBody] ApiMsg.EmailTemplateInfo emailTemplateInfoRequest)
        {
            // No validation happens here; the body goes straight to the handler method that also
            // serves updates.
            return Ok(new CVWebHandlerEmailTemplates().CreateUpdateEmailTemplate(emailTemplateInfoRequest));
        }
        #endregion /* Email Template */

        #region /* Actions */

        /// <summary>
        /// [POST] /EmailTemplates/Email/Action/GeneratePreview
        /// </summary>
        /// <param name="generateEmailTemplatePreviewRequest"></param>
        /// <returns></returns>
        [HttpPost("EmailTemplates/Email/Action/GeneratePreview")]
        public IActionResult GenerateEmailTemplatePreview(
            [FromBody] ApiMsg.GenerateEmailTemplatePreviewRequest generateEmailTemplatePreviewRequest)
        {
            // The template must be present and carry a nonzero type id; otherwise the request
            // fails with 400 before the handler is called.
            if (generateEmailTemplatePreviewRequest.template == null ||
                generateEmailTemplatePreviewRequest.template.emailTemplateTypeId == 0)
            {
                throw new HandlerException(HttpStatusCode.BadRequest, "Request is missing required parameters.");
            }
            
            ApiMsg.EmailTemplateInfo preparedEmailTemplate;
            
            ApiMsg.GenerateEmailTemplatePreviewResponse generateEmailTemplatePreviewResponse = 
                new ApiMsg.GenerateEmailTemplatePreviewResponse();
            
            // The handler returns an error object and fills preparedEmailTemplate through the out
            // parameter.
            generateEmailTemplatePreviewResponse.error = new CVWebHandlerEmailTemplates()
                .GetPreparedEmailTemplate(generateEmailTemplatePreviewRequest, out preparedEmailTemplate);
            
            // A null error and an errorCode of 0 both count as success; any other code becomes a
            // 500 that carries the handler's message.
            if (generateEmailTemplatePreviewResponse.error != null && generateEmailTemplatePreviewResponse.error.errorCode != 0)
            {
                throw new HandlerException(HttpStatusCode.InternalServerError, generateEmailTemplatePreviewResponse.error.errorMessage);
            }
            
            // The template is attached only after the success check, so on success the response
            // holds the handler's null or zero-code error together with the prepared template.
            generateEmailTemplatePreviewResponse.template = preparedEmailTemplate;
            
            return Ok(generateEmailTemplatePreviewResponse);
        }

        /// <summary>
        /// [POST] /EmailTemplates/Email/Action/Send
        /// </summary>
        /// <param name="sendEmailTemplateMailRequest"></param>
        /// <returns></returns>
        [HttpPost("EmailTemplates/Email/Action/Send")]
        public IActionResult SendEmailTemplateMail(
            [FromBody] ApiMsg.SendEmailTemplateMailRequest sendEmailTemplateMailRequest)
        {
            // The request is forwarded without checks, and the handler's result is returned as the
            // 200 body.
            return Ok(new CVWebHandlerEmailTemplates().SendEmailTemplateMail(sendEmailTemplateMailRequest));
        }
        #endregion /* Actions */
    }
}
