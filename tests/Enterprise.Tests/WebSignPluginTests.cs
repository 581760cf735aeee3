using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Serialization;
using EVVALOR.Concord.WebSign.plugin;
using Newtonsoft.Json;
using RestSharp;
using Xunit;
using WebSignRest = EVVALOR.Concord.WebSign.plugin.RestClientExtensions;

namespace Enterprise.Tests
{
    public class WebSignPluginTests
    {
        [Fact]
        public void AWorkflowIsSavedAndLoadedAsTheWorkflowWindowsDo()
        {
            var wfDirectory = TestFiles.NewFolder();
            var wf = new WebSignWorkFlow
            {
                ProfileName = "Dana Levi-Yossi Cohen",
                SendMethod = SendMethod.Sequential,
                Signers = new[]
                {
                    new WebSignWorkFlowSigner { Name = "Dana Levi", Email = "dana@example.org", Mobile = "+972501234567", include = true, order = 2 },
                    new WebSignWorkFlowSigner { Name = "Yossi Cohen", Email = "yossi@example.org", Mobile = "", include = false, order = 1 }
                }
            };

            // SaveWorkflowWin.OkButton_Click
            var serializer = new XmlSerializer(typeof(WebSignWorkFlow));
            using (TextWriter writer = new StreamWriter(Path.Combine(wfDirectory, "wf_" + "Board round" + ".xml")))
                serializer.Serialize(writer, wf);

            // LoadWorkflowWin: the names offered, then the one chosen
            var file = Assert.Single(Directory.GetFiles(wfDirectory, "wf_*.xml", SearchOption.TopDirectoryOnly));
            Assert.Equal("Board round", new Regex(@"wf_(.*)\.xml").Match(Path.GetFileName(file)).Groups[1].Value);
            WebSignWorkFlow back;
            using (TextReader reader = new StreamReader(file))
                back = (WebSignWorkFlow)serializer.Deserialize(reader);

            Assert.Equal(wf.ProfileName, back.ProfileName);
            Assert.Equal(SendMethod.Sequential, back.SendMethod);
            Assert.Equal(2, back.Signers.Length);
            Assert.Equal("+972501234567", back.Signers[0].Mobile);
            Assert.True(back.Signers[0].include);
            Assert.Equal(2, back.Signers[0].order);
            Assert.False(back.Signers[1].include);
        }

        [Fact]
        public void AuthorizedRequestsKeepTheTokenAndAskAgainAfter401OrNewCredentials()
        {
            WebSignRest.ResetToken();
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            var seen = new List<string>();
            using (var server = new HttpListener())
            {
                server.Prefixes.Add($"http://127.0.0.1:{port}/");
                server.Start();
                var serving = Task.Run(() =>
                {
                    for (int i = 0; i < 4; i++)
                    {
                        var context = server.GetContext();
                        var auth = context.Request.Headers["Authorization"];
                        seen.Add(auth);
                        // the server expires the first token after one call
                        bool refused = auth == "Bearer token1" && seen.Count > 1;
                        context.Response.StatusCode = refused ? 401 : 200;
                        var body = Encoding.UTF8.GetBytes(refused ? "{\"Message\":\"Authorization has been denied\"}" : "{\"docGuid\":\"00000000-0000-0000-0000-000000000001\"}");
                        context.Response.OutputStream.Write(body, 0, body.Length);
                        context.Response.Close();
                    }
                });

                int tokens = 0;
                var client = new RestClient($"http://127.0.0.1:{port}/");
                var first = client.ExecuteAuthorizedRequest(new RestRequest("api/DocFile", Method.Post), () => "token" + ++tokens);
                var second = client.ExecuteAuthorizedRequest(new RestRequest("api/DocFile", Method.Post), () => "token" + ++tokens);
                WebSignRest.ResetToken();   // as CredentialsWin does when it saves new credentials
                client.ExecuteAuthorizedRequest(new RestRequest("api/DocFile", Method.Post), () => "token" + ++tokens);
                serving.Wait(5000);

                Assert.True(first.IsSuccessful);
                Assert.True(second.IsSuccessful);
                Assert.Equal(3, tokens);
                Assert.Equal(new[] { "Bearer token1", "Bearer token1", "Bearer token2", "Bearer token3" }, seen);
            }
        }

        [Fact]
        public void ErrorMessageIsTheServersElseTheStatus()
        {
            var denied = new RestResponse { StatusCode = HttpStatusCode.Unauthorized, Content = "{\"Message\":\"Authorization has been denied\"}" };
            var badGrant = new RestResponse { StatusCode = HttpStatusCode.BadRequest, Content = "{\"error\":\"invalid_grant\",\"error_description\":\"The user name or password is incorrect.\"}" };
            var noServer = new RestResponse { StatusCode = 0, Content = "", ErrorMessage = "Connection refused" };

            Assert.Equal("Authorization has been denied", denied.GetErrorMessage());
            Assert.Equal("The user name or password is incorrect.", badGrant.GetErrorMessage());
            Assert.Equal("0  Connection refused", noServer.GetErrorMessage());
        }

        [Fact]
        public void PasswordIsEncryptedForTheCurrentUser()
        {
            var cipher = "s3cret pa$$".UserEncrypt();

            Assert.NotEqual("s3cret pa$$", cipher);
            Assert.Equal("s3cret pa$$", cipher.UserDecrypt());
        }

        [Fact]
        public void PositionsSerializeWithTheirObjectKind()
        {
            var json = JsonConvert.SerializeObject(new List<ElementPosition>
            {
                new SigPosition { PageNumber = 1, X = 72.5f, Y = 166, Width = 174, Height = 76, Group = 2 },
                new DigitalSigPosition { PageNumber = 2 },
                new ImagePosition { PageNumber = 2 }
            });

            Assert.StartsWith("[{\"ObjectKind\":\"HWSignature\",\"PageNumber\":1,\"X\":72.5,\"Y\":166.0,\"Width\":174.0,\"Height\":76.0,\"Group\":2}", json);
            Assert.Contains("\"ObjectKind\":\"DigSignature\"", json);
            Assert.Contains("\"ObjectKind\":\"Image\"", json);
        }
    }
}
