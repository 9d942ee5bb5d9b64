/*
 * Feeds hand-built HTTP responses to the static JsonResponse and checks whether it returns a value
 * or which exception and result code it throws. Without the "App" collection these tests need
 * neither the app fixture nor a server.
 */
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using ElvaTo.Exceptions;
using ElvaTo.WebClient.Const;
using Xunit;

namespace ElvaTo.Tests
{
    /// <summary>
    /// How the web client turns the server's answers into results and errors.
    /// </summary>
    public class WebClientResponseTests
    {
        /// <summary>
        /// Every answer carries a UTF-8 JSON body, whatever its status.
        /// </summary>
        private static HttpResponseMessage Answer(HttpStatusCode status, string json) =>
            new HttpResponseMessage(status) { Content = new StringContent(json, Encoding.UTF8, "application/json") };

        [Fact]
        public async Task SuccessStatusWithErrorCodeThrowsThatCode()
        {
            // A 200 status is not enough: a body with a code object still throws, carrying that
            // code's result.
            var error = await Assert.ThrowsAsync<BrareTec>(() => WebClient.WebClient.JsonResponse<string>(
                Answer(HttpStatusCode.OK, "{\"code\":{\"value\":7,\"label\":\"E_InvalidId\"},\"description\":\"unknown subscription\"}")));
            Assert.Equal(ResultCode.E_InvalidId, error.Result);
        }

        [Fact]
        public async Task RefusedGrantIsUnauthorized()
        {
            // A 400 whose error is the OAuth "invalid_grant" maps to the unauthorized exception.
            await Assert.ThrowsAsync<SvUnauthorizedException>(() => WebClient.WebClient.JsonResponse<string>(
                Answer(HttpStatusCode.BadRequest, "{\"error\":\"invalid_grant\",\"error_description\":\"wrong password\"}")));
        }

        [Fact]
        public async Task LicenceRefusalIsNotALoginProblem()
        {
            // A 401 with a licence error maps to a result code, not to the unauthorized exception.
            var error = await Assert.ThrowsAsync<BrareTec>(() => WebClient.WebClient.JsonResponse<string>(
                Answer(HttpStatusCode.Unauthorized, "{\"error\":\"BadLicenseError\"}")));
            Assert.Equal(ResultCode.E_LicenseError, error.Result);
        }

        [Fact]
        public async Task LostSubscriptionOnServerErrorAsksForANewOne()
        {
            // The error text carries more after the error name, and it still maps to E_InvalidId.
            var error = await Assert.ThrowsAsync<BrareTec>(() => WebClient.WebClient.JsonResponse<string>(
                Answer(HttpStatusCode.InternalServerError, "{\"error\":\"BadSubscriptionIdInvalid - no such subscription\"}")));
            Assert.Equal(ResultCode.E_InvalidId, error.Result);
        }

        [Fact]
        public async Task PlainSuccessGivesTheValue()
        {
            // The body is a JSON string literal, so deserializing it gives abc without quotes.
            Assert.Equal("abc", await WebClient.WebClient.JsonResponse<string>(Answer(HttpStatusCode.OK, "\"abc\"")));
        }
    }
}
