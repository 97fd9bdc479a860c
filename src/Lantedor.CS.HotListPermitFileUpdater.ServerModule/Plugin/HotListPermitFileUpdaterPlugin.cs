/*
 * Fetches a hot list or permit file over HTTP, FTP or SFTP when the configured schedule custom
 * event arrives, then runs the special-list splitter on it. The order of calls matters:
 * OnPluginLoaded calls Start, Start sets a default configuration and the role entity, hooks the
 * engine events, and only then loads the stored configuration. Each transfer writes to a ".tmp"
 * file beside the target path and copies it over the target only after the transfer has finished.
 * Success and failure are reported as configured custom events and as a "Status" plugin state
 * entry. _pluginConfig and _roleEntity are shared by every path; the configuration is reloaded
 * whenever the role entity is invalidated by a non-local update.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Cache;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using Lantedor.CS.HotListPermitFileUpdater.Common;
using Lantedor.CS.HotListPermitFileUpdater.Common.Globals;
using Lantedor.CS.HotListPermitFileUpdater.Common.Helpers;
using Lantedor.CS.HotListPermitFileUpdater.Common.Validators;
using Lantedor.CS.HotListPermitFileUpdater.ServerModule.Services;
using Lantedor.Sdk;
using Lantedor.Sdk.Entities;
using Lantedor.Sdk.Entities.CustomEvents;
using Lantedor.Sdk.Plugin;
using Renci.SshNet;
using Renci.SshNet.Common;
namespace Lantedor.CS.HotListPermitFileUpdater.ServerModule.Plugin
{    
    /// <summary>
    /// Links this plugin class to the descriptor type that supplies its identifier, name and
    /// description.
    /// </summary>
    [PluginProperty(typeof (HotListPermitFileUpdaterPluginDescriptor))]

    public class HotListPermitFileUpdaterPlugin : Sdk.Plugin.Plugin
    {
        #region Fields

        /// <summary>
        /// Starts as a default Config in Start, before any handler is hooked, so handlers never see
        /// null. LoadPluginConfig replaces it only when loading returns a non-null result;
        /// otherwise the previous values stay in use.
        /// </summary>
        private Config _pluginConfig;
        /// <summary>
        /// Role entity for this plugin's guid; the `as` cast gives null when the entity is not a
        /// Role. It supplies encrypted secrets from its restricted configuration and is passed to
        /// the configuration loader.
        /// </summary>
        private Role _roleEntity;
        /// <summary>
        /// Built once in the constructor and used only after a download that reported success.
        /// </summary>
        private readonly SpecialListSplitterService _specialListSplitterService;
        #endregion

        #region Constructor

        public HotListPermitFileUpdaterPlugin()
        {
            // Registered before Start so dependent assemblies can be found in the plugin folder
            // from the first call; Dispose removes it.
            AppDomain.CurrentDomain.AssemblyResolve += OnCurrentDomainAssemblyResolve;
            _specialListSplitterService = new SpecialListSplitterService();
        }
        #endregion

        #region Properties

        public static string Path => System.IO.Path.GetDirectoryName(Assembly.GetAssembly(typeof(HotListPermitFileUpdaterPlugin)).Location);

        /// <summary>
        /// Only custom events are subscribed. OnEngineEventReceived then narrows them further to
        /// the configured schedule event id.
        /// </summary>
        private readonly List<EventType> _supportedEventTypes = new List<EventType>()
        {
            EventType.CustomEvent
        };
        public override List<EventType> SupportedEventSubscription => _supportedEventTypes;

        #endregion

        #region Methods

        /// <summary>
        /// Copies the current target to "&lt;path&gt; M-D-YYYY Hh Mm Ss.bak" with unpadded numbers,
        /// so minute 5 becomes "5m". File.Copy does not overwrite here: a second backup in the same
        /// second, or a missing target on the first run, throws, and the error is only logged. The
        /// download still goes ahead.
        /// </summary>
        public void DoBackup()
        {
            // Date and time for Backup file
            var now = DateTime.Now;

            try
            {
                var backupName = _pluginConfig.HotListPermitPath + " " + now.Month + "-" + now.Day + "-" + now.Year+ " " + now.Hour + "h" + now.Minute + "m" + now.Second + ".bak";
                    File.Copy(_pluginConfig.HotListPermitPath, backupName);
                    Logger.TraceInformation("Backup of the list " + _pluginConfig.HotListPermitPath + " have been made : " + backupName);
            }
            catch (Exception Ex)
            {
                Logger.TraceError("HotListPermitFileUpdaterPlugin.DoBackup() - Error while creating the backup file ! Error : " + Ex.Message);
            }
        }

        /// <summary>
        /// Runs one update: optional backup, a transfer chosen by TransferMethod, then the split. A
        /// failed split is logged and not rethrown, so the newly copied file stays in place.
        /// </summary>
        public void DownloadFile()
        {
            Logger.TraceDebug("Entering DownloadFile");            
            // Sets the "Status" entry to an empty, non-warning value before this run, so a warning
            // from an earlier run does not remain.
            ModifyPluginState(new PluginStateEntry("Status", "") {IsWarning = false});
            // The backup is taken before the transfer, so the .bak file holds the list as it was
            // before this update.
            if (_pluginConfig.KeepBackup)
            {
                DoBackup();
            }

            var updated = false;
            switch (_pluginConfig.TransferMethod)
            {
                case TransferMethod.Http:
                    updated = TryDownloadViaHttp();
                    break;
                case TransferMethod.Ftp:
                    updated = TryDownloadViaFtp();
                    break;
                case TransferMethod.Sftp:
                    updated = TryDownloadViaSftp();
                    break;
                // An unrecognised transfer method raises the fail event and returns before the
                // split.
                default:
                    Logger.TraceError("Error with the connection protocol (HTTP or FTP)");
                    RaiseEvent(_pluginConfig.FailEvent, "Failed to download the file ");
                    Logger.TraceError("The Fail Event flag have been raised.");
                    return;
            }

            // `updated` is false whenever a parameter check or the transfer fails, so the splitter
            // does not run after a failed download.
            if (!updated) return;

            try
            {
                _specialListSplitterService.Split(_pluginConfig.SpecialListTag, _pluginConfig.HotListPermitPath, Logger);
            }
            catch (Exception exception)
            {
                Logger.TraceError(exception, "Special list split was unsuccessful.");
            }
        }

        /// <summary>
        /// An id of zero or below means no event is configured, so nothing is raised. The event is
        /// raised with the system configuration entity as its source.
        /// </summary>
        public void RaiseEvent(int id, string logInfo)
        {
            if (id > 0) Engine.ActionManager.RaiseCustomEvent(new CustomEventId(id), SdkGuids.SystemConfiguration);
        }

        /// <summary>
        /// Any exception here is logged as fatal and swallowed. Handlers hooked before the failure
        /// stay hooked.
        /// </summary>
        public void Start()
        {
            Logger.TraceDebug("Entering HotListPermitFileUpdater Plugin - Function: Start() Start");

            try
            {
                ModifyPluginState(new PluginStateEntry("PluginStart", "The plugin has started!"));
                _roleEntity = Engine.GetEntity(PluginGuid) as Role;
                Engine.GetEntity(SdkGuids.SystemConfiguration);

                // The default is assigned before the handlers are hooked at the next lines, so an
                // event that arrives before LoadPluginConfig finishes still finds a non-null
                // configuration.
                _pluginConfig = new Config();

                Engine.EntityInvalidated += OnEngineEntityInvalidated;
                Engine.EventReceived += OnEngineEventReceived;

                LoadPluginConfig();
            }
            catch (Exception ex)
            {
                Logger.TraceFatal("Error in HotListPermitFileUpdater.Start() : Method Failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Removing a delegate that was never added is a no-op in .NET, so this is harmless even if
        /// Start failed before hooking the handlers. The base Dispose is not called.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // You should unregister everything that you registered to in Start
            AppDomain.CurrentDomain.AssemblyResolve -= OnCurrentDomainAssemblyResolve;
            Engine.EntityInvalidated -= OnEngineEntityInvalidated;
            Engine.EventReceived -= OnEngineEventReceived;
        }

        protected override void OnPluginLoaded()
        {
            try
            {
				// Ensure that the plugin is initialized after the directory manager, otherwise your engine calls won't work.
                Engine.GetEntity(SdkGuids.SystemConfiguration);
                Logger.TraceInformation("HotListPermitFileUpdater plugin starting....");
                Start();
            }
            catch (Exception e)
            {
                Logger.TraceFatal(e.ToString());
            }
        }

        /// <summary>
        /// Report queries are accepted and ignored.
        /// </summary>
        protected override void OnQueryReceived(Lantedor.Sdk.EventsArgs.ReportQueryReceivedEventArgs args)
        {
        }

        /// <summary>
        /// Returns true only after the whole response has been written to the .tmp file and copied
        /// over the target. Every failure, whether a check, a null stream or an exception, raises
        /// the fail event and returns false.
        /// </summary>
        private bool TryDownloadViaFtp()
        {
            try
            {
                Logger.TraceDebug("Download via FTP from {0} user {1}",  _pluginConfig.Url, _pluginConfig.Username);
                if (!CheckFtpParameters()) {
                    RaiseEvent(_pluginConfig.FailEvent, "Failed to download the file ");
                    return false;
                }
                var request = (FtpWebRequest)WebRequest.Create(_pluginConfig.Url);
                request.Method = WebRequestMethods.Ftp.DownloadFile;
                request.KeepAlive = false;
                // The return value of TryGetPrivateValue is ignored. A null passphrase means no
                // stored secret, so the plain configured password is used instead.
                _roleEntity.RestrictedConfiguration.TryGetPrivateValue(SecretsGlobals.PasswordEncryptionPassphraseKey, out var passphrase);
                request.Credentials = passphrase != null ? new NetworkCredential(_pluginConfig.Username, passphrase) :
                    new NetworkCredential(_pluginConfig.Username, _pluginConfig.Password);
                request.CachePolicy = new HttpRequestCachePolicy(HttpRequestCacheLevel.Revalidate);

                using (var response = (FtpWebResponse) request.GetResponse())
                {
                    // Safety check because we don't want the downloaded file to be larger than 400MB because we don't want to erase partially the file
                    if (response.ContentLength > FileGlobals.MaxFileSizeInBytes) throw new InvalidOperationException("The file size is too large");

					Logger.TraceDebug("Status Code : " + response.StatusCode);
					Logger.TraceDebug("Status Description : " + response.StatusDescription);

					// When the server gives no body stream, this is reported as a server error and
					// nothing on disk is touched.
					var stream = response.GetResponseStream();
					if (stream is null)
					{
						ModifyPluginState(new PluginStateEntry("Status", "There was an error with the download server. Error : " + response.StatusCode + " : " + response.StatusDescription) { IsWarning = true });
						Logger.TraceError("There was an error with the download server. Error : " + response.StatusCode + " : " + response.StatusDescription);
						RaiseEvent(_pluginConfig.FailEvent, "Failed to download the file ");
						Logger.TraceError("The Fail Event flag have been raised.");
						return false;
					}

					using (stream)
                    {
						if (File.Exists(_pluginConfig.HotListPermitPath + ".tmp")) File.Delete(_pluginConfig.HotListPermitPath + ".tmp");
						// Writing to the temporary file means an exception partway through leaves
						// the current target untouched. The catch below then reports the failure.
						using (var outputStream = new FileStream(_pluginConfig.HotListPermitPath + ".tmp", FileMode.Create))
						{
							var buffer = new byte[2048];
							// Copies in 2048-byte chunks until Read returns 0, which marks the end
							// of the stream.
							var read = stream.Read(buffer, 0, buffer.Length);
							while (read > 0)
							{
								outputStream.Write(buffer, 0, read);
								read = stream.Read(buffer, 0, buffer.Length);
							}
						}

						if (File.Exists(_pluginConfig.HotListPermitPath + ".tmp"))
						{
							// The copy overwrites the target. The .tmp file stays on disk until
							// the next run deletes it.
							File.Copy(_pluginConfig.HotListPermitPath + ".tmp", _pluginConfig.HotListPermitPath, true);
						}
					}

					Logger.TraceInformation("Download Completed.");
                    RaiseEvent(_pluginConfig.SuccessEvent, "The file have been downloaded successfully.");
                    Logger.TraceInformation("The Success Event flag have been raised.");
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.TraceError("HotListPermitFileUpdater.DownloadFile() - An error occured while trying to download the file  : " + ex.Message);
                Logger.TraceError("The Fail Event flag have been raised.");

                RaiseEvent(_pluginConfig.FailEvent, "Failed to downloaded the file using FTP error : " + ex.Message);
                ModifyPluginState(new PluginStateEntry("Status", "" + ex.Message){IsWarning = true});
                // Drains and closes any error response carried by a WebException.
                WebExceptionCleanUp(ex);
                return false;
            }
        }

        /// <summary>
        /// Splits the URL into host and file name. The host must pass the FTP pattern, and the file
        /// name must end in .txt or .csv. On failure it only sets a warning and returns false; the
        /// caller raises the fail event.
        /// </summary>
        private bool CheckFtpParameters()
        {
            var (host, fileName) = PathSplitterHelper.SplitFilenameAndPath(_pluginConfig.Url);
            if (!RegexValidators.isFtpRegex(host))
            {
                ModifyPluginState(new PluginStateEntry("Status", "The FTP hostname is invalid.") { IsWarning = true });
                return false;
            }
            if (!RegexValidators.IsTxtOrCsvRegex(fileName))
            {
                ModifyPluginState(new PluginStateEntry("Status", "The file extension must be either .txt or .csv") { IsWarning = true });
                return false;
            }
            return true;
        }

        /// <summary>
        /// Acts only on a WebException that carries a response. The body is read and discarded
        /// before both the stream and the response are closed. readBytes becomes true exactly when
        /// the first Read returned data, since the flag is set inside the loop that the first
        /// positive read enters.
        /// </summary>
        void WebExceptionCleanUp(Exception ex)
        {
            var webEx = ex as WebException;
            if (webEx?.Response == null) return;
            using (var stream = webEx.Response.GetResponseStream())
            {
                if (stream == null) return ;
                var readBytes = false;
                var buffer = new byte[2048];
                var read = stream.Read(buffer, 0, buffer.Length);
                while (read > 0)
                {
                    read = stream.Read(buffer, 0, buffer.Length);
                    readBytes = true;
                }

                stream.Close();
                if (readBytes)
                {
                    Logger.TraceError("Partial response data was recieved.");
                }
            }
            webEx.Response.Close();
        }

        /// <summary>
        /// First probes the URL with a HEAD request through RequestWeb, then downloads
        /// synchronously to the .tmp file and copies it over the target. Exceptions, including
        /// WebException for non-success HTTP codes thrown by GetResponse, land in the catch and
        /// return false.
        /// </summary>
        private bool TryDownloadViaHttp()
        {
            Logger.TraceDebug("Entering DownloadViaHTTP");
            try
            {
                if (!CheckHttpParameters()) {
                    RaiseEvent(_pluginConfig.FailEvent, "Failed to download the file ");
                    return false;
                }
                if (RequestWeb())
                {
                    _roleEntity.RestrictedConfiguration.TryGetPrivateValue(SecretsGlobals.PasswordEncryptionPassphraseKey, out var passphrase);
                    using var webClient = new WebClient
                    {
                        Credentials = passphrase != null
                            ? new NetworkCredential(_pluginConfig.Username, passphrase)
                            : new NetworkCredential(_pluginConfig.Username, _pluginConfig.Password)
                    };
                    // DownloadFileCompleted is raised only by the asynchronous download methods,
                    // so this subscription never fires for the synchronous call below. The
                    // explicit call to OnDownloadCompleted is what raises the success event.
                    webClient.DownloadFileCompleted +=
                        OnDownloadCompleted;
                    // Blocks until the file is fully written. If it throws, the copy is skipped
                    // and the target keeps its old content.
                    webClient.DownloadFile(new Uri(_pluginConfig.Url), _pluginConfig.HotListPermitPath + ".tmp");
                    File.Copy(_pluginConfig.HotListPermitPath + ".tmp", _pluginConfig.HotListPermitPath, true);
                    OnDownloadCompleted(webClient, new AsyncCompletedEventArgs(null, false, null));
                    Logger.TraceInformation("The download is initializing.");
                    return true;
                }

                // Reached when RequestWeb returned false, either because the status text was not
                // "OK" or because the advertised size was too large.
                ModifyPluginState(new PluginStateEntry("Status", "There is an error with the download server") { IsWarning = true });
                Logger.TraceError("There is an error with the download server.");
                RaiseEvent(_pluginConfig.FailEvent, "Failed to download the file ");
                Logger.TraceError("The Fail Event flag have been raised.");
                return false;
            }
            catch(Exception ex)
            {
                ModifyPluginState(new PluginStateEntry("Status", "There is an error with the download server. Error : " + ex.Message) { IsWarning = true });
                Logger.TraceError("There is an error with the download server. Error : " + ex.Message);
                RaiseEvent(_pluginConfig.FailEvent, "Failed to download the file ");
                Logger.TraceError("The Fail Event flag have been raised.");
                ModifyPluginState(new PluginStateEntry("Status", "" + ex.Message){IsWarning = true});
                return false;
            }
        }

        /// <summary>
        /// Same checks as CheckFtpParameters, but the host must pass the URL pattern instead of the
        /// FTP pattern.
        /// </summary>
        private bool CheckHttpParameters()
        {
            var (host, fileName) = PathSplitterHelper.SplitFilenameAndPath(_pluginConfig.Url);
            if (!RegexValidators.isUrlRegex(host))
            {
                ModifyPluginState(new PluginStateEntry("Status", "The HTTP hostname is invalid.") { IsWarning = true });
                return false;
            }
            if (!RegexValidators.IsTxtOrCsvRegex(fileName))
            {
                ModifyPluginState(new PluginStateEntry("Status", "The file extension must be either .txt or .csv"){IsWarning = true});
                return false;
            }
            return true;
        }

        /// <summary>
        /// Validates SftpHost and SftpPath, builds the connection, checks the remote size,
        /// downloads to the .tmp file, then copies it over the target. The success event is raised
        /// as soon as DownloadFile returns, before the disconnect and the copy.
        /// </summary>
        private bool TryDownloadViaSftp()
        {
            try
            {
                if (!CheckSftpParameters()) {
                    RaiseEvent(_pluginConfig.FailEvent, "Failed to download the file ");
                    return false;
                }
                ConnectionInfo connectionInfo = SetupConnectionInfo();
                // Null comes only from a certificate mode whose certificate file is missing.
                // SetupConnectionInfo has already raised the fail event and set the warning, so
                // this only logs.
                if (connectionInfo == null)
                {
                    Logger.TraceWarning("Connection info is null.");
                    return false;
                }
                // The using declaration disposes the client when the method exits, including on
                // exceptions thrown after Connect.
                using var sftpClient = new SftpClient(connectionInfo);
                sftpClient.Connect();
                //case when the hotlist is at 400Mo
                var fileAttributes = sftpClient.GetAttributes(_pluginConfig.SftpPath);
                // The size is read from the server before any local file is created, so an
                // oversized file never touches the .tmp file or the target.
                if (fileAttributes.Size > FileGlobals.MaxFileSizeInBytes)
                {
                    ModifyPluginState(new PluginStateEntry("Status", "The file size is too big."){IsWarning = true});
                    RaiseEvent(_pluginConfig.FailEvent, "Failed to download the file because the file size is too big.");
                    return false;
                }

                var tmpFile = _pluginConfig.HotListPermitPath + ".tmp";
                if (File.Exists(tmpFile)) File.Delete(tmpFile);
                using (var outputStream = new FileStream(tmpFile, FileMode.Create, FileAccess.ReadWrite))
                {
                    sftpClient.DownloadFile(_pluginConfig.SftpPath, outputStream);
                    
                    Logger.TraceDebug("Download Completed.");
                    RaiseEvent(_pluginConfig.SuccessEvent, "Successfully downloaded the file.");
                    Logger.TraceInformation("Successfully downloaded the file.");
                    ModifyPluginState(new PluginStateEntry("Status", "Successfully downloaded the file on " + DateTime.Now) { IsWarning = false });
                }
                    
                sftpClient.Disconnect();
                var file = new FileInfo(tmpFile);
                // A zero-length download is not copied, so an empty transfer leaves the existing
                // target in place.
                if (file.Exists && file.Length > 0)
                {
                    file.CopyTo(_pluginConfig.HotListPermitPath, true);
                }
                return true;
            }
            catch (SshAuthenticationException ex)
            {
                SetError(ex.Message);

                return false;
            }
            catch (Exception ex)
            {
                string message;
                // This text matches the exception thrown in SetupConnectionInfo when DNS returns
                // no IPv4 address. A name that does not resolve at all makes Dns.GetHostEntry
                // throw a SocketException, which takes the else branch.
                if (ex.Message == "Host is invalid")
                {
                    message = "Unable to resolve DNS of the provided host.";
                    SetError(message);
                }
                else
                {
                    // Concatenating the exception itself puts its type, message and stack trace in
                    // the state entry and the log.
                    message = "Failed to download the file: " + ex;
                    SetError(message);
                }
                    
                return false;
            }
        }

        /// <summary>
        /// Checks the separate SFTP fields rather than Url: the host must pass the SFTP pattern,
        /// and the remote path must end in .txt or .csv.
        /// </summary>
        private bool CheckSftpParameters()
        {
            if (!RegexValidators.isSftpRegex(_pluginConfig.SftpHost))
            {
                ModifyPluginState(new PluginStateEntry("Status", "The SFTP hostname is invalid.")
                    { IsWarning = true });
                return false;
            }
            if (!RegexValidators.IsTxtOrCsvRegex(_pluginConfig.SftpPath))
            {
                ModifyPluginState(new PluginStateEntry("Status","The file extension must be either .txt or .csv")
                    {IsWarning = true});
                return false;
            }
            return true;
        }

        /// <summary>
        /// A null result or an exception keeps the previous configuration, which is either the
        /// default set in Start or the last successful load.
        /// </summary>
        private void LoadPluginConfig()
        {
            Engine.GetEntity(SdkGuids.SystemConfiguration);
            try
            {
                var config = Common.CommonAPI.DataManager.LoadConfig(_roleEntity, Engine);

                if (config != null)
                {
                    _pluginConfig = config;
                }
            }
            catch (Exception e)
            {
                Logger.TraceFatal("Error in LoadPluginConfig " + e.Message);
            }
        }

		/// <summary>
		/// Maps a requested assembly to a .dll with the same simple name in this assembly's folder.
		/// For example, "Renci.SshNet, Culture=neutral" has its first comma at index 12, so it
		/// becomes "Renci.SshNet.dll". Returning null when the file is missing or loading fails
		/// lets the runtime report its usual load failure.
		/// </summary>
		private Assembly OnCurrentDomainAssemblyResolve(object sender, ResolveEventArgs args)
		{
			try
			{
				var folderPath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
				int numChars = args.Name.Contains(",") ? args.Name.IndexOf(",", StringComparison.Ordinal) : args.Name.Length;
				if (folderPath != null)
				{
					string assemblyPath = System.IO.Path.Combine(folderPath, args.Name.Substring(0, numChars) + ".dll");

					return File.Exists(assemblyPath) ? Assembly.LoadFrom(assemblyPath) : null;
				}
			}
			catch (Exception)
			{
				return null;
			}
			return null;
		}

        /// <summary>
        /// Ignores its arguments; it only logs and raises the success event.
        /// </summary>
        private void OnDownloadCompleted(object sender, AsyncCompletedEventArgs e)
        {
            Logger.TraceDebug("Download Completed.");
            RaiseEvent(_pluginConfig.SuccessEvent, "Successfully downloaded the file ");
            Logger.TraceInformation("The Success Event flag have been raised.");
        }

        /// <summary>
        /// Reloads the configuration when this role's entity is invalidated and the change is not
        /// flagged as a local update.
        /// </summary>
        private void OnEngineEntityInvalidated(object sender, EntityInvalidatedEventArgs e)
        {
            if (e.EntityGuid == PluginGuid && !e.IsLocalUpdate)
            {
                LoadPluginConfig();
            }
        }

        /// <summary>
        /// Runs DownloadFile synchronously inside the handler, so the whole transfer and split
        /// finish before it returns. Any other event type, or a custom event with a different id,
        /// is ignored.
        /// </summary>
        private void OnEngineEventReceived(object sender, EventReceivedEventArgs e)
        {

            if (e.EventType != EventType.CustomEvent)
            {
                return;
            }

            Logger.TraceDebug("Entering Custom Event");

            var customevent = e as CustomEventReceivedEventArgs;
            if (customevent == null) {
                return;
            }            
            
			if (customevent.CustomEventId != _pluginConfig.ScheduleEvent)
			{
				return;
			}
            DownloadFile();

        }

		/// <summary>
		/// A HEAD request checks reachability and size without downloading the body. Only the exact
		/// status text "OK" counts as success: a 200 response with another reason phrase gives
		/// false. When no Content-Length header is sent, ContentLength is -1 and passes the size
		/// check.
		/// </summary>
		private bool RequestWeb()
		{
            var request = WebRequest.Create(_pluginConfig.Url);
            bool result;
            _roleEntity.RestrictedConfiguration.TryGetPrivateValue(SecretsGlobals.PasswordEncryptionPassphraseKey, out var passphrase);
            request.Credentials = passphrase != null
                ? new NetworkCredential(_pluginConfig.Username, passphrase)
                : new NetworkCredential(_pluginConfig.Username, _pluginConfig.Password);
            request.Method = "HEAD";

			HttpWebResponse response = (HttpWebResponse)request.GetResponse();

			if (response.StatusDescription == "OK")
			{
				result = true;
				Logger.TraceInformation("The http url is responding.");
			}
            else
			{
                result = false;
                Logger.TraceInformation("The url is not responding.");
            }

            if (response.ContentLength > FileGlobals.MaxFileSizeInBytes)
            {
                Logger.TraceInformation("The file size is too big");
                response.Close();
                return false;
            }

            response.Close();
            return result;
        }

        /// <summary>
        /// Appends "(host,path,user)" with no separator. For example, "Timeout" with host H, path P
        /// and user U becomes "Timeout(H,P,U)". The combined text is then raised, logged and shown
        /// as a warning.
        /// </summary>
        private void SetError(string errorString)
        {
            errorString += string.Format("({0},{1},{2})", _pluginConfig.SftpHost, _pluginConfig.SftpPath, _pluginConfig.SftpUsername);
            RaiseEvent(_pluginConfig.FailEvent, errorString);
            Logger.TraceError(errorString);
            ModifyPluginState(new PluginStateEntry("Status", "" + errorString) {IsWarning = true});
        }

        /// <summary>
        /// SftpHost must parse as an absolute Uri, so a bare host name throws UriFormatException
        /// here, which the caller's general catch reports. An IP literal is used as it is;
        /// otherwise the first IPv4 address from DNS is taken. The password mode connects to that
        /// address, while the certificate modes connect by host name.
        /// </summary>
        private ConnectionInfo SetupConnectionInfo()
        {
            var hostUri = new Uri(_pluginConfig.SftpHost);
            Logger.TraceDebug($"Got uri host: {hostUri.Host}");
            IPAddress host;
            if (!IPAddress.TryParse(hostUri.Host, out host))
            {
                var ipHostInfo = Dns.GetHostEntry(hostUri.Host);
                Logger.TraceDebug("Got uri host entry.");
                host = ipHostInfo.AddressList.FirstOrDefault(x=>x.AddressFamily == AddressFamily.InterNetwork);
                if (host == null)
                {
                    throw new Exception("Host is invalid");
                }

                Logger.TraceDebug($"IP recovered for dns: {host.AddressFamily}");
            }
            else
            {
                Logger.TraceDebug($"Parsed IP succesfully: {host.AddressFamily}");
            }
            // A scheme without a registered default port reports -1 when no port is given, so
            // "sftp" with no port falls back to 22. With ":2222" the port is 2222.
            var port = hostUri.Port>0? hostUri.Port : 22;

            switch (_pluginConfig.SftpConnectionMode)
            {
                case SftpConnectionMode.UsernamePassword:
                    {
                        Logger.TraceDebug("UsernamePassword mode on");
                        // A stored secret takes priority and is converted to a string; without
                        // one, the plain SftpPassword is used.
                        _roleEntity.RestrictedConfiguration.TryGetPrivateValue(SecretsGlobals.SftpPasswordEncryptionPassphraseKey, out var passphrase);
                        var password = new PasswordAuthenticationMethod(_pluginConfig.SftpUsername,
                        passphrase!=null?
                            SecureStringHelper.SecureStringToString(passphrase): _pluginConfig.SftpPassword);
                        return new ConnectionInfo(host.ToString(), port,
                            _pluginConfig.SftpUsername,
                            password);
                    }

                case SftpConnectionMode.UsernameCertificate:
                    {
                        Logger.TraceDebug("Certificate mode on");
                        if (File.Exists(_pluginConfig.SftpCertificatePath))
                        {
                            PrivateKeyFile keyFile;
                            // If loading the key with its passphrase fails for any reason, the key
                            // is loaded again without a passphrase. If that also throws, the
                            // exception reaches TryDownloadViaSftp's general catch.
                            try
                            {
                                _roleEntity.RestrictedConfiguration.TryGetPrivateValue(
                                    SecretsGlobals.SftpCertificatePassphraseEncryptionPassphraseKey,
                                    out var certificatePassphrase);
                                keyFile = new PrivateKeyFile(_pluginConfig.SftpCertificatePath,
                                    certificatePassphrase != null
                                        ? SecureStringHelper.SecureStringToString(certificatePassphrase)
                                        : _pluginConfig.SftpCertificatePassphrase);
                            }
                            catch (Exception)
                            {
                                keyFile = new PrivateKeyFile(_pluginConfig.SftpCertificatePath);
                            }
                         

                            var keyAuth = new PrivateKeyAuthenticationMethod(_pluginConfig.SftpUsername, keyFile);
                            
                            return new ConnectionInfo(hostUri.Host, port,
                                _pluginConfig.SftpUsername,
                                keyAuth);
                        }
                        // A missing certificate file leaves the switch here and is reported after
                        // it.
                        break;
                    }
                case SftpConnectionMode.UsernamePasswordAndCertificate:
                    {
                        Logger.TraceDebug("Both UsernamePassword and Certificate modes on");
                        if (File.Exists(_pluginConfig.SftpCertificatePath))
                        {
                            _roleEntity.RestrictedConfiguration.TryGetPrivateValue(SecretsGlobals.SftpPasswordEncryptionPassphraseKey, out var passphrase);
                            var password = new PasswordAuthenticationMethod(_pluginConfig.SftpUsername,
                            passphrase!=null? 
                                SecureStringHelper.SecureStringToString(passphrase): _pluginConfig.SftpPassword);
                            PrivateKeyFile keyFile;
                            try
                            {
                                _roleEntity.RestrictedConfiguration.TryGetPrivateValue(
                                    SecretsGlobals.SftpCertificatePassphraseEncryptionPassphraseKey,
                                    out var certificatePassphrase);
                                keyFile = new PrivateKeyFile(_pluginConfig.SftpCertificatePath,
                                    certificatePassphrase != null
                                        ? SecureStringHelper.SecureStringToString(certificatePassphrase)
                                        : _pluginConfig.SftpCertificatePassphrase);
                            }
                            catch (Exception)
                            {
                                keyFile = new PrivateKeyFile(_pluginConfig.SftpCertificatePath);
                            }
                            var keyAuth = new PrivateKeyAuthenticationMethod(_pluginConfig.SftpUsername, keyFile);
                            // Key and password authentication are both given to the same
                            // connection.
                            return new ConnectionInfo(hostUri.Host, port,
                                _pluginConfig.SftpUsername,
                                keyAuth, password);
                        }
                        break;
                    }
                default:
                    // An unknown connection mode throws, and TryDownloadViaSftp reports it through
                    // SetError.
                    throw new ArgumentOutOfRangeException();
            }

            // Reached only when a certificate mode found no certificate file.
            if (_pluginConfig.SftpConnectionMode == SftpConnectionMode.UsernameCertificate ||
                _pluginConfig.SftpConnectionMode == SftpConnectionMode.UsernamePasswordAndCertificate)
            {
                if (!File.Exists(_pluginConfig.SftpCertificatePath))
                {
                    string errorString =
                        "The certificate path is not valid or the file do not exist " + _pluginConfig.SftpCertificatePath;
                    try
                    {
                        // File.Exists also returns false when access is denied. Opening the file
                        // anyway captures the real exception text, such as file-not-found or
                        // access-denied, for the message.
                        File.OpenRead(_pluginConfig.SftpCertificatePath).Dispose();
                    }
                    catch (Exception e)
                    {
                        errorString += $"{Environment.NewLine}{e}";
                    }
                    ModifyPluginState(new PluginStateEntry("Status",
                        "" + errorString) { IsWarning = true });
                    Logger.TraceError(errorString);
                    RaiseEvent(_pluginConfig.FailEvent, "Failed to download the file because the certificate path is invalid : "+
                                                        _pluginConfig.SftpCertificatePath);
                }
            }
            // Null tells TryDownloadViaSftp to stop; the fail event and the warning have already
            // been issued above.
            return null;
        }
        #endregion Methods
    }
}
