/*
 * Collects contact details for each unsigned signer of a PDF and sends the document to a remote
 * web-signing service through three authorized REST calls made in order: upload the file, upload
 * signature and image positions keyed by the returned document guid, then ask for parallel or
 * sequential notifications. On load it adds one SignerControl per distinct unsigned signer name to
 * signersStack and pre-fills email and mobile from a persisted "name|email|mobile" list, which the
 * OK handler can write back. The OK handler runs validation before anything is sent. Positions are
 * produced lazily from signaturesInfo and elementsInfo, and each signature's group comes from the
 * order of its matching signer control.
 */
using NLog;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using Ixnemex.Concord.EE.IExtensions;
using Xceed.Wpf.Toolkit.Panels;

namespace EVVALOR.Concord.WebSign.plugin
{
    public partial class WebMultiSignWin : Window
    {
        #region Members

        private static readonly Logger logger = LogManager.GetLogger("WebMultiSignWin");
        /// <summary>
        /// Requires a leading '+', a first digit of 1-9 and 7 to 14 more digits, so 8 to 15 digits
        /// in all; "+15551234567" matches, while "0501234567" fails for lack of the '+'.
        /// </summary>
        private static readonly Regex rgxMobilePhone = new Regex(@"^\+[1-9]\d{7,14}$", RegexOptions.Compiled);

        // name->email|mobile
        private SortedDictionary<string, string> previousSigners = new SortedDictionary<string, string>();
        /// <summary>
        /// The three inputs are kept unchanged so the terminal window can be opened later with the
        /// same data; elementsInfo may be null.
        /// </summary>
        private readonly string pdfFilePath;
        private readonly IList<SignatureInfo> signaturesInfo;
        private readonly IEnumerable<ElementInfo> elementsInfo;

        public string WorkflowDirectory { get { return _wfDirectory.Value; } }
        /// <summary>
        /// The factory first runs when WorkflowDirectory is read; with PublicationOnly an exception
        /// is not cached, so a later read runs the check again after the setting or folder is
        /// corrected.
        /// </summary>
        private Lazy<string> _wfDirectory = new Lazy<string>(() =>
        {
            logger.Debug("Initializing Workflow directory");

            // %VAR% tokens are expanded; a null setting becomes empty and ends in the
            // ConfigurationErrorsException below.
            var fullDirPath = Environment.ExpandEnvironmentVariables(Properties.Settings.Default.WorkflowDirectory ?? string.Empty);
            if (string.IsNullOrEmpty(fullDirPath))
            {
                throw new ConfigurationErrorsException("Config value for 'WorkflowDirectory' key is not set");
            }

            if (!Directory.Exists(fullDirPath))
            {
                throw new DirectoryNotFoundException($"'{fullDirPath}' not exists");
            }

            return fullDirPath;
        }, System.Threading.LazyThreadSafetyMode.PublicationOnly);


        #endregion Members

        #region Constructors

        /// <summary>
        /// Only stores the inputs and sets the owner; signer controls are built in Window_Loaded,
        /// after the XAML elements exist.
        /// </summary>
        public WebMultiSignWin(string pdfFilePath, IList<SignatureInfo> signaturesInfo, IEnumerable<ElementInfo> elementsInfo = null)
        {
            logger.Trace("=> 'WebMultiSignWin()' constructor");

            this.pdfFilePath = pdfFilePath;
            this.signaturesInfo = signaturesInfo;
            this.elementsInfo = elementsInfo;

            InitializeComponent();
            this.Owner = Application.Current.MainWindow;
        }
        #endregion Constructors

        #region Events

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            logger.Trace("=> 'Window_Loaded()'");

            // check that credentials in the settings exist
            if (!Properties.Settings.Default.HasCredentials())
            {
                // Without stored credentials the user is asked for them; anything but an Ok status
                // requests that the window close.
                var win = new CredentialsWin(this);
                win.ShowDialog();

                if (win.CredentialsStatus != Enums.CredentialsWinStatus.Ok)
                {
                    this.Close();
                }
            }

            // prepare signers
            var signers = signaturesInfo.Where((SignatureInfo si) => !si.IsSigned && !string.IsNullOrEmpty(si.Signer)).Select((SignatureInfo si) => si.Signer).Distinct().ToArray();
            logger.Debug($"Signers:{Environment.NewLine}{string.Join(" | ", signers)}");
            // Each distinct unsigned name gets a control with a 1-based order, so names "A", "B",
            // "A" on unsigned signatures give A with order 1 and B with order 2.
            for (int i = 0; i < signers.Length; i++)
            {
                var signerControl = new SignerControl(signers[i], (short)(i + 1));
                signersStack.Children.Add(signerControl);
            }

            // get previous signers
            foreach (var pss in Properties.Settings.Default.PreviousSigners ?? new System.Collections.Specialized.StringCollection())
            {
                // Each saved entry must hold at least three '|'-separated parts (name, email,
                // mobile); fewer parts throw IndexOutOfRangeException, and a repeated name makes
                // Add throw.
                var splt = pss.Split('|');
                previousSigners.Add(splt[0], splt[1] + "|" + splt[2]);
            }
            foreach (var sc in SignerControls)
            {
                if (previousSigners.ContainsKey(sc.SignerName))
                {
                    // A saved mobile always replaces the control's value, while a saved email is
                    // used only when the control has none.
                    sc.Mobile = previousSigners[sc.SignerName].Split('|')[1];
                    if (sc.Email == string.Empty)
                    {
                        sc.Email = previousSigners[sc.SignerName].Split('|')[0];
                    }
                }
            }
        }

        /// <summary>
        /// Performs a password grant: posts username, decrypted password and grant_type to the
        /// "token" endpoint and returns the access_token field of the JSON reply. It is passed as a
        /// delegate to ExecuteAuthorizedRequest for each call below, and throws
        /// ApplicationException when the request fails.
        /// </summary>
        private string RequestWebSignToken()
        {
            logger.Trace("=> 'RequestWebSignToken()'");
            using var client = new RestClient(Properties.Settings.Default.WebSignDomain);
            var request = new RestRequest("token", Method.Post);
            request.AddParameter("username", Properties.Settings.Default.CSUsername);
            request.AddParameter("password", Extensions.UserDecrypt(Properties.Settings.Default.CSPassEnc));
            request.AddParameter("grant_type", "password");

            var response = client.Execute(request);
            logger.Trace(()=>$"response.StatusCode: {response.StatusCode}");

            if (!response.IsSuccessful)
            {
                var errMsg = response.GetErrorMessage();
                if ((int)response.StatusCode == 0) // no response from the server
                    errMsg += ". please check your internet connection";

                throw new ApplicationException(errMsg);
            }

            return JsonConvert.DeserializeAnonymousType(response.Content, new { access_token = "" }).access_token;

        }

        // handle the Cancel button in window.
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            logger.Trace("=> 'CancelButton_Click()'");

            this.Close();
        }

        // handle set credentials in window.
        private void CredentialsButton_Click(object sender, RoutedEventArgs e)
        {
            logger.Trace("=> 'CredentialsButton_Click()'");

            var win = new CredentialsWin(this);
            win.ShowDialog();
        }

        /// <summary>
        /// Steps run in order: ensure credentials, validate, record that this window was the last
        /// used, optionally persist signers, then the upload chain; any failed check returns before
        /// anything is sent.
        /// </summary>
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            logger.Trace("=> 'OkButton_Click()'");

            if (!Properties.Settings.Default.HasCredentials())
            {
                var win = new CredentialsWin(this);
                win.ShowDialog();

                if (win.CredentialsStatus != Enums.CredentialsWinStatus.Ok)
                {
                    this.Close();
                    return;
                }
            }

            if (!ValidateAllFields())
                return;

            // the top option is the last one used
            Properties.Settings.Default.TerminalMultiSignWinLastUsed = false;
            Properties.Settings.Default.Save();


            if (chkSaveSigner.IsChecked == true)
            {
                foreach (var sc in SignerControls)
                {
                    // Entries for every current control are added or overwritten, included or not,
                    // and other saved names are kept; the SortedDictionary saves the list sorted
                    // by name.
                    previousSigners[sc.SignerName] = sc.Email + "|" + sc.Mobile;
                }
                var newSigners = new System.Collections.Specialized.StringCollection();
                newSigners.AddRange(previousSigners.Select(ps => ps.Key + "|" + ps.Value).ToArray());
                Properties.Settings.Default.PreviousSigners = newSigners;
                Properties.Settings.Default.Save();
            }

            var wc = new WaitCursor();
            try
            {
                using var client = new RestClient(Properties.Settings.Default.WebSignDomain);

                // First call: the PDF goes up as a file named after its file name, and the reply
                // must carry docGuid and signDirectUrl.
                var request = new RestRequest("api/DocFile", Method.Post);
                request.AddFile(Path.GetFileName(this.pdfFilePath), this.pdfFilePath);

                var response = client.ExecuteAuthorizedRequest(request, RequestWebSignToken);
                logger.Debug("'SendPdf' response.StatusCode: {0}", response.StatusCode);

                if (response.IsSuccessful)
                {
                    var fileData = JsonConvert.DeserializeAnonymousType(response.Content, new { docGuid = Guid.Empty, signDirectUrl = string.Empty });
                    var docguid = fileData.docGuid;
                    logger.Debug("Document guid: {0}", docguid);
                    var signDirectUrl = fileData.signDirectUrl;

                    // Second call: the positions go to an endpoint addressed by the guid from the
                    // first reply.
                    request = new RestRequest($"api/DocFile/UploadSignatures/{docguid}", Method.Post);

                    // Nothing is enumerated until ToList; when logging is on, the list is built
                    // once and the same list is both logged and sent.
                    IEnumerable<ElementPosition> positions = ConvertSignaturesToWebSignJson(signaturesInfo);

                    // Add image positions to JSON body
                    positions = positions.Concat(ConvertImagesToWebSignJson(elementsInfo));

                    IList<ElementPosition> jsonElements = null;
                    if (Properties.Settings.Default.LogJsonElements)
                    {
                        jsonElements = positions.ToList();
                        logger.Info(JsonConvert.SerializeObject(jsonElements));
                    }

                    request.AddJsonBody(jsonElements ?? positions.ToList());
                    response = client.ExecuteAuthorizedRequest(request, RequestWebSignToken);

                    if (response.IsSuccessful)
                    {

                        // The radio button picks the endpoint; in the sequential case
                        // ValidateAllFields has already checked that orders are unique.
                        request = new RestRequest((rdoParallel.IsChecked == true) ?
                            $"api/DocFile/SendParallelNotifications/{docguid}" : $"api/DocFile/SendSequentialNotifications/{docguid}",
                            Method.Post);

                        // Only included signers are notified, and each signer's order is sent as
                        // GroupNumber, matching the Group set on the positions.
                        var notifications = SignerControls.Where(sc => sc.IncludeSigner).Select((SignerControl sc) => new MSNotification()
                        {
                            Name = sc.SignerName,
                            Email = sc.Email,
                            MobilePhone = sc.Mobile,
                            GroupNumber = sc.Order
                        }).ToList();

                        request.AddJsonBody(notifications);
                        response = client.ExecuteAuthorizedRequest(request, RequestWebSignToken);

                        if (response.IsSuccessful)
                        {
                            if (chkCopyUrl.IsChecked == true)
                            {
                                // The direct link from the first reply is put on the clipboard
                                // only on full success and only when the box is checked.
                                Clipboard.SetDataObject(signDirectUrl);
                                MessageBox.Show("PDF document was successfully sent for signing through WebSign server, Direct usage link has been copied to the clipboard", "WebSign", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            }
                            else
                            {
                                MessageBox.Show("PDF document was successfully sent for signing through WebSign server", "WebSign", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            }
                        }
                        else
                        {
                            wc.Dispose();
                            MessageBox.Show("Failed to send signer notification through WebSign server. Error: " + response.GetErrorMessage(), "WebSigner Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        }

                    }
                    else
                    {
                        wc.Dispose();
                        MessageBox.Show("Failed to uplaod signatures position to WebSign server. Error: " + response.GetErrorMessage(), "WebSigner Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                else
                {
                    wc.Dispose();
                    MessageBox.Show("Failed to uplaod PDF document to WebSign server. Error: " + response.GetErrorMessage(), "WebSigner Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }

                // Reached after success or after any of the three failure messages, but not after
                // an exception, so the window stays open for another attempt.
                this.Close();
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                wc.Dispose();
                MessageBox.Show($"Failed to uplaod PDF document to WebSign server. Error: {ex.Message}", "WebSign Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // Also runs after each of the earlier Dispose calls made before the error boxes.
                wc.Dispose();
            }

        }



        /// <summary>
        /// Shows a validation message if any of the form fields are in invalid state. This method should be called before closing the dialog on OK button, to ensure all fields are filled validly.
        /// </summary>
        /// <returns>true if all fields are fine. false if at least one filed is invalid.</returns>
        private bool ValidateAllFields()
        {
            logger.Trace("=> 'ValidateAllFields()'");

            var inUsers = SignerControls.Where(sc => sc.IncludeSigner).ToList();

            if (!inUsers.Any())
            {
                MessageBox.Show(this, "At least one signer should be included in the round", "WebSign plugin", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }

            // The length check applies to the name currently shown in the control, not to the
            // initial field value.
            if (inUsers.Any(sc => sc.SignerName.Length < 3))
            {
                MessageBox.Show(this, "Each signer name must include at least 3 characters", "WebSign plugin", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }

            // Empty email is rejected here before IsValidEmailAddress, whose MailAddress
            // constructor would not raise FormatException for it.
            var invalidEmailed = inUsers.FirstOrDefault(sc => sc.Email == string.Empty || !IsValidEmailAddress(sc.Email));
            if (invalidEmailed != null)
            {
                MessageBox.Show(this, "Email not valid for " + invalidEmailed.SignerName + ": (" + invalidEmailed.Email + ")", "WebSign plugin", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }

            // Mobile is optional: an empty value passes, and any other value must match
            // rgxMobilePhone.
            var invalidMobile = inUsers.FirstOrDefault(sc => sc.Mobile != string.Empty && !rgxMobilePhone.IsMatch(sc.Mobile));
            if (invalidMobile != null)
            {
                MessageBox.Show(this, "Mobile phone not valid for " + invalidMobile.SignerName + ": (" + invalidMobile.Email + "): " + invalidMobile.Mobile, "WebSign plugin", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }


            var sameEmails = inUsers.GroupBy(sc => sc.Email).FirstOrDefault(gr => gr.Count() > 1);
            if (sameEmails != null)
            {
                MessageBox.Show(this, "More then one signer has this email address: " + sameEmails.Key, "WebSign plugin", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }

            if (this.rdoSequential.IsChecked == true)
            {
                // Order must be unique only for sequential sending; in parallel mode signers may
                // share a group.
                var sameOrders = inUsers.GroupBy(sc => sc.Order).FirstOrDefault(gr => gr.Count() > 1);
                if (sameOrders != null)
                {
                    MessageBox.Show(this, $"On Sequential send, order value nust be unique for each signer ({sameOrders.Key} is repeating)", "WebSign plugin", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Uses the same filter as Window_Loaded, so each listed signature should have a control.
        /// The signersOrder query is evaluated again for every signature and reads the controls'
        /// InitialSignerFieldValue and Order as they are at that moment.
        /// </summary>
        private IEnumerable<SigPosition> ConvertSignaturesToWebSignJson(IList<SignatureInfo> signaturesInfo)
        {
            logger.Trace("=> 'ConvertSignaturesToWebSignJson()'");
            logger.Trace(() => $"signaturesInfo count: {signaturesInfo?.Count()}");

            var signersOrder = signersStack.Children.OfType<SignerControl>().Select(sc => new { sc.InitialSignerFieldValue, sc.Order });

            foreach (SignatureInfo sig in signaturesInfo.Where((SignatureInfo si) => !si.IsSigned && !string.IsNullOrEmpty(si.Signer)))
            {
                // signer name
                // a) PDF.No.Sig: /Field "John Doe" ==> the whole signer name
                // in this case fields will be filled with the name only
                // b) PDF.No.Sig ==> the signer name with timestam and attached to each other by a space char
                // for the last case we have to split the name first
                // c) Digital signature only. /sig "Company ltd" ==> the whole signer name
                //      DigitalSigPosition: PageNumber, X, Y, Group
                // d) another: "Company /sig company Ltd" Signer="Company"
                if (sig.IsDigitalSignatureOnly)
                {
                    DigitalSigPosition dsPos = new DigitalSigPosition() { PageNumber = sig.PageNumber };
                    dsPos.X = (float)Math.Round(sig.Position.X, 3);
                    // The sent Y is Position.Y plus Height, the opposite edge from Position.Y; Y
                    // 100 with Height 40 gives 140, and every value is rounded to three decimals.
                    dsPos.Y = (float)Math.Round(sig.Position.Y + sig.Position.Height, 3);
                    dsPos.Width = (float)Math.Round(sig.Position.Width, 3);
                    dsPos.Height = (float)Math.Round(sig.Position.Height, 3);
                    // Controls are tried longest initial value first, taking an exact match or a
                    // prefix of the signer text; with controls "Ann" and "Ann Lee", signer "Ann
                    // Lee x" gets the order of "Ann Lee". If nothing matches, First throws and
                    // OkButton_Click's catch reports it.
                    dsPos.Group = signersOrder.OrderByDescending(so => so.InitialSignerFieldValue.Length).First(so => so.InitialSignerFieldValue == sig.Signer || sig.Signer.StartsWith(so.InitialSignerFieldValue)).Order;
                    yield return dsPos;
                }
                else
                {
                    var pos = new SigPosition() { PageNumber = sig.PageNumber };
                    pos.X = (float)Math.Round(sig.Position.X, 3);
                    pos.Y = (float)Math.Round(sig.Position.Y + sig.Position.Height, 3);
                    pos.Width = (float)Math.Round(sig.Position.Width, 3);
                    pos.Height = (float)Math.Round(sig.Position.Height, 3);
                    // Same group lookup as the digital branch; the branches differ only in the
                    // position type created.
                    pos.Group = signersOrder.OrderByDescending(so => so.InitialSignerFieldValue.Length).First(so => so.InitialSignerFieldValue == sig.Signer || sig.Signer.StartsWith(so.InitialSignerFieldValue)).Order;
                    yield return pos;
                }
            }
            yield break;
        }

        private IEnumerable<ImagePosition> ConvertImagesToWebSignJson(IEnumerable<ElementInfo> elementsInfo)
        {
            logger.Trace("=> 'ConvertImagesToWebSignJson()'");
            logger.Trace(() => $"elementsInfo count: {elementsInfo?.Count()}");

            // A null element list yields no image positions, so the Concat in OkButton_Click still
            // works.
            if (elementsInfo == null) yield break;

            // Only image elements that are not yet filled are sent; the Y and rounding rules match
            // those used for signatures.
            foreach (ElementInfo ei in elementsInfo.Where((ElementInfo el) => el.ElementType == ElementInfo.ElenentInfoType.Image && !el.Filled))
            {
                var pos = new ImagePosition() { PageNumber = ei.PageNumber };
                pos.X = (float)Math.Round(ei.Position.X, 3);
                pos.Y = (float)Math.Round(ei.Position.Y + ei.Position.Height, 3);
                pos.Width = (float)Math.Round(ei.Position.Width, 3);
                pos.Height = (float)Math.Round(ei.Position.Height, 3);
                yield return pos;
            }
            yield break;
        }

        /// <summary>
        /// Relies on MailAddress throwing FormatException for malformed text; any other exception
        /// type is not caught here.
        /// </summary>
        bool IsValidEmailAddress(string candidate)
        {
            try
            {
                new MailAddress(candidate);
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        /// <summary>
        /// Parallel mode passes false to each control's order toggle, and sequential mode passes
        /// true.
        /// </summary>
        private void RdoParallel_Checked(object sender, RoutedEventArgs e)
        {
            logger.Trace("=> 'RdoParallel_Checked()'");

            foreach (var sc in SignerControls)
            {
                sc.ToggleOrderControl(false);
            }
        }

        private void RdoSequential_Checked(object sender, RoutedEventArgs e)
        {
            logger.Trace("=> 'RdoSequential_Checked()'");

            foreach (var sc in SignerControls)
            {
                sc.ToggleOrderControl(true);
            }
        }

        /// <summary>
        /// A live query over signersStack, so every read reflects the controls present at that
        /// moment.
        /// </summary>
        public IEnumerable<SignerControl> SignerControls => signersStack.Children.OfType<SignerControl>();

        /// <summary>
        /// Reading WorkflowDirectory can throw the configuration or directory exceptions from the
        /// lazy factory, and nothing here catches them.
        /// </summary>
        private void BtnWorkflow_Click(object sender, RoutedEventArgs e)
        {
            logger.Trace("=> 'BtnWorkflow_Click()'");

            if (SignerControls.Any())
            {
                new SaveWorkflowWin(this, WorkflowDirectory).ShowDialog();
            }
        }

        private void BtnLoadWF_Click(object sender, RoutedEventArgs e)
        {
            logger.Trace("=> 'BtnLoadWF_Click()'");

            new LoadWorkflowWin(this, WorkflowDirectory).ShowDialog();
        }

        /// <summary>
        /// The terminal window is opened only after this one is closed, with the same PDF path,
        /// signatures and elements.
        /// </summary>
        private void BtnTerminal_Click(object sender, RoutedEventArgs e)
        {
            logger.Trace("=> 'BtnTerminal_Click()'");

            this.Close();
            new TerminalMultiSignWin(pdfFilePath, signaturesInfo, elementsInfo).ShowDialog();
        }
    }
    #endregion Events

}
