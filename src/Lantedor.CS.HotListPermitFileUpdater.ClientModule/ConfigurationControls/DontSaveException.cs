/*
 * Declares a memberless exception type whose only constructor is the implicit parameterless one.
 */
using System;

namespace Lantedor.CS.HotListPermitFileUpdater.ClientModule.ConfigurationControls
{
    public class DontSaveException : Exception
    {
    }
}
