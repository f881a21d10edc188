/*
 * Keeps a list of item objects for a scroll view and sizes its content rectangle to fit a given
 * number of prefab-sized items along one axis. The list is created in Awake, so adding, removing
 * or indexing must wait until then. Callers add and remove the objects themselves; nothing here
 * instantiates the prefab.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using System.Collections.Generic;

namespace toa
{
    public class DynamicScroller : MonoBehaviour
    {
        [SerializeField] private GameObject m_ContentPrefab;
        [SerializeField] private bool m_IsHorizontal;
        [SerializeField] private RectTransform m_RectTransform;

        private List<GameObject> mObjectList;
        
        [SerializeField] private ScrollRect m_ScrollRect;

        public void AddContent(GameObject aGameObject)
        {
            mObjectList.Add(aGameObject);
        }

        public void Clear()
        {
            if (mObjectList != null)
                mObjectList.Clear();
        }

        public GameObject GetContent(int aIndex)
        {
            // Indexes at or past Count return null, but a negative index still throws from the
            // list.
            if (aIndex < mObjectList.Count)
                return mObjectList[aIndex];

            return null;
        }

        public List<GameObject> GetContent()
        {
            // Returns the live list, so changes the caller makes show up here.
            return mObjectList;
        }

        public GameObject GetContentParent()
        {
            return m_RectTransform.gameObject;
        }

        public void RemoveContent(GameObject aGameObject)
        {
            mObjectList.Remove(aGameObject);
        }

        // Function used to resize the content game object to hold the given number of elements.
        public void Resize(int aElementCount)
        {
            RectTransform content_rect = m_ContentPrefab.GetComponent<RectTransform>();

            float SizeValue;

            if (m_IsHorizontal)
            {
                float content_width = content_rect.rect.width;
                // Example: a prefab 200 wide and 5 elements give a content width of 1000, with the
                // height taken from the prefab.
                SizeValue = content_width * aElementCount; 

                m_RectTransform.sizeDelta = new Vector2(SizeValue, content_rect.rect.height);
            }
            else
            {
                float content_height = content_rect.rect.height;
                SizeValue = content_height * aElementCount;

                m_RectTransform.sizeDelta = new Vector2(content_rect.rect.width, SizeValue);
            }
        }

        void Awake()
        {
            mObjectList = new List<GameObject>();
        }

        public void StopScrolling()
        {
            // Only vertical scrolling is switched, so a horizontal scroller is unaffected by this
            // and by ResumeScrolling.
            m_ScrollRect.vertical = false;
        }

        public void ResumeScrolling()
        {
            m_ScrollRect.vertical = true;
        }
    }
}
