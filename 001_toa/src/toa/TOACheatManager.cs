/*
 * Keeps a shared, ordered list of named actions: AddCheat appends a name and its action,
 * duplicates included, and GetAllCheats returns the live list itself, so callers see later
 * additions and can change it.
 */
namespace toa
{
    using System.Collections.Generic;
    using FrimaEngine;

    /**
     * \class TOACheatManager
     * \ingroup Toa
     */
    internal class TOACheatManager : MonoSingleton<TOACheatManager>
    {
        private List<KeyValuePair<string, System.Action>> mCheatList = new List<KeyValuePair<string, System.Action>>();

        public void AddCheat(string aCheatName, System.Action aCheatAction)
        {
            this.mCheatList.Add(new KeyValuePair<string, System.Action>(aCheatName, aCheatAction));
        }

        public List<KeyValuePair<string, System.Action>> GetAllCheats()
        {
            return mCheatList;
        }

        override protected void Init()
        {

        }
    }
}
