/*
 * Pairs an event name with its numeric id; CustomEvent is empty.
 */
namespace Lantedor.CS.HotListPermitFileUpdater.Common
{
    class CustomEvent
    {
    }
    public class CustomEventItem
    {
        public string EventName { get; set; }
        public int Eventid { get; set; }
    }
}
