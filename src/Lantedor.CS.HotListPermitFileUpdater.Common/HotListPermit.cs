/*
 * Data contract pairing a list's display name with its Guid.
 */
using System;
using System.Runtime.Serialization;

namespace Lantedor.CS.HotListPermitFileUpdater.Common
{
    [DataContract]
    public class HotListPermit
    {

        #region Properties

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public Guid Guid { get; set; }

        #endregion Properties

    }
}
