/*
 * A WPF list entry for a hot list or permit, holding its Guid, display name and file path. Only
 * the name is a dependency property, so bindings are notified when it changes, but not when the
 * Guid or path change. As a DependencyObject, it must be used on the thread that created it.
 */
using System;
using System.Windows;

namespace Lantedor.CS.HotListPermitFileUpdater.Common
{
    public class HotlistPermitItem : DependencyObject 
    {
        public Guid HotlistPermitGuid { get; set; }

        public string HotListPermitNameUI
        {
            get { return (string)GetValue(HotlistPermitNameProperty); }
            set { SetValue(HotlistPermitNameProperty, value); }
        }
        public string HotListPermitFilepath { get; set; }

        #region Dependency properties

        /// <summary>
        /// The registered name must equal the CLR property name HotListPermitNameUI for bindings to
        /// resolve; the default is an empty string.
        /// </summary>
        public static readonly DependencyProperty HotlistPermitNameProperty = DependencyProperty.Register(
            "HotListPermitNameUI",
            typeof(string),
            typeof(HotlistPermitItem),
            new UIPropertyMetadata(string.Empty));

        #endregion Dependency properties


        #region Event handlers

        public void SelectedItemChange()
        {
        }

        #endregion Event handlers

    }

}
