/*
 * Empty UIScreen subclass; all of its behaviour comes from UIScreen.
 */
using FrimaEngine;
using UnityEngine;

namespace toa
{
    public class PopupWifiReconnect : UIScreen
    {
    }
}
