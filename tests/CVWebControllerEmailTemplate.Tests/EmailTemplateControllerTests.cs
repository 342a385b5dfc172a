/*
 * Integration tests that drive the email template endpoints over HTTP through an in-memory test
 * host, with a local netDumbster SMTP server catching sent mail. Templates persist in the shared
 * JSON file between calls, so tests create their own records and look them up by the returned id.
 * Each request starts a fresh host whose Smtp:Port setting can be overridden. This is how the send
 * test points the app at the test mail server, or at a port with nothing listening.
 */
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using netDumbster.smtp;
using Xunit;

namespace CVWebControllerEmailTemplate.Tests
{
    public class EmailTemplateControllerTests
    {
        /// <summary>
        /// The subject and body contain tokens of type 1, so preview and send results show the
        /// substitution.
        /// </summary>
        private readonly ApiMsg.SendEmailTemplateMailRequest request = new ApiMsg.SendEmailTemplateMailRequest
        {
            to = "user@example.com",
            template = new ApiMsg.EmailTemplateInfo { emailTemplateTypeId = 1, subject = "Hi <USER_NAME>", body = "From <COMPANY_NAME>" }
        };

        private static Task<HttpResponseMessage> Call(string method, string url, object body, int smtpPort = 2525)
        {
            // A new factory for each call lets each request use its own SMTP port setting.
            return new WebApplicationFactory<Program>().WithWebHostBuilder(builder => builder.UseSetting("Smtp:Port", smtpPort.ToString()))
                .CreateClient().SendAsync(new HttpRequestMessage(new HttpMethod(method), "EmailTemplates" + url) { Content = JsonContent.Create(body) });
        }

        private static async Task<T> Read<T>(string method, string url, object body = null, int smtpPort = 2525)
        {
            return await (await Call(method, url, body, smtpPort)).Content.ReadFromJsonAsync<T>();
        }

        private async Task<int> Create()
        {
            return (await Read<ApiMsg.EmailTemplateInfo>("POST", "", request.template)).emailTemplateId;
        }

        [Fact]
        public async Task CreateStoresUnderTheNextFreeId()
        {
            // Two creates in a row must get consecutive ids, since a new id is the current maximum
            // plus one.
            Assert.Equal(await Create() + 1, await Create());
        }

        [Fact]
        public async Task GetFiltersTemplatesAndGivesBodyOnlyAtAllProperties()
        {
            int id = await Create();

            // The id list "0,{id}" should still yield exactly the new template, and without
            // propertyLevel the body is expected to be null. The next call's propertyLevel=1
            // parses to DisplayAllProperties and brings the body back.
            Assert.Null(Assert.Single(await Read<ApiMsg.EmailTemplateInfo[]>("GET", $"?templateId=0,{id}&templateTypeId=1&ownerCompanyId=0&localeId=0")).body);
            Assert.NotNull(Assert.Single(await Read<ApiMsg.EmailTemplateInfo[]>("GET", $"?templateId={id}&propertyLevel=1")).body);
        }

        [Fact]
        public async Task UpdateReplacesTheTemplate()
        {
            int id = await Create();

            // The PUT body has no type or body, so the stored record is replaced by this sparse
            // one.
            await Call("PUT", "/" + id, new ApiMsg.EmailTemplateInfo { emailTemplateId = id, subject = "New" });
            Assert.Equal("New", Assert.Single(await Read<ApiMsg.EmailTemplateInfo[]>("GET", "?templateId=" + id)).subject);
        }

        [Fact]
        public async Task DeleteRemovesTheTemplate()
        {
            int id = await Create();

            await Call("DELETE", "/" + id, null);
            Assert.Empty(await Read<ApiMsg.EmailTemplateInfo[]>("GET", "?templateId=" + id));
        }

        [Fact]
        public async Task TokensAreThoseOfTheType()
        {
            Assert.Equal("<RESET_LINK>", (await Read<ApiMsg.EmailTemplateToken[]>("GET", "/Tokens?templateTypeId=2"))[1].name);
        }

        [Fact]
        public async Task TypesCarryTheirTokensAtAllProperties()
        {
            Assert.Equal(2, Assert.Single(await Read<ApiMsg.EmailTemplateType[]>("GET", "/Types?templateTypeId=2&localeId=0&propertyLevel=1")).tokens.Length);
        }

        [Fact]
        public async Task PreviewFillsInTheTokens()
        {
            Assert.Equal("Hi John Smith", (await Read<ApiMsg.GenerateEmailTemplatePreviewResponse>("POST", "/Email/Action/GeneratePreview", request)).template.subject);
        }

        [Fact]
        public async Task SendMailsThePreparedTemplateOrSaysWhyNot()
        {
            using (SimpleSmtpServer server = SimpleSmtpServer.Start())
            {
                // An errorCode of 0 means the mail went out, and the received subject shows that
                // tokens were filled in before sending.
                Assert.Equal(0, (await Read<ApiMsg.GenericResp>("POST", "/Email/Action/Send", request, server.Configuration.Port)).errorCode);
                Assert.Equal("Hi John Smith", Assert.Single(server.ReceivedEmail).Subject);
            }
            // Port 1 is expected to refuse the connection, which gives a non-zero errorCode.
            Assert.NotEqual(0, (await Read<ApiMsg.GenericResp>("POST", "/Email/Action/Send", request, 1)).errorCode);
        }

        /// <summary>
        /// The expected statuses cover an unparsable query value, a route id that differs from the
        /// body id, id 0, an absent id, and preview requests with an empty template or an unknown
        /// type.
        /// </summary>
        [Theory]
        [InlineData("GET", "?localeId=abc", "{}", 400)]
        [InlineData("PUT", "/1", "{\"emailTemplateId\":2}", 400)]
        [InlineData("DELETE", "/0", "{}", 400)]
        [InlineData("DELETE", "/999999", "{}", 404)]
        [InlineData("POST", "/Email/Action/GeneratePreview", "{\"template\":{}}", 400)]
        [InlineData("POST", "/Email/Action/GeneratePreview", "{\"template\":{\"emailTemplateTypeId\":99}}", 500)]
        public async Task ErrorsAnswerWithTheirStatus(string method, string url, string body, int status)
        {
            // Bodies are parsed into JsonDocument so the raw JSON is sent as written.
            Assert.Equal(status, (int)(await Call(method, url, JsonDocument.Parse(body))).StatusCode);
        }
    }
}
