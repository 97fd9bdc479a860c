/*
 * Code-behind of the configuration page's WPF view. The constructor makes the page object the
 * view's DataContext. Initialize fills three combo boxes with the values of their enums. The
 * password handlers copy each password box into the matching page property. The trigger button
 * calls the page's TriggerEvent.
 */
using System;
using System.Windows;
using Lantedor.CS.HotListPermitFileUpdater.Common;
using Lantedor.CS.HotListPermitFileUpdater.Common.Enums;
using Lantedor.Sdk.Workspace;

namespace Lantedor.CS.HotListPermitFileUpdater.ClientModule.ConfigurationControls
{
    public partial class HotListPermitFileUpdaterPropConfigPageView
    {
        #region Fields

        /// <summary>
        /// The page that the password handlers and the trigger button write to; it is the same
        /// object as the DataContext.
        /// </summary>
        private readonly HotListPermitFileUpdaterPropConfigPage _page;

        #endregion

        #region Constructor

        public HotListPermitFileUpdaterPropConfigPageView(HotListPermitFileUpdaterPropConfigPage page)
        {
            InitializeComponent();
            _page = page;
            DataContext = page;
        }

        #endregion

        #region Methods

        public void Initialize(Workspace workspace)
        {
            // Enum.GetValues yields every member, so the combo boxes always list the enums as they
            // are defined.
            TransferMethodComboBox.ItemsSource = Enum.GetValues(typeof(TransferMethod));
            SftpConnectionModeComboBox.ItemsSource = Enum.GetValues(typeof(SftpConnectionMode));
            SpecialListTagComboBox.ItemsSource = Enum.GetValues(typeof(SpecialListTag));
        }

        /// <summary>
        /// Empties the three password boxes on screen; the page's password properties are set only
        /// through the change handlers below.
        /// </summary>
        public void ResetPasswords()
        {
            PasswordBox.Clear();
            SftpPasswordBox.Clear();
            SftpCertificatePassphraseBox.Clear();
        }

        /// <summary>
        /// PasswordBox.Password is not a dependency property and cannot be data-bound, so the
        /// handlers copy it by hand.
        /// </summary>
        private void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            _page.PasswordUI = PasswordBox.Password;
        }

        private void OnSftpPasswordChanged(object sender, RoutedEventArgs e)
        {
            _page.SftpPassword = SftpPasswordBox.Password;
        }

        private void OnSftpCertificatePassphraseChanged(object sender, RoutedEventArgs e)
        {
            _page.SftpCertificatePassphrase = SftpCertificatePassphraseBox.Password;
        }

        private void OnTriggerClick(object sender, RoutedEventArgs e)
        {
            _page.TriggerEvent();
        }

        #endregion
    }
}
