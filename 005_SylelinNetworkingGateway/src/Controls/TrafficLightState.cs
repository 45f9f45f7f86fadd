/*
 * Traffic-light states; Off is 0, then Wait, Go and Stop are 1, 2 and 3.
 */
using System.Windows.Forms;

namespace Sylelin.Networking.Gateway.Controls
{
    public enum TrafficLightState
    {
        Off=0,
        Wait,
        Go,
        Stop
    }
}
