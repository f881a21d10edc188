/*
 * An empty battleground screen that adds no behaviour to ToaUIScreen.
 */
using UnityEngine;

namespace toa
{
    public class ScreenBattleground : ToaUIScreen
    {
        
    }
}
