/*
 * Empty UIScreen subclass that adds no fields or behaviour of its own.
 */
using FrimaEngine;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace toa
{
    public class PopupWaiting : UIScreen
    {

    }
}
