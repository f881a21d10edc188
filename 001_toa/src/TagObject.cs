/*
 * Keeps a set of string tags on a behaviour. Tags are stored as dictionary keys whose values stay
 * 0. Tags can be added or removed singly or in batches from arrays or lists, and queried for
 * any-match or all-match.
 */
using System.Collections.Generic;
using UnityEngine;

public class TagObject : FrimaEngine.UnityBehaviour
{
    /// <summary>
    /// Only the keys matter; every value added is 0.
    /// </summary>
    private Dictionary<string, int> mTags = new Dictionary<string, int>();

    public string GetAllTags()
    {
        // Joins every key with a trailing ";", for example "Minion;Ranged;". Returns an empty
        // string when there are no tags.
        var lTags = string.Empty;
        foreach(var item in mTags)
            lTags = lTags + item.Key + ";";

        return lTags;
    }

    /// <summary>
    /// Tags already present are skipped, so adding the same tag twice has no effect.
    /// </summary>
    public void AddTag(params string[] aTagList)
    {
        for(var i=0; i< aTagList.Length; i++) {
            if(!mTags.ContainsKey(aTagList[i]))
                mTags.Add(aTagList[i], 0);
        }
    }

    public void AddTag(List<string> aTagList)
    {
        for(var i=0; i<aTagList.Count; i++) {
            if(!mTags.ContainsKey(aTagList[i]))
                mTags.Add(aTagList[i], 0);
        }
    }

    /// <summary>
    /// True as soon as one given tag is present; an empty input returns false.
    /// </summary>
    public bool HasOneTag(params string[] aTagList)
    {
        for (var i=0; i < aTagList.Length; i++)
        {
            if (mTags.ContainsKey(aTagList[i]))
                return true;
        }

        return false;
    }

    public bool HasOneTag(List<string> aTagList)
    {
        for (var i = 0; i < aTagList.Count; i++)
        {
            if (mTags.ContainsKey(aTagList[i]))
                return true;
        }

        return false;
    }

    /// <summary>
    /// True only when every entry is present and the input is not empty. Each duplicate entry is
    /// counted, so ("A","A") with A present gives 2 == 2 and returns true.
    /// </summary>
    public bool HasTag(params string[] aTagList)
    {
        uint lCounter = 0;
        for (var i=0; i < aTagList.Length; i++)
        {
            if (mTags.ContainsKey(aTagList[i]))
                ++lCounter;
        }

        return lCounter == aTagList.Length && aTagList.Length > 0;
    }

    public bool HasTag(List<string> aTagList)
    {
        uint lCounter = 0;
        for (var i = 0; i < aTagList.Count; i++)
        {
            if (mTags.ContainsKey(aTagList[i]))
                ++lCounter;
        }

        return lCounter == aTagList.Count && aTagList.Count > 0;
    }

    public void RemoveAllTags()
    {
        if (mTags.Count > 0)
            mTags.Clear();
    }

    /// <summary>
    /// Tags that are absent are ignored.
    /// </summary>
    public void RemoveTag(params string[] aTagList)
    {
        for(var i=0; i< aTagList.Length; i++)
        {
            if (mTags.ContainsKey(aTagList[i]))
                mTags.Remove(aTagList[i]);
        }
    }

    public void RemoveTag(List<string> aTagList)
    {
        for(var i=0; i<aTagList.Count; i++)
        {
            if (mTags.ContainsKey(aTagList[i]))
                mTags.Remove(aTagList[i]);
        }
    }
}
