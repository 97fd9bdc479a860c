/*
 * Provides a configuration page for a plugin role. On it an operator picks a hotlist or permit,
 * chooses success, fail and schedule custom events, and sets HTTP, FTP or SFTP transfer settings.
 * Refresh rebuilds the lookup lists from the SDK, resets the editable fields, then copies a stored
 * Config into the bound properties and moves any plaintext secrets it finds into the role's
 * restricted configuration. Save first writes any entered secrets to that restricted configuration
 * and validates the transfer paths. It then copies the properties into the shared Config instance
 * and persists it through the common data manager. Bound properties mark the page dirty when they
 * change, either through a dependency property callback or in their own setter.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using Lantedor.CS.HotListPermitFileUpdater.ClientModule.Annotations;
using Lantedor.CS.HotListPermitFileUpdater.ClientModule.Exceptions;
using Lantedor.CS.HotListPermitFileUpdater.Common;
using Lantedor.CS.HotListPermitFileUpdater.Common.Enums;
using Lantedor.CS.HotListPermitFileUpdater.Common.Globals;
using Lantedor.CS.HotListPermitFileUpdater.Common.Validators;
using Lantedor.Sdk;
using Lantedor.Sdk.Diagnostics.Logging.Core;
using Lantedor.Sdk.Entities;
using Lantedor.Sdk.Entities.CustomEvents;
using Lantedor.Sdk.Enums;
using Lantedor.Sdk.Queries;
using Lantedor.Sdk.Workspace.Pages;
using CommonAPI = Lantedor.CS.HotListPermitFileUpdater.Common.CommonAPI;

namespace Lantedor.CS.HotListPermitFileUpdater.ClientModule.ConfigurationControls
{
    /// <summary>
    /// The string, bool and selection fields are WPF dependency properties whose change callback
    /// sets IsDirty, while the SFTP fields, transfer method and special list tag are plain
    /// properties that raise PropertyChanged and set IsDirty themselves; the *List collections hold
    /// choices built from the SDK and HotlistPermitListUI holds entries read from the stored
    /// config.
    /// </summary>
    public class HotListPermitFileUpdaterPropConfigPage : ConfigPage, INotifyPropertyChanged
    {
        /// <summary>
        /// The collection-valued dependency properties register no change callback, so replacing
        /// one of these collections does not mark the page dirty; only the scalar and selection
        /// properties are wired to OnDependencyPropertyChanged.
        /// </summary>
        public static readonly DependencyProperty FailEventListProperty = DependencyProperty.Register(nameof(FailEventListUI), typeof(ObservableCollection<CustomEventItem>), typeof(HotListPermitFileUpdaterPropConfigPage), new UIPropertyMetadata(null));

        public static readonly DependencyProperty FailEventProperty = DependencyProperty.Register(nameof(FailEventUI), typeof(string), typeof(HotListPermitFileUpdaterPropConfigPage), new UIPropertyMetadata(string.Empty, OnDependencyPropertyChanged));
        public static readonly DependencyProperty HotlistPermitListProperty = DependencyProperty.Register(nameof(HotlistPermitListUI), typeof(ObservableCollection<HotlistPermitItem>), typeof(HotListPermitFileUpdaterPropConfigPage), new UIPropertyMetadata(null));
        public static readonly DependencyProperty KeepBackupProperty = DependencyProperty.Register(nameof(KeepBackup), typeof(bool), typeof(HotListPermitFileUpdaterPropConfigPage), new UIPropertyMetadata(false, OnDependencyPropertyChanged));
        /// <summary>
        /// Compared with a role's SubType in the Entity setter; only plugin-storage roles carrying
        /// this identifier make the page visible.
        /// </summary>
        public static readonly Guid PluginIdentifier = new Guid("{DD99D308-EC75-43BA-A8BB-52BA01752D95}");
        public static readonly DependencyProperty PasswordProperty = DependencyProperty.Register(nameof(PasswordUI), typeof(string), typeof(HotListPermitFileUpdaterPropConfigPage), new UIPropertyMetadata(string.Empty, OnDependencyPropertyChanged));
        public static readonly DependencyProperty ScheduleEventListProperty = DependencyProperty.Register(nameof(ScheduleEventListUI), typeof(ObservableCollection<CustomEventItem>), typeof(HotListPermitFileUpdaterPropConfigPage), new UIPropertyMetadata(null));
        public static readonly DependencyProperty ScheduleEventProperty = DependencyProperty.Register(nameof(ScheduleEventUI), typeof(string), typeof(HotListPermitFileUpdaterPropConfigPage), new UIPropertyMetadata(string.Empty, OnDependencyPropertyChanged));
        public static readonly DependencyProperty SelectedFailEventItemProperty = DependencyProperty.Register(nameof(SelectedFailEventItem), typeof(CustomEventItem), typeof(HotListPermitFileUpdaterPropConfigPage), new UIPropertyMetadata(null, OnDependencyPropertyChanged));
        public static readonly DependencyProperty SelectedHotlistPermitItemProperty = DependencyProperty.Register(nameof(SelectedHotlistPermitItem), typeof(HotlistPermitItem), typeof(HotListPermitFileUpdaterPropConfigPage), new UIPropertyMetadata(null, OnDependencyPropertyChanged));

        public static readonly DependencyProperty SelectedScheduleEventItemProperty = DependencyProperty.Register(nameof(SelectedScheduleEventItem), typeof(CustomEventItem), typeof(HotListPermitFileUpdaterPropConfigPage), new UIPropertyMetadata(null, OnDependencyPropertyChanged));

        public static readonly DependencyProperty SelectedSuccessEventItemProperty = DependencyProperty.Register(nameof(SelectedSuccessEventItem), typeof(CustomEventItem), typeof(HotListPermitFileUpdaterPropConfigPage), new UIPropertyMetadata(null, OnDependencyPropertyChanged));
        public static readonly DependencyProperty SuccessEventListProperty = DependencyProperty.Register(nameof(SuccessEventListUI), typeof(ObservableCollection<CustomEventItem>), typeof(HotListPermitFileUpdaterPropConfigPage), new UIPropertyMetadata(null));
        public static readonly DependencyProperty SuccessEventProperty = DependencyProperty.Register(nameof(SuccessEventUI), typeof(string), typeof(HotListPermitFileUpdaterPropConfigPage), new UIPropertyMetadata(string.Empty, OnDependencyPropertyChanged));
        public static readonly DependencyProperty UrlProperty = DependencyProperty.Register(nameof(UrlUI), typeof(string), typeof(HotListPermitFileUpdaterPropConfigPage), new UIPropertyMetadata(string.Empty, OnDependencyPropertyChanged));

        public static readonly DependencyProperty UsernameProperty = DependencyProperty.Register(nameof(UsernameUI), typeof(string), typeof(HotListPermitFileUpdaterPropConfigPage), new UIPropertyMetadata(string.Empty, OnDependencyPropertyChanged));
        /// <summary>
        /// Reused across saves: Save overwrites its fields from the page each time, so values
        /// copied in before a rejected event check stay on this object even though nothing is
        /// persisted.
        /// </summary>
        public Config Config;

        private readonly Logger _logger;

        /// <summary>
        /// Set by the Entity setter and may be null when the Guid is not a Role; Save returns early
        /// in that case, and Refresh passes it to LoadConfig.
        /// </summary>
        private Role _roleEntity;

        /// <summary>
        /// Backing fields for the transfer settings; their setters skip equal values so only real
        /// changes raise PropertyChanged and set IsDirty.
        /// </summary>
        private TransferMethod _transferMethod;
        private SftpConnectionMode _sftpConnectionMode;
        private string _sftpHost;
        private string _sftpPath;
        private string _sftpUsername;
        private string _sftpPassword;
        private string _sftpCertificatePath;
        private string _sftpCertificatePassphrase;
        private SpecialListTag m_selectedSpecialListTag;

        public HotListPermitFileUpdaterPropConfigPage()
        {
            _logger = Logger.CreateInstanceLogger(this);

            // Both the UI collections and the lookup collections are created up front so Refresh,
            // ResetConfigFields and the loaders can Clear and Add on them directly.
            HotlistPermitListUI = new ObservableCollection<HotlistPermitItem>();
            SuccessEventListUI = new ObservableCollection<CustomEventItem>();
            FailEventListUI = new ObservableCollection<CustomEventItem>();
            ScheduleEventListUI = new ObservableCollection<CustomEventItem>();
            HotlistPermitItemList = new ObservableCollection<HotlistPermitItem>();
            SuccessEventList = new ObservableCollection<CustomEventItem>();
            FailEventList = new ObservableCollection<CustomEventItem>();
            ScheduleEventList = new ObservableCollection<CustomEventItem>();

            // Starts as an empty Config that Save fills in; Refresh reads its own instance from
            // the data manager and does not replace this one.
            Config = new Config();

            // The view is given this page so it can bind to the properties below; Initialize and
            // ResetConfigFields later reach it again through View.
            View = new HotListPermitFileUpdaterPropConfigPageView(this);
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Lookup list of selectable fail events built by LoadEventLists; Refresh and Save match
        /// against it by Eventid.
        /// </summary>
        public ObservableCollection<CustomEventItem> FailEventList { get; set; }

        public ObservableCollection<CustomEventItem> FailEventListUI
        {
            get => (ObservableCollection<CustomEventItem>)GetValue(FailEventListProperty);
            set => SetValue(FailEventListProperty, value);
        }

        public string FailEventUI
        {
            get => (string)GetValue(FailEventProperty);
            set => SetValue(FailEventProperty, value);
        }

        /// <summary>
        /// Lookup list of every hotlist and permit found by LoadHotlistPermitItemList; unlike the
        /// entries in HotlistPermitListUI these carry a file path.
        /// </summary>
        public ObservableCollection<HotlistPermitItem> HotlistPermitItemList { get; set; }

        public ObservableCollection<HotlistPermitItem> HotlistPermitListUI
        {
            get => (ObservableCollection<HotlistPermitItem>)GetValue(HotlistPermitListProperty);
            set => SetValue(HotlistPermitListProperty, value);
        }

        public bool KeepBackup
        {
            get => (bool)GetValue(KeepBackupProperty);

            set => SetValue(KeepBackupProperty, value);
        }

        public string PasswordUI
        {
            get => (string)GetValue(PasswordProperty);
            set => SetValue(PasswordProperty, value);
        }

        public ObservableCollection<CustomEventItem> ScheduleEventList { get; set; }

        public ObservableCollection<CustomEventItem> ScheduleEventListUI
        {
            get => (ObservableCollection<CustomEventItem>)GetValue(ScheduleEventListProperty);
            set => SetValue(ScheduleEventListProperty, value);
        }

        public string ScheduleEventUI
        {
            get => (string)GetValue(ScheduleEventProperty);
            set => SetValue(ScheduleEventProperty, value);
        }

        public CustomEventItem SelectedFailEventItem
        {
            get => (CustomEventItem)GetValue(SelectedFailEventItemProperty);
            set => SetValue(SelectedFailEventItemProperty, value);
        }

        public HotlistPermitItem SelectedHotlistPermitItem
        {
            get => (HotlistPermitItem)GetValue(SelectedHotlistPermitItemProperty);
            set => SetValue(SelectedHotlistPermitItemProperty, value);
        }

        public CustomEventItem SelectedScheduleEventItem
        {
            get => (CustomEventItem)GetValue(SelectedScheduleEventItemProperty);
            set => SetValue(SelectedScheduleEventItemProperty, value);
        }

        public CustomEventItem SelectedSuccessEventItem
        {
            get => (CustomEventItem)GetValue(SelectedSuccessEventItemProperty);
            set => SetValue(SelectedSuccessEventItemProperty, value);
        }

        public ObservableCollection<CustomEventItem> SuccessEventList { get; set; }

        public ObservableCollection<CustomEventItem> SuccessEventListUI
        {
            get => (ObservableCollection<CustomEventItem>)GetValue(SuccessEventListProperty);
            set => SetValue(SuccessEventListProperty, value);
        }

        public SpecialListTag SelectedSpecialListTag
        {
            get => m_selectedSpecialListTag;
            set
            {
                // Unlike the transfer-setting setters there is no equality check, so assigning the
                // same tag still marks the page dirty and raises PropertyChanged.
                m_selectedSpecialListTag = value;
                IsDirty = true; // Ensure the dirty flag rises
                OnPropertyChanged(); // Notify changes
            }
        }

        public string SuccessEventUI
        {
            get => (string)GetValue(SuccessEventProperty);
            set => SetValue(SuccessEventProperty, value);
        }

        public string UrlUI
        {
            get => (string)GetValue(UrlProperty);
            set => SetValue(UrlProperty, value);
        }

        public string UsernameUI
        {
            get => (string)GetValue(UsernameProperty);
            set => SetValue(UsernameProperty, value);
        }

        public TransferMethod TransferMethod
        {
            get => _transferMethod;
            set
            {
                // The early return keeps Refresh from raising change notifications or dirtying the
                // page for values that already match.
                if (value == _transferMethod) return;
                _transferMethod = value;
                OnPropertyChanged();
                IsDirty = true;
            }
        }

        public SftpConnectionMode SftpConnectionMode
        {
            get => _sftpConnectionMode;
            set
            {
                if (value == _sftpConnectionMode) return;
                _sftpConnectionMode = value;
                OnPropertyChanged();
                IsDirty = true;
            }
        }

        public string SftpHost
        {
            get => _sftpHost;
            set
            {
                if (value == _sftpHost) return;
                _sftpHost = value;
                OnPropertyChanged();
                IsDirty = true;
            }
        }

        public string SftpPath
        {
            get => _sftpPath;
            set
            {
                if (value == _sftpPath) return;
                _sftpPath = value;
                OnPropertyChanged();
                IsDirty = true;
            }
        }

        public string SftpUsername
        {
            get => _sftpUsername;
            set
            {
                if (value == _sftpUsername) return;
                _sftpUsername = value;
                OnPropertyChanged();
                IsDirty = true;
            }
        }

        public string SftpPassword
        {
            get => _sftpPassword;
            set
            {
                if (value == _sftpPassword) return;
                _sftpPassword = value;
                OnPropertyChanged();
                IsDirty = true;
            }
        }

        public string SftpCertificatePath
        {
            get => _sftpCertificatePath;
            set
            {
                if (value == _sftpCertificatePath) return;
                _sftpCertificatePath = value;
                OnPropertyChanged();
                IsDirty = true;
            }
        }

        public string SftpCertificatePassphrase
        {
            get => _sftpCertificatePassphrase;
            set
            {
                if (value == _sftpCertificatePassphrase) return;
                _sftpCertificatePassphrase = value;
                OnPropertyChanged();
                IsDirty = true;
            }
        }

        /// <summary>
        /// Restricts the page to Role entities; the Entity setter then narrows it further to this
        /// plugin's storage role.
        /// </summary>
        protected override EntityType EntityType => EntityType.Role;

        protected override Guid Entity
        {
            set
            {
                // The SDK result is cast with as, so a Guid that resolves to something other than
                // a Role leaves _roleEntity null and the page hidden.
                _roleEntity = Workspace.Sdk.GetEntity(value) as Role;
                IsVisible = _roleEntity != null && _roleEntity.Type == RoleType.PluginStorage && _roleEntity.SubType == PluginIdentifier;
            }
        }

        /// <summary>
        /// Marks the page dirty for any raised change, ignoring sender and arguments.
        /// </summary>
        public void OnConfigChanged(object sender, EventArgs e)
        {
            IsDirty = true;
        }

        /// <summary>
        /// An overload of OnPropertyChanged taking a custom event argument; unlike the string
        /// overload it raises no PropertyChanged and only sets IsDirty.
        /// </summary>
        public void OnPropertyChanged(object sender, CustomEventReceivedEventArgs e)
        {
            IsDirty = true;
        }

        public void TriggerEvent()
        {
            // The id comes from SelectedScheduleEventItem, so with the placeholder entry selected
            // the raised event id is 0.
            var myCustomEventId = new CustomEventId(SelectedScheduleEventItem.Eventid);
            // source is System Configuration
            Workspace.Sdk.ActionManager.RaiseCustomEvent(myCustomEventId, SdkGuids.SystemConfiguration);
        }

        protected override void Activate()
        {
            // Clears the dirty flag on activation, discarding any dirtiness raised by earlier
            // property assignments.
            IsDirty = false;
        }

        protected override void Deactivate()
        {
        }

        protected override void Initialize()
        {
            try {
                // Hands the workspace to the view; a failure is logged with a fixed message and
                // not rethrown, so the page itself still loads.
                if (View is HotListPermitFileUpdaterPropConfigPageView view) view.Initialize(Workspace);
            } catch (Exception e) {
                _logger.TraceError("Error in Lantedor.CS.HotListPermitFileUpdaterPropConfigPage.ClientModule.ConfigurationControls - HotListPermitFileUpdaterPropConfigPage - Function: Initialize()");
            }
        }

        protected override void Refresh()
        {
            // Order matters: the lookup lists must be rebuilt before the selections below search
            // them, and the fields are reset before loading so that a missing config leaves
            // defaults instead of the previous role's values.
            LoadHotlistPermitItemList();
            LoadEventLists();
            ResetConfigFields();

            var myConfig = CommonAPI.DataManager.LoadConfig(_roleEntity, Workspace.Sdk);
            // With no stored config the page keeps the reset values, the selections keep their
            // earlier values, and no migration runs.
            if (myConfig == null) return;

            UrlUI = myConfig.Url;
            KeepBackup = myConfig.KeepBackup;
            UsernameUI = myConfig.Username;

            // SFTP settings
            TransferMethod = myConfig.TransferMethod;
            SftpConnectionMode = myConfig.SftpConnectionMode;
            SftpHost = myConfig.SftpHost;
            SftpPath = myConfig.SftpPath;
            SftpUsername = myConfig.SftpUsername;
            SftpCertificatePath = myConfig.SftpCertificatePath;
            // Passwords/passphrases are NOT loaded - they remain in secure storage only

            SelectedHotlistPermitItem = HotlistPermitItemList.FirstOrDefault(p => p.HotlistPermitGuid.Equals(myConfig.HotListPermit));

            // Lookups use FirstOrDefault, so a stored id missing from the rebuilt list leaves that
            // selection null; a stored event id of 0 matches the placeholder entry LoadEventLists
            // puts first in each list.
            SelectedSuccessEventItem = SuccessEventList.FirstOrDefault(p => p.Eventid.Equals(myConfig.SuccessEvent));
            SelectedFailEventItem = FailEventList.FirstOrDefault(p => p.Eventid.Equals(myConfig.FailEvent));
            SelectedScheduleEventItem = ScheduleEventList.FirstOrDefault(p => p.Eventid.Equals(myConfig.ScheduleEvent));
            SelectedSpecialListTag = myConfig.SpecialListTag;

            // The event ids are also shown as text formatted with the invariant culture, so an id
            // of 12 becomes "12" regardless of the user's locale.
            SuccessEventUI = myConfig.SuccessEvent.ToString(CultureInfo.InvariantCulture);
            FailEventUI = myConfig.FailEvent.ToString(CultureInfo.InvariantCulture);
            ScheduleEventUI = myConfig.ScheduleEvent.ToString(CultureInfo.InvariantCulture);


            // HotlistPermitListUI is filled from the stored Guid list, resolving each Guid's type
            // and name through the SDK; Guids that no longer resolve to a Permit or HotlistRule
            // are skipped, and these entries carry no file path.
            if (myConfig.HotListPermitList == null) return;
            foreach (var t in myConfig.HotListPermitList)
            {
                // Each Guid is resolved twice, once for its entity type and once for the entity
                // itself, whose cast must also succeed before an item is added.
                var type = Workspace.Sdk.GetEntityType(t);

                if (type == EntityType.Permit)
                {
                    if (Workspace.Sdk.GetEntity(t) is Permit permit)
                    {
                        var item = new HotlistPermitItem()
                        {
                            HotListPermitNameUI = permit.Name,
                            HotlistPermitGuid = t
                        };

                        // Items are appended in the order the stored list holds them, after
                        // ResetConfigFields has emptied the collection.
                        HotlistPermitListUI.Add(item);
                    }
                }

                if (type == EntityType.HotlistRule)
                {
                    if (Workspace.Sdk.GetEntity(t) is HotlistRule hotlist)
                    {
                        var item = new HotlistPermitItem()
                        {
                            HotListPermitNameUI = hotlist.Name,
                            HotlistPermitGuid = t
                        };

                        HotlistPermitListUI.Add(item);
                    }
                }
            }

            // Migrate legacy plaintext passwords to secure storage (one-time migration)
            if (!string.IsNullOrEmpty(myConfig.SftpCertificatePassphrase) || 
                !string.IsNullOrEmpty(myConfig.SftpPassword) || 
                !string.IsNullOrEmpty(myConfig.Password))
            {
                // Runs after the fields are loaded because the migration ends with
                // ValidateConfigPaths, which reads the page properties rather than the config
                // object.
                MigratePasswordsToRestrictedConfig(myConfig);
            }
        }

        protected override void Save()
        {
            try
            {
                // Without a role there is nowhere to store secrets or configuration, so Save does
                // nothing and shows no message.
                if (_roleEntity == null) return;

                // ALWAYS store passwords to secure storage if they're entered
                StorePasswordsToRestrictedConfig();

                // Secrets are stored before this check, so a path error still leaves newly entered
                // passwords in restricted configuration while the rest of the configuration stays
                // unsaved.
                ValidateConfigPaths();

                // Copying into the shared Config starts here, and these assignments remain on
                // Config even if the event check below rejects the save.
                Config.Url = UrlUI;
                Config.KeepBackup = KeepBackup;

                // SFTP settings
                Config.TransferMethod = TransferMethod;
                Config.SftpConnectionMode = SftpConnectionMode;
                Config.SftpHost = SftpHost;
                Config.SftpPath = SftpPath;
                Config.SftpUsername = SftpUsername;
                Config.SftpCertificatePath = SftpCertificatePath;
                // Passwords/passphrases are NOT saved to serialized config - they remain in secure storage only

                Config.Username = UsernameUI;

                // A null SelectedHotlistPermitItem throws here; the general catch recognises that
                // case and shows the "must be selected" message instead of the raw exception text.
                Config.HotListPermit = SelectedHotlistPermitItem.HotlistPermitGuid;
                // The path comes from the item built by LoadHotlistPermitItemList; for hotlists it
                // is read through GetHotlistPath and can be null.
                Config.HotListPermitPath = SelectedHotlistPermitItem.HotListPermitFilepath;

                Config.SuccessEvent = SelectedSuccessEventItem.Eventid;
                Config.FailEvent = SelectedFailEventItem.Eventid;
                Config.ScheduleEvent = SelectedScheduleEventItem.Eventid;

                Config.SpecialListTag = SelectedSpecialListTag;
                // Any pair among the three chosen events sharing an id above 0 aborts the save;
                // placeholders with id 0 never clash, so all three can be left unset.
                if (IsSameEvent(SelectedSuccessEventItem, SelectedFailEventItem) ||
                    IsSameEvent(SelectedSuccessEventItem, SelectedScheduleEventItem) ||
                    IsSameEvent(SelectedFailEventItem, SelectedScheduleEventItem))
                {
                    MessageBox.Show("You cannot assign the same event to both event type.");
                    // DontSaveException only carries control to its catch, which logs; the user
                    // has already been told through the message box, and SaveConfigUI is skipped.
                    throw new DontSaveException();
                }
                CommonAPI.DataManager.SaveConfigUI(Config, _roleEntity, Workspace.Sdk);
            }
            catch (DontSaveException)
            {
                _logger.TraceError("The saved events must not be the same");
            }
            catch (WrongExtensionException)
            {
                MessageBox.Show("The path must be either .txt or .csv");
                _logger.TraceError("The path must be either .txt or .csv");
            }
            catch (WrongHostOrUrlException)
            {
                MessageBox.Show("The hostname or URL is invalid.");
                _logger.TraceError("The hostname or URL is invalid.");
            }
            catch (Exception e)
            {
                // Any other failure is reported with its exception message, unless no hotlist or
                // permit is selected, in which case the selection message is shown instead.
                var message = SelectedHotlistPermitItem == null ? "The Hotlist/Permit must be selected before saving." : "The configuration could not be saved. Error : " + e.Message;
                MessageBox.Show(message);
                _logger.TraceError(message);
            }
        }

        /// <summary>
        /// Throws WrongHostOrUrlException or WrongExtensionException at the first failing check and
        /// checks nothing for transfer methods other than HTTP, FTP and SFTP. For HTTP and FTP an
        /// empty URL skips every check, and the host is tested before the file name, so a URL bad
        /// in both reports the host error.
        /// </summary>
        private void ValidateConfigPaths()
        {
            // For HTTP downloads, validate URL/extension
            if (TransferMethod == TransferMethod.Http && !string.IsNullOrEmpty(UrlUI))
            {
                // The URL is split into a host part and a file name part, which are validated
                // separately against different patterns.
                var (host, fileName) = Common.Helpers.PathSplitterHelper.SplitFilenameAndPath(UrlUI);

                if (!RegexValidators.isUrlRegex(host))
                {
                    throw new WrongHostOrUrlException();
                }

                if (!RegexValidators.IsTxtOrCsvRegex(fileName))
                {
                    throw new WrongExtensionException();
                }
            }

            // For FTP downloads
            if (TransferMethod == TransferMethod.Ftp && !string.IsNullOrEmpty(UrlUI))
            {
                var (host, fileName) = Common.Helpers.PathSplitterHelper.SplitFilenameAndPath(UrlUI);

                // The FTP branch differs from HTTP only in the host pattern used; the file name
                // must still be .txt or .csv.
                if (!RegexValidators.isFtpRegex(host))
                {
                    throw new WrongHostOrUrlException();
                }

                if (!RegexValidators.IsTxtOrCsvRegex(fileName))
                {
                    throw new WrongExtensionException();
                }
            }

            // For SFTP transfers, validate host and path
            if (TransferMethod == TransferMethod.Sftp)
            {
                // For SFTP the path is checked before the host, each only when filled in, so a
                // partly completed SFTP form passes validation.
                if (!string.IsNullOrEmpty(SftpPath) && !RegexValidators.IsTxtOrCsvRegex(SftpPath))
                {
                    throw new WrongExtensionException();
                }

                if (!string.IsNullOrEmpty(SftpHost) && !RegexValidators.isSftpRegex(SftpHost))
                {
                    throw new WrongHostOrUrlException();
                }
            }
        }

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Each secret is written only when non-empty, so leaving a box blank keeps the value
        /// already stored under its key; after storing, the page field is set back to empty.
        /// </summary>
        private void StorePasswordsToRestrictedConfig()
        {
            // Store passwords to secure storage - these should NEVER be serialized
            // NEVER log passwords - security risk
            if (!string.IsNullOrEmpty(PasswordUI))
            {
                // The string is converted to a SecureString before SetPrivateValue, and the key
                // constant decides which of the three stored secrets it replaces.
                _roleEntity.RestrictedConfiguration.SetPrivateValue(
                    SecretsGlobals.PasswordEncryptionPassphraseKey,
                    Common.Helpers.SecureStringHelper.StringToSecureString(PasswordUI));
                // Clear from memory immediately
                PasswordUI = string.Empty;
            }

            if (!string.IsNullOrEmpty(SftpPassword))
            {
                _roleEntity.RestrictedConfiguration.SetPrivateValue(
                    SecretsGlobals.SftpPasswordEncryptionPassphraseKey,
                    Common.Helpers.SecureStringHelper.StringToSecureString(SftpPassword));
                // Clear from memory immediately
                SftpPassword = string.Empty;
            }

            if (!string.IsNullOrEmpty(SftpCertificatePassphrase))
            {
                _roleEntity.RestrictedConfiguration.SetPrivateValue(
                    SecretsGlobals.SftpCertificatePassphraseEncryptionPassphraseKey,
                    Common.Helpers.SecureStringHelper.StringToSecureString(SftpCertificatePassphrase));
                // Clear from memory immediately
                SftpCertificatePassphrase = string.Empty;
            }
        }

        /// <summary>
        /// Moves each non-empty plaintext secret from the loaded config into restricted
        /// configuration under the same keys StorePasswordsToRestrictedConfig uses, blanks it on
        /// the config, then saves the config so the plaintext copy is overwritten in serialized
        /// storage.
        /// </summary>
        private void MigratePasswordsToRestrictedConfig(Config config)
        {
            // One-time migration: move legacy plaintext passwords to secure storage
            // NEVER log passwords - security risk
            
            if (!string.IsNullOrEmpty(config.Password))
            {
                // Migrate to secure storage
                _roleEntity.RestrictedConfiguration.SetPrivateValue(
                    SecretsGlobals.PasswordEncryptionPassphraseKey,
                    Common.Helpers.SecureStringHelper.StringToSecureString(config.Password));
                // Clear from config object - secure storage is now source of truth
                config.Password = string.Empty;
            }

            if (!string.IsNullOrEmpty(config.SftpPassword))
            {
                _roleEntity.RestrictedConfiguration.SetPrivateValue(
                    SecretsGlobals.SftpPasswordEncryptionPassphraseKey,
                    Common.Helpers.SecureStringHelper.StringToSecureString(config.SftpPassword));
                // Clear from config object - secure storage is now source of truth
                config.SftpPassword = string.Empty;
            }

            if (!string.IsNullOrEmpty(config.SftpCertificatePassphrase))
            {
                _roleEntity.RestrictedConfiguration.SetPrivateValue(
                    SecretsGlobals.SftpCertificatePassphraseEncryptionPassphraseKey,
                    Common.Helpers.SecureStringHelper.StringToSecureString(config.SftpCertificatePassphrase));
                // Clear from config object - secure storage is now source of truth
                config.SftpCertificatePassphrase = string.Empty;
            }

            // Save the cleared config to ensure passwords are removed from serialized storage
            CommonAPI.DataManager.SaveConfigUI(config, _roleEntity, Workspace.Sdk);
            
            // Now do validation
            try
            {
                // Validation here only warns: errors show a message and are logged, but the
                // migrated config has already been saved and nothing is undone.
                ValidateConfigPaths();
            }
            catch (WrongExtensionException)
            {
                MessageBox.Show("The path must be either .txt or .csv");
                _logger.TraceError("The path must be either .txt or .csv");
            }
            catch (WrongHostOrUrlException)
            {
                MessageBox.Show("The hostname or URL is invalid.");
                _logger.TraceError("The hostname or URL is invalid.");
            }
        }

        /// <summary>
        /// Treats ids below 1 as no event, so two unset selections are never equal. For example,
        /// success 7 and fail 7 give true, while success 0 and fail 0 return false at the first
        /// check.
        /// </summary>
        private static bool IsSameEvent(CustomEventItem firstEvent, CustomEventItem secondEvent)
        {
            if (firstEvent.Eventid < 1) return false;
            if (secondEvent.Eventid < 1) return false;
            return firstEvent.Eventid == secondEvent.Eventid;
        }

        /// <summary>
        /// Shared callback for the scalar and selection dependency properties; WPF invokes it only
        /// when the effective value changes, so reassigning an equal value leaves IsDirty alone.
        /// </summary>
        private static void OnDependencyPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is HotListPermitFileUpdaterPropConfigPage page)
            {
                page.IsDirty = true;
            }
        }

        /// <summary>
        /// Resets the transfer, credential and tag fields and empties the UI collections, but
        /// leaves the selected hotlist, permit and event items alone; Refresh reassigns those
        /// afterwards from the lookup lists.
        /// </summary>
        private void ResetConfigFields()
        {
            // Reset but do NOT clear passwords from secure storage
            // Just clear what we're about to load for display
            TransferMethod = TransferMethod.Http;
            UrlUI = string.Empty;
            UsernameUI = string.Empty;
            PasswordUI = string.Empty;
            KeepBackup = false;

            // SFTP settings
            SftpConnectionMode = SftpConnectionMode.UsernamePassword;
            SftpHost = string.Empty;
            SftpPath = string.Empty;
            SftpUsername = string.Empty;
            SftpPassword = string.Empty;
            SftpCertificatePath = string.Empty;
            SftpCertificatePassphrase = string.Empty;

            SelectedSpecialListTag = SpecialListTag.None;

            // Reset password box controls (UI only)
            if (View is HotListPermitFileUpdaterPropConfigPageView view)
            {
                // Password boxes in the view are reset through the view itself, in addition to the
                // bound secret strings cleared above.
                view.ResetPasswords();
            }

            // Clearing HotlistPermitListUI keeps Refresh from appending a second copy of the
            // stored list on every reload.
            HotlistPermitListUI.Clear();
            SuccessEventListUI.Clear();
            FailEventListUI.Clear();
            ScheduleEventListUI.Clear();
        }

        /// <summary>
        /// Reads the hotlist's content file path through reflection: first a non-public instance
        /// field named m_boHotlistRule on the entity, then a public ContentFilePath property on
        /// that field's value. Any missing step returns null, and any exception, including ToString
        /// on a null property value, is logged and also yields null.
        /// </summary>
        private string GetHotlistPath(Guid g)
        {
            string? path = null;
            try
            {
                var hotlist = Workspace.Sdk.GetEntity(g) as HotlistRule;

                if (hotlist != null)
                {
                    var field = hotlist.GetType().GetField("m_boHotlistRule", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                    if (field != null)
                    {
                        var myHotlistRule = field.GetValue(hotlist);

                        if (myHotlistRule != null)
                        {
                            var contentFilePathProperty = myHotlistRule.GetType().GetProperty("ContentFilePath", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);

                            if (contentFilePathProperty != null)
                            {
                                path = contentFilePathProperty.GetValue(myHotlistRule, null).ToString();
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _logger.TraceError("An error has occured when getting the hotlist path");
            }
            return (path);
        }

        private void LoadEventLists()
        {
            try
            {
                _logger.TraceDebug("Lantedor.CS.HotListPermitFileUpdater.ClientModule.ConfigurationControls - HotListPermitFileUpdater - Function: LoadEventLists() Start");
                // The lists are rebuilt only when the system configuration entity resolves;
                // otherwise they keep their previous contents.
                if (Workspace.Sdk.GetEntity(SystemConfiguration.SystemConfigurationGuid) is SystemConfiguration config)
                {
                    SuccessEventList.Clear();
                    FailEventList.Clear();
                    ScheduleEventList.Clear();
                    // Each list begins with an id 0 placeholder, which is what a stored event of 0
                    // selects in Refresh and what IsSameEvent ignores.
                    SuccessEventList.Add(new CustomEventItem()
                    {
                        Eventid = 0,
                        EventName = "No Success Event"
                    });

                    FailEventList.Add(new CustomEventItem()
                    {
                        Eventid = 0,
                        EventName = "No Fail Event"
                    });

                    ScheduleEventList.Add(new CustomEventItem()
                    {
                        Eventid = 0,
                        EventName = "No Schedule Event"
                    });

                    foreach (var customEvent in config.CustomEvents)
                    {
                        _logger.TraceDebug("Lantedor.CS.HotListPermitFileUpdater.ClientModule.ConfigurationControls - HotListPermitFileUpdaterPropConfigPage - LoadEventLists() - Line: 192 - - Adding event: " + customEvent.Name);
                        // Three separate item objects are made per custom event so each list owns
                        // its entries; the displayed name appends the id, so an event named Door
                        // Alarm with id 12 shows as "Door Alarm (event id: 12)".
                        var item = new CustomEventItem()
                        {
                            Eventid = customEvent.Id,
                            EventName = customEvent.Name + " (event id: " + customEvent.Id + ")"
                        };

                        SuccessEventList.Add(item);

                        item = new CustomEventItem()
                        {
                            Eventid = customEvent.Id,
                            EventName = customEvent.Name + " (event id: " + customEvent.Id + ")"
                        };

                        FailEventList.Add(item);

                        item = new CustomEventItem()
                        {
                            Eventid = customEvent.Id,
                            EventName = customEvent.Name + " (event id: " + customEvent.Id + ")"
                        };

                        ScheduleEventList.Add(item);
                    }
                }

                _logger.TraceDebug("Lantedor.CS.HotListPermitFileUpdater.ClientModule.ConfigurationControls - HotListPermitFileUpdaterPropConfigPage - Function: LoadEventLists() End");
            }
            catch (Exception e)
            {
                // Any failure is logged with a fixed message, and the lists keep whatever had been
                // added before it.
                _logger.TraceError("Error in Lantedor.CS.HotListPermitFileUpdater.ClientModule.ConfigurationControls - HotListPermitFileUpdaterPropConfigPage - Function: LoadEventLists()");
            }
        }

        /// <summary>
        /// Rebuilds the selectable hotlists and permits from a configuration report query over both
        /// entity types; if the SDK does not return an EntityConfigurationQuery, the list stays
        /// empty after the Clear.
        /// </summary>
        private void LoadHotlistPermitItemList()
        {
            if (HotlistPermitItemList == null) return;
            HotlistPermitItemList.Clear();

            if (Workspace.Sdk.ReportManager.CreateReportQuery(ReportType.Configuration) is not EntityConfigurationQuery query) return;

            query.EntityTypes.Add(EntityType.HotlistRule);
            query.EntityTypes.Add(EntityType.Permit);
            query.PageSize = -1;

            var res = query.Query();
            foreach (DataRow row in res.Data.Rows)
            {
                // Rows are read by their first column; rows that are empty or whose first value is
                // not a Guid are skipped.
                if (row.ItemArray.Length == 0 || row.ItemArray[0] is not Guid) continue;

                var type = Workspace.Sdk.GetEntityType(row.Field<Guid>(0));

                if (type == EntityType.Permit)
                {
                    if (Workspace.Sdk.GetEntity(row.Field<Guid>(0)) is Permit permit)
                    {
                        // Permits supply their file path directly from ContentFilePath, while
                        // hotlists need the reflection lookup in GetHotlistPath.
                        HotlistPermitItemList.Add(new HotlistPermitItem
                        {
                            HotlistPermitGuid = permit.Guid,
                            HotListPermitNameUI = permit.Name,
                            HotListPermitFilepath = permit.ContentFilePath
                        });
                    }
                }

                if (type == EntityType.HotlistRule)
                {
                    if (Workspace.Sdk.GetEntity(row.Field<Guid>(0)) is HotlistRule hotlist)
                    {
                        HotlistPermitItemList.Add(new HotlistPermitItem
                        {
                            HotlistPermitGuid = hotlist.Guid,
                            HotListPermitNameUI = hotlist.Name,
                            HotListPermitFilepath = GetHotlistPath(hotlist.Guid)
                        });
                    }
                }
            }
        }
    }
}
