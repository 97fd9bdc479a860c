/*
 * Holds all plugin settings as a data contract: transfer method, endpoint and credentials for
 * HTTP, FTP or SFTP, event ids, the selected lists and a special list tag. Serialize and
 * Deserialize go through SerializationHelper, and DataManager stores the resulting XML on the
 * role. Every [DataMember] is part of the stored XML, so renaming a property or enum member
 * changes what older saved XML maps to.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Lantedor.CS.HotListPermitFileUpdater.Common.CommonAPI;
using Lantedor.CS.HotListPermitFileUpdater.Common.Enums;

namespace Lantedor.CS.HotListPermitFileUpdater.Common
{
    [DataContract]
    public class Config
    {
        #region Constructors

        /// <summary>
        /// DataContractSerializer does not run constructors, so a Config read from XML that lacks
        /// HotListPermitList has a null list, not an empty one.
        /// </summary>
        public Config()
        {
            HotListPermitList = new List<Guid>();
        }

        #endregion Constructors

        #region Static Methods

        /// <summary>
        /// Throws ArgumentNullException for null or empty XML, before any parsing.
        /// </summary>
        public static Config Deserialize(string xml)
        {
            return SerializationHelper.DeserializeFromDataContractXml<Config>(xml);
        }

        #endregion Static Methods

        #region Properties

        [DataMember]
        public int FailEvent { get; set; }

        [DataMember]
        public List<Guid> HotListPermitList { get; set; }

        [DataMember]
        public Guid HotListPermit { get; set; }

        [DataMember]
        public string Password { get; set; }

        [DataMember]
        public int ScheduleEvent { get; set; }

        [DataMember]
        public int SuccessEvent { get; set; }

        [DataMember]
        public string Url { get; set; }
        [DataMember]
        public string HotListPermitPath { get; set; }

        [DataMember]
        public string Username { get; set; }

        [DataMember]
        public bool KeepBackup { get; set; }

        /// <summary>
        /// DataContractSerializer writes enum values by member name, so renaming a TransferMethod
        /// member breaks reading of XML saved under the old name.
        /// </summary>
        [DataMember]
        public TransferMethod TransferMethod { get; set; }

        [DataMember]
        public SftpConnectionMode SftpConnectionMode { get; set; }

        [DataMember]
        public string SftpUsername { get; set; }

        [DataMember]
        public string SftpPassword { get; set; }

        [DataMember]
        public string SftpHost { get; set; }

        [DataMember]
        public string SftpPath { get; set; }

        [DataMember]
        public string SftpCertificatePath { get; set; }

        [DataMember]
        public string SftpCertificatePassphrase { get; set; }

        /// <summary>
        /// This enum is also stored by member name, not by its explicit number.
        /// </summary>
        [DataMember]
        public SpecialListTag SpecialListTag { get; set; }
        #endregion Properties

        #region Instance Methods

        /// <summary>
        /// This string is what DataManager places in the mapping's XmlInfo.
        /// </summary>
        public string Serialize()
        {
            return SerializationHelper.DataContractSerializeObject(this);
        }

        #endregion Instance Methods
    }
}
