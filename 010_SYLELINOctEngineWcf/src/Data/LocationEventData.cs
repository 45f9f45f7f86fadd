/*
 * Carries a System.Windows.Point location event over the wire: the constructor copies the point
 * out of a LocationEventArgs, and ToLocationEventArgs wraps it in a new one.
 */
using System.Windows;
using System.Runtime.Serialization;
using SYLELIN.OctEngine.Core;

namespace SYLELIN.OctEngine.Wcf.Data
{
    [DataContract]
    public class LocationEventData
    {
        public LocationEventData(LocationEventArgs locationEventArgs)
        {
            Location = locationEventArgs.Location;
        }

        [DataMember]
        public Point Location { set; get; }

        public LocationEventArgs ToLocationEventArgs()
        {

            var eventArgs = new LocationEventArgs(Location);
            
            return eventArgs;
        }
    }
}
