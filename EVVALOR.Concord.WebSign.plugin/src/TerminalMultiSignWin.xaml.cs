/*
 * Dialog that sends a PDF to a WebSign server for signing at passive terminals, one signer per
 * terminal. When it loads, it builds one TerminalSignerControl per distinct unsigned signer found
 * in the signature fields and pre-fills retrieval codes saved in user settings. On OK it validates
 * the controls and then makes three chained authorized REST calls. The first uploads the file and
 * yields a document GUID, the second posts the signature rectangles, and the third posts the group
 * number and retrieval code of each included signer. Each later call runs only if the one before
 * it succeeded. The signersStack children are the shared state: Window_Loaded fills them, and
 * validation, the JSON converters and the workflow buttons read them.
 */
using Newtonsoft.Json;
using NLog;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using Ixnemex.Concord.EE.IExtensions;
using EVVALOR.Concord.WebSign.plugin.Enums;

namespace EVVALOR.Concord.WebSign.plugin
{
    /// <summary>
    /// Interaction logic for TerminalMultiSignWin.xaml
    /// </summary>
    public partial class TerminalMultiSignWin : Window
    {
        private static readonly NLog.Logger logger = NLog.LogManager.GetLogger("TerminalMultiSignWin");
        /// <summary>
        /// Requires a leading plus, a first digit from 1 to 9, and 7 to 14 more digits, so 8 to 15
        /// digits in all. For example "+12345678" matches, while "+0123456789" and "12345678" do
        /// not.
        /// </summary>
        private static readonly Regex rgxMobilePhone = new Regex(@"^\+[1-9]\d{7,14}$", RegexOptions.Compiled);

        private readonly string pdfFilePath;
        private readonly IList<Ixnemex.Concord.EE.IExtensions.SignatureInfo> signaturesInfo;
        private readonly IEnumerable<ElementInfo> elementsInfo;

        public string WorkflowDirectory { get { return _wfDirectory.Value; } }

        /// <summary>
        /// Keys are signer names, kept sorted. Each value is the second and third '|' fields of a
        /// saved settings entry, joined again with '|'; its first field is later used as the
        /// retrieval code.
        /// </summary>
        private SortedDictionary<string, string> previousSigners = new SortedDictionary<string, string>();

        /// <summary>
        /// Evaluated on the first read of WorkflowDirectory. With PublicationOnly, a factory that
        /// throws is not cached, so fixing the setting or creating the folder lets a later read
        /// succeed without reopening the window.
        /// </summary>
        private System.Lazy<string> _wfDirectory = new System.Lazy<string>(() =>
        {
            logger.Debug("Initializing Workflow directory");
            // The null fallback sends an unset value to the empty check below, because
            // ExpandEnvironmentVariables throws ArgumentNullException on null.
            string wdPath = Environment.ExpandEnvironmentVariables(Properties.Settings.Default.WorkflowDirectory ?? string.Empty);

            if (string.IsNullOrEmpty(wdPath))
            {
                throw new ConfigurationErrorsException($"Config value for '{nameof(Properties.Settings.Default.WorkflowDirectory)}' key is not set");
            }
            if (!Directory.Exists(wdPath))
            {
                throw new DirectoryNotFoundException($"'{wdPath}' not exists");
            }

            return wdPath;
        }, System.Threading.LazyThreadSafetyMode.PublicationOnly);

        /// <summary>
        /// elementsInfo is optional. It is stored so it can be passed unchanged to WebMultiSignWin
        /// if the user switches to the email flow.
        /// </summary>
        public TerminalMultiSignWin(string pdfFilePath, IList<Ixnemex.Concord.EE.IExtensions.SignatureInfo> signaturesInfo, IEnumerable<ElementInfo> elementsInfo = null)
        {
            logger.Trace($"=> '{nameof(TerminalMultiSignWin)}()' constructor");

            this.pdfFilePath = pdfFilePath;
            this.signaturesInfo = signaturesInfo;
            this.elementsInfo = elementsInfo;

            InitializeComponent();

            // Making the main application window the owner keeps this dialog above it and
            // minimizes the two together.
            Owner = Application.Current.MainWindow;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            logger.Trace($"=> '{nameof(Window_Loaded)}()'");

            // Credentials must exist before any server call. If the user leaves the credentials
            // dialog without an Ok status, the window is closed.
            if (!Properties.Settings.Default.HasCredentials())
            {
                var cw = new CredentialsWin(this);
                cw.ShowDialog();
                if (cw.CredentialsStatus != CredentialsWinStatus.Ok)
                {
                    Close();
                }
            }

            // Keeps the distinct names of unsigned fields in first-seen order; names are numbered
            // from 1 in that order, so fields for A, B, A give A group 1 and B group 2.
            var newSigners = signaturesInfo
                .Where(si => !si.IsSigned && !string.IsNullOrEmpty(si.Signer))
                .Select(si => si.Signer)
                .Distinct()
                .ToArray();
            logger.Debug("Signers:" + Environment.NewLine + string.Join(" | ", newSigners));
            for (int i = 0; i < newSigners.Length; i++)
            {
                var tsc = new TerminalSignerControl(newSigners[i], (short)(i + 1));
                signersStack.Children.Add(tsc);
            }

            // Each saved entry must have at least three '|'-separated fields and a name not
            // already added. Otherwise Split indexing or SortedDictionary.Add throws.
            foreach (var kvp in Properties.Settings.Default.PreviousSigners ?? new StringCollection())
            {
                var splited = kvp.Split('|');
                previousSigners.Add(splited[0], $"{splited[1]}|{splited[2]}");
            }

            // Only signers whose name matches a saved key exactly get a pre-filled retrieval code.
            foreach (var sc in SignerControls)
            {
                if (previousSigners.ContainsKey(sc.SignerName))
                {
                    sc.RetrievalCode = previousSigners[sc.SignerName].Split('|')[0];
                }
            }
        }

        /// <summary>
        /// Gets an OAuth-style password-grant token from the "token" endpoint, using the stored
        /// user name and the decrypted stored password. OkButton_Click passes it to
        /// ExecuteAuthorizedRequest as a delegate and does not call it directly.
        /// </summary>
        private string RequestWebSignToken()
        {
            logger.Trace($"=> '{nameof(RequestWebSignToken)}()'");

            using var restClient = new RestClient(Properties.Settings.Default.WebSignDomain);

            var request = new RestRequest("token", Method.Post);
            request.AddParameter("username", Properties.Settings.Default.CSUsername);
            request.AddParameter("password", Properties.Settings.Default.CSPassEnc.UserDecrypt());
            request.AddParameter("grant_type", "password");

            var response = restClient.Execute(request);

            logger.Trace(() => $"response.StatusCode: {response.StatusCode}");
            if (!response.IsSuccessful)
            {
                var errorMsg = RestClientExtensions.GetErrorMessage(response);
                // A status code of 0 means RestSharp got no HTTP response at all, so the hint
                // points to connectivity and not to the credentials.
                if (response.StatusCode == 0) 
                {
                    errorMsg += ". please check your internet connection";
                }
                throw new ApplicationException(errorMsg);
            }

            // Reads just the access_token property of the JSON reply; any other properties are
            // ignored.
            return JsonConvert.DeserializeAnonymousType(response.Content, new { access_token = "" }).access_token;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            logger.Trace($"=> '{nameof(CancelButton_Click)}()'");

            Close();
        }

        /// <summary>
        /// Lets the user change credentials at any time; the dialog's status is not checked here.
        /// </summary>
        private void CredentialsButton_Click(object sender, RoutedEventArgs e)
        {
            logger.Trace($"=> '{nameof(CredentialsButton_Click)}()'");

            var cw = new CredentialsWin(this);
            cw.ShowDialog();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            logger.Trace($"=> '{nameof(OkButton_Click)}()'");

            // Same credentials guard as on load. It matters if settings were cleared while the
            // window was open.
            if (!Properties.Settings.Default.HasCredentials())
            {
                var cw = new CredentialsWin(this);
                cw.ShowDialog();
                if (cw.CredentialsStatus != CredentialsWinStatus.Ok)
                {
                    Close();
                    return;
                }
            }

            if (!ValidateAllFields()) return;

            // The setting is saved before the upload starts, so it stays set even if sending
            // fails.
            Properties.Settings.Default.TerminalMultiSignWinLastUsed = true;
            Properties.Settings.Default.Save();

            using (var wc = new WaitCursor())//used to restore the old cursor on exit of function
            {
                try
                {
                    using var restClient = new RestClient(Properties.Settings.Default.WebSignDomain);

                    var request = new RestRequest("api/DocFile", Method.Post);
                    // The PDF goes up as a multipart file part whose name is the file name.
                    request.AddFile(Path.GetFileName(pdfFilePath), pdfFilePath);
                    var response = restClient.ExecuteAuthorizedRequest(request, RequestWebSignToken);

                    logger.Debug("'SendPdf' response.StatusCode: {0}", response.StatusCode);
                    if (response.IsSuccessful)
                    {
                        // Only docGuid is used after this; it keys both following requests.
                        var responseJsonBody = JsonConvert.DeserializeAnonymousType(response.Content, new { docGuid = Guid.Empty, signDirectUrl = "" });
                        var docGuid = responseJsonBody.docGuid;
                        logger.Debug("Document guid: {0}", docGuid);

                        var signDirectUrl = responseJsonBody.signDirectUrl;

                        var requestSigPositions = new RestRequest($"api/DocFile/UploadSignatures/{docGuid}", Method.Post);
                        IEnumerable<ElementPosition> sigPositions = ConvertSignaturesToWebSignJson(signaturesInfo);
                        IList<ElementPosition> sigToLog = null;
                        // When logging is on, the lazy sequence is turned into a list once, and
                        // that list is used for both the log and the request body. This avoids
                        // running the converter twice.
                        if (Properties.Settings.Default.LogJsonElements)
                        {
                            sigToLog = sigPositions.ToList();
                            logger.Info(JsonConvert.SerializeObject(sigToLog));
                        }
                        requestSigPositions.AddJsonBody(sigToLog ?? sigPositions.ToList());
                        response = restClient.ExecuteAuthorizedRequest(requestSigPositions, RequestWebSignToken);

                        if (response.IsSuccessful)
                        {
                            var requestTerminalParams = new RestRequest($"api/DocFile/SendToMultiSignersPassiveTerminal/{docGuid}", Method.Post);
                            // ToList forces the lazy converter to run here, against the controls
                            // as they are now, before the body is serialized.
                            var terminalParams = ConvertTerminalsParamsToWebSignJson().ToList();
                            if (Properties.Settings.Default.LogJsonElements)
                            {
                                logger.Info(JsonConvert.SerializeObject(terminalParams));
                            }
                            requestTerminalParams.AddJsonBody(terminalParams);
                            response = restClient.ExecuteAuthorizedRequest(requestTerminalParams, RequestWebSignToken);

                            if (response.IsSuccessful)
                            {
                                MessageBox.Show($"PDF document was successfully sent for signing through WebSign server", "WebSign", MessageBoxButton.OK, MessageBoxImage.Information);
                            }
                            else
                            {
                                // The wait cursor is disposed early so the normal cursor shows
                                // while the error box is open; the same is done before each
                                // failure message.
                                wc.Dispose();
                                MessageBox.Show($"Failed to link document to Passive Terminal through WebSign server. Error: {RestClientExtensions.GetErrorMessage(response)}", "WebSigner Error", MessageBoxButton.OK, MessageBoxImage.Error);
                            }
                        }
                        else
                        {
                            wc.Dispose();
                            MessageBox.Show($"Failed to uplaod signatures position to WebSign server. Error: {RestClientExtensions.GetErrorMessage(response)}", "WebSigner Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                    else
                    {
                        wc.Dispose();
                        MessageBox.Show($"Failed to uplaod PDF document to WebSign server. Error: {RestClientExtensions.GetErrorMessage(response)}", "WebSigner Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }

                    // Reached after success and after any of the three reported failures, so the
                    // window closes either way. Only an exception keeps it open for another try.
                    Close();

                    return;
                }
                catch (Exception ex)
                {
                    logger.Error(ex);

                    wc.Dispose();

                    MessageBox.Show($"Failed to uplaod PDF document to WebSign server. Error: {ex.Message}", "WebSign Error", MessageBoxButton.OK, MessageBoxImage.Error);

                    return;
                }
            }
        }
        /// <summary>
        /// Yields one terminal entry for each included signer control, in stack order. The entry
        /// carries the control's group number and retrieval code, with UrlParameters left null.
        /// </summary>
        private IEnumerable<MSPassiveTerminal> ConvertTerminalsParamsToWebSignJson()
        {
            logger.Trace($"=> '{nameof(ConvertTerminalsParamsToWebSignJson)}()'");

            foreach (var sc in SignerControls.Where(sc => sc.IncludeSigner))
            {
                yield return new MSPassiveTerminal
                {
                    GroupNumber = sc.GroupNum,
                    RetrievalCode = sc.RetrievalCode,
                    UrlParameters = null
                };
            }
        }

        /// <summary>
        /// Checks run in order and stop at the first failure, showing a message owned by this
        /// window. The checks are: at least one included signer, names of 3 or more characters,
        /// retrieval codes of 5 or more characters, and no shared code. For example, codes "12345"
        /// and "12345" form one group of two, and "12345" is reported.
        /// </summary>
        private bool ValidateAllFields()
        {
            logger.Trace($"=> '{nameof(ValidateAllFields)}()'");

            var terminalSignerControls = SignerControls.Where(sc => sc.IncludeSigner).ToList();
            if (!terminalSignerControls.Any())
            {
                MessageBox.Show(this, $"At least one signer should be included in the round", "WebSign plugin", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }
            if (terminalSignerControls.Any(sc => sc.SignerName.Length < 3))
            {
                MessageBox.Show(this, $"Each signer name must include at least 3 characters", "WebSign plugin", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }
            if (terminalSignerControls.Any(sc => sc.RetrievalCode.Length < 5))
            {
                MessageBox.Show(this, $"Each retrieval code must include at least 5 characters", "WebSign plugin", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }
            var same = terminalSignerControls
                .GroupBy(sc => sc.RetrievalCode)
                .FirstOrDefault(gr => gr.Count() > 1);
            if (same != null) 
            {
                MessageBox.Show(this, $"More then one signer has this Retrieval Code: {same.Key}", "WebSign plugin", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Resolves each field's group by finding the SignerControl whose InitialSignerFieldValue
        /// equals the field's signer exactly, and uses that control's Order.
        /// </summary>
        private IEnumerable<SigPosition> ConvertSignaturesToWebSignJsonBySignerOrder(IList<Ixnemex.Concord.EE.IExtensions.SignatureInfo> signaturesInfo)
        {
            logger.Trace($"=> '{nameof(ConvertSignaturesToWebSignJson)}()'");
            logger.Trace(() => "signaturesInfo count: " + signaturesInfo?.Count());

            // This projection is lazy, so the stack children are read again for each field that is
            // yielded.
            var signersOrder = signersStack.Children.OfType<SignerControl>().Select(sc => new { sc.InitialSignerFieldValue, sc.Order });

            foreach (var sig in signaturesInfo.Where(si => !si.IsSigned && !string.IsNullOrEmpty(si.Signer)))
            {
                yield return new SigPosition
                {
                    PageNumber = sig.PageNumber,
                    X = (float)Math.Round(sig.Position.X, 3),
                    Y = (float)Math.Round(sig.Position.Y + sig.Position.Height, 3),
                    Width = (float)Math.Round(sig.Position.Width, 3),
                    Height = (float)Math.Round(sig.Position.Height, 3),
                    Group = signersOrder.First(so => so.InitialSignerFieldValue == sig.Signer).Order,
                };
            }
        }
        /// <summary>
        /// Yields one position for each unsigned field that has a signer. Digital-only fields are
        /// yielded as DigitalSigPosition and the rest as SigPosition, with the same geometry in
        /// both.
        /// </summary>
        private IEnumerable<SigPosition> ConvertSignaturesToWebSignJson(IList<Ixnemex.Concord.EE.IExtensions.SignatureInfo> signaturesInfo)
        {
            logger.Trace($"=> '{nameof(ConvertSignaturesToWebSignJson)}()'");
            logger.Trace(() => "signaturesInfo count: " + signaturesInfo?.Count());

            foreach (var sig in signaturesInfo.Where(si => !si.IsSigned && !string.IsNullOrEmpty(si.Signer)))
            {
                // Only the derived type differs between the branches, so the serialized body can
                // tell digital-only fields apart.
                if (sig.IsDigitalSignatureOnly)
                {
                    yield return new DigitalSigPosition
                    {
                        PageNumber = sig.PageNumber,
                        X = (float)Math.Round(sig.Position.X, 3),
                        Y = (float)Math.Round(sig.Position.Y + sig.Position.Height, 3),
                        Width = (float)Math.Round(sig.Position.Width, 3),
                        Height = (float)Math.Round(sig.Position.Height, 3),
                        Group = SignerControls.OrderByDescending(sc => sc.InitialSignerFieldValue.Length).FirstOrDefault(sc => sc.InitialSignerFieldValue.Equals(sig.Signer) || sig.Signer.StartsWith(sc.InitialSignerFieldValue)).GroupNum,
                    };
                }
                else
                {
                    yield return new SigPosition
                    {
                        PageNumber = sig.PageNumber,
                        X = (float)Math.Round(sig.Position.X, 3),
                        Y = (float)Math.Round(sig.Position.Y + sig.Position.Height, 3),
                        Width = (float)Math.Round(sig.Position.Width, 3),
                        Height = (float)Math.Round(sig.Position.Height, 3),
                        Group = SignerControls.OrderByDescending(sc => sc.InitialSignerFieldValue.Length).FirstOrDefault(sc => sc.InitialSignerFieldValue.Equals(sig.Signer) || sig.Signer.StartsWith(sc.InitialSignerFieldValue)).GroupNum,
                    };
                }
            }
        }

        /// <summary>
        /// Converts image elements not yet filled into positions with the same rounding and Y rule
        /// as signatures. A null input yields an empty sequence.
        /// </summary>
        private IEnumerable<ImagePosition> ConvertImagesToWebSignJson(IEnumerable<ElementInfo> elementsInfo)
        {
            logger.Trace($"=> '{nameof(ConvertImagesToWebSignJson)}()'");
            logger.Trace(() => "elementsInfo count: " + elementsInfo?.Count());

            if (elementsInfo == null) yield break;

            foreach (var el in elementsInfo.Where(el => el.ElementType == ElementInfo.ElenentInfoType.Image && !el.Filled))
            {
                yield return new ImagePosition
                {
                    PageNumber = el.PageNumber,
                    X = (float)Math.Round(el.Position.X, 3),
                    Y = (float)Math.Round(el.Position.Y + el.Position.Height, 3),
                    Width = (float)Math.Round(el.Position.Width, 3),
                    Height = (float)Math.Round(el.Position.Height, 3),
                };
            }
        }

        /// <summary>
        /// Uses the MailAddress constructor as the parser. A FormatException from it means the
        /// candidate is invalid.
        /// </summary>
        private bool IsValidEmailAddress(string candidate)
        {
            try
            {
                new System.Net.Mail.MailAddress(candidate);
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        /// <summary>
        /// A live view that reads signersStack again on each enumeration and keeps only
        /// TerminalSignerControl children, in stack order.
        /// </summary>
        public IEnumerable<TerminalSignerControl> SignerControls => signersStack.Children.OfType<TerminalSignerControl>();

        private void BtnWorkflow_Click(object sender, RoutedEventArgs e)
        {
            logger.Trace($"=> '{nameof(BtnWorkflow_Click)}()'");

            // The save dialog opens only when at least one SignerControl child exists. Reading
            // WorkflowDirectory can throw if the folder setting is missing or the folder does not
            // exist.
            if (signersStack.Children.OfType<SignerControl>().Any())
            {
                new SaveWorkflowWin(this, WorkflowDirectory).ShowDialog();
            }
        }

        private void BtnLoadWF_Click(object sender, RoutedEventArgs e)
        {
            logger.Trace($"=> '{nameof(BtnLoadWF_Click)}()'");

            // The load dialog gets this window and the workflow folder; the same WorkflowDirectory
            // exceptions apply.
            new LoadWorkflowWin(this, WorkflowDirectory).ShowDialog();
        }

        private void BtnWebSignEmail_Click(object sender, RoutedEventArgs e)
        {
            logger.Trace($"=> '{nameof(BtnWebSignEmail_Click)}()'");

            // This window is closed first. The email-based window then gets the same PDF path,
            // signature list and elements, and ShowDialog blocks this handler until that window
            // closes.
            Close();
            var webMultiSignWin = new WebMultiSignWin(
                                pdfFilePath: pdfFilePath,
                                signaturesInfo: signaturesInfo,
                                elementsInfo: elementsInfo);
            webMultiSignWin.ShowDialog();
        }
    }
}
