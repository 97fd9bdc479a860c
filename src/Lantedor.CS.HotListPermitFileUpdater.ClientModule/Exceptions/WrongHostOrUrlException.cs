/*
 * An exception type with no members of its own.
 */
using System;

namespace Lantedor.CS.HotListPermitFileUpdater.ClientModule.Exceptions
{
    public class WrongHostOrUrlException : Exception
    {
    }
}
