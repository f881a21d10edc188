/*
 * Orders Essence objects by Name with string CompareTo; a null sorts before any non-null Essence
 * and two nulls compare equal, so it suits List.Sort with null entries.
 */
using System.Collections.Generic;

using com.garrarel.snowstorm.toa.module.pve.component.data;

public class EssenceComparer : IComparer<Essence>
{
    public int Compare(Essence aLHEssence, Essence aRHEssence)
    {
        if(aLHEssence == null)
        {
            if(aRHEssence == null)
            {
                return 0;
            }
            else
            {
                return -1;
            }
        }
        if(aRHEssence == null)
        {
            return 1;
        }
        return aLHEssence.Name.CompareTo(aRHEssence.Name);
    }
}
